/*
 * Spawns player objects over the network through a single persistent instance.
 */
using TMPro;
using Unity.Netcode;
using UnityEngine;

public class PlayerSpawnManager : NetworkBehaviour
{
    public static PlayerSpawnManager Instance { get; private set; }

    [SerializeField] private GameObject playerPrefab;

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
        }

        DontDestroyOnLoad(gameObject);
    }

    public override void OnNetworkSpawn()
    {
        base.OnNetworkSpawn();
    }


    /// <summary>
    /// RequireOwnership is false, so any client can request a spawn. The server instantiates the
    /// prefab and spawns it as the player object for the given client id, destroyed with the scene.
    /// </summary>
    [ServerRpc(RequireOwnership = false)]
    public void SpawnPlayerServerRpc(ulong clientId, string name)
    {
        Debug.Log("Spawning character with id: " + clientId.ToString());


        GameObject newPlayer = Instantiate(playerPrefab);
        newPlayer.GetComponent<NetworkObject>().SpawnAsPlayerObject(clientId, true);
        // The name is set after spawning and only on the instance where the RPC runs.
        newPlayer.name = name;
    }

    /// <summary>
    /// Same as SpawnPlayerServerRpc, but the prefab is placed at the given position and rotation
    /// before spawning.
    /// </summary>
    [ServerRpc(RequireOwnership = false)]
    public void SpawnPlayerWithTransformServerRpc(ulong clientId, string name, Vector3 position, Quaternion rotation)
    {
        Debug.Log("Spawning character with id: " + clientId.ToString());


        GameObject newPlayer = Instantiate(playerPrefab, position, rotation);
        newPlayer.GetComponent<NetworkObject>().SpawnAsPlayerObject(clientId, true);
        newPlayer.name = name;
    }
}
