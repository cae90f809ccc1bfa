/*
 * Tests spawning, local movement input, per-player camera and audio, the persistent player and the
 * party card. SpawnPlayers starts a host without a lobby and spawns players for clients 0 and 1.
 * It then runs a frame so that both players can be found by the names passed in. The movement test
 * holds keys across frames and asserts exact positions, which depend on the movement tuning.
 */
using System.Linq;
using DungeonDelvers.BaseNetwork;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class PlayerTests
{
    // The host's player, owned by client 0, and another client's, as PlayerSpawnManager spawns them.
    static (Transform own, Transform other) SpawnPlayers()
    {
        Game.Start();
        NetworkManager.Singleton.StartHost();
        // Client 0 is the host itself, so "Delver" is the locally owned player.
        PlayerSpawnManager.Instance.SpawnPlayerServerRpc(0, "Delver");
        PlayerSpawnManager.Instance.SpawnPlayerServerRpc(1, "Guest");
        Engine.RunFrame();
        return (GameObject.Find("Delver").transform, GameObject.Find("Guest").transform);
    }

    [Fact]
    public void SpawningGivesANamedPlayerOwnedByTheClientWhereAsked()
    {
        (Transform own, Transform other) = SpawnPlayers();
        Quaternion east = Quaternion.LookRotation(Vector3.right, Vector3.up);
        PlayerSpawnManager.Instance.SpawnPlayerWithTransformServerRpc(2, "Placed", new Vector3(3f, 0f, 4f), east);

        Transform placed = GameObject.Find("Placed").transform;
        // Each player's owner is the client id passed to the spawn call.
        Assert.Equal(new ulong[] { 0, 1, 2 }, new[] { own, other, placed }.Select(p => p.GetComponent<NetworkObject>().OwnerClientId));
        Assert.True(own.GetComponent<NetworkObject>().IsOwner);
        Assert.Equal(new Vector3(3f, 0f, 4f), placed.position);
        Assert.Equal(east, placed.rotation);
    }

    [Fact]
    public void TheLocalPlayerMovesSprintsTurnsAndJumpsUnlessTyping()
    {
        (Transform own, Transform other) = SpawnPlayers();
        // While typing is on, movement and jump are ignored, and the player stays at the origin
        // for 10 frames.
        ApplicationController.Instance.isTyping = true;
        Keyboard.Press("Move", new Vector2(0f, 1f));
        Keyboard.Press("Jump");
        Game.Frames(10);
        Assert.Equal(Vector3.zero, own.position);

        ApplicationController.Instance.isTyping = false;
        Game.Frames(50);
        // These exact positions come from holding "Move" for each 50-frame block. Any change to
        // speed, acceleration or frame time breaks them.
        Assert.Equal(new Vector3(0f, 0f, 0.75377f), own.position);
        Keyboard.Press("Sprint");
        Game.Frames(50);
        // With Sprint pressed, the next 50 frames gain 2.70579 on z instead of 0.75377.
        Assert.Equal(new Vector3(0f, 0f, 3.45956f), own.position);
        Keyboard.Press("Sprint");
        Game.Frames(50);
        // After a second press of Sprint, the gain is 1.83472.
        Assert.Equal(new Vector3(0f, 0f, 5.29428f), own.position);
        // The other client's player ignores local input.
        Assert.Equal(Vector3.zero, other.position);

        Keyboard.Press("Move", new Vector2(1f, 0f));
        Game.Frames(25);
        // Sideways input turns the player to face +x and moves it that way.
        Assert.True(own.forward.x > 0.1f && own.position.x > 0.1f);

        Keyboard.Release("Move");
        Game.Frames(300);
        Vector3 released = own.position;
        Game.Frames(10);
        // 300 frames after release the player has settled and moves less than 0.01 in 10 more
        // frames.
        Assert.True((own.position - released).magnitude < 0.01f);
        Keyboard.Press("Jump");
        Game.Frames(10);
        Assert.True(own.position.y > 0.5f);
        Game.Frames(60);
        // A jump rises above 0.5 within 10 frames and lands at exactly 0 within 60 more.
        Assert.Equal(0f, own.position.y);
        Keyboard.Press("Jump");
        Game.Frames(5);
        // Landing allows a second jump.
        Assert.True(own.position.y > 0.2f);
    }

    [Fact]
    public void OnlyTheLocalPlayerHasCameraAndListenerAndThePersistentPlayerIsNamedAndKept()
    {
        (Transform own, Transform other) = SpawnPlayers();
        Assert.True(own.GetComponentInChildren<Camera>().enabled && own.GetComponentInChildren<AudioListener>().enabled);
        // Only the owner's camera and listener are enabled.
        Assert.False(other.GetComponentInChildren<Camera>().enabled || other.GetComponentInChildren<AudioListener>().enabled);

        var persistent = new GameObject("Player", typeof(PersistentPlayerManager));
        Engine.RunFrame();
        SceneManager.LoadScene("Lobby");
        Engine.RunFrame();
        // After a frame and a scene load, the same object survives and is renamed "SteamPlayer:0".
        Assert.Same(persistent, GameObject.Find("SteamPlayer:0"));
    }

    [Fact]
    public void ThePartyCardShowsTheNameAndReadiness()
    {
        Game.Start();
        PartyDisplaySingle card = Scenes.PartyCard();
        card.SetCard("Ana", true);
        Assert.Equal("Ana", card.GetComponentInChildren<TMPro.TMP_Text>().text);
        // A ready card shows green, and SetReady(false) turns it red.
        Assert.Equal(Color.green, card.GetComponentInChildren<Image>().color);
        card.SetReady(false);
        Assert.Equal(Color.red, card.GetComponentInChildren<Image>().color);
    }
}
