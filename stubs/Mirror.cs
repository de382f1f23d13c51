// Stand-in for Mirror (networking): the attributes and types that the game's scripts use.
using System;

namespace Mirror
{
    public class CommandAttribute : Attribute
    {
        public bool requiresAuthority = true;
    }

    public class ClientRpcAttribute : Attribute { }

    public class TargetRpcAttribute : Attribute { }

    public class NetworkConnection { }

    public class NetworkConnectionToClient : NetworkConnection { }

    public class NetworkBehaviour : UnityEngine.MonoBehaviour
    {
        public bool isServer { get; internal set; }
    }
}
