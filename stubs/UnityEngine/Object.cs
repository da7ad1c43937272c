// Stand-in for UnityEngine's object model (Unity is not served here): Object, GameObject, Component, MonoBehaviour.
// Objects belong to the running copy of the game (Game.Current) that made them; one made while no copy runs is
// an asset (a prefab): never awake, never updated, never found.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        string objectName = "";

        public string name
        {
            get { return NameHolder.objectName; }
            set { NameHolder.objectName = value; }
        }

        internal virtual Object NameHolder
        {
            get { return this; }
        }

        // A destroyed object equals null and is false.
        static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }

        public static implicit operator bool(Object o) { return !IsNull(o); }

        public static bool operator ==(Object a, Object b)
        {
            return IsNull(a) || IsNull(b) ? IsNull(a) && IsNull(b) : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public override bool Equals(object other) { return other is Object o ? this == o : other == null && IsNull(this); }
        public override int GetHashCode() { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this); }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            return Serializer.Instantiate(original, position, rotation, null);
        }

        // Takes effect at the end of the frame.
        public static void Destroy(Object obj)
        {
            GameObject owner = obj is GameObject go ? go : (obj as Component)?.gameObject;
            // Any other kind of Object is left alone here, while Unity's Destroy accepts any
            // Object, such as a material or a texture.
            if (owner != null && owner.game != null) owner.game.pendingDestroy.Add(obj);
        }

        // Keeps the component's whole object through level loads.
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target is GameObject g ? g : ((Component)target).gameObject;
            // Marks the root of a child object, whereas Unity keeps only root objects and only
            // warns when given a child.
            go.transform.root.gameObject.keep = true;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly Game game;
        internal readonly List<Component> components = new List<Component>();
        internal bool keep;
        public string tag = "Untagged";
        public int layer;
        public bool active = true;

        public GameObject(string name)
        {
            this.name = name;
            game = Game.Current;
            Attach(new Transform());
            game?.objects.Add(this);
        }

        public Transform transform { get { return (Transform)components[0]; } }
        public Rigidbody rigidbody { get { return (Rigidbody)GetComponent(typeof(Rigidbody)); } }
        public Collider collider { get { return (Collider)GetComponent(typeof(Collider)); } }
        public AudioSource audio { get { return (AudioSource)GetComponent(typeof(AudioSource)); } }
        public NetworkView networkView { get { return (NetworkView)GetComponent(typeof(NetworkView)); } }

        // Running in its copy: not destroyed, active, and not an asset.
        internal bool Live { get { return game != null && !destroyed && active; } }

        internal Component Attach(Component component)
        {
            component.owner = this;
            components.Add(component);
            return component;
        }

        public Component AddComponent(Type type)
        {
            Component component = Attach((Component)Activator.CreateInstance(type, true));
            if (game != null && game.building == 0)
            {
                Serializer.FillNulls(component);
                game.Awake(component);
            }
            return component;
        }

        public Component AddComponent(string className) { return AddComponent(Serializer.ScriptType(className)); }
        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component GetComponent(Type type) { return components.FirstOrDefault(type.IsInstanceOfType); }
        public Component GetComponent(string className) { return components.FirstOrDefault(c => c.GetType().Name == className); }
        public T GetComponent<T>() where T : Component { return (T)GetComponent(typeof(T)); }

        public static GameObject Find(string name)
        {
            // Matches the exact name and checks only the object's own active flag, whereas Unity
            // also reads a name with slashes as a path and skips objects under an inactive parent.
            return Game.Current.objects.FirstOrDefault(go => go.Live && go.name == name);
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            // A tag that is not defined gives an empty array here, unlike Unity, which throws. A
            // parent's active flag is ignored here too.
            return Game.Current.objects.Where(go => go.Live && go.tag == tag).ToArray();
        }

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            Messages.Send(new[] { this }, methodName, value, true, options);
        }

        public void BroadcastMessage(string methodName, object value, SendMessageOptions options)
        {
            Messages.Send(transform.Descendants().Select(t => t.gameObject), methodName, value, true, options);
        }
    }

    public class Component : Object
    {
        internal GameObject owner;

        internal override Object NameHolder { get { return owner; } }

        public GameObject gameObject { get { return owner; } }
        public Transform transform { get { return owner.transform; } }
        public Rigidbody rigidbody { get { return owner.rigidbody; } }
        public Collider collider { get { return owner.collider; } }
        public AudioSource audio { get { return owner.audio; } }
        public NetworkView networkView { get { return owner.networkView; } }

        // The active flag of its object.
        public bool active
        {
            get { return owner.active; }
            set { owner.active = value; }
        }

        public Component GetComponent(Type type) { return owner.GetComponent(type); }
        public Component GetComponent(string className) { return owner.GetComponent(className); }

        public Component GetComponentInChildren(Type type) { return GetComponentsInChildren(type).FirstOrDefault(); }

        public Component[] GetComponentsInChildren(Type type)
        {
            // An inactive parent does not hide its active children here, unlike Unity's default,
            // which skips anything inactive in the hierarchy.
            return transform.Descendants().Where(t => t.gameObject.active).SelectMany(t => t.gameObject.components).Where(type.IsInstanceOfType).ToArray();
        }

        public void SendMessage(string methodName) { Messages.Send(new[] { owner }, methodName, null, false, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, object value) { owner.SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, object value, SendMessageOptions options) { owner.SendMessage(methodName, value, options); }

        public void BroadcastMessage(string methodName, SendMessageOptions options)
        {
            Messages.Send(transform.Descendants().Select(t => t.gameObject), methodName, null, false, options);
        }

        public void BroadcastMessage(string methodName, object value, SendMessageOptions options) { owner.BroadcastMessage(methodName, value, options); }
    }

    public class Behaviour : Component
    {
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool started;

        public static void print(object message)
        {
            Debug.Log(message);
        }

        // Calls the named method after the delay, with the frame's due invokes.
        public void Invoke(string methodName, float time)
        {
            owner.game.invokes.Add(new Game.Scheduled { time = Time.time + time, target = this, method = methodName });
        }
    }

    public enum SendMessageOptions
    {
        RequireReceiver,
        DontRequireReceiver
    }
}
