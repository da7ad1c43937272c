// Stand-in for Unity's physics (Unity is not served here), plain: boxes only, no gravity. Bodies integrate forces;
// overlapping boxes send OnCollisionEnter/Exit and stop moving into each other; wheels drive their bodies; rays
// hit boxes.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Rigidbody : Component
    {
        public float mass = 1;
        public float drag;
        public float angularDrag = 0.05f;
        Vector3 linear, angular, force, torque;
        internal bool sleeping;

        // Setting a velocity wakes the body.
        public Vector3 velocity
        {
            get { return linear; }
            set
            {
                linear = value;
                sleeping = false;
            }
        }

        public Vector3 angularVelocity
        {
            get { return angular; }
            set
            {
                angular = value;
                sleeping = false;
            }
        }

        public Vector3 position
        {
            get { return transform.position; }
            set { transform.position = value; }
        }

        public Quaternion rotation
        {
            get { return transform.rotation; }
            set { transform.rotation = value; }
        }

        // A sleeping body neither moves nor collides until it is woken or pushed.
        public void Sleep()
        {
            sleeping = true;
            linear = angular = force = torque = Vector3.zero;
        }

        public void WakeUp() { sleeping = false; }

        public void AddForceAtPosition(Vector3 force, Vector3 position)
        {
            sleeping = false;
            this.force += force;
            torque += Vector3.Cross(position - this.position, force);
        }

        internal void Push(Vector3 impulse)
        {
            sleeping = false;
            linear += impulse / mass;
        }

        // One step: forces, drag, then motion; the moment of inertia is that of its boxes' bounds about y.
        internal void Integrate(float dt, IEnumerable<Bounds> boxes)
        {
            if (!sleeping)
            {
                Vector3 size = boxes.Aggregate(new Bounds(position, Vector3.zero), Encapsulate).size;
                // Unity builds a full inertia tensor from the colliders' shapes. Here one scalar
                // serves every axis, taken from the x and z size of the combined bounds and never
                // under the mass: a 2 by 4 box of mass 3 gives 3 * max(1, 20 / 12) = 5.
                float inertia = mass * Math.Max(1, (size.x * size.x + size.z * size.z) / 12);
                // No gravity is added, unlike Unity, where a body falls by default.
                linear = (linear + force * (dt / mass)) * Math.Max(0, 1 - drag * dt);
                angular = (angular + torque * (dt / inertia)) * Math.Max(0, 1 - angularDrag * dt);
                position += linear * dt;
                rotation = (Quaternion.AngleAxis(angular.magnitude * dt * Mathf.Rad2Deg, angular) * rotation).Normalized();
            }
            force = torque = Vector3.zero;
        }

        static Bounds Encapsulate(Bounds a, Bounds b)
        {
            Vector3 min = new Vector3(Math.Min(a.min.x, b.min.x), Math.Min(a.min.y, b.min.y), Math.Min(a.min.z, b.min.z));
            Vector3 max = new Vector3(Math.Max(a.max.x, b.max.x), Math.Max(a.max.y, b.max.y), Math.Max(a.max.z, b.max.z));
            return new Bounds((min + max) / 2, max - min);
        }
    }

    public class Collider : Component
    {
        // The body on its object or the nearest parent.
        public Rigidbody attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                    if (t.rigidbody) return t.rigidbody;
                return null;
            }
        }

        /// <summary>
        /// Any collider but a box reports an empty box at its position here, whereas Unity reports
        /// the collider's world bounds.
        /// </summary>
        public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        // Its world box, aligned to the axes.
        public override Bounds bounds
        {
            get
            {
                Quaternion r = transform.rotation;
                Vector3 half = size / 2, extents = Vector3.zero;
                foreach (Vector3 axis in new[] { Vector3.right * half.x, Vector3.up * half.y, Vector3.forward * half.z })
                {
                    Vector3 a = r * axis;
                    extents += new Vector3(Math.Abs(a.x), Math.Abs(a.y), Math.Abs(a.z));
                }
                return new Bounds(transform.TransformPoint(center), extents * 2);
            }
        }

        // The distance along the ray to this box and the face's normal; a ray that starts inside does not hit.
        internal bool Hit(Vector3 origin, Vector3 direction, out float distance, out Vector3 normal)
        {
            Quaternion inverse = Quaternion.Inverse(transform.rotation);
            Vector3 o = inverse * (origin - transform.TransformPoint(center)), d = inverse * direction;
            float[] from = { o.x, o.y, o.z }, along = { d.x, d.y, d.z }, half = { size.x / 2, size.y / 2, size.z / 2 };
            float near = float.NegativeInfinity, far = float.PositiveInfinity;
            int face = -1;
            distance = 0;
            normal = Vector3.zero;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(along[i]) < 1e-8f)
                {
                    if (Math.Abs(from[i]) > half[i]) return false;
                    continue;
                }
                float t1 = (-half[i] - from[i]) / along[i], t2 = (half[i] - from[i]) / along[i];
                if (Math.Min(t1, t2) > near)
                {
                    near = Math.Min(t1, t2);
                    face = i;
                }
                far = Math.Min(far, Math.Max(t1, t2));
            }
            if (face < 0 || near > far || near < 0) return false;
            float[] n = new float[3];
            n[face] = along[face] > 0 ? -1 : 1;
            normal = transform.rotation * new Vector3(n[0], n[1], n[2]);
            distance = near;
            return true;
        }
    }

    public class WheelCollider : Collider
    {
        public float radius = 0.5f;
        public float motorTorque;
        public float brakeTorque;

        public float rpm { get; internal set; }
        public bool isGrounded { get; internal set; }
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public Vector3 normal;
        public float distance;

        public Collider collider { get; internal set; }
        // The body's transform, else the collider's.
        public Transform transform { get { return rigidbody ? rigidbody.transform : collider?.transform; } }
        public Rigidbody rigidbody { get { return collider != null ? collider.attachedRigidbody : null; } }
    }

    public struct ContactPoint
    {
        public Vector3 point;
        public Vector3 normal;
    }

    public class Collision
    {
        public Collider collider;
        public ContactPoint[] contacts;

        // The other's body's transform, else its collider's.
        public Transform transform
        {
            get { return collider.attachedRigidbody ? collider.attachedRigidbody.transform : collider.transform; }
        }
    }

    public static class Physics
    {
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo)
        {
            // The mask -1 lets rays hit layer 2 too, whereas Unity's default mask,
            // Physics.DefaultRaycastLayers, leaves that Ignore Raycast layer out.
            RaycastHit[] hits = RaycastAll(origin, direction, float.PositiveInfinity, -1);
            hitInfo = hits.OrderBy(h => h.distance).FirstOrDefault();
            return hits.Length > 0;
        }

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float distance)
        {
            return RaycastAll(origin, direction, distance, -1);
        }

        // The active boxes in the layer mask along the ray, in no set order.
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float distance, int layerMask)
        {
            // Only box colliders are tested, whereas Unity's rays also hit spheres, capsules,
            // meshes and other shapes.
            return Cast(Boxes(Game.Current), origin, direction, distance, layerMask);
        }

        static RaycastHit[] Cast(IEnumerable<BoxCollider> boxes, Vector3 origin, Vector3 direction, float distance, int layerMask)
        {
            Vector3 d = direction.normalized;
            List<RaycastHit> hits = new List<RaycastHit>();
            if (d == Vector3.zero) return hits.ToArray();
            foreach (BoxCollider box in boxes)
                if ((layerMask & (1 << box.gameObject.layer)) != 0 && box.Hit(origin, d, out float at, out Vector3 normal) && at <= distance)
                    hits.Add(new RaycastHit { collider = box, point = origin + d * at, normal = normal, distance = at });
            return hits.ToArray();
        }

        // Takes the pair out of contacts, not out of rays.
        public static void IgnoreCollision(Collider collider1, Collider collider2)
        {
            Game.Current.physics.ignored.Add((collider1, collider2));
            Game.Current.physics.ignored.Add((collider2, collider1));
        }

        static IEnumerable<BoxCollider> Boxes(Game game)
        {
            return game.objects.Where(go => go.Live).SelectMany(go => go.components).OfType<BoxCollider>();
        }

        // A copy's contacts, kept from step to step, between bodies (or lone boxes).
        internal class World
        {
            internal readonly HashSet<(Collider, Collider)> ignored = new HashSet<(Collider, Collider)>();
            Dictionary<(Object, Object), Contact> touching = new Dictionary<(Object, Object), Contact>();

            class Contact
            {
                public BoxCollider a, b;
                public Vector3 point, normal;
            }

            static Object Entity(Collider c) { return (Object)c.attachedRigidbody ?? c; }
            static bool Awake(Object entity) { return entity is Rigidbody body && !body.sleeping; }

            internal void Step(Game game)
            {
                List<Component> live = game.objects.Where(go => go.Live).SelectMany(go => go.components).ToList();
                List<BoxCollider> boxes = live.OfType<BoxCollider>().ToList();
                Bounds[] bounds = boxes.Select(box => box.bounds).ToArray();
                Object[] entities = boxes.Select(Entity).ToArray();
                Dictionary<(Object, Object), Contact> now = new Dictionary<(Object, Object), Contact>();
                for (int i = 0; i < boxes.Count; i++)
                    for (int j = i + 1; j < boxes.Count; j++)
                    {
                        BoxCollider a = boxes[i], b = boxes[j];
                        Object ea = entities[i], eb = entities[j];
                        if (ReferenceEquals(ea, eb) || (!Awake(ea) && !Awake(eb)) || ignored.Contains((a, b))) continue;
                        var key = (ea, eb);
                        if (now.ContainsKey(key) || now.ContainsKey((eb, ea))) continue;
                        Contact contact = Overlap(a, bounds[i], b, bounds[j]);
                        if (contact != null) now[key] = contact;
                    }
                foreach (var pair in touching)
                    if (!Awake(pair.Key.Item1) && !Awake(pair.Key.Item2) && pair.Value.a && pair.Value.b && !now.ContainsKey((pair.Key.Item2, pair.Key.Item1)))
                        now[pair.Key] = pair.Value;
                Dictionary<(Object, Object), Contact> before = touching;
                touching = now;
                // Pairs still in contact get no OnCollisionStay, which Unity sends every physics
                // step.
                foreach (var pair in now)
                {
                    Respond(pair.Value);
                    if (!before.ContainsKey(pair.Key) && !before.ContainsKey((pair.Key.Item2, pair.Key.Item1)))
                        Notify(pair.Value, "OnCollisionEnter");
                }
                foreach (var pair in before)
                    if (!now.ContainsKey(pair.Key) && !now.ContainsKey((pair.Key.Item2, pair.Key.Item1)) && pair.Value.a && pair.Value.b)
                        Notify(pair.Value, "OnCollisionExit");
                List<Rigidbody> bodies = live.OfType<Rigidbody>().ToList();
                List<WheelCollider> wheels = live.OfType<WheelCollider>().ToList();
                Drive(wheels, boxes);
                ILookup<Object, Bounds> boundsOf = Enumerable.Range(0, boxes.Count).ToLookup(i => entities[i], i => bounds[i]);
                foreach (Rigidbody body in bodies)
                    body.Integrate(Game.FrameTime, boundsOf[body]);
                foreach (WheelCollider wheel in wheels.Where(w => w.attachedRigidbody))
                    wheel.rpm = Speed(wheel, wheel.attachedRigidbody) / (2 * Mathf.PI * wheel.radius) * 60;
            }

            // The body's speed along its forward at the wheel.
            static float Speed(WheelCollider wheel, Rigidbody body)
            {
                Vector3 centre = wheel.transform.position;
                return Vector3.Dot(body.velocity + Vector3.Cross(body.angularVelocity, centre - body.position), body.transform.forward);
            }

            // Two world boxes that overlap: the point in the middle of the overlap, the normal from b to a.
            static Contact Overlap(BoxCollider a, Bounds p, BoxCollider b, Bounds q)
            {
                // Compares world axis-aligned bounds, so rotated boxes touch wherever their
                // bounding boxes meet, whereas Unity tests the boxes' true shapes.
                Vector3 gap = p.center - q.center, reach = p.extents + q.extents;
                float[] depth = { reach.x - Math.Abs(gap.x), reach.y - Math.Abs(gap.y), reach.z - Math.Abs(gap.z) };
                if (depth.Min() <= 1e-4f) return null;
                int axis = System.Array.IndexOf(depth, depth.Min());
                float[] n = new float[3];
                n[axis] = new[] { gap.x, gap.y, gap.z }[axis] >= 0 ? 1 : -1;
                Vector3 min = new Vector3(Math.Max(p.min.x, q.min.x), Math.Max(p.min.y, q.min.y), Math.Max(p.min.z, q.min.z));
                Vector3 max = new Vector3(Math.Min(p.max.x, q.max.x), Math.Min(p.max.y, q.max.y), Math.Min(p.max.z, q.max.z));
                return new Contact { a = a, b = b, point = (min + max) / 2, normal = new Vector3(n[0], n[1], n[2]) };
            }

            // Bodies that move into each other stop doing so, the lighter giving way the more.
            static void Respond(Contact contact)
            {
                Rigidbody ra = contact.a.attachedRigidbody, rb = contact.b.attachedRigidbody;
                float inverseA = ra ? 1 / ra.mass : 0, inverseB = rb ? 1 / rb.mass : 0;
                Vector3 relative = (ra ? ra.velocity : Vector3.zero) - (rb ? rb.velocity : Vector3.zero);
                float closing = Vector3.Dot(relative, contact.normal);
                if (closing >= 0 || inverseA + inverseB == 0) return;
                // Cancels only the closing speed along the normal, with no bounce, no friction and
                // no separation of boxes that already overlap, unlike Unity's solver.
                Vector3 impulse = contact.normal * (-closing / (inverseA + inverseB));
                if (ra) ra.Push(impulse);
                if (rb) rb.Push(-impulse);
            }

            // To the scripts of both boxes' objects and of their bodies' objects.
            static void Notify(Contact contact, string message)
            {
                Tell(contact.a, contact.b, contact.point, contact.normal, message);
                Tell(contact.b, contact.a, contact.point, -contact.normal, message);
            }

            static void Tell(BoxCollider self, BoxCollider other, Vector3 point, Vector3 normal, string message)
            {
                Collision collision = new Collision { collider = other, contacts = new[] { new ContactPoint { point = point, normal = normal } } };
                List<GameObject> receivers = new List<GameObject> { self.gameObject };
                Rigidbody body = self.attachedRigidbody;
                if (body && body.gameObject != self.gameObject) receivers.Add(body.gameObject);
                Messages.Send(receivers, message, collision, true, SendMessageOptions.DontRequireReceiver);
            }

            // A wheel is grounded while another body's box lies within its radius below its centre. A grounded
            // wheel pushes its body along the body's forward and brakes it; the body then keeps to its forward
            // and its turn about its up axis. A wheel's rpm follows its body's speed at the end of the step.
            static void Drive(List<WheelCollider> wheels, List<BoxCollider> boxes)
            {
                HashSet<Rigidbody> grounded = new HashSet<Rigidbody>();
                Dictionary<Rigidbody, int> wheelsOf = wheels.Where(w => w.attachedRigidbody).GroupBy(w => w.attachedRigidbody).ToDictionary(g => g.Key, g => g.Count());
                foreach (WheelCollider wheel in wheels)
                {
                    Rigidbody body = wheel.attachedRigidbody;
                    if (!body) continue;
                    Vector3 centre = wheel.transform.position, up = body.transform.up;
                    wheel.isGrounded = Cast(boxes, centre, -wheel.transform.up, wheel.radius, -1).Any(hit => hit.rigidbody != body);
                    if (!wheel.isGrounded) continue;
                    grounded.Add(body);
                    float speed = Speed(wheel, body);
                    float brake = Math.Min(Math.Max(0, wheel.brakeTorque) / wheel.radius, Math.Abs(speed) * body.mass / Game.FrameTime / wheelsOf[body]);
                    float push = wheel.motorTorque / wheel.radius - Math.Sign(speed) * brake;
                    if (push != 0) body.AddForceAtPosition(body.transform.forward * push, centre - up * Vector3.Dot(centre - body.position, up));
                }
                foreach (Rigidbody body in grounded)
                {
                    Vector3 forward = body.transform.forward, up = body.transform.up;
                    // Sideways slip and any pitch or roll spin are dropped outright, whereas
                    // Unity's WheelCollider models suspension and tyre friction instead.
                    body.velocity = forward * Vector3.Dot(body.velocity, forward);
                    body.angularVelocity = up * Vector3.Dot(body.angularVelocity, up);
                }
            }
        }
    }
}
