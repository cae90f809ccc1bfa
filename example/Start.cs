// The start: Unity's part, not the game's. Unity would load the game's scenes and run their frames;
// here the scenes' objects are built with their serialized fields as the scenes hold them, then
// frames run and the game quits. The tests build their scenes through the same calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DungeonDelvers.BaseNetwork;
using Netcode.Transports.Facepunch;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Scenes
{
    public static void Main()
    {
        Boot();
        Engine.RunFrame();
        Console.WriteLine("Active scene: " + SceneManager.GetActiveScene().name);
        // Quit only raises the quitting event; the frame after it runs the destroys those handlers
        // queued before the program ends.
        Application.Quit();
        Engine.RunFrame();
    }

    // The boot scene, with the player prefab that PlayerSpawnManager holds.
    public static void Boot()
    {
        new GameObject("ApplicationController", typeof(ApplicationController));
        new GameObject("NetworkManager", typeof(NetworkManager), typeof(FacepunchTransport), typeof(NetworkObject), typeof(SteamNetworkManager));
        new GameObject("NetworkChatManager", typeof(NetworkObject), typeof(NetworkChatManager));

        // A prefab sits outside the scene and runs no lifecycle, so nothing on it wakes while its
        // fields are set.
        GameObject player = GameObject.CreatePrefab("Player", typeof(NetworkObject), typeof(CharacterController), typeof(PlayerController), typeof(PlayerCameraManager));
        GameObject view = Child("Camera", player, typeof(Camera), typeof(AudioListener));
        // Clones copy these disabled states, since Clone copies a behaviour's enabled flag with
        // its other fields.
        view.GetComponent<Camera>().enabled = false;
        view.GetComponent<AudioListener>().enabled = false;
        Set(player.GetComponent<PlayerCameraManager>(), "mainCamera", view.GetComponent<Camera>(), "mainAudioListener", view.GetComponent<AudioListener>());
        // Activation comes after playerPrefab is set, so Awake and OnEnable already see it.
        Activate<PlayerSpawnManager>(Inactive("PlayerSpawnManager", typeof(NetworkObject), typeof(PlayerSpawnManager)), "playerPrefab", player);

        GameObject console = Inactive("Console", typeof(ConsoleUIManager));
        // Child order counts: the tests take List as child 0 and the X button as child 2, so Clear
        // must be made before X.
        GameObject list = Child("List", console);
        GameObject line = GameObject.CreatePrefab("Line", typeof(RectTransform));
        Child("Text", line, typeof(TMP_Text));
        // The tests rely on maxConsoleInputs: 25 logs keep only the newest 20.
        Activate<ConsoleUIManager>(console, "consoleDisplaySingle", line, "container", Child("Content", list).GetComponent<RectTransform>(), "maxConsoleInputs", 20,
            "clearListButton", NewButton(console, "Clear"), "hideConsoleManagerButton", NewButton(console, "X"), "consoleDisplayContainer", list);
    }

    // The main menu's host screen: the lobby's name and seven buttons.
    public static HostLobbyManager HostLobbyScreen()
    {
        GameObject screen = Inactive("HostLobby", typeof(HostLobbyManager));
        // LobbyName is the screen's child 0, where the tests type the lobby's name.
        var fields = new List<object> { "lobbyNameInput", Child("LobbyName", screen, typeof(TMP_InputField)).GetComponent<TMP_InputField>() };
        foreach (string name in new[] { "private", "public", "easy", "medium", "hard", "legendary", "submit" })
        {
            // Each label names its field: "hard" sets hardButton, and the child's name is what
            // Game.Click looks for.
            fields.AddRange(new object[] { name + "Button", NewButton(screen, name) });
        }
        return Activate<HostLobbyManager>(screen, fields.ToArray());
    }

    // The join screen: the lobby list's container and the lobby card prefab.
    public static JoinLobbyManager JoinLobbyScreen()
    {
        GameObject card = GameObject.CreatePrefab("LobbyCard", typeof(RectTransform), typeof(LobbyDisplaySingleManager));
        // The tests expect a content height of 200 for two cards, 100 for each.
        card.GetComponent<RectTransform>().sizeDelta = new Vector2(400f, 100f);
        // The tests read the texts as children 1 to 3, so the Join button must be made first as
        // child 0.
        Set(card.GetComponent<LobbyDisplaySingleManager>(), "JoinLobbyButton", NewButton(card, "Join"),
            "LobbyName", Text(card, "Name"), "Difficulty", Text(card, "Difficulty"), "PlayerCount", Text(card, "Players"));
        GameObject screen = Inactive("JoinLobby", typeof(JoinLobbyManager));
        return Activate<JoinLobbyManager>(screen, "lobbyDisplaySingle", card, "container", Child("Content", screen));
    }

    // The lobby's party member card: the player's name and the ready image.
    public static PartyDisplaySingle PartyCard()
    {
        GameObject card = Inactive("PartyCard", typeof(PartyDisplaySingle));
        return Activate<PartyDisplaySingle>(card, "playerName", Text(card, "Name"), "readyImage", Child("Ready", card, typeof(Image)).GetComponent<Image>());
    }

    // A scene object is held inactive while its fields are set, as Unity deserializes them before Awake.
    static GameObject Inactive(string name, params Type[] components)
    {
        var gameObject = new GameObject(name);
        gameObject.SetActive(false);
        foreach (Type type in components)
        {
            gameObject.AddComponent(type);
        }
        return gameObject;
    }

    static T Activate<T>(GameObject gameObject, params object[] fields) where T : Component
    {
        T script = gameObject.GetComponent<T>();
        Set(script, fields);
        gameObject.SetActive(true);
        return script;
    }

    /// <summary>
    /// Fields come as name and value pairs. An odd count throws, and an unknown name gives a null
    /// FieldInfo and throws. Private fields are found only where the target's own type declares
    /// them.
    /// </summary>
    static void Set(object target, params object[] fields)
    {
        for (int i = 0; i < fields.Length; i += 2)
        {
            target.GetType().GetField((string)fields[i], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, fields[i + 1]);
        }
    }

    static GameObject Child(string name, GameObject parent, params Type[] components)
    {
        // A RectTransform always goes first, so the constructor builds it as the transform and not
        // as a second component.
        var child = new GameObject(name, components.Prepend(typeof(RectTransform)).ToArray());
        child.transform.SetParent(parent.transform);
        return child;
    }

    static Button NewButton(GameObject parent, string label)
    {
        GameObject button = Child(label, parent, typeof(Button));
        Text(button, label).text = label;
        return button.GetComponent<Button>();
    }

    static TMP_Text Text(GameObject parent, string name) => Child(name, parent, typeof(TMP_Text)).GetComponent<TMP_Text>();
}
