/*
 * Simulates a shell. Each physics step it raycasts ahead over the distance it will travel and
 * sorts the hits by distance. For each hit it compares an angle-weighted impact force with the
 * target's armor value to decide between penetration and ricochet. A penetration marks the
 * victim's DamageHandler with the owner, may slow the shell and pushes tanks through
 * TankController.OnHit. A failed hit sets the ricochet flag, which halts raycasting until
 * OnCollisionExit clears both flags. Hitting terrain spawns a ground effect on the server and
 * destroys the shell on every peer.
 */
using System;
using Boo.Lang.Runtime;
using UnityEngine;
using UnityScript.Lang;

[Serializable]
public class bullet : MonoBehaviour
{
    /// <summary>
    /// Set once the shell beats a hit's armor; later hits in the same contact use it to limit the
    /// penetration effect and to destroy the shell when it is stopped.
    /// </summary>
    private bool penetrated;

    /// <summary>
    /// While true, FixedUpdate does no raycasting at all; only OnCollisionExit resets it.
    /// </summary>
    private bool ricochet;

    /// <summary>
    /// Written into the hit DamageHandler's previousHitter on each penetration.
    /// </summary>
    public NetworkPlayer owner;

    /// <summary>
    /// Armor above this value slows a penetrating shell; 0x32 is 50.
    /// </summary>
    public int penetrationAbility;

    /// <summary>
    /// Length of the impact vector passed to TankController.OnHit; the shell's velocity supplies
    /// only its direction.
    /// </summary>
    public float impactForceMagnitude;

    public Transform pen;

    public Transform sparks;

    public Transform groundHitEffect;

    public bullet()
    {
        this.penetrated = false;
        this.ricochet = false;
        this.penetrationAbility = 0x32;
        this.impactForceMagnitude = 50000f;
    }

    public virtual void FixedUpdate()
    {
        // Constant true, only compared against penetrated below.
        bool penetrationIndicator = true;
        if (!this.ricochet)
        {
            // Casts from the current position along the velocity for speed times deltaTime, the
            // distance the shell covers this step.
            RaycastHit[] hits = Physics.RaycastAll(this.rigidbody.position, this.rigidbody.velocity, this.rigidbody.velocity.magnitude * Time.deltaTime);
            // Hits are handled nearest first, so the first armor that stops the shell ends the
            // loop before anything behind it is touched.
            UnityScript.Lang.Array sortedHits = this.ArrangeHitsByDistance(hits);
            for (int i = 0; i < sortedHits.length; i++)
            {
                object hitInfo = sortedHits[i];
                {
                    object armorComponent;
                    object armorValue;
                    object ownVelocity;
                    // Any exception in these lookups skips this hit and moves on to the next one.
                    try
                    {
                        armorComponent = UnityRuntimeServices.Invoke(RuntimeServices.GetProperty(hitInfo, "collider"), "GetComponent", new object[] { typeof(armor) }, typeof(MonoBehaviour));
                        armorValue = RuntimeServices.GetProperty(armorComponent, "armor");
                        ownVelocity = RuntimeServices.InvokeBinaryOperator("op_Subtraction", this.rigidbody.velocity, RuntimeServices.GetProperty(RuntimeServices.GetProperty(RuntimeServices.GetProperty(hitInfo, "collider"), "attachedRigidbody"), "velocity"));
                    }
                    catch (Exception)
                    {
                        continue;
                    }
                    // Maps the angle between surface normal and velocity to a factor: head-on
                    // (180°) gives (180-90)/90 = 1, grazing (90°) gives 0.
                    float impactAngle = (Vector3.Angle((Vector3)RuntimeServices.GetProperty(hitInfo, "normal"), this.rigidbody.velocity) - 90) / 90;
                    // Example: mass 2 and speed 100 head-on give 0.5*2*100*1 = 100; at 135° the
                    // factor is 0.5 and the force 50. The result is compared with the armor value.
                    float impactForce = 0.5f * this.rigidbody.mass * this.rigidbody.velocity.magnitude * impactAngle;
                    if (RuntimeServices.ToBool(RuntimeServices.InvokeBinaryOperator("op_GreaterThan", impactForce, armorValue)))
                    {
                        // The penetration effect appears on the first penetrating hit of a
                        // contact, and after that only when an already penetrated shell reaches
                        // the last hit of this step's list.
                        if ((!(this.penetrated)) || ((this.penetrated == penetrationIndicator) && (i == (sortedHits.length - 1))))
                        {
                            if (Network.isServer)
                            {
                                Network.Instantiate(this.pen, (Vector3)RuntimeServices.GetProperty(hitInfo, "point"), this.rigidbody.rotation, 0);
                            }
                        }
                        this.penetrated = true;
                        if (RuntimeServices.ToBool(RuntimeServices.Invoke(RuntimeServices.GetProperty(RuntimeServices.GetProperty(hitInfo, "transform"), "root"), "GetComponent", new object[] { typeof(DamageHandler) })))
                        {
                            RuntimeServices.SetProperty(RuntimeServices.Invoke(RuntimeServices.GetProperty(RuntimeServices.GetProperty(hitInfo, "transform"), "root"), "GetComponent", new object[] { typeof(DamageHandler) }), "previousHitter", this.owner);
                        }
                        UnityRuntimeServices.Invoke(armorComponent, "SendMessage", new object[] { "PenetratingHit" }, typeof(MonoBehaviour));
                        if (RuntimeServices.ToBool(RuntimeServices.GetProperty(RuntimeServices.GetProperty(hitInfo, "collider"), "active")))
                        {
                            // The physics engine stops colliding the shell with this collider, so
                            // it passes through the armor it beat.
                            Physics.IgnoreCollision(((Collider)(RuntimeServices.Coerce(this.collider, typeof(Collider)))), ((Collider)(RuntimeServices.Coerce(RuntimeServices.GetProperty(hitInfo, "collider"), typeof(Collider)))));
                        }
                        // The collider is also registered in DontGoThroughThings' ignoreArray,
                        // alongside the physics ignore above.
                        UnityRuntimeServices.Invoke(RuntimeServices.GetProperty(this.GetComponent(typeof(DontGoThroughThings)), "ignoreArray"), "Add", new object[] { RuntimeServices.GetProperty(hitInfo, "collider") }, typeof(MonoBehaviour));
                        // Only armor stronger than penetrationAbility slows the shell: velocity is
                        // multiplied by penetrationAbility divided by the armor value. Weaker
                        // armor leaves the speed unchanged.
                        if (RuntimeServices.ToBool(RuntimeServices.InvokeBinaryOperator("op_GreaterThan", armorValue, this.penetrationAbility)))
                        {
                            this.rigidbody.velocity = (Vector3)RuntimeServices.InvokeBinaryOperator("op_Multiply", this.rigidbody.velocity, RuntimeServices.InvokeBinaryOperator("op_Division", this.penetrationAbility, armorValue));
                        }
                        if (RuntimeServices.ToBool(RuntimeServices.GetProperty(hitInfo, "rigidbody")))
                        {
                            MonoBehaviour.print("piip");
                            // The push follows the shell's current, possibly reduced, direction
                            // with fixed magnitude impactForceMagnitude and is applied at the hit
                            // point through the root's TankController.
                            Vector3 impactVelocity = this.rigidbody.velocity.normalized * this.impactForceMagnitude;
                            object impactPoint = RuntimeServices.GetProperty(hitInfo, "point");
                            UnityRuntimeServices.Invoke(RuntimeServices.Invoke(RuntimeServices.GetProperty(RuntimeServices.GetProperty(hitInfo, "transform"), "root"), "GetComponent", new object[] { typeof(TankController) }), "OnHit", new object[] { impactVelocity, impactPoint }, typeof(MonoBehaviour));
                        }
                    }
                    else
                    {
                        // Sparks appear only if this contact has not already been penetrated.
                        if (!(this.penetrated))
                        {
                            if (Network.isServer)
                            {
                                Network.Instantiate(this.sparks, (Vector3)RuntimeServices.GetProperty(hitInfo, "point"), this.rigidbody.rotation, 0);
                            }
                        }
                        // Stops raycasting on later steps until OnCollisionExit runs.
                        this.ricochet = true;
                        UnityRuntimeServices.Invoke(armorComponent, "SendMessage", new object[] { "GlancingHit" }, typeof(MonoBehaviour));
                        // A shell that penetrated earlier in this contact and is now stopped is
                        // destroyed; an unpenetrated one stays as a ricochet.
                        if (this.penetrated == penetrationIndicator)
                        {
                            UnityEngine.Object.Destroy(this.gameObject);
                        }
                        // Nothing behind a stopping plate is processed this step.
                        break;
                    }
                }
            }
        }
    }

    public virtual void OnCollisionEnter(Collision collision)
    {
        // Only a collider named exactly Terrain triggers the ground impact; every other collision
        // is left to FixedUpdate and the physics engine.
        if (RuntimeServices.EqualityOperator(RuntimeServices.GetProperty(collision.collider, "name"), "Terrain"))
        {
            if (Network.isServer)
            {
                Vector3 normal = collision.contacts[0].normal;
                // A helper vector not parallel to the normal is needed, because the cross product
                // of parallel vectors is zero. If (1,1,1) lines up with the normal, random vectors
                // are drawn until the angle is nonzero.
                Vector3 vectorOutOfSync = new Vector3(1, 1, 1);
                for (; Vector3.Angle(normal, vectorOutOfSync) == 0; )
                {
                    vectorOutOfSync = new Vector3((UnityEngine.Random.value * 100), (UnityEngine.Random.value * 100), (UnityEngine.Random.value * 100));
                }
                Vector3 perpendicular = Vector3.Cross(normal, vectorOutOfSync);
                perpendicular = perpendicular.normalized;
                Quaternion rotation = Quaternion.identity;
                // The effect faces along the contact normal, with the perpendicular as its up
                // axis.
                rotation.SetLookRotation(normal, perpendicular);
                // Only impacts faster than 30 units per second spawn the ground effect.
                if (this.rigidbody.velocity.magnitude > 30)
                {
                    Network.Instantiate(this.groundHitEffect, collision.contacts[0].point, rotation, 0);
                }
            }
            // Children are unparented first so they are not destroyed along with the shell.
            this.transform.DetachChildren();
            // This runs on every peer, not only the server.
            UnityEngine.Object.Destroy(this.gameObject);
        }
    }

    /// <summary>
    /// Leaving a contact resets the shell: DontGoThroughThings is reactivated and both flags clear,
    /// so the next FixedUpdate raycasts again.
    /// </summary>
    public virtual void OnCollisionExit()
    {
        RuntimeServices.SetProperty(this.GetComponent(typeof(DontGoThroughThings)), "activated", true);
        this.ricochet = false;
        this.penetrated = false;
    }

    /// <summary>
    /// Selection sort: copies the hits into a list, then repeatedly removes the nearest remaining
    /// one and appends it to the result. Example: distances 5, 2, 8 come out as 2, 5, 8. Equal
    /// distances keep their input order, because only a strictly smaller distance replaces the
    /// candidate. An empty input returns an empty array, and the cost grows with the square of the
    /// hit count.
    /// </summary>
    public virtual UnityScript.Lang.Array ArrangeHitsByDistance(RaycastHit[] rawHits)
    {
        UnityScript.Lang.Array hits = new UnityScript.Lang.Array();
        {
            RaycastHit[] tmp = rawHits;
            for (int i = 0; i < tmp.Length; i++)
            {
                RaycastHit rawHit = tmp[i];
                hits.Push(rawHit);
            }
        }
        UnityScript.Lang.Array tempHits;
        int count;
        tempHits = new UnityScript.Lang.Array();
        count = hits.length;
        for (; tempHits.length < count; )
        {
            RaycastHit currentClosestUnsortedHit;
            int indexOfCurrentClosestUnsortedHit;
            // Each pass starts from the first remaining hit; the inner loop swaps in any closer
            // one.
            currentClosestUnsortedHit = (RaycastHit)hits[0];
            indexOfCurrentClosestUnsortedHit = 0;
            {
                int j;
                for (j = 0; j < hits.length; j++)
                {
                    if (RuntimeServices.ToBool(RuntimeServices.InvokeBinaryOperator("op_LessThan", RuntimeServices.GetProperty(hits[j], "distance"), currentClosestUnsortedHit.distance)))
                    {
                        currentClosestUnsortedHit = (RaycastHit)hits[j];
                        indexOfCurrentClosestUnsortedHit = j;
                    }
                }
            }
            // Removing the chosen hit shrinks the list by one per pass, so the outer loop ends
            // after count passes.
            hits.RemoveAt(indexOfCurrentClosestUnsortedHit);
            tempHits.Add(currentClosestUnsortedHit);
        }
        return tempHits;
    }
}
