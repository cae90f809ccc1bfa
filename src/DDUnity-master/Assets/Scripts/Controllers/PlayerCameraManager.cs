/*
 * Turns on the camera and audio listener only for the player object owned by the local client.
 */
using Unity.Netcode;
using UnityEngine;

public class PlayerCameraManager : MonoBehaviour
{
    [SerializeField] private Camera mainCamera;
    [SerializeField] private AudioListener mainAudioListener;
    

    public void Start()
    {
        NetworkObject netObject = gameObject.GetComponent<NetworkObject>();

        // Non-owned copies are left untouched, so they keep whatever enabled state the prefab
        // gives them.
        if (netObject.IsOwner)
        {
            mainCamera.enabled = true;
            mainAudioListener.enabled = true;
        }
    }
}
