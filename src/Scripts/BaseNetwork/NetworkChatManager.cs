/*
 * Relays chat text to every connected client. The server broadcasts directly, a client can route a
 * message through the server, and each client raises a static event so listeners need no reference
 * to the instance.
 */
using Unity.Netcode;
using UnityEngine;
namespace DungeonDelvers.BaseNetwork
{

    public class NetworkChatManager : NetworkBehaviour
    {
        public delegate void ChatMessageRecieved(string message);
        public static event ChatMessageRecieved OnChatMessageRecieved;

        public static NetworkChatManager Instance { get; private set; }

        public void Awake()
        {
            if(Instance == null)
            {
                Instance = this;
                DontDestroyOnLoad(this.gameObject);
            }
            else
            {
                Destroy(this.gameObject);
            }
        }

        public override void OnNetworkSpawn()
        {
            base.OnNetworkSpawn();

        }
        public void ServerMessage(string message)
        {
            // Only the server may broadcast, so on a client this call does nothing.
            if (NetworkManager.Singleton.IsServer == false) { return; }

            SendMessageToClientRpc(message);

        }

        /// <summary>
        /// RequireOwnership false lets clients that don't own this object send chat through the
        /// server.
        /// </summary>
        [ServerRpc(RequireOwnership = false)]
        public void SendMessageToServerRpc(string message)
        {
            SendMessageToClientRpc(message);
        }

        [ClientRpc]
        public void SendMessageToClientRpc(string message)
        {
            OnChatMessageRecieved?.Invoke(message);
        }


    }
}
