// Stand-in for Mirror (networking): carries Commands, ClientRpcs and TargetRpcs between one host
// (a server with its own client) and its client peers, all in one process. The weaver in
// stubs/Weaver turns each such method into a call of NetworkBehaviour.Send; the messages queue
// and are delivered in order by Deliver, with their arguments copied as serialization would.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Mirror
{
    public class CommandAttribute : Attribute
    {
        public bool requiresAuthority = true;
    }

    public class ClientRpcAttribute : Attribute { }

    public class TargetRpcAttribute : Attribute { }

    public class NetworkConnection
    {
        internal NetworkBehaviour peer;
    }

    public class NetworkConnectionToClient : NetworkConnection { }

    public class NetworkBehaviour : MonoBehaviour
    {
        private const BindingFlags Methods = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        public bool isServer { get; internal set; }
        internal NetworkConnectionToClient connection;

        protected void Send(string method, object[] args)
        {
            MethodInfo called = GetType().GetMethod(method, Methods);
            Type[] types = called.GetParameters().Select(p => p.ParameterType).ToArray();
            IEnumerable<NetworkConnection> targets = NetworkServer.connections;
            if (called.IsDefined(typeof(CommandAttribute)))
            {
                if (types.LastOrDefault() == typeof(NetworkConnectionToClient)) args[^1] = connection;
                targets = targets.Take(1);
            }
            else if (!isServer) return;
            else if (called.IsDefined(typeof(TargetRpcAttribute))) targets = new[] { (NetworkConnection)args[0] };

            string[] json = args.Select(a => a is NetworkConnection ? null : JsonUtility.ToJson(a)).ToArray();
            MethodInfo userCode = GetType().GetMethod("UserCode_" + method, Methods);
            foreach (NetworkConnection target in targets.ToList())
            {
                NetworkServer.queue.Enqueue(() => userCode.Invoke(target.peer,
                    json.Select((j, i) => j == null ? args[i] : JsonUtility.FromJson(j, types[i])).ToArray()));
            }
        }
    }

    public static class NetworkServer
    {
        internal static readonly List<NetworkConnectionToClient> connections = new List<NetworkConnectionToClient>();
        internal static readonly Queue<Action> queue = new Queue<Action>();

        public static void StartHost(NetworkBehaviour host)
        {
            connections.Clear();
            queue.Clear();
            host.isServer = true;
            Connect(host);
        }

        public static void Connect(NetworkBehaviour peer)
        {
            peer.connection = new NetworkConnectionToClient { peer = peer };
            connections.Add(peer.connection);
        }

        // Delivers the messages queued before this call; returns whether there were any.
        public static bool Deliver()
        {
            int count = queue.Count;
            for (int i = 0; i < count; i++) queue.Dequeue()();
            return count > 0;
        }
    }
}
