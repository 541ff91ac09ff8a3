// Stand-in for the Unity engine's legacy networking (Network, NetworkView, NetworkViewID, NetworkPlayer,
// NetworkMessageInfo, BitStream and their enums), so the game builds and runs headless on .NET. A lone game is
// its own server (player 0) and its RPCs run at once. The transport is the plainest one between games on one
// machine or a LAN: the server listens on its TCP port (held alone, so a taken port fails as in the engine),
// a client connects and gets its player number; each message is a length-prefixed frame that the server runs
// and relays. Messages are read on the main thread at the start of each frame, and held while a level loads.
// A scene object's view is found by its path in the scene, a Network.Instantiate copy's by its owner and id;
// Network.Instantiate finds the prefab by its Resources path or its name. Buffered RPCs and instantiations go
// to late joiners; each frame a view's owner writes its observed transform, else its scripts' OnSerializeNetworkView,
// and the others read it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;

namespace UnityEngine
{
    public enum RPCMode { Server = 0, Others = 1, All = 2, OthersBuffered = 5, AllBuffered = 6 }
    public enum NetworkConnectionError { NoError = 0, CreateSocketOrThreadFailure = -2, ConnectionFailed = 15 }
    public enum NetworkDisconnection { Disconnected = 19, LostConnection = 20 }

    public struct NetworkPlayer
    {
        internal readonly int slot;   // index + 1, so that the default value is the unset player "-1"
        internal NetworkPlayer(int index) { slot = index + 1; }
        internal int index { get { return slot - 1; } }

        public static bool operator ==(NetworkPlayer a, NetworkPlayer b) { return a.slot == b.slot; }
        public static bool operator !=(NetworkPlayer a, NetworkPlayer b) { return a.slot != b.slot; }
        public override bool Equals(object o) { return o is NetworkPlayer p && p.slot == slot; }
        public override int GetHashCode() { return slot; }
        public override string ToString() { return (slot - 1).ToString(); }
    }

    // A scene view's id is this game's own (its path finds it elsewhere); an instantiated one's is its owner's.
    public struct NetworkViewID
    {
        static int lastId;
        internal readonly int id;
        internal readonly bool instantiated;
        readonly NetworkPlayer viewOwner;
        internal NetworkViewID(int id, NetworkPlayer owner, bool instantiated) { this.id = id; viewOwner = owner; this.instantiated = instantiated; }
        internal static NetworkViewID Allocate(bool instantiated)
        {
            return new NetworkViewID(++lastId, instantiated ? Network.player : new NetworkPlayer(0), instantiated);
        }

        public static NetworkViewID unassigned { get { return default(NetworkViewID); } }
        public NetworkPlayer owner { get { return viewOwner; } }

        public static bool operator ==(NetworkViewID a, NetworkViewID b) { return a.id == b.id && a.viewOwner == b.viewOwner && a.instantiated == b.instantiated; }
        public static bool operator !=(NetworkViewID a, NetworkViewID b) { return !(a == b); }
        public override bool Equals(object o) { return o is NetworkViewID v && v == this; }
        public override int GetHashCode() { return id * 31 + viewOwner.GetHashCode(); }
        public override string ToString() { return id == 0 ? "Unassigned" : "AllocatedID: " + id + (instantiated ? " of " + viewOwner : ""); }
    }

    public struct NetworkMessageInfo
    {
        readonly NetworkPlayer from;
        internal NetworkMessageInfo(NetworkPlayer sender) { from = sender; }
        public NetworkPlayer sender { get { return from; } }
    }

    // Written by the view's owner, read in the same order by the other peers.
    public class BitStream
    {
        internal readonly List<object> values;
        readonly bool writing;
        int read;
        internal BitStream(bool writing, List<object> values) { this.writing = writing; this.values = values; }

        public bool isWriting { get { return writing; } }
        public bool isReading { get { return !writing; } }
        public void Serialize(ref Vector3 value) { Value(ref value); }
        public void Serialize(ref Quaternion value) { Value(ref value); }
        public void Serialize(ref float value) { Value(ref value); }
        public void Serialize(ref int value) { Value(ref value); }
        public void Serialize(ref bool value) { Value(ref value); }
        void Value<T>(ref T value)
        {
            if (writing) values.Add(value);
            else if (read < values.Count && values[read] is T v) { value = v; read++; }
        }
    }

    public class NetworkView : Behaviour
    {
        // Every view gets its id when made; Network.Instantiate gives its copies ids of their owner.
        public NetworkViewID viewID = NetworkViewID.Allocate(false);

        public NetworkPlayer owner { get { return viewID.owner; } }
        public bool isMine { get { return viewID.owner == Network.player; } }

        public static NetworkView Find(NetworkViewID viewID)
        {
            NetworkView found = Object.FindObjectsOfType<NetworkView>().FirstOrDefault(v => v.viewID == viewID);
            if (!found) Debug.LogError("View ID " + viewID + " not found during lookup. Strange behaviour may occur");
            return found;
        }

        // All and Others reach every peer, Server the server, the buffered ones late joiners too.
        public void RPC(string name, RPCMode mode, params object[] args)
        {
            args = args ?? new object[0];
            bool toServer = mode == RPCMode.Server;
            if (mode == RPCMode.All || mode == RPCMode.AllBuffered || toServer && !Network.isClient) Call(name, args, Network.player);
            if (toServer && !Network.isClient) return;
            Network.Send(toServer ? 0 : Network.Everyone, mode == RPCMode.OthersBuffered || mode == RPCMode.AllBuffered,
                w => { w.Write(Network.RpcMessage); w.Write(Key); w.Write(name); Network.WriteValues(w, args); });
        }
        public void RPC(string name, NetworkPlayer target, params object[] args)
        {
            args = args ?? new object[0];
            if (target == Network.player) Call(name, args, Network.player);
            else Network.Send(target.index, false, w => { w.Write(Network.RpcMessage); w.Write(Key); w.Write(name); Network.WriteValues(w, args); });
        }

        // How the other peers find this view: an instantiated copy by owner and id, a scene object by its path.
        internal string Key
        {
            get
            {
                if (viewID.instantiated) return "#" + viewID.owner.index + ":" + viewID.id;
                string path = gameObject.name;
                for (Transform t = transform.parent; t != null; t = t.parent) path = t.name + "/" + path;
                return path;
            }
        }
        internal static NetworkView ByKey(string key)
        {
            return Object.FindObjectsOfType<NetworkView>().FirstOrDefault(v => v.Key == key);
        }

        // Calls the [RPC] methods of that name on the object's scripts; a trailing NetworkMessageInfo is filled in.
        internal void Call(string name, object[] args, NetworkPlayer sender)
        {
            bool found = false;
            foreach (MonoBehaviour mb in gameObject.GetComponents<MonoBehaviour>())
                for (Type t = mb.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    MethodInfo m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(mi => mi.Name == name && mi.IsDefined(typeof(RPC), true) && Fits(mi.GetParameters(), args.Length));
                    if (m == null) continue;
                    found = true;
                    object[] callArgs = args;
                    if (m.GetParameters().Length == args.Length + 1)
                        callArgs = args.Append(new NetworkMessageInfo(sender)).ToArray();
                    try { m.Invoke(mb, callArgs); }
                    catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
                    catch (ArgumentException e) { Debug.LogError("RPC " + name + " got arguments of the wrong types: " + e.Message); }
                    break;
                }
            if (!found)
                Debug.LogError("RPC call failed because the function '" + name + "' does not exist in any script attached to'" + gameObject.name + "'");
        }
        static bool Fits(ParameterInfo[] ps, int count)
        {
            return ps.Length == count || ps.Length == count + 1 && ps[count].ParameterType == typeof(NetworkMessageInfo);
        }

        // The component whose state the view sends: a transform's place and turn under its parent, else
        // OnSerializeNetworkView on the object's scripts that have it.
        public Component observed;

        internal bool Serialize(BitStream stream, NetworkPlayer sender)
        {
            if (observed is Transform t)
            {
                Vector3 position = t.localPosition;
                Quaternion rotation = t.localRotation;
                stream.Serialize(ref position);
                stream.Serialize(ref rotation);
                if (stream.isReading) { t.localPosition = position; t.localRotation = rotation; }
                return true;
            }
            bool any = false;
            foreach (MonoBehaviour mb in gameObject.GetComponents<MonoBehaviour>())
                if (Messages.Find(mb.GetType(), "OnSerializeNetworkView", 2) != null)
                    any |= Messages.Send(mb, "OnSerializeNetworkView", stream, new NetworkMessageInfo(sender));
            return any;
        }
    }

    public static class Network
    {
        internal const int Everyone = -1;   // a message's target: every peer but its sender
        internal const byte WelcomeMessage = 0, RpcMessage = 1, InstantiateMessage = 2, DestroyMessage = 3, SerializeMessage = 4;

        // A peer at the other end of a connection: the server's clients, or a client's server.
        class Peer
        {
            public TcpClient tcp;
            public NetworkStream stream;
            public int index;
            public readonly List<byte> received = new List<byte>();
        }

        internal static bool server;
        static bool client, justConnected;
        static int me, nextIndex, maxConnections;
        static TcpListener listener;
        static readonly List<Peer> peers = new List<Peer>();
        static readonly List<byte[]> buffered = new List<byte[]>();

        public static NetworkPlayer player { get { return new NetworkPlayer(me); } }
        public static NetworkPlayer[] connections { get { return peers.Select(p => new NetworkPlayer(p.index)).ToArray(); } }
        public static bool isServer { get { return server; } }
        public static bool isClient { get { return client; } }

        public static NetworkConnectionError InitializeServer(int connections, int listenPort, bool useNat)
        {
            if (server || client)
            {
                Debug.LogError("Failed to initialize network interface. Is the listen port already in use?");
                return NetworkConnectionError.CreateSocketOrThreadFailure;
            }
            try
            {
                listener = new TcpListener(IPAddress.Any, listenPort);
                listener.Start();
            }
            catch (SocketException e)
            {
                Close();
                Debug.LogError("Failed to initialize network interface. Is the listen port already in use? " + e.Message);
                return NetworkConnectionError.CreateSocketOrThreadFailure;
            }
            server = true;
            me = 0;
            nextIndex = 1;
            maxConnections = connections;
            Broadcast("OnServerInitialized");
            return NetworkConnectionError.NoError;
        }

        // Connects and waits (a few seconds at most) for the server to give this peer its player number;
        // OnConnectedToServer follows in the next frame.
        public static NetworkConnectionError Connect(string IP, int remotePort)
        {
            if (server || client) return NetworkConnectionError.CreateSocketOrThreadFailure;
            var peer = new Peer { index = 0 };
            try
            {
                peer.tcp = new TcpClient();
                if (!peer.tcp.ConnectAsync(IP, remotePort).Wait(3000)) throw new SocketException((int)SocketError.TimedOut);
                peer.stream = peer.tcp.GetStream();
                peer.stream.ReadTimeout = 3000;
                byte[] welcome = ReadFrame(new BinaryReader(peer.stream));
                if (welcome[12] != WelcomeMessage) throw new IOException("refused");
                me = BitConverter.ToInt32(welcome, 13);
            }
            catch (Exception e)
            {
                peer.tcp?.Dispose();
                Debug.Log("Network.Connect to " + IP + ":" + remotePort + " failed: " + e.GetBaseException().Message);
                Broadcast("OnFailedToConnect", NetworkConnectionError.ConnectionFailed);
                return NetworkConnectionError.ConnectionFailed;
            }
            client = justConnected = true;
            peers.Add(peer);
            return NetworkConnectionError.NoError;
        }

        public static void Disconnect()
        {
            if (!server && !client) return;
            Close();
            Broadcast("OnDisconnectedFromServer", NetworkDisconnection.Disconnected);
        }

        internal static void Close()
        {
            foreach (Peer p in peers) p.tcp.Dispose();
            peers.Clear();
            buffered.Clear();
            listener?.Stop();
            listener = null;
            server = client = false;
            me = 0;
        }

        // Object.Instantiate, new view ids owned by this peer, then OnNetworkInstantiate on the copy's scripts;
        // the other peers, late joiners too, make the same copy.
        public static Object Instantiate(Object prefab, Vector3 position, Quaternion rotation, int group)
        {
            GameObject original = prefab as GameObject ?? (prefab as Component)?.gameObject;
            int[] ids = original ? original.GetComponentsInChildren<NetworkView>(true).Select(v => NetworkViewID.Allocate(true).id).ToArray() : new int[0];
            Object clone = Make(prefab, position, rotation, ids, player);
            if (original && (server || client))
            {
                string key = Resources.loaded.FirstOrDefault(pair => pair.Value == original).Key ?? "name:" + original.name;
                Send(Everyone, true, w =>
                {
                    w.Write(InstantiateMessage); w.Write(key); WriteValues(w, new object[] { position, rotation });
                    w.Write(ids.Length);
                    foreach (int id in ids) w.Write(id);
                });
            }
            return clone;
        }

        static Object Make(Object prefab, Vector3 position, Quaternion rotation, int[] ids, NetworkPlayer owner)
        {
            Object clone = Object.Instantiate(prefab, position, rotation);
            GameObject go = clone as GameObject ?? (clone as Component)?.gameObject;
            if (!go) return clone;
            NetworkView[] views = go.GetComponentsInChildren<NetworkView>(true);
            for (int i = 0; i < views.Length && i < ids.Length; i++) views[i].viewID = new NetworkViewID(ids[i], owner, true);
            var info = new NetworkMessageInfo(owner);
            foreach (MonoBehaviour mb in go.GetComponents<MonoBehaviour>())
                if (!mb.destroyed) Messages.Send(mb, "OnNetworkInstantiate", info);
            return clone;
        }

        public static void Destroy(GameObject gameObject)
        {
            NetworkView view = gameObject ? gameObject.GetComponent<NetworkView>() : null;
            if (view && (server || client)) Send(Everyone, false, w => { w.Write(DestroyMessage); w.Write(view.Key); });
            Object.Destroy(gameObject);
        }

        static void Broadcast(string message, params object[] args)
        {
            foreach (MonoBehaviour mb in Object.FindObjectsOfType<MonoBehaviour>()) Messages.Send(mb, message, args);
        }

        // ---- the wire ----
        // A frame: its length, the target, the sender, then the message; on the wire a byte before it says
        // whether the server keeps it for late joiners.
        internal static void Send(int target, bool buffer, Action<BinaryWriter> body)
        {
            if (!server && !client) return;
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            w.Write(0); w.Write(target); w.Write(me);
            body(w);
            byte[] frame = ms.ToArray();
            BitConverter.GetBytes(frame.Length - 4).CopyTo(frame, 0);
            Route(frame, me, buffer && server);
            if (client) Write(peers[0], frame, buffer);
        }

        // The server hands a frame on to its targets (and keeps it for late joiners when buffered).
        static void Route(byte[] frame, int from, bool buffer)
        {
            if (!server) return;
            int target = BitConverter.ToInt32(frame, 4);
            foreach (Peer p in peers.ToArray())
                if (p.index != from && (target == Everyone || target == p.index)) Write(p, frame, false);
            if (buffer) buffered.Add(frame);
        }

        static void Write(Peer p, byte[] frame, bool buffer)
        {
            try
            {
                p.stream.WriteByte(buffer ? (byte)1 : (byte)0);
                p.stream.Write(frame, 0, frame.Length);
            }
            catch (Exception) { }
        }

        static byte[] ReadFrame(BinaryReader r)
        {
            r.ReadByte();
            int length = r.ReadInt32();
            byte[] rest = r.ReadBytes(length);
            return BitConverter.GetBytes(length).Concat(rest).ToArray();
        }

        // At the start of each frame: new clients, then every whole frame received, unless a level is loading.
        internal static void Pump()
        {
            if (justConnected && client)
                Broadcast("OnConnectedToServer");
            justConnected = false;
            while (server && listener != null && listener.Pending())
            {
                var p = new Peer { tcp = listener.AcceptTcpClient(), index = nextIndex++ };
                p.stream = p.tcp.GetStream();
                if (peers.Count >= maxConnections) { p.tcp.Dispose(); continue; }
                peers.Add(p);
                var ms = new MemoryStream();
                var w = new BinaryWriter(ms);
                w.Write(13); w.Write(p.index); w.Write(0); w.Write(WelcomeMessage); w.Write(p.index);
                Write(p, ms.ToArray(), false);
                foreach (byte[] frame in buffered) Write(p, frame, false);
                Broadcast("OnPlayerConnected", new NetworkPlayer(p.index));
            }
            foreach (Peer p in peers.ToArray())
            {
                bool lost = false;
                try
                {
                    while (p.tcp.Available > 0)
                    {
                        var chunk = new byte[p.tcp.Available];
                        int n = p.stream.Read(chunk, 0, chunk.Length);
                        p.received.AddRange(chunk.Take(n));
                    }
                    lost = p.tcp.Client.Poll(0, SelectMode.SelectRead) && p.tcp.Available == 0;
                }
                catch (Exception) { lost = true; }
                while (Loop.LevelPending == false && p.received.Count >= 5 && p.received.Count >= 5 + BitConverter.ToInt32(p.received.ToArray(), 1))
                {
                    byte[] all = p.received.ToArray();
                    int length = BitConverter.ToInt32(all, 1);
                    byte[] frame = all.Skip(1).Take(4 + length).ToArray();
                    p.received.RemoveRange(0, 5 + length);
                    Receive(frame, all[0] == 1, p);
                    if (!peers.Contains(p)) break;
                }
                if (lost && peers.Contains(p) && (server || client))
                {
                    p.tcp.Dispose();
                    peers.Remove(p);
                    if (server) Broadcast("OnPlayerDisconnected", new NetworkPlayer(p.index));
                    else
                    {
                        Close();
                        Broadcast("OnDisconnectedFromServer", NetworkDisconnection.LostConnection);
                    }
                }
            }
            if (server ? peers.Count > 0 : client) SerializeViews();
        }

        static void Receive(byte[] frame, bool buffer, Peer from)
        {
            int target = BitConverter.ToInt32(frame, 4);
            var sender = new NetworkPlayer(BitConverter.ToInt32(frame, 8));
            Route(frame, sender.index, buffer);
            if (target != Everyone && target != me) return;
            var r = new BinaryReader(new MemoryStream(frame, 12, frame.Length - 12));
            byte kind = r.ReadByte();
            if (kind == InstantiateMessage)
            {
                string key = r.ReadString();
                object[] at = ReadValues(r);
                int[] ids = new int[r.ReadInt32()];
                for (int i = 0; i < ids.Length; i++) ids[i] = r.ReadInt32();
                Object prefab = key.StartsWith("name:") ? Loop.Prefab(key.Substring(5)) : Resources.Load(key);
                if (prefab) Make(prefab, (Vector3)at[0], (Quaternion)at[1], ids, sender);
                else Debug.LogError("Network.Instantiate: no prefab " + key + " here");
                return;
            }
            NetworkView view = NetworkView.ByKey(r.ReadString());
            if (!view) return;
            if (kind == RpcMessage)
            {
                string name = r.ReadString();
                view.Call(name, ReadValues(r), sender);
            }
            else if (kind == DestroyMessage) Object.Destroy(view.gameObject);
            else if (kind == SerializeMessage) view.Serialize(new BitStream(false, ReadValues(r).ToList()), sender);
        }

        // The owner of each view writes its state for the others.
        static void SerializeViews()
        {
            foreach (NetworkView view in Object.FindObjectsOfType<NetworkView>())
            {
                if (view.owner != player || !view.isEnabled) continue;
                var stream = new BitStream(true, new List<object>());
                if (!view.Serialize(stream, player) || stream.values.Count == 0) continue;
                string key = view.Key;
                Send(Everyone, false, w => { w.Write(SerializeMessage); w.Write(key); WriteValues(w, stream.values.ToArray()); });
            }
        }

        // RPC arguments and serialized state, each with its type.
        internal static void WriteValues(BinaryWriter w, object[] values)
        {
            w.Write(values.Length);
            foreach (object v in values)
                switch (v)
                {
                    case int i: w.Write('i'); w.Write(i); break;
                    case float f: w.Write('f'); w.Write(f); break;
                    case bool b: w.Write('b'); w.Write(b); break;
                    case string s: w.Write('s'); w.Write(s); break;
                    case NetworkPlayer p: w.Write('p'); w.Write(p.index); break;
                    case NetworkViewID id: w.Write('v'); w.Write(id.id); w.Write(id.owner.index); w.Write(id.instantiated); break;
                    case Vector3 v3: w.Write('3'); w.Write(v3.x); w.Write(v3.y); w.Write(v3.z); break;
                    case Quaternion q: w.Write('q'); w.Write(q.x); w.Write(q.y); w.Write(q.z); w.Write(q.w); break;
                    default: throw new ArgumentException("an RPC can't send a " + (v == null ? "null" : v.GetType().Name));
                }
        }
        static object[] ReadValues(BinaryReader r)
        {
            var values = new object[r.ReadInt32()];
            for (int i = 0; i < values.Length; i++)
                switch (r.ReadChar())
                {
                    case 'i': values[i] = r.ReadInt32(); break;
                    case 'f': values[i] = r.ReadSingle(); break;
                    case 'b': values[i] = r.ReadBoolean(); break;
                    case 's': values[i] = r.ReadString(); break;
                    case 'p': values[i] = new NetworkPlayer(r.ReadInt32()); break;
                    case 'v': values[i] = new NetworkViewID(r.ReadInt32(), new NetworkPlayer(r.ReadInt32()), r.ReadBoolean()); break;
                    case '3': values[i] = new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle()); break;
                    default: values[i] = new Quaternion(r.ReadSingle(), r.ReadSingle(), r.ReadSingle(), r.ReadSingle()); break;
                }
            return values;
        }
    }
}
