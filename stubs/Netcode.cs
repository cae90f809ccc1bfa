// Stand-in for Unity's Netcode for GameObjects (Unity.Netcode) and its Facepunch transport
// (Netcode.Transports.Facepunch): this process is one peer, with no second machine to reach, so an
// RPC called here runs here. The transport's Update pumps Steam's callbacks each frame.
using System;
using System.Linq;
using Netcode.Transports.Facepunch;
using UnityEngine;

namespace Unity.Netcode
{
    [AttributeUsage(AttributeTargets.Method)]
    public class ServerRpcAttribute : Attribute
    {
        public bool RequireOwnership = true;
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ClientRpcAttribute : Attribute { }

    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager Singleton { get; private set; }
        public bool IsServer { get; private set; }
        public bool IsHost { get; private set; }
        public bool IsClient { get; private set; }
        public ulong LocalClientId { get; private set; }
        public event Action OnServerStarted;
        public event Action<ulong> OnClientConnectedCallback, OnClientDisconnectCallback;

        void Awake()
        {
            if (Singleton == null)
            {
                Singleton = this;
            }
            DontDestroyOnLoad(gameObject);
        }

        // Server and client at once, with the server's client id 0.
        public bool StartHost()
        {
            IsServer = IsHost = IsClient = true;
            LocalClientId = 0;
            OnServerStarted?.Invoke();
            return true;
        }

        // Connects through the transport to its target Steam user, and gets a client id of its own.
        public bool StartClient()
        {
            if (GetComponent<FacepunchTransport>().targetSteamId == 0)
            {
                return false;
            }
            IsClient = true;
            LocalClientId = 1;
            OnClientConnectedCallback?.Invoke(LocalClientId);
            return true;
        }

        public void Shutdown(bool discardMessageQueue = false)
        {
            if (IsClient && !IsHost)
            {
                OnClientDisconnectCallback?.Invoke(LocalClientId);
            }
            IsServer = IsHost = IsClient = false;
            LocalClientId = 0;
        }
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        public virtual void OnNetworkSpawn() { }
    }

    public class NetworkObject : MonoBehaviour
    {
        ulong? ownerClientId;

        public ulong OwnerClientId => ownerClientId.GetValueOrDefault();
        public bool IsOwner => NetworkManager.Singleton != null && ownerClientId == NetworkManager.Singleton.LocalClientId;

        public void SpawnAsPlayerObject(ulong clientId, bool destroyWithScene = false)
        {
            ownerClientId = clientId;
            foreach (NetworkBehaviour behaviour in gameObject.components.OfType<NetworkBehaviour>())
            {
                behaviour.OnNetworkSpawn();
            }
        }
    }
}

namespace Netcode.Transports.Facepunch
{
    public class FacepunchTransport : MonoBehaviour
    {
        public ulong targetSteamId;

        void Update() => Steamworks.SteamClient.RunCallbacks();
    }
}
