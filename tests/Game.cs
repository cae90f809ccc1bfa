using System.Collections.Generic;
using Steamworks;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The tests share the game's singletons and the engine's objects: one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// A fresh game for each test: the engine and Steam anew, the start's boot scene and its first frame.
static class Game
{
    public static readonly List<string> Logs = new List<string>();
    public static readonly Friend Ana = new Friend(76561190000000002, "Ana"), Bo = new Friend(76561190000000003, "Bo");

    public static void Start()
    {
        // Reset destroys the last test's singletons and empties the Application's events, so the
        // handler below is the only one.
        Engine.Reset();
        SteamClient.Reset();
        Logs.Clear();
        Application.logMessageReceived += (condition, stackTrace, type) => Logs.Add(condition);
        Scenes.Boot();
        Engine.RunFrame();
    }

    public static void Frames(int count)
    {
        for (int i = 0; i < count; i++)
        {
            Engine.RunFrame();
        }
    }

    /// <summary>
    /// Only direct children are searched, by name, and every child that matches is clicked.
    /// </summary>
    public static void Click(Component screen, string button)
    {
        for (int i = 0; i < screen.transform.childCount; i++)
        {
            if (screen.transform.GetChild(i).gameObject.name == button)
            {
                screen.transform.GetChild(i).GetComponent<Button>().onClick.Invoke();
            }
        }
    }
}
