/*
 * Keeps the process-wide connection and scene-state flags in one singleton that persists across
 * scene loads, and the networking code updates these flags as it hosts, joins and disconnects. On
 * startup it loads the MainMenu scene. On quit it asks the Steam network manager to disconnect.
 * The lobby and game-session flags are changed through setters that clear the other flag first.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
namespace DungeonDelvers.BaseNetwork
{

    
    public class ApplicationController : MonoBehaviour
    {
        public bool isConnected = false;
        public bool isHost = false;
        public bool inLobby = false;
        public bool inGameSession = false;
        public ulong clientId;
        public ulong localSteamId;
        public bool isTyping = false;

        public static ApplicationController Instance { get; private set; }
        private void Awake()
        {
            // The first instance survives scene loads, and any later copy destroys its own
            // GameObject.
            if (Instance == null)
            {
                Instance = this;
                DontDestroyOnLoad(this.gameObject);
            }
            else
            {
                Destroy(this.gameObject);
            }

            Application.quitting += OnApplicationQuit;
        }
        private void OnApplicationQuit()
        {
            Debug.Log("Shutting Down");
            Application.quitting -= OnApplicationQuit;
            // Disconnect leaves the Steam lobby, shuts down Netcode, resets these flags and
            // reloads MainMenu.
            SteamNetworkManager.Instance.Disconnect();
        }

        private void Start()
        {
            Debug.Log("Setup Complete: Loading MainMenu");
            SceneManager.LoadScene("MainMenu");
        }

        public void HostCreated()
        {
            isConnected = true;
            isHost = true;
        }

        public void SetClient()
        {
            isConnected = true;
            isHost = false;
        }

        public void Disconnected()
        {
            isHost = false;
            isConnected = false;
            // Clearing the lobby through SetInLobby also clears any active game session.
            SetInLobby(false);
        }
        public void SetInLobby(bool value)
        {
            if (inGameSession)
            {
                SetGameSession(false);
            }

            inLobby = value;
        }
        public void SetGameSession(bool value)
        {
            if (inLobby)
            {
                SetInLobby(false);
            }

            inGameSession = value;
        }
    }

}
