/*
 * Drives a networked tank in Unity. The instance whose owner is the local player reads its own
 * input, applies it locally and sends it to the server by RPC. The stored server* values feed
 * FixedUpdate, which sets wheel motor and brake torque on the two tracks, and Update, which
 * handles turret and barrel rotation, engine and track sound, fuel, firing, weapon switching and
 * repair. The server decides fire, weapon switch, repair, ammo and power-ups, and replays each one
 * by RPC on the other instances. Clients get the server's pose, velocities, turret and barrel
 * rotations and ammo through OnSerializeNetworkView into a newest-first buffer, which Update
 * interpolates slightly in the past or briefly extrapolates.
 */
using UnityEngine;

[System.Serializable]
public class TankController : MonoBehaviour {


    /// <summary>
    /// Turret child and its Barrel child, found in Awake. Update rotates them from mouse input, and
    /// on clients they are also overwritten from buffered network state.
    /// </summary>
    Transform tur;
    Transform bar;
    /// <summary>
    /// Root DamageHandler: it gates shooting, turret and track movement, and holds the fuel amount
    /// that Update drains.
    /// </summary>
    DamageHandler handler;
    GUIHandler gui;
    Transform leftTrack;
    Transform rightTrack;
    /// <summary>
    /// Flags read by Fire to modify shells and set by ActivatePowerUp.
    /// </summary>
    powerUps myPowerups;

    /// <summary>
    /// Cached in Start and used by FixedUpdate and Fire.
    /// </summary>
    Transform myTransform;
    Rigidbody myRigidbody;
    bool grounded = false;
    /// <summary>
    /// Multiplied by a per-track factor clamped to [-0.5, 0.5], so one wheel gets at most half of
    /// it, e.g. 50000 gives 25000 torque.
    /// </summary>
    public float engineForce = 50000;
    /// <summary>
    /// Base brake torque per wheel. FixedUpdate scales it down as throttle rises and adds a
    /// yaw-damping term.
    /// </summary>
    public float brakingForce = 20;
    /// <summary>
    /// Cap on local forward or backward speed. FixedUpdate also derives each wheel's rpm limit from
    /// it.
    /// </summary>
    public int maxSpeed = 10;

    //For clients
    float lastClientHInput = 0;
    /// <summary>
    /// The owner's last sent values. Update sends again only when an axis or fire differs from
    /// these, or when next weapon or repair is pressed.
    /// </summary>
    float lastClientVInput = 0;
    float lastClientMouseX = 0;
    float lastClientMouseY = 0;
    bool lastClientFireInput = false;
    bool lastClientNextWeaponInput = false;
    /// <summary>
    /// The input that actually drives the tank, written only by SendInput.
    /// </summary>
    float serverHInput = 0;
    float serverVInput = 0;
    float serverMouseX = 0;
    float serverMouseY = 0;
    bool serverFireInput = false;
    bool serverNextWeaponInput = false;
    bool serverRepairInput = false;

    /// <summary>
    /// Copied from NetworkOwner in OnSetOwner. Update reads local input only when owner is the
    /// local player and ownerStr equals owner.ToString().
    /// </summary>
    public NetworkPlayer owner;
    public string ownerStr;
    /// <summary>
    /// Anchor the scene camera is parented to in OnSetOwner. Its child Camera's field of view is
    /// toggled by zoom.
    /// </summary>
    public Transform camPos;
    Transform myCamera;
    bool zoomed = false;

    /// <summary>
    /// Last pose received from the network. The all-zero starting values make the first received
    /// state snap the transform instead of waiting for interpolation.
    /// </summary>
    Vector3 realPos = new Vector3(0, 0, 0);
    Quaternion realRot = new Quaternion(0, 0, 0, 0);
    Quaternion realTurRot = new Quaternion(0, 0, 0, 0);
    Quaternion realBarRot = new Quaternion(0, 0, 0, 0);
    /// <summary>
    /// Turret and barrel angular speeds. Each frame they keep (1 - drag) of their value, so with
    /// drag 0.2 an idle turret keeps 80% of its speed per frame and coasts to a stop.
    /// </summary>
    float turRotSpeed = 0;
    float barRotSpeed = 0;
    public float turDrag = 0.2f;
    public float barrelDrag = 0.2f;
    public float turretSpeedFactor = 20;
    public float barrelSpeedFactor = 20;
    /// <summary>
    /// Clients render this many seconds behind Network.time. They extrapolate past the newest state
    /// for at most m_ExtrapolationLimit seconds.
    /// </summary>
    public float m_InterpolationBackTime = 0.1f;
    public float m_ExtrapolationLimit = 0.5f;
    /// <summary>
    /// Newest state sits at index 0. m_TimestampCount counts the filled slots, up to the array
    /// length.
    /// </summary>
    public State[] m_BufferedState = new State[20];
    int m_TimestampCount;

    /// <summary>
    /// Cycled by weaponPointer. currentWeapon is the one fired, shown in the GUI, and whose ammo is
    /// synced.
    /// </summary>
    public Weapon[] weapons = new Weapon[1];
    int weaponPointer = 0;
    Weapon currentWeapon;
    public AudioClip engineSound;
    public float engineIdlePitch;
    public float engineMaxPitch;
    public float enginePitchChangeSpeed;
    public float engineVolume;
    /// <summary>
    /// Track pitch = minimum pitch + multiplier × highest wheel |rpm|, e.g. 1 + 0.1 × 50 = 6.
    /// </summary>
    public float trackPitchMultiplier = 0.1F;
    float leftTrackMinPitch;
    float rightTrackMinPitch;

    /// <summary>
    /// Physics steps still to apply recoil or impact force. Both counters are set to 7 and counted
    /// down in FixedUpdate.
    /// </summary>
    int shotFiredOnFrame = 0;
    public int impactForceFrames = 0;
    public Vector3 lastImpactForce;
    public Vector3 lastImpactPoint;

    public void Start()
    {

        // Start runs after Awake, so these caches are not available to Awake.
        myTransform = transform;
        myRigidbody = rigidbody;

    }
    public void Awake()
    {

        // Needs weapons[0] to exist. currentWeapon is set before gui is assigned so the GUI starts
        // on the first weapon.
        currentWeapon = weapons[weaponPointer];
        myPowerups = (powerUps)transform.root.GetComponent("powerUps");
        handler = (DamageHandler)transform.root.GetComponent("DamageHandler");
        tur = transform.Find("Turret");
        bar = tur.Find("Barrel");
        gui = (GUIHandler)transform.root.GetComponent("GUIHandler");
        gui.currentWeapon = currentWeapon;
        
        leftTrack = transform.Find("Track_Left");
        rightTrack = transform.Find("Track_Right");

        // The pitch each track clip starts with becomes its floor. Update adds the rpm-based
        // amount on top of it.
        leftTrackMinPitch = leftTrack.audio.pitch;
        rightTrackMinPitch = rightTrack.audio.pitch;

        // The engine loop starts at idle pitch. Update raises it toward engineMaxPitch while there
        // is drive input.
        audio.pitch = engineIdlePitch;
        audio.clip = engineSound;
        audio.loop = true;
        audio.Play();
    }


    public void OnSetOwner()
    {

        // Both values come from the NetworkOwner component, so it must be set before this is
        // called.
        owner = ((NetworkOwner)GetComponent(typeof(NetworkOwner))).owner;
        ownerStr = (string)((NetworkOwner)GetComponent(typeof(NetworkOwner))).ownerStr;

        // Only the owning player's instance takes over the scene object named "camera", moving it
        // to camPos and parenting it so it follows from then on, and mutes this tank's engine.
        if ((owner == Network.player) && (ownerStr != string.Empty))
        {
            Transform localCam = GameObject.Find("camera").transform;

            localCam.position = camPos.position;
            localCam.rotation = camPos.rotation;
            audio.volume = 0;
            localCam.parent = camPos;

        }
    }

    public void Update()
    {
        // A constant true, compared with the single-frame button presses below.
        bool tru = true;
        bool zoomInput = false;
        //******************** Client HAS Authority control ******************************

        if ((owner != null) && (owner == Network.player) && (ownerStr == owner.ToString()))
        {
            float HInput = Input.GetAxis("Horizontal");
            float VInput = Input.GetAxis("Vertical");
            float MouseX = Input.GetAxis("Mouse X");
            float MouseY = Input.GetAxis("Mouse Y");
            bool fireInput = Input.GetButton("Fire");
            bool nextWeaponInput = Input.GetButtonDown("Next Weapon");
            bool repairInput = Input.GetButtonDown("Repair");
            zoomInput = Input.GetButtonDown("Zoom");
            // GetButtonDown is true only on the press frame, so a next weapon or repair press
            // always triggers one send even when the axes are unchanged.
            if ((lastClientHInput != HInput) || (lastClientVInput != VInput) || (lastClientMouseX != MouseX) || (lastClientMouseY != MouseY) || (lastClientFireInput != fireInput) || (nextWeaponInput == tru) || (repairInput == tru))
            {

                // Applying locally first lets the host drive its own tank without an RPC and lets
                // a client's local effects react at once.
                SendInput(HInput, VInput, MouseX, MouseY, fireInput, nextWeaponInput, repairInput, new NetworkMessageInfo());


                // A client also forwards the same values to the server, whose copy is the one that
                // fires, switches weapons and repairs.
                if (Network.isClient)
                    networkView.RPC("SendInput", RPCMode.Server, HInput, VInput, MouseX, MouseY, fireInput, nextWeaponInput, repairInput);
                lastClientHInput = HInput;
                lastClientVInput = VInput;
                lastClientMouseX = MouseX;
                lastClientMouseY = MouseY;
                lastClientFireInput = fireInput;
                lastClientNextWeaponInput = nextWeaponInput;
            }

        }
        // Only the server fires, and only while fire is held, DamageHandler allows it, the
        // cooldown has passed and ammo remains. E.g. loadingTime 2 at time 10 blocks the next shot
        // until time 12. The RPC makes every other instance spawn its own shell.
        if (serverFireInput == true && handler.canShoot && Time.time > currentWeapon.nextShot && currentWeapon.ammo > 0 && Network.isServer)
        {
            currentWeapon.nextShot = Time.time + currentWeapon.loadingTime;
            Fire();
            networkView.RPC("Fire", RPCMode.Others);

        }
        // nextWeapon clears serverNextWeaponInput, so each press switches weapon once.
        if (serverNextWeaponInput == true && Network.isServer)
        {
            nextWeapon();
            networkView.RPC("nextWeapon", RPCMode.Others);

        }
        // Zoom is local to the owner, since zoomInput is only read in the owner branch. It toggles
        // the field of view between 30 and 70.
        if (zoomInput == true)
        {
            if (!zoomed)
            {
                ((Camera)camPos.GetComponentInChildren(typeof(Camera))).fieldOfView = 30;
                zoomed = true;
            }
            else
            {
                ((Camera)camPos.GetComponentInChildren(typeof(Camera))).fieldOfView = 70;
                zoomed = false;
            }
        }
        // Only the server starts a repair, then replays it on all other instances. StartRepair clears
        // serverRepairInput, so a repair request runs once per press.
        if (serverRepairInput == true && Network.isServer)
        {
            StartRepair();
            networkView.RPC("StartRepair", RPCMode.Others);
        }
        //******************** Other clients control ******************************

        if (serverVInput != 0 || serverHInput != 0)
        {
            audio.volume = engineVolume;
            if (audio.pitch < engineMaxPitch)
                audio.pitch += enginePitchChangeSpeed * Time.deltaTime;

        }
        else if (audio.pitch > engineIdlePitch) audio.pitch -= enginePitchChangeSpeed * Time.deltaTime;

        // The fastest wheel on each track sets that track's sound. Below 0.1 rpm the sound stops.
        float leftMaxRpm = 0;
        float rightMaxRpm = 0;
        foreach (WheelCollider wheel in leftTrack.GetComponentsInChildren(typeof(WheelCollider)))
        {
            if (Mathf.Abs(wheel.rpm) > leftMaxRpm)
                leftMaxRpm = Mathf.Abs(wheel.rpm);
        }
        foreach (WheelCollider wheel in rightTrack.GetComponentsInChildren(typeof(WheelCollider)))
        {
            if (Mathf.Abs(wheel.rpm) > rightMaxRpm)
                rightMaxRpm = Mathf.Abs(wheel.rpm);
        }
        if (leftMaxRpm > 0.1F)
        {
            if (leftTrack.audio.isPlaying == false)
                leftTrack.audio.Play();
            float pitch = trackPitchMultiplier * leftMaxRpm + this.leftTrackMinPitch;
            this.leftTrack.audio.pitch = pitch;
        }
        else
        {
            if (leftTrack.audio.isPlaying == true)
                leftTrack.audio.Stop();
        }
        if (rightMaxRpm > 0.1F)
        {
            if (rightTrack.audio.isPlaying == false)
                rightTrack.audio.Play();
            float pitch = trackPitchMultiplier * rightMaxRpm + this.rightTrackMinPitch;
            this.rightTrack.audio.pitch = pitch;
        }
        else
        {
            if (rightTrack.audio.isPlaying == true)
                rightTrack.audio.Stop();
        }
        //Movement and mouse look
        
        if (serverMouseX != 0 && handler.turretMobile == true) turRotSpeed += serverMouseX;
        turRotSpeed = turRotSpeed - (turRotSpeed * turDrag);

        tur.Rotate(Vector3.up, turRotSpeed * turretSpeedFactor * Time.deltaTime);

        // Mouse Y is subtracted, so moving the mouse up gives a negative barrel rotation step.
        if (serverMouseY != 0) barRotSpeed -= serverMouseY;
        barRotSpeed = barRotSpeed - (barrelDrag * barRotSpeed);
        bar.Rotate(Vector3.right * barRotSpeed * Time.deltaTime * barrelSpeedFactor);

        // localEulerAngles.x runs 0..360. If this frame's step leaves the band x ≤ 10 or x ≥ 315
        // (i.e. -45..10 degrees), the same step is rotated back.
        if (bar.localEulerAngles.x > 10 && bar.localEulerAngles.x < 315)
            bar.Rotate(Vector3.right * (barRotSpeed * -1) * Time.deltaTime * barrelSpeedFactor);

        // The condition reduces to any nonzero drive input. Fuel only drains while above zero, so
        // it can end one step below zero.
        if (serverVInput != 0 || (serverVInput == 0 && serverHInput != 0) || (serverHInput != 0) )

                if (handler.fuelAmount > 0)
                    handler.fuelAmount -= handler.fuelConsumption * Time.deltaTime;

        //For clients, interpolate tank objects with buffered server state
        if (Network.isClient)
        {
            // Render target time, e.g. Network.time 5.00 with back time 0.1 gives 4.90.
            float interpolationTime = (float)(Network.time - m_InterpolationBackTime);

            // If the newest state is later than the target, two buffered states bracket it.
            // Otherwise the code extrapolates from the newest one.
            if (m_BufferedState[0].timestamp > interpolationTime)
            {
                // Scans from newest to oldest for the first state at or before the target, falling
                // back to the oldest filled slot.
                for (int i = 0; i < m_TimestampCount; i++)
                {
                    if (m_BufferedState[i].timestamp <= interpolationTime || i == m_TimestampCount - 1)
                    {
                        // bufState is the newer neighbour and middleState the older one. When i is
                        // 0 both are the same state, length is 0 and fraction stays 0.
                        State bufState = m_BufferedState[Mathf.Max(i - 1, 0)];
                        State middleState = m_BufferedState[i];
                        float length = bufState.timestamp - middleState.timestamp;

                        float fraction = 0.0f;
                        if (length > 0.0001f)
                            fraction = (float)(interpolationTime - middleState.timestamp) / length;

                        // Lerp and Slerp clamp the fraction to 0..1, so a target older than every
                        // buffered state shows the oldest state.
                        transform.localPosition = Vector3.Lerp(middleState.pos, bufState.pos, fraction);
                        transform.localRotation = Quaternion.Slerp(middleState.rot, bufState.rot, fraction);
                        rigidbody.velocity = Vector3.Lerp(middleState.velocity, bufState.velocity, fraction);
                        rigidbody.angularVelocity = Vector3.Lerp(middleState.angularVelocity, bufState.angularVelocity, fraction);
                        tur.rotation = Quaternion.Slerp(middleState.turRot, bufState.turRot, fraction);
                        bar.rotation = Quaternion.Slerp(middleState.barRot, bufState.barRot, fraction);
                        break;
                    }
                }
            }
            else
            {
                // Past the limit nothing is written, so the tank holds its last pose until new
                // state arrives.
                State latest = m_BufferedState[0];
                float extrapolationLength = (float)(interpolationTime - latest.timestamp);
                if (extrapolationLength < m_ExtrapolationLimit)
                {
                    // Angular velocity is in radians per second. E.g. 1 rad/s for 0.1 s rotates
                    // about 5.7 degrees about its axis.
                    float axisLength = extrapolationLength * latest.angularVelocity.magnitude * Mathf.Rad2Deg;
                    Quaternion angularRotation = Quaternion.AngleAxis(axisLength, latest.angularVelocity);

                    transform.position = latest.pos + latest.velocity * extrapolationLength;
                    transform.rotation = angularRotation * latest.rot;
                    rigidbody.velocity = latest.velocity;
                    rigidbody.angularVelocity = latest.angularVelocity;
                }
            }
        }
    }
    public void FixedUpdate()
    {
        // Turns the server input into per-track torque and brakes, caps speed, and applies pending
        // recoil and impact forces.
        float thisLeft = 0;
        float thisRight = 0;
		float frontLeftBrake = brakingForce;
		float frontRightBrake = brakingForce;

        float leftAddition = serverVInput * 0.5f;
        float rightAddition = serverVInput * 0.5f;

        // Steering adds to the left track and subtracts from the right. V=1,H=0 gives 0.5/0.5;
        // V=1,H=1 gives 0.5 (clamped from 1) / 0, a pivot on the right track; V=0,H=1 gives
        // 0.5/-0.5, a spin in place.
        leftAddition += 0.5F * serverHInput;
        rightAddition -= 0.5F * serverHInput;

        if (leftAddition > 0.5F) leftAddition = 0.5F;
        if (leftAddition < 0.5F * -1) leftAddition = 0.5F * -1;
        if (rightAddition > 0.5F) rightAddition = 0.5F;
        if (rightAddition < 0.5F * -1) rightAddition = 0.5F * -1;
        // Damage can disable one track or the whole drive, which zeroes the matching factor.
        if (handler.leftTrackMobile == false)   leftAddition = 0;
        if (handler.rightTrackMobile == false) rightAddition = 0;
        if (handler.mobile == false)
        {
            leftAddition = 0;
            rightAddition = 0;
        }
        thisLeft = (leftAddition * engineForce);
       		thisRight = (rightAddition * engineForce);
		// Brakes ease off with throttle: a factor of 0.5 halves the brake torque, and 0 leaves it
		// full.
		frontLeftBrake *= (1.0f - Mathf.Abs(leftAddition));
		frontRightBrake *= (1.0f - Mathf.Abs(rightAddition));

		if(serverHInput == 0) 
		{
			// Without steering input, the yaw rate adds brake on one side and removes it from the
			// other, with opposite signs.
			frontLeftBrake += myRigidbody.angularVelocity.y * brakingForce;
			frontRightBrake += myRigidbody.angularVelocity.y * -1 * brakingForce;
            
		}
		// Local forward speed. A track pushing further in a direction already past maxSpeed loses
		// its torque, and that torque, scaled by H, is moved to the other track.
		float localVelZ = myTransform.InverseTransformDirection(myRigidbody.velocity).z;
		if ((thisLeft > 0 && localVelZ > maxSpeed) || (thisLeft < 0 && localVelZ < maxSpeed * -1))
        {
			thisRight -= serverHInput * thisLeft;
			thisLeft = 0;
		}
		if ((thisRight > 0 && localVelZ > maxSpeed) || (thisRight < 0 && localVelZ < maxSpeed * -1))
        {
			thisLeft += serverHInput * thisRight;
			thisRight = 0;
		}
        bool moving = false;
        bool leftGrounded = false;
        bool rightGrounded = false;
        foreach (WheelCollider wheel in leftTrack.GetComponentsInChildren(typeof(WheelCollider)))
        {
            // Rpm at which the wheel rim moves at 2 × maxSpeed. E.g. maxSpeed 10 and radius 0.5
            // give 20 / 3.14 ≈ 6.37 rev/s ≈ 382 rpm.
            float netSpeed = ( (2 * maxSpeed) / ( (2 * Mathf.PI ) * wheel.radius) ) * 60; 	//net speed of the wheel in revolution per time

            // Torque is cut only when the wheel already spins past the limit in the direction
            // being driven. Driving against the spin is always allowed.
            if ((wheel.rpm < netSpeed || thisLeft < 0) && (wheel.rpm > (netSpeed * -1) || thisLeft > 0))
                    {	
                        wheel.motorTorque = thisLeft;
                    }
                    else
                    {
                        wheel.motorTorque = 0;
                    }


            // Brake torque is only written while the wheel turns, so a stopped wheel keeps its
            // previous brake value.
            if (Mathf.Abs(wheel.rpm) > 0.1f)
            {
				moving = true;
				wheel.brakeTorque = frontLeftBrake;
			}
			
			if (wheel.isGrounded)
				leftGrounded = true;
        }

        foreach (WheelCollider wheel in rightTrack.GetComponentsInChildren(typeof(WheelCollider)))
        {
            float netSpeed = ((2 * maxSpeed) / ((2 * Mathf.PI) * wheel.radius)) * 60; 	//net speed of the wheel in revolution per time

            if ((wheel.rpm < netSpeed || thisRight < 0) && (wheel.rpm > (netSpeed * -1) || thisRight > 0))
                {
                    wheel.motorTorque = thisRight;
                }
                else
                {
                    wheel.motorTorque = 0;
                }



            if (Mathf.Abs(wheel.rpm) > 0.1f)
            {
                moving = true;
                wheel.brakeTorque = frontRightBrake;
            }
            

            if (wheel.isGrounded)
                rightGrounded = true;
        }

        // The body sleeps only when both tracks touch ground, no wheel turns and there is no drive
        // input.
        if (leftGrounded == true)
        {
            if(rightGrounded == true
                && moving == false
                && serverVInput == 0
                && serverHInput == 0
              )
            myRigidbody.Sleep();
        }
        // Each step wakes the body, which may have been put to sleep above, and pushes it backward
        // along the hardpoint at the recoil strength.
        if (shotFiredOnFrame > 0)
        {
            myRigidbody.WakeUp();
            myRigidbody.AddForceAtPosition(-currentWeapon.hardpoint.forward * currentWeapon.recoil, currentWeapon.hardpoint.position);
            shotFiredOnFrame--;
        }
        if (impactForceFrames > 0)
        {
            myRigidbody.WakeUp();
            myRigidbody.AddForceAtPosition(lastImpactForce, lastImpactPoint);
            impactForceFrames--;
        }
    }
    /// <summary>
    /// The stored force is applied at the impact point on each of the next 7 physics steps.
    /// </summary>
    public void OnHit(Vector3 impactForce, Vector3 impactPoint)
    {
        impactForceFrames = 7;
        lastImpactForce = impactForce;
        lastImpactPoint = impactPoint;
    }
    //This function is synced to all instances of the tank
    //with only the server actually calling it.
    [RPC]
    public void Fire()
    {
        // Clients check their own ammo count, which OnSerializeNetworkView keeps in step with the
        // server.
        if (currentWeapon.ammo > 0)
        {
            var barreldir = bar.TransformDirection(Vector3.forward);
            // The shell spawns with the hardpoint's pose but is launched along the barrel's
            // forward direction.
            GameObject shell = ((Transform)Instantiate(currentWeapon.bullet, currentWeapon.hardpoint.position, currentWeapon.hardpoint.rotation)).gameObject;

            if (myPowerups.armorPiercing == true)
                ((bullet)shell.GetComponent("bullet")).penetrationAbility = ((bullet)shell.GetComponent("bullet")).penetrationAbility + 20;
            if (myPowerups.highImpact == true)
                ((bullet)shell.GetComponent("bullet")).impactForceMagnitude = 100000;

            // Keeps the new shell from colliding with its own barrel.
            Physics.IgnoreCollision(shell.collider, bar.collider);
            shell.rigidbody.velocity = barreldir * currentWeapon.muzzleVelocity;
            ((bullet)shell.GetComponent(typeof(bullet))).owner = owner;
            currentWeapon.ammo--;


            //Instantiate the shell emitter. Make sure it is facing the proper direction.
            var mukkeli = (Transform)Instantiate(currentWeapon.fireEffect, currentWeapon.hardpoint.position, currentWeapon.hardpoint.rotation);

            //Tank speed is added to the emitter's forward velocity.

            var currVelFromInverseTransform = myTransform.InverseTransformDirection(myRigidbody.velocity);
            ParticleEmitter emitter = (ParticleEmitter)mukkeli.GetComponent(typeof(ParticleEmitter));
            // The speed magnitude is added, so reversing also increases the forward particle
            // speed.
            var temp = emitter.localVelocity.z + currVelFromInverseTransform .magnitude;
            Vector3 emitterVelocity = emitter.localVelocity;
            emitterVelocity.z = temp;
            emitter.localVelocity = emitterVelocity;
            //Apply the recoil over the next physics frames.
            shotFiredOnFrame = 7;

            //Play a sound effect
            bar.audio.PlayOneShot(currentWeapon.sound);


        }

    }
    /// <summary>
    /// Wraps around: with three weapons the pointer goes 0, 1, 2, 0.
    /// </summary>
    [RPC]
    public void nextWeapon()
    {
        if (weaponPointer < weapons.Length - 1)
            weaponPointer = weaponPointer + 1;
        else
            weaponPointer = 0;
        currentWeapon = weapons[weaponPointer];
        gui.currentWeapon = currentWeapon;

        // Clearing the flag ends the server's per-frame switch, so one press gives one switch.
        serverNextWeaponInput = false;
    }
    /// <summary>
    /// Latest input wins. Instances other than the server accept any caller.
    /// </summary>
    [RPC]
    public void SendInput(float HInput, float VInput, float MouseX, float MouseY, bool fireInput, bool nextWeaponInput, bool repairInput, NetworkMessageInfo info)
    {
        
        // The server takes input only from the tank's owner. A local call passes a blank info, whose sender
        // is player 0, the server.
        if (Network.isServer && info.sender != owner)
            return;
        serverHInput = HInput;
        serverVInput = VInput;
        serverMouseX = MouseX;
        serverMouseY = MouseY;
        serverFireInput = fireInput;
        serverNextWeaponInput = nextWeaponInput;
        serverRepairInput = repairInput;
    }
    [RPC]
    public void StartRepair()
    {
        // Repair itself is done by DamageHandler. Clearing the flag keeps the server from
        // restarting it every frame.
        handler.StartRepair();
        serverRepairInput = false;
    }
    /// <summary>
    /// On the owning instance, unparents the scene camera that OnSetOwner attached under camPos,
    /// when it is found there.
    /// </summary>
    [RPC]
    public void DetachCamera()
    {
        if (owner == Network.player)
        {
            Transform cam = camPos.Find("camera");
            if (cam)
                cam.transform.parent = null;
        }
    }

    //**** addition of ammo and powerups
    //Server only
    public void OnGotAmmo( int amount ){
        // Applies on the server, then replays on the other instances. The serialized ammo also
        // overwrites client counts.
        AddAmmo( amount );
        networkView.RPC("AddAmmo", RPCMode.Others, amount);
    }
	//All
    [RPC]
	public void AddAmmo( int amount )
    {
        // Ammo goes only to the weapon selected at pickup time.
        currentWeapon.ammo = currentWeapon.ammo + amount;
    }
	//Server only
    public void OnGotPowerup( string powerUpType )
    {
	    // Same server-then-replicate pattern as ammo pickups.
	    ActivatePowerUp( powerUpType );	
        networkView.RPC("ActivatePowerUp",RPCMode.Others, powerUpType );
    }
	//All
    [RPC]
	public void ActivatePowerUp( string powerUpType )
    {
	    // Unknown names are ignored. The engine and extra armor cases apply once per tank, while
	    // the other two only set flags that Fire reads. E.g. engine raises maxSpeed from 10 to 17.
	    switch( powerUpType )
        {  
	    case "armorpiercing":
		    myPowerups.armorPiercing = true;
		    break;
	    case "highimpact":
		    myPowerups.highImpact = true;
		    break;
	    case "engine":
		    if ( myPowerups.improvedEngine == false ){
			    myPowerups.improvedEngine = true;
			    maxSpeed = maxSpeed + 7;
			    engineMaxPitch += 0.2F;
		    }
		    break;
	    case "extraarmor":
		    if ( myPowerups.extraArmor == false ){
			    myPowerups.extraArmor = true;
			    // Each armor component under this tank gets +10.
			    foreach( armor armorBlock in transform.GetComponentsInChildren( typeof( armor ) ) )
				    armorBlock.armor = armorBlock.armor + 10;
		    }
		    break;	    
	    }
    }
    
    /// <summary>
    /// The reader must call Serialize in the same order as the writer: position, rotation,
    /// velocity, angular velocity, turret, barrel, ammo.
    /// </summary>
    public void OnSerializeNetworkView(BitStream stream, NetworkMessageInfo info)
    {
		if (stream.isWriting)
        {

			Vector3 myPos = transform.position;
            Quaternion myRot = transform.rotation;
			Vector3 velocity = rigidbody.velocity;
			Vector3 angularVelocity = rigidbody.angularVelocity;

			Quaternion turretRot = tur.rotation;
			Quaternion barrelRot = bar.rotation;
            int myAmmo = currentWeapon.ammo; 

			stream.Serialize(ref myPos);
			stream.Serialize(ref myRot);
			stream.Serialize(ref velocity);
			stream.Serialize(ref angularVelocity);
            stream.Serialize(ref turretRot);
            stream.Serialize(ref barrelRot);
            stream.Serialize(ref myAmmo);
		}
        else
        {
			Vector3 mypos = Vector3.zero, netVelocity = Vector3.zero, netAngularVelocity = Vector3.zero;
            Quaternion netRot = new Quaternion(0, 0, 0, 0), netTurRot = new Quaternion(0, 0, 0, 0), netBarRot = new Quaternion(0, 0, 0, 0);
            int ammo = 0;

			stream.Serialize(ref mypos);
            stream.Serialize(ref netRot);
			stream.Serialize(ref netVelocity);
            stream.Serialize(ref netAngularVelocity);
            stream.Serialize(ref netTurRot);
            stream.Serialize(ref netBarRot);
            stream.Serialize(ref ammo);
            currentWeapon.ammo = ammo;
            
            // Shifts every state one slot older, dropping the oldest.
            for (int i = m_BufferedState.Length - 1; i >= 1; i--)
            {
                m_BufferedState[i] = m_BufferedState[i - 1];
            }

            State state = new State();
            state.timestamp = (float)info.timestamp;
            state.pos = mypos;
            state.velocity = netVelocity;
            state.rot = netRot;
            state.turRot = netTurRot;
            state.barRot = netBarRot;
            state.angularVelocity = netAngularVelocity;
            m_BufferedState[0] = state;

            // E.g. after 25 updates the count stays at 20.
            m_TimestampCount = Mathf.Min(m_TimestampCount + 1, m_BufferedState.Length);

            // Out-of-order arrival is only logged. The state is kept in the buffer.
            for (int i = 0; i < m_TimestampCount - 1; i++)
            {
                if (m_BufferedState[i].timestamp < m_BufferedState[i + 1].timestamp)
                    Debug.Log("State inconsistent");
            }
            
            // Until a first nonzero pose has arrived, the received state is applied directly.
            if(realPos == Vector3.zero || realRot == new Quaternion(0, 0, 0, 0))
            {
                    transform.position = mypos;
                    transform.rotation = netRot;
                    tur.rotation = netTurRot;
                    bar.rotation = netBarRot;
            }
			// Stores the received pose as the last known network pose.
			realPos = mypos;
			realRot = netRot;
			realTurRot = netTurRot;
            realBarRot = netBarRot;
		}
    }
    public void Main()
    {
        // Builds a RequireComponent attribute object naming DamageHandler.
        new RequireComponent(typeof(DamageHandler));
    }

}
