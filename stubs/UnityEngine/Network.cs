// Stand-in for Unity's legacy networking and master server (Unity is not served here), in process with no
// sockets: a server is a running copy listening on a port; a message reaches another copy at its next frame.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum NetworkPeerType
    {
        Disconnected,
        Server,
        Client,
        Connecting
    }

    public enum RPCMode
    {
        Server,
        Others,
        OthersBuffered,
        All,
        AllBuffered
    }

    public enum NetworkConnectionError
    {
        NoError = 0,
        CreateSocketOrThreadFailure = -1,
        ConnectionFailed = 15
    }

    public enum NetworkDisconnection
    {
        Disconnected = 19,
        LostConnection = 20
    }

    public struct NetworkPlayer
    {
        readonly int index;

        internal NetworkPlayer(int index)
        {
            this.index = index;
        }

        public static bool operator ==(NetworkPlayer a, NetworkPlayer b) { return a.index == b.index; }
        public static bool operator !=(NetworkPlayer a, NetworkPlayer b) { return a.index != b.index; }
        public override bool Equals(object other) { return other is NetworkPlayer p && p.index == index; }
        public override int GetHashCode() { return index; }
        public override string ToString() { return index.ToString(); }
    }

    public struct NetworkMessageInfo
    {
        public double timestamp;
        public NetworkPlayer sender;
    }

    // The values that an observed script writes, in order, and reads back on the other copies.
    public class BitStream
    {
        readonly List<object> values;
        int next;

        internal BitStream(List<object> values, bool writing)
        {
            this.values = values;
            isWriting = writing;
        }

        public bool isWriting { get; }

        /// <summary>
        /// Only Vector3, Quaternion and int can pass here, while Unity's BitStream also serializes
        /// bool, char, short, float, NetworkPlayer and NetworkViewID.
        /// </summary>
        public void Serialize(ref Vector3 value) { Pass(ref value); }
        public void Serialize(ref Quaternion value) { Pass(ref value); }
        public void Serialize(ref int value) { Pass(ref value); }

        void Pass<T>(ref T value)
        {
            if (isWriting) values.Add(value);
            else value = (T)values[next++];
        }
    }

    public class NetworkView : Behaviour
    {
        public Component observed;
        public int group;
        internal string id;
        internal NetworkPlayer ownerPlayer;

        public NetworkPlayer owner { get { return ownerPlayer; } }

        public void RPC(string name, RPCMode mode, params object[] args) { Network.Send(this, name, mode, null, args); }
        public void RPC(string name, NetworkPlayer target, params object[] args) { Network.Send(this, name, null, target, args); }
    }

    // A server and the copies connected to it, with the calls that it keeps for those that join later.
    internal class Session
    {
        internal static readonly Dictionary<int, Session> byPort = new Dictionary<int, Session>();
        internal Game server;
        internal int port;
        internal int nextPlayer = 1;
        internal bool useNat;
        internal readonly List<Game> clients = new List<Game>();
        internal readonly List<Buffered> buffer = new List<Buffered>();

        internal class Buffered
        {
            public NetworkPlayer sender;
            public int group;
            public Action<Game> deliver;
        }

        internal IEnumerable<Game> Others(Game game) { return new[] { server }.Concat(clients).Where(g => g != game); }
        internal bool Live { get { return byPort.TryGetValue(port, out Session s) && s == this; } }

        internal static void Reset()
        {
            byPort.Clear();
            MasterServer.registered.Clear();
        }
    }

    public static class Network
    {
        public static NetworkPeerType peerType { get { return Game.Current.peerType; } }
        public static bool isServer { get { return peerType == NetworkPeerType.Server; } }
        public static bool isClient { get { return peerType == NetworkPeerType.Client; } }
        public static NetworkPlayer player { get { return Game.Current.player; } }
        /// <summary>
        /// Derived from the frame count times a fixed frame length here, not from real elapsed
        /// seconds as in Unity.
        /// </summary>
        public static double time { get { return Game.Frame * (double)Game.FrameTime; } }

        public static bool useNat
        {
            get { return Game.Current.useNat; }
            set { Game.Current.useNat = value; }
        }

        public static NetworkPlayer[] connections
        {
            get
            {
                Game game = Game.Current;
                Session session = game.session;
                if (session == null) return new NetworkPlayer[0];
                return session.server == game ? session.clients.Select(c => c.player).ToArray() : new[] { session.server.player };
            }
        }

        /// <summary>
        /// Always false, because nothing leaves the process, while Unity answers from the machine's
        /// own addresses.
        /// </summary>
        public static bool HavePublicAddress() { return false; }

        // Every copy is in this process.
        public static int GetAveragePing(NetworkPlayer player) { return 0; }

        public static NetworkConnectionError InitializeServer(int connections, int listenPort)
        {
            // The connections limit is ignored here, so any number of clients can join, while
            // Unity refuses those beyond it.
            Game game = Game.Current;
            if (Session.byPort.ContainsKey(listenPort))
            {
                Debug.Log("Failed to initialize network interface. Is the listen port already in use?");
                return NetworkConnectionError.CreateSocketOrThreadFailure;
            }
            game.session = Session.byPort[listenPort] = new Session { server = game, port = listenPort, useNat = game.useNat };
            game.peerType = NetworkPeerType.Server;
            game.player = new NetworkPlayer(0);
            return NetworkConnectionError.NoError;
        }

        // Only this machine is reached: 127.x.x.x or localhost.
        public static NetworkConnectionError Connect(string IP, int remotePort)
        {
            Game game = Game.Current;
            game.peerType = NetworkPeerType.Connecting;
            game.connectPort = remotePort;
            game.connectLocal = IP == "localhost" || IP.StartsWith("127.");
            game.connectFrame = Game.Frame + 1;
            return NetworkConnectionError.NoError;
        }

        // At the start of a copy's frame: a connection fails the next frame, or joins the frame after.
        internal static void Progress(Game game)
        {
            if (game.peerType != NetworkPeerType.Connecting || Game.Frame < game.connectFrame) return;
            Session.byPort.TryGetValue(game.connectPort, out Session session);
            if (!game.connectLocal || session == null)
            {
                game.peerType = NetworkPeerType.Disconnected;
                game.Broadcast("OnFailedToConnect", NetworkConnectionError.ConnectionFailed);
            }
            else if (Game.Frame > game.connectFrame)
            {
                game.session = session;
                game.player = new NetworkPlayer(session.nextPlayer++);
                game.peerType = NetworkPeerType.Client;
                session.clients.Add(game);
                foreach (Session.Buffered call in session.buffer.ToList()) game.Guard(() => call.deliver(game));
                game.Broadcast("OnConnectedToServer");
                NetworkPlayer joined = game.player;
                Post(session.server, session, () => session.server.Broadcast("OnPlayerConnected", joined));
            }
        }

        public static void Disconnect() { Disconnect(200); }

        // Ends the connection on both sides; a server drops all its clients.
        public static void Disconnect(int timeout)
        {
            // The timeout is ignored: the notices reach the other copies at their next frame,
            // whatever its value.
            Game game = Game.Current;
            Session session = game.session;
            game.peerType = NetworkPeerType.Disconnected;
            game.session = null;
            if (session == null) return;
            if (session.server == game)
            {
                Session.byPort.Remove(session.port);
                foreach (Game client in session.clients)
                    Post(client, null, () =>
                    {
                        client.session = null;
                        client.peerType = NetworkPeerType.Disconnected;
                        client.Broadcast("OnDisconnectedFromServer", NetworkDisconnection.Disconnected);
                    });
            }
            else
            {
                session.clients.Remove(game);
                NetworkPlayer left = game.player;
                Post(session.server, session, () => session.server.Broadcast("OnPlayerDisconnected", left));
            }
            game.Broadcast("OnDisconnectedFromServer", NetworkDisconnection.Disconnected);
        }

        // Runs at the target's next frame, if it is still in that session (always, for a null session).
        static void Post(Game target, Session session, Action message)
        {
            target.inbox.Add(() =>
            {
                if (session == null || target.session == session) message();
            });
        }

        internal static void Register(NetworkView view, string id, NetworkPlayer owner, int group)
        {
            view.id = id;
            view.ownerPlayer = owner;
            view.group = group;
            view.gameObject.game.views[id] = view;
        }

        internal static void Send(NetworkView view, string name, RPCMode? mode, NetworkPlayer? target, object[] args)
        {
            Game game = Game.Current;
            Session session = game.session;
            if (session == null || view.id == null)
            {
                Debug.Log("Can't send RPC function since no connection was started");
                return;
            }
            string id = view.id;
            NetworkMessageInfo info = new NetworkMessageInfo { timestamp = time, sender = game.player };
            Action<Game> deliver = to => Call(to, id, name, args, info);
            if (target != null)
            {
                foreach (Game member in session.Others(null).Where(m => m.player == target.Value))
                    if (member == game) deliver(game);
                    else Post(member, session, () => deliver(member));
                return;
            }
            if (mode == RPCMode.All || mode == RPCMode.AllBuffered) deliver(game);
            if (mode == RPCMode.Server)
            {
                if (session.server == game) deliver(game);
                else Post(session.server, session, () => deliver(session.server));
                return;
            }
            foreach (Game other in session.Others(game)) Post(other, session, () => deliver(other));
            if (mode == RPCMode.OthersBuffered || mode == RPCMode.AllBuffered)
                session.buffer.Add(new Session.Buffered { sender = game.player, group = view.group, deliver = deliver });
        }

        // Calls the [RPC] method of that name on the scripts of the view's object; one whose last parameter is a
        // NetworkMessageInfo gets the sender's.
        static void Call(Game game, string id, string name, object[] args, NetworkMessageInfo info)
        {
            if (!game.views.TryGetValue(id, out NetworkView view))
            {
                Debug.Log("View ID " + id + " not found during execution of RPC " + name);
                return;
            }
            bool called = false;
            foreach (MonoBehaviour script in view.gameObject.components.OfType<MonoBehaviour>().ToList())
            {
                MethodInfo method = Messages.Find(script.GetType(), name);
                if (method?.IsDefined(typeof(RPC), true) == true)
                    called |= Messages.Call(script, name, method.GetParameters().LastOrDefault()?.ParameterType == typeof(NetworkMessageInfo) ? args.Append(info).ToArray() : args);
            }
            if (!called) Debug.Log("RPC call failed because the function '" + name + "' does not exist in any script attached to " + view.name);
        }

        // Clones the prefab on this copy and, like a buffered call, on the others; its views get new IDs.
        public static Object Instantiate(Object prefab, Vector3 position, Quaternion rotation, int group)
        {
            Game game = Game.Current;
            NetworkPlayer owner = game.player;
            List<string> ids = new List<string>();
            Object made = Serializer.Instantiate(prefab, position, rotation, objects =>
            {
                foreach (NetworkView view in objects.SelectMany(o => o.components).OfType<NetworkView>())
                {
                    ids.Add(owner + "." + ++game.viewCounter);
                    Register(view, ids.Last(), owner, group);
                }
            });
            Session session = game.session;
            if (session == null) return made;
            Action<Game> deliver = to => Serializer.Instantiate(prefab, position, rotation, objects =>
            {
                int next = 0;
                foreach (NetworkView view in objects.SelectMany(o => o.components).OfType<NetworkView>())
                    Register(view, ids[next++], owner, group);
            });
            foreach (Game other in session.Others(game)) Post(other, session, () => deliver(other));
            session.buffer.Add(new Session.Buffered { sender = owner, group = group, deliver = deliver });
            return made;
        }

        // Destroys the object here and, like a plain call, on the others.
        public static void Destroy(GameObject gameObject)
        {
            Game game = Game.Current;
            string id = gameObject.networkView?.id;
            Object.Destroy(gameObject);
            if (game.session == null || id == null) return;
            foreach (Game other in game.session.Others(game))
                Post(other, game.session, () =>
                {
                    if (other.views.TryGetValue(id, out NetworkView view)) Object.Destroy(view.gameObject);
                });
        }

        public static void RemoveRPCs(NetworkPlayer player)
        {
            Game.Current.session?.buffer.RemoveAll(call => call.sender == player);
        }

        public static void RemoveRPCs(NetworkPlayer player, int group)
        {
            Game.Current.session?.buffer.RemoveAll(call => call.sender == player && call.group == group);
        }

        // At the end of a copy's frame: the owner of each observed view writes its state; the others read it.
        internal static void Serialize(Game game)
        {
            // This runs every frame and only for an observed script, while Unity sends at
            // Network.sendRate and also syncs an observed Transform, Rigidbody or Animation
            // itself.
            Session session = game.session;
            if (session == null) return;
            foreach (NetworkView view in game.views.Values.ToList())
            {
                if (!(view.observed is MonoBehaviour observed) || view.owner != game.player || !view.gameObject.Live) continue;
                List<object> values = new List<object>();
                NetworkMessageInfo info = new NetworkMessageInfo { timestamp = time, sender = game.player };
                Messages.Call(observed, "OnSerializeNetworkView", new BitStream(values, true), info);
                string id = view.id;
                foreach (Game other in session.Others(game))
                    Post(other, session, () =>
                    {
                        if (other.views.TryGetValue(id, out NetworkView copy) && copy.observed is MonoBehaviour reader && copy.gameObject.Live)
                            Messages.Call(reader, "OnSerializeNetworkView", new BitStream(values, false), info);
                    });
            }
        }
    }

    public class HostData
    {
        public string gameType;
        public string gameName;
        public string comment;
        public int connectedPlayers;
        public string[] ip;
        public int port;
        public bool useNat;
    }

    // The master server's list of running servers, in process.
    public static class MasterServer
    {
        internal static readonly List<KeyValuePair<HostData, Session>> registered = new List<KeyValuePair<HostData, Session>>();

        public static void RegisterHost(string gameTypeName, string gameName, string comment)
        {
            Session session = Game.Current.session;
            if (session == null || session.server != Game.Current) return;
            registered.RemoveAll(entry => entry.Value == session);
            HostData host = new HostData { gameType = gameTypeName, gameName = gameName, comment = comment, ip = new[] { "127.0.0.1" }, port = session.port, useNat = session.useNat };
            registered.Add(new KeyValuePair<HostData, Session>(host, session));
        }

        // Takes a snapshot of that type's live hosts for PollHostList.
        public static void RequestHostList(string gameTypeName)
        {
            // The list is ready at once here, while Unity fills it later and reports it through
            // OnMasterServerEvent with HostListReceived.
            Game.Current.hostList = registered.Where(entry => entry.Key.gameType == gameTypeName && entry.Value.Live).Select(entry => new HostData
            {
                gameType = entry.Key.gameType,
                gameName = entry.Key.gameName,
                comment = entry.Key.comment,
                connectedPlayers = 1 + entry.Value.clients.Count,
                ip = entry.Key.ip,
                port = entry.Key.port,
                useNat = entry.Key.useNat
            }).ToArray();
        }

        public static HostData[] PollHostList() { return Game.Current.hostList; }
        public static void ClearHostList() { Game.Current.hostList = new HostData[0]; }
    }
}
