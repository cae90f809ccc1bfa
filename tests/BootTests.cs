/*
 * Tests the boot scene: one checks that starting reaches MainMenu and that quitting while hosting
 * in the lobby shuts down, disconnects and returns there; the other drives the console's log list,
 * its cap, Clear button and hide toggle.
 */
using System.Linq;
using DungeonDelvers.BaseNetwork;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class BootTests
{
    [Fact]
    public void StartLoadsMainMenuAndQuittingDisconnects()
    {
        Game.Start();
        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
        ApplicationController app = ApplicationController.Instance;
        app.HostCreated();
        app.SetInLobby(true);
        SceneManager.LoadScene("Lobby");

        Application.Quit();

        Assert.Equal(new[] { "Shutting Down", "Disconnected" }, Game.Logs.TakeLast(2));
        Assert.False(app.isHost || app.isConnected || app.inLobby);
        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void ConsoleShowsEachLogKeepsTheNewestClearsAndHides()
    {
        Game.Start();
        // Boot adds the list first, then the Clear and X buttons, so the list is child 0 and X is
        // child 2; Content is the list's only child.
        Transform console = ConsoleUIManager.Instance.transform, list = console.GetChild(0), content = list.GetChild(0);
        Game.Click(console, "Clear");
        Engine.RunFrame();
        Assert.Equal(0, content.childCount);

        Debug.Log("first");
        Debug.LogError("broken");
        Assert.Equal(Color.white, content.GetChild(0).GetComponentInChildren<TMP_Text>().color);
        Assert.Equal("broken", content.GetChild(1).GetComponentInChildren<TMP_Text>().text);
        Assert.Equal(Color.red, content.GetChild(1).GetComponentInChildren<TMP_Text>().color);
        // Each line adds 75 to the content's height: two lines give 150, twenty give 1500.
        Assert.Equal(150f, ((RectTransform)content).sizeDelta.y);

        for (int i = 0; i < 25; i++)
        {
            Debug.Log("line " + i);
        }
        Engine.RunFrame();
        Assert.Equal(20, content.childCount);
        Assert.Equal("line 5", content.GetChild(0).GetComponentInChildren<TMP_Text>().text);
        Assert.Equal(20 * 75f, ((RectTransform)content).sizeDelta.y);

        Game.Click(console, "Clear");
        Engine.RunFrame();
        Assert.Equal(0, content.childCount);
        Assert.Equal(0f, ((RectTransform)content).sizeDelta.y);

        Game.Click(console, "X");
        Assert.False(list.gameObject.activeSelf);
        Assert.Equal("V", console.GetChild(2).GetComponentInChildren<TMP_Text>().text);
        Game.Click(console, "X");
        Assert.True(list.gameObject.activeSelf);
        Assert.Equal("X", console.GetChild(2).GetComponentInChildren<TMP_Text>().text);
    }
}
