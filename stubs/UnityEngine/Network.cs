// Stand-in for the Unity engine's legacy networking (Network, NetworkView, NetworkViewID, NetworkPlayer,
// NetworkMessageInfo, BitStream and their enums), so the game builds and runs headless on .NET. Only the local
// peer exists: it is the server (player 0), RPCs meant for it run right away, and no remote peer is reached.
// A server holds its UDP listen port (shared only with sockets that allow reuse, like the game's host
// listener), so a port that something else holds fails as in the engine.
using System;
using System.Collections.Generic;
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
        readonly int slot;   // index + 1, so that the default value is the unset player "-1"
        internal NetworkPlayer(int index) { slot = index + 1; }

        public static bool operator ==(NetworkPlayer a, NetworkPlayer b) { return a.slot == b.slot; }
        public static bool operator !=(NetworkPlayer a, NetworkPlayer b) { return a.slot != b.slot; }
        public override bool Equals(object o) { return o is NetworkPlayer p && p.slot == slot; }
        public override int GetHashCode() { return slot; }
        public override string ToString() { return (slot - 1).ToString(); }
    }

    public struct NetworkViewID
    {
        static int lastId;
        readonly int id;
        readonly NetworkPlayer viewOwner;
        NetworkViewID(int id, NetworkPlayer owner) { this.id = id; viewOwner = owner; }
        internal static NetworkViewID Allocate() { return new NetworkViewID(++lastId, Network.player); }

        public static NetworkViewID unassigned { get { return default(NetworkViewID); } }
        public NetworkPlayer owner { get { return viewOwner; } }

        public static bool operator ==(NetworkViewID a, NetworkViewID b) { return a.id == b.id; }
        public static bool operator !=(NetworkViewID a, NetworkViewID b) { return a.id != b.id; }
        public override bool Equals(object o) { return o is NetworkViewID v && v.id == id; }
        public override int GetHashCode() { return id; }
        public override string ToString() { return id == 0 ? "Unassigned" : "AllocatedID: " + id; }
    }

    public struct NetworkMessageInfo
    {
        readonly NetworkPlayer from;
        internal NetworkMessageInfo(NetworkPlayer sender) { from = sender; }
        public NetworkPlayer sender { get { return from; } }
    }

    public class BitStream
    {
        readonly List<object> values = new List<object>();
        readonly bool writing;
        int read;

        public bool isWriting { get { return writing; } }
        public void Serialize(ref Vector3 value) { Value(ref value); }
        public void Serialize(ref Quaternion value) { Value(ref value); }
        void Value<T>(ref T value)
        {
            if (writing) values.Add(value);
            else if (read < values.Count) value = (T)values[read++];
        }
    }

    public class NetworkView : Behaviour
    {
        // Every view gets its id when made, like the scene ids Unity gives; Network.Instantiate gives new ones.
        public NetworkViewID viewID = NetworkViewID.Allocate();

        public NetworkPlayer owner { get { return viewID.owner; } }

        public static NetworkView Find(NetworkViewID viewID)
        {
            NetworkView found = Object.FindObjectsOfType<NetworkView>().FirstOrDefault(v => v.viewID == viewID);
            if (!found) Debug.LogError("View ID " + viewID + " not found during lookup. Strange behaviour may occur");
            return found;
        }

        // The local peer is the server: it receives All, AllBuffered, and Server unless it is a client.
        public void RPC(string name, RPCMode mode, params object[] args)
        {
            if (mode == RPCMode.Others || mode == RPCMode.OthersBuffered) return;
            if (mode == RPCMode.Server && Network.isClient) return;
            Call(name, args ?? new object[0]);
        }
        public void RPC(string name, NetworkPlayer target, params object[] args)
        {
            if (target == Network.player) Call(name, args ?? new object[0]);
        }

        // Calls the [RPC] methods of that name on the object's scripts; a trailing NetworkMessageInfo is filled in.
        void Call(string name, object[] args)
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
                        callArgs = args.Append(new NetworkMessageInfo(Network.player)).ToArray();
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
    }

    public static class Network
    {
        internal static bool server;
        static Socket socket;

        public static NetworkPlayer player { get { return new NetworkPlayer(0); } }
        public static NetworkPlayer[] connections { get { return new NetworkPlayer[0]; } }
        public static bool isServer { get { return server; } }
        public static bool isClient { get { return false; } }

        public static NetworkConnectionError InitializeServer(int connections, int listenPort, bool useNat)
        {
            if (server)
            {
                Debug.LogError("Failed to initialize network interface. Is the listen port already in use?");
                return NetworkConnectionError.CreateSocketOrThreadFailure;
            }
            socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            try { socket.Bind(new IPEndPoint(IPAddress.Any, listenPort)); }
            catch (SocketException e)
            {
                Close();
                Debug.LogError("Failed to initialize network interface. Is the listen port already in use? " + e.Message);
                return NetworkConnectionError.CreateSocketOrThreadFailure;
            }
            server = true;
            foreach (MonoBehaviour mb in Object.FindObjectsOfType<MonoBehaviour>()) Messages.Send(mb, "OnServerInitialized");
            return NetworkConnectionError.NoError;
        }

        public static NetworkConnectionError Connect(string IP, int remotePort)
        {
            Debug.Log("Network.Connect to " + IP + ":" + remotePort + " failed: no remote peers in this headless build");
            return NetworkConnectionError.ConnectionFailed;
        }

        public static void Disconnect()
        {
            if (!server) return;
            Close();
            foreach (MonoBehaviour mb in Object.FindObjectsOfType<MonoBehaviour>())
                Messages.Send(mb, "OnDisconnectedFromServer", NetworkDisconnection.Disconnected);
        }

        internal static void Close()
        {
            server = false;
            socket?.Dispose();
            socket = null;
        }

        // Object.Instantiate, new view ids owned by this peer, then OnNetworkInstantiate on the copy's scripts.
        public static Object Instantiate(Object prefab, Vector3 position, Quaternion rotation, int group)
        {
            Object clone = Object.Instantiate(prefab, position, rotation);
            GameObject go = clone as GameObject ?? (clone as Component)?.gameObject;
            if (!go) return clone;
            foreach (NetworkView v in go.GetComponentsInChildren<NetworkView>(true)) v.viewID = NetworkViewID.Allocate();
            var info = new NetworkMessageInfo(player);
            foreach (MonoBehaviour mb in go.GetComponents<MonoBehaviour>())
                if (!mb.destroyed) Messages.Send(mb, "OnNetworkInstantiate", info);
            return clone;
        }

        public static void Destroy(GameObject gameObject) { Object.Destroy(gameObject); }
    }
}
