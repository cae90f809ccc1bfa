/*
 * Joins Steam lobbies to Netcode for GameObjects through the Facepunch transport. A host stores
 * its preferences, and InitiateHost creates a Steam lobby and starts Netcode as host. The
 * lobby-created callback then sets visibility, joinability, the game server and the name and level
 * data. A joiner accepts a friend join request and enters the lobby, and InitiateClient then aims
 * the transport at the owner's SteamId. Disconnect tears down the lobby, the Netcode session and
 * the scene together.
 */
using Steamworks;
using Netcode.Transports.Facepunch;
using Steamworks.Data;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.SceneManagement;
namespace DungeonDelvers.BaseNetwork
{


    public class SteamNetworkManager : NetworkBehaviour
    {
        public static SteamNetworkManager Instance {  get; private set; }

        public Lobby? CurrentLobby { get; private set; }
        public string lobbyName { get; private set; }
        public bool isLobbyPublic { get; private set; }
        public int difficultyLevel { get; private set; }
        public ushort maxPlayers { get; private set; } = 4;

        FacepunchTransport SteamTransport;

        public void Start()
        {
            // The first instance registers itself and subscribes to the Steam callbacks, while
            // later copies destroy themselves before subscribing.
            if (Instance == null)
            {
                Instance = this;
            }
            else
            {
                Destroy(this.gameObject);
                return;
            }
            SteamTransport = GetComponent<FacepunchTransport>();

            Steamworks.SteamMatchmaking.OnLobbyCreated += SteamMatchmaking_OnLobbyCreated;
            Steamworks.SteamMatchmaking.OnLobbyEntered += SteamMatchmaking_OnLobbyEntered;
            Steamworks.SteamMatchmaking.OnLobbyMemberJoined += SteamMatchmaking_OnLobbyMemberJoined;
            Steamworks.SteamMatchmaking.OnLobbyMemberLeave += SteamMatchmaking_OnLobbyMemberLeave;
            Steamworks.SteamMatchmaking.OnLobbyInvite += SteamMatchmaking_OnLobbyInvite;
            Steamworks.SteamMatchmaking.OnLobbyGameCreated += SteamMatchmaking_OnLobbyGameCreated;
            Steamworks.SteamFriends.OnGameLobbyJoinRequested += SteamFriends_OnGameLobbyJoinRequest;
        }

        /// <summary>
        /// Removes every handler added in Start, so Steam callbacks stop reaching a disabled
        /// component.
        /// </summary>
        private void OnDisable()
        {

            Steamworks.SteamMatchmaking.OnLobbyCreated -= SteamMatchmaking_OnLobbyCreated;
            Steamworks.SteamMatchmaking.OnLobbyEntered -= SteamMatchmaking_OnLobbyEntered;
            Steamworks.SteamMatchmaking.OnLobbyMemberJoined -= SteamMatchmaking_OnLobbyMemberJoined;
            Steamworks.SteamMatchmaking.OnLobbyMemberLeave -= SteamMatchmaking_OnLobbyMemberLeave;
            Steamworks.SteamMatchmaking.OnLobbyInvite -= SteamMatchmaking_OnLobbyInvite;
            Steamworks.SteamMatchmaking.OnLobbyGameCreated -= SteamMatchmaking_OnLobbyGameCreated;
            Steamworks.SteamFriends.OnGameLobbyJoinRequested -= SteamFriends_OnGameLobbyJoinRequest;
        }
        private async void SteamFriends_OnGameLobbyJoinRequest(Lobby lobby, SteamId id)
        {
            // After a successful join, Steam reports the entry through OnLobbyEntered, which
            // starts the client.
            RoomEnter roomEnter = await lobby.Join();

            if (roomEnter != RoomEnter.Success)
            {
                Debug.LogError("OnGameLobbyJoinRequest: Failed to join lobby");
            }
            else
            {
                CurrentLobby = lobby;
                Debug.Log("OnGameLobbyJoinRequest: Joined lobby");
            }
        }
        private void SteamMatchmaking_OnLobbyGameCreated(Lobby lobby, uint arg2, ushort arg3, SteamId id)
        {
            // This runs on members after the owner calls SetGameServer in the lobby-created
            // handler, and it moves them to the Lobby scene.
            SceneManager.LoadScene("Lobby");
        }

        private void SteamMatchmaking_OnLobbyInvite(Friend friend, Lobby lobby)
        {
            Debug.Log("OnLobbyInvite: Lobby invite from " + friend.Name);
        }

        private void SteamMatchmaking_OnLobbyMemberLeave(Lobby lobby, Friend friend)
        {
            // Only the server announces these events, so each chat line is broadcast once rather
            // than once per client.
            if (NetworkManager.Singleton.IsServer)
            {
                NetworkChatManager.Instance.ServerMessage(friend.Name + " has left the lobby");
            }
        }

        private void SteamMatchmaking_OnLobbyMemberJoined(Lobby lobby, Friend friend)
        {
            if (NetworkManager.Singleton.IsServer)
            {
                NetworkChatManager.Instance.ServerMessage(friend.Name + " has joined the lobby");
            }
        }
        private void SteamMatchmaking_OnLobbyEntered(Lobby lobby)
        {
            ApplicationController.Instance.SetInLobby(true);
            // A host already has its lobby and Netcode session from InitiateHost, so only
            // non-hosts record the lobby and connect to its owner.
            if (NetworkManager.Singleton.IsHost) { return; }
            CurrentLobby = lobby;

            InitiateClient(lobby.Owner.Id);
        }

        private void SteamMatchmaking_OnLobbyCreated(Result result, Lobby lobby)
        {
            if (result != Result.OK)
            {
                Debug.Log("OnLobbyCreated: Lobby result was not OK");
            }

            // isLobbyPublic comes from SetLobbyPreferences, so preferences must be set before
            // InitiateHost for them to apply.
            if (isLobbyPublic)
            {
                lobby.SetPublic();
            }
            else
            {
                lobby.SetPrivate();
            }

            lobby.SetJoinable(true);
            // Naming the owner as game server gives members the host to connect to.
            lobby.SetGameServer(lobby.Owner.Id);

            SetLobbyData();
        }

        public async void InitiateHost()
        {
            NetworkManager.Singleton.OnServerStarted += OnServerStarted;
            ApplicationController.Instance.clientId = NetworkManager.Singleton.LocalClientId;
            // maxPlayers, which is 4 by default, caps the lobby size. A null result means creation
            // failed, and the method then returns before any host state is set.
            CurrentLobby = await SteamMatchmaking.CreateLobbyAsync(maxPlayers);

            if (CurrentLobby == null) { return; }

            ApplicationController.Instance.HostCreated();

            NetworkManager.Singleton.StartHost();
        }



        public void InitiateClient(SteamId steamId)
        {

            NetworkManager.Singleton.OnClientConnectedCallback += OnClientConnected;
            NetworkManager.Singleton.OnClientDisconnectCallback += OnClientDisconnected;

            // The transport connects to a single Steam user, here the lobby owner acting as host.
            SteamTransport.targetSteamId = steamId;

            // A true result only means the client started. The connection completes later, in
            // OnClientConnected.
            if (NetworkManager.Singleton.StartClient())
            {
                ApplicationController.Instance.SetClient();
                ApplicationController.Instance.clientId = NetworkManager.Singleton.LocalClientId;
                Debug.Log("InitiateClient: Successfully started client with id: " + NetworkManager.Singleton.LocalClientId);
            }
            else
            {
                Debug.Log("InitiateClient: Failed to start client");

            }
        }

        void OnServerStarted()
        {

            Debug.Log("OnServerStarted: Server Started");
        }

        // Method to handle when a client successfully connects
        private void OnClientConnected(ulong clientId)
        {
            // The callback's clientId argument is ignored, and the local id is read again once
            // connected.
            ApplicationController.Instance.clientId = NetworkManager.Singleton.LocalClientId;
        }
        private void OnClientDisconnected(ulong clientId)
        {
            Debug.Log("OnClientDisconnected: Client Disconnected");
        }

        public void Disconnect()
        {

            // The lobby is left first, so this still happens when NetworkManager no longer exists.
            CurrentLobby?.Leave();
            if (NetworkManager.Singleton == null) { return; }
            if (NetworkManager.Singleton.IsHost)
            {
                NetworkManager.Singleton.OnServerStarted -= OnServerStarted;
            }
            else
            {
                NetworkManager.Singleton.OnClientConnectedCallback -= OnClientConnected;
            }
            CurrentLobby = null;
            // Passing true discards queued Netcode messages. The flags are then reset and MainMenu
            // is loaded.
            NetworkManager.Singleton.Shutdown(true);
            ApplicationController.Instance.Disconnected();
            SceneManager.LoadScene("MainMenu");

            Debug.Log("Disconnected");
        }

        /// <summary>
        /// As a default ServerRpc it can only be invoked by this object's owner, and it tells every
        /// client to leave the Steam lobby.
        /// </summary>
        [ServerRpc]
        public void CloseLobbyServerRpc()
        {
            Debug.Log("Closing Lobby");
            CloseLobbyClientRpc();
        }

        [ClientRpc]
        public void CloseLobbyClientRpc()
        {
            CurrentLobby?.Leave();
        }

        public void SetLobbyPreferences(string name, int level, bool isPublic)
        { 
            // These values are only stored here. They reach Steam when the lobby-created handler
            // runs.
            lobbyName = name;
            difficultyLevel = level;
            isLobbyPublic = isPublic;
        }

        void SetLobbyData()
        {
            if (CurrentLobby == null) { return; }
            // Steam lobby data is string-valued, so the level is written as text.
            CurrentLobby.Value.SetData("name", lobbyName);
            CurrentLobby.Value.SetData("level", difficultyLevel.ToString());
        }

        public string GetLobbyData(string key)
        {
            // Returns null when there is no lobby. Keys match those written by SetLobbyData, such
            // as name and level.
            if (CurrentLobby == null) { return null; }
            return CurrentLobby.Value.GetData(key);

        }


    }
}
