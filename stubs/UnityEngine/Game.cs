// Stand-in, not a Unity name: a running copy of the game, in place of the Unity player that runs one per
// process. Several copies share this process and one clock; Unity's static API acts on Game.Current.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Game
    {
        public const float FrameTime = 0.02f;
        public static readonly List<Game> All = new List<Game>();
        // The level builders, by index; the host registers them.
        public static readonly Dictionary<int, Action> Levels = new Dictionary<int, Action>();
        public static Game Current;
        public static int Frame;

        public readonly string Id;
        public readonly List<string> Log = new List<string>();
        public List<string> Screen = new List<string>();
        internal readonly List<GameObject> objects = new List<GameObject>();
        internal readonly Dictionary<string, object> prefs = new Dictionary<string, object>();
        internal readonly List<Object> pendingDestroy = new List<Object>();
        internal readonly List<Scheduled> invokes = new List<Scheduled>();
        readonly List<KeyValuePair<int, bool>> pendingLoads = new List<KeyValuePair<int, bool>>();
        internal int building;
        internal int loadedLevel;
        internal bool lockCursor;

        // Input: held buttons and keys with the frame they went down, axes, and those held for one frame only.
        internal readonly Dictionary<string, int> held = new Dictionary<string, int>();
        internal readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        readonly HashSet<string> pressed = new HashSet<string>();
        internal string click;
        internal readonly Dictionary<string, string> typed = new Dictionary<string, string>();
        internal readonly Gui gui = new Gui();

        // Network
        internal NetworkPeerType peerType;
        internal NetworkPlayer player;
        internal Session session;
        internal bool useNat;
        internal int viewCounter;
        internal readonly Dictionary<string, NetworkView> views = new Dictionary<string, NetworkView>();
        internal List<Action> inbox = new List<Action>();
        internal int connectPort, connectFrame;
        internal bool connectLocal;
        internal HostData[] hostList = new HostData[0];
        internal readonly Physics.World physics = new Physics.World();

        internal class Scheduled
        {
            public float time;
            public MonoBehaviour target;
            public string method;
        }

        // Starts a copy at level 0.
        public Game(string id)
        {
            Id = id;
            All.Add(this);
            Run(() => BuildLevel(0, false, false));
        }

        // A fresh world: no copies, the clock at 0, no servers.
        public static void Reset()
        {
            All.Clear();
            Current = null;
            Frame = 0;
            Session.Reset();
        }

        public void Run(Action action)
        {
            Game previous = Current;
            Current = this;
            try { action(); }
            finally { Current = previous; }
        }

        // One frame of every copy.
        public static void Step()
        {
            Frame++;
            // All inboxes are taken before any copy runs its frame, so a message sent during this
            // frame waits until the next one in every copy, whatever the copies' order.
            foreach (Game game in All) game.TakeInbox();
            foreach (Game game in All.ToArray())
                game.Run(game.RunFrame);
        }

        // Input from the host for the next frame.
        public void Hold(string name, float axisValue, bool isAxis, bool onlyOneFrame)
        {
            if (isAxis) axes[name] = axisValue;
            else if (!held.ContainsKey(name)) held[name] = Frame + 1;
            if (onlyOneFrame) pressed.Add(name);
        }

        public void Release(string name)
        {
            held.Remove(name);
            axes.Remove(name);
        }

        public void Click(string text) { click = text; }
        public void Type(string field, string text) { typed[field] = text; }

        // The active root objects.
        public IEnumerable<GameObject> Roots
        {
            get { return objects.Where(go => go.active && !go.destroyed && go.transform.parent == null); }
        }

        List<Action> due = new List<Action>();

        void TakeInbox()
        {
            due = inbox;
            inbox = new List<Action>();
        }

        void RunFrame()
        {
            Network.Progress(this);
            foreach (Action message in due) Guard(message);
            foreach (MonoBehaviour script in Scripts()) Begin(script);
            // FixedUpdate runs exactly once per frame here, whereas Unity runs it zero or more
            // times per frame to keep a fixed timestep.
            Tick("FixedUpdate");
            physics.Step(this);
            Tick("Update");
            foreach (Scheduled call in invokes.Where(i => i.time <= Time.time).ToList())
            {
                invokes.Remove(call);
                if (!call.target.destroyed && !Messages.Call(call.target, call.method))
                    Log.Add("Trying to Invoke method: " + call.target.GetType().Name + "." + call.method + " couldn't be called.");
            }
            gui.Begin(this);
            // OnGUI runs once per frame here; Unity calls it several times a frame, once for each
            // GUI event such as layout, repaint and input.
            Tick("OnGUI");
            Screen = gui.lines;
            click = null;
            typed.Clear();
            Network.Serialize(this);
            EndFrame();
            foreach (string name in pressed) Release(name);
            pressed.Clear();
        }

        internal void Guard(Action action)
        {
            try { action(); }
            catch (Exception e) { LogException(e); }
        }

        internal void LogException(Exception e)
        {
            while (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
            Log.Add(e.GetType().Name + ": " + e.Message + " " + e.StackTrace?.Split('\n').FirstOrDefault()?.Trim());
        }

        // The scripts of the running objects, in the order that they were made; those of an object made inactive
        // wake when it is first active here.
        internal List<MonoBehaviour> Scripts()
        {
            List<MonoBehaviour> scripts = objects.Where(go => go.Live).SelectMany(go => go.components).OfType<MonoBehaviour>().ToList();
            foreach (MonoBehaviour script in scripts.Where(s => !s.awoken && building == 0)) Awake(script);
            return scripts.Where(s => s.awoken).ToList();
        }

        // Start comes before a script's first FixedUpdate, Update or OnGUI.
        void Begin(MonoBehaviour script)
        {
            if (script.started) return;
            script.started = true;
            Messages.Call(script, "Start");
        }

        void Tick(string message)
        {
            foreach (MonoBehaviour script in Scripts())
            {
                if (Messages.Find(script.GetType(), message) == null) continue;
                Begin(script);
                Messages.Call(script, message);
            }
        }

        internal void Broadcast(string message, params object[] args)
        {
            foreach (MonoBehaviour script in Scripts()) Messages.Call(script, message, args);
        }

        internal void Awake(Component component)
        {
            if (component is MonoBehaviour script && !script.awoken && component.gameObject.Live)
            {
                script.awoken = true;
                Messages.Call(script, "Awake");
            }
        }

        void EndFrame()
        {
            while (pendingDestroy.Count > 0)
            {
                Object target = pendingDestroy[0];
                pendingDestroy.RemoveAt(0);
                if (target is GameObject go) DestroyNow(go);
                else if (target is Transform) Log.Add("Destroying the transform component is not permitted. Destroy the game object instead.");
                else if (target is Component component && !component.destroyed)
                {
                    component.destroyed = true;
                    component.gameObject.components.Remove(component);
                }
            }
            while (pendingLoads.Count > 0)
            {
                KeyValuePair<int, bool> load = pendingLoads[0];
                pendingLoads.RemoveAt(0);
                BuildLevel(load.Key, load.Value, true);
            }
        }

        internal void DestroyNow(GameObject go)
        {
            if (go.destroyed) return;
            foreach (Transform child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
            go.transform.parent = null;
            go.destroyed = true;
            foreach (Component component in go.components)
            {
                component.destroyed = true;
                if (component is NetworkView view && view.id != null && views.TryGetValue(view.id, out NetworkView held) && held == view) views.Remove(view.id);
            }
            objects.Remove(go);
        }

        // A full load replaces the loads asked for before it in the frame.
        internal void LoadLevel(int index, bool additive)
        {
            if (!additive) pendingLoads.Clear();
            pendingLoads.Add(new KeyValuePair<int, bool>(index, additive));
        }

        // Builds a level: every object exists before the first Awake runs. The first level is not announced.
        void BuildLevel(int index, bool additive, bool announce)
        {
            if (!additive)
                foreach (GameObject go in objects.Where(o => o.transform.parent == null && !o.keep).ToList()) DestroyNow(go);
            if (!Levels.ContainsKey(index))
            {
                Log.Add("Level " + index + " couldn't be loaded because it has not been added to the build settings.");
                return;
            }
            int first = objects.Count;
            building++;
            try { Levels[index](); }
            finally { building--; }
            List<GameObject> made = objects.Skip(first).ToList();
            int viewNumber = 0;
            foreach (NetworkView view in made.SelectMany(go => go.components).OfType<NetworkView>())
                Network.Register(view, "L" + index + "." + ++viewNumber, new NetworkPlayer(0), 0);
            foreach (Component component in made.SelectMany(go => go.components).ToList()) Serializer.FillNulls(component);
            foreach (Component component in made.SelectMany(go => go.components).ToList()) Awake(component);
            if (additive) return;
            loadedLevel = index;
            if (announce) Broadcast("OnLevelWasLoaded", index);
        }

        // The immediate-mode GUI's record of one frame: a label's text, [button], {text field}.
        internal class Gui
        {
            Game game;
            internal List<string> lines = new List<string>();
            string lastLabel;
            internal string nextControlName;
            bool clicked;

            internal void Begin(Game game)
            {
                this.game = game;
                lines = new List<string>();
                lastLabel = null;
                nextControlName = null;
                clicked = false;
            }

            internal void Label(string text)
            {
                lines.Add(text);
                lastLabel = text;
            }

            /// <summary>
            /// Unlike Unity's mouse-driven GUI.Button, a button here is clicked by its label text
            /// from the host, and only the first button with that text in a frame returns true.
            /// </summary>
            internal bool Button(string text)
            {
                lines.Add("[" + text + "]");
                lastLabel = null;
                nextControlName = null;
                if (clicked || game.click != text) return false;
                clicked = true;
                return true;
            }

            /// <summary>
            /// Instead of following keyboard focus as Unity does, typed text reaches a field
            /// through the name set for the next control, or else the label just before it, with or
            /// without a trailing colon; text beyond maxLength is cut off.
            /// </summary>
            internal string TextField(string text, int maxLength)
            {
                string typedText = null;
                if (nextControlName != null) game.typed.TryGetValue(nextControlName, out typedText);
                else if (lastLabel != null && !game.typed.TryGetValue(lastLabel, out typedText))
                    game.typed.TryGetValue(lastLabel.TrimEnd(':'), out typedText);
                if (typedText != null) text = typedText.Length > maxLength ? typedText.Substring(0, maxLength) : typedText;
                lines.Add("{" + text + "}");
                lastLabel = null;
                nextControlName = null;
                return text;
            }
        }
    }

    // Calls a script's message methods by name, public or not, as the engine does.
    internal static class Messages
    {
        static readonly Dictionary<(Type, string), MethodInfo> found = new Dictionary<(Type, string), MethodInfo>();

        internal static MethodInfo Find(Type type, string name)
        {
            if (found.TryGetValue((type, name), out MethodInfo method)) return method;
            for (Type t = type; t != null && method == null; t = t.BaseType)
                method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(m => m.Name == name).OrderByDescending(m => m.GetParameters().Length).FirstOrDefault();
            return found[(type, name)] = method;
        }

        // Calls the method if the script has it, with as many of the arguments as it takes; logs what it throws.
        internal static bool Call(MonoBehaviour script, string name, params object[] args)
        {
            MethodInfo method = Find(script.GetType(), name);
            if (method == null) return false;
            int count = method.GetParameters().Length;
            object[] passed = args.Take(count).Concat(Enumerable.Repeat<object>(null, Math.Max(0, count - args.Length))).ToArray();
            try { method.Invoke(script, passed); }
            catch (Exception e) { script.owner.game?.LogException(e); }
            return true;
        }

        internal static void Send(IEnumerable<GameObject> targets, string name, object value, bool hasValue, SendMessageOptions options)
        {
            bool received = false;
            foreach (GameObject go in targets.Where(g => !g.destroyed && g.active).ToList())
                foreach (MonoBehaviour script in go.components.OfType<MonoBehaviour>().ToList())
                    received |= hasValue ? Call(script, name, value) : Call(script, name);
            if (!received && options == SendMessageOptions.RequireReceiver) Debug.Log("SendMessage " + name + " has no receiver!");
        }
    }
}
