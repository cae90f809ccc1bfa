/*
 * Names the persistent player object after the local client id and keeps it across scenes.
 */
using Unity.Netcode;
using UnityEngine;

public class PersistentPlayerManager : MonoBehaviour
{
    private void Start()
    {
        gameObject.name = "SteamPlayer:" + NetworkManager.Singleton.LocalClientId.ToString();
        DontDestroyOnLoad(gameObject);
    }
}
