// Working replacement for Mirror (networking) inside one process: the attributes, NetworkBehaviour, and a
// network of one host peer (server and its own client) and any number of client peers. The weaver
// (stubs/Mirror.Weaver) makes each [Command] and [ClientRpc] method send its call through Send, and guards
// each [Server] and [Client] method with Guard.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text.Json;
using UnityEngine;

namespace Mirror
{
    [AttributeUsage(AttributeTargets.Method)]
    public class CommandAttribute : Attribute
    {
        public bool requiresAuthority = true;
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ClientRpcAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Method)]
    public class ServerAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Method)]
    public class ClientAttribute : Attribute { }

    public class NetworkPeer
    {
        public static NetworkPeer host;
        public static List<NetworkPeer> clients = new List<NetworkPeer>();
        public static NetworkPeer building;

        public readonly bool isServer;
        internal readonly List<NetworkBehaviour> behaviours = new List<NetworkBehaviour>();

        public NetworkPeer(bool _isServer) { isServer = _isServer; }

        public static void Reset()
        {
            host = new NetworkPeer(true);
            clients = new List<NetworkPeer>();
        }

        internal void Deliver(Type _type, string _method, object[] _args)
        {
            // The target is the first behaviour of that exact type on the receiving peer, unlike
            // Mirror, which routes each call to the matching object by its network id.
            NetworkBehaviour target = behaviours.First(b => b.GetType() == _type && b != null);
            MethodInfo m = _type.GetMethod("UserCode_" + _method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            try { m.Invoke(target, Copy(_args)); }
            catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
        }

        private static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };

        private static object[] Copy(object[] _args) => _args.Select(a => a == null || a is string || a.GetType().IsPrimitive || a.GetType().IsEnum ? a
            : JsonSerializer.Deserialize(JsonSerializer.Serialize(a, a.GetType(), options), a.GetType(), options)).ToArray();
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        private readonly NetworkPeer peer = NetworkPeer.building;

        public NetworkBehaviour() { peer?.behaviours.Add(this); }

        public bool isServer => peer != null && peer.isServer;
        public bool isClient => peer != null;

        /// <summary>
        /// Commands run on the host with no check of authority or of client activity, and
        /// requiresAuthority is never read, while Mirror drops a command sent without authority.
        /// </summary>
        protected void SendCommand(string _method, object[] _args) => NetworkPeer.host.Deliver(GetType(), _method, _args);

        protected bool Guard(bool _server, string _method)
        {
            if (_server ? isServer : isClient) { return true; }
            Debug.LogWarning($"[{(_server ? "Server" : "Client")}] function '{_method}' called when {(_server ? "server" : "client")} was not active");
            return false;
        }

        protected void SendRPC(string _method, object[] _args)
        {
            if (!isServer)
            {
                Debug.LogError($"RPC Function {GetType().Name}.{_method} called without an active server.");
                return;
            }
            NetworkPeer.host.Deliver(GetType(), _method, _args);
            foreach (var client in NetworkPeer.clients.ToArray()) client.Deliver(GetType(), _method, _args);
        }
    }
}
