/*
 * Tests the Steam lobby flow from hosting through browsing, joining, invites, chat and leaving,
 * each on a fresh game from Game.Start. Every Steam action is followed by a frame before the
 * asserts, because the tests expect its effects only after that frame. HostPublicLobby and
 * AcceptJoinRequest wrap the two ways the local player enters a lobby. AssertClientOf checks that
 * the lobby, the transport, Netcode and ApplicationController all agree that the player is a
 * client of the given owner.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DungeonDelvers.BaseNetwork;
using Netcode.Transports.Facepunch;
using Steamworks;
using Steamworks.Data;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class LobbyTests
{
    static SteamNetworkManager Steam => SteamNetworkManager.Instance;

    static Lobby HostPublicLobby()
    {
        // HostPublicLobby's lobby shows up in a LobbyQuery, unlike the private lobby in the first
        // test.
        Steam.SetLobbyPreferences("Crypt", 2, true);
        Steam.InitiateHost();
        Engine.RunFrame();
        // CurrentLobby is nullable, so Value throws if hosting left no lobby set.
        return Steam.CurrentLobby.Value;
    }

    static void AcceptJoinRequest(Friend friend, Lobby lobby)
    {
        // The friend's join request makes the local player a client of that lobby's owner, as
        // FriendsInviteAndAJoinRequestConnects checks.
        SteamFriends.RequestJoin(friend, lobby);
        Engine.RunFrame();
    }

    static void AssertClientOf(Friend owner, Lobby lobby)
    {
        Assert.Equal(lobby.Id, Steam.CurrentLobby.Value.Id);
        // The transport must point at the owner's Steam id; the cast lets a plain ulong be
        // compared with the SteamId.
        Assert.Equal((ulong)owner.Id, NetworkManager.Singleton.GetComponent<FacepunchTransport>().targetSteamId);
        Assert.True(NetworkManager.Singleton.IsClient && !NetworkManager.Singleton.IsServer);
        ApplicationController app = ApplicationController.Instance;
        Assert.True(app.isConnected && !app.isHost && app.inLobby);
        // ApplicationController keeps its own copy of the Netcode client id, and the two must
        // match.
        Assert.Equal(NetworkManager.Singleton.LocalClientId, app.clientId);
    }

    [Fact]
    public async Task HostingCreatesThePrivateLobbyAsChosenAndStartsTheHost()
    {
        Game.Start();
        SteamId server = default;
        // The lobby game server's id is captured so the test can check that the host registered
        // itself as that server.
        System.Action<Lobby, uint, ushort, SteamId> gameCreated = (lobby, ip, port, id) => server = id;
        SteamMatchmaking.OnLobbyGameCreated += gameCreated;
        HostLobbyManager screen = Scenes.HostLobbyScreen();
        // The first child of the host screen is the input field for the lobby name.
        screen.transform.GetChild(0).GetComponent<TMP_InputField>().text = "Crypt";

        Game.Click(screen, "private");
        Game.Click(screen, "hard");
        Game.Click(screen, "submit");
        Engine.RunFrame();
        // The handler is removed so that it does not outlive this test.
        SteamMatchmaking.OnLobbyGameCreated -= gameCreated;

        Lobby created = Steam.CurrentLobby.Value;
        // The screen is expected to store the "hard" choice as level "3".
        Assert.Equal(new[] { "Crypt", "3" }, new[] { created.GetData("name"), created.GetData("level") });
        Assert.Equal(SteamClient.SteamId, created.Owner.Id);
        Assert.Equal(SteamClient.SteamId, server);
        Assert.True(NetworkManager.Singleton.IsHost);
        ApplicationController app = ApplicationController.Instance;
        Assert.True(app.isHost && app.isConnected && app.inLobby);
        Assert.Equal("Lobby", SceneManager.GetActiveScene().name);
        // The private lobby is not listed, so the query finds nothing and returns null.
        Assert.Null(await new LobbyQuery().RequestAsync());
        // Although it is unlisted, a friend can still join the private lobby directly.
        Assert.Equal(RoomEnter.Success, SteamMatchmaking.JoinAs(Game.Ana, created));
    }

    [Fact]
    public void BrowsingShowsACardPerLobbyAndRefreshReplacesThem()
    {
        Game.Start();
        JoinLobbyManager screen = Scenes.JoinLobbyScreen();
        // On its first frame the screen's initial search finds no lobbies and logs that.
        Engine.RunFrame();
        Assert.Contains("No matching lobbies found.", Game.Logs);
        Lobby crypt = SteamMatchmaking.CreateLobbyAs(Game.Ana, 4), cave = SteamMatchmaking.CreateLobbyAs(Game.Bo, 2);
        crypt.SetData("name", "Crypt");
        crypt.SetData("level", "4");
        cave.SetData("name", "Cave");
        // Bo joins Ana's lobby so that it holds two members, shown as "2/4".
        SteamMatchmaking.JoinAs(Game.Bo, crypt);

        // Two refreshes must give the same two cards, so old cards are replaced rather than
        // appended.
        for (int refresh = 0; refresh < 2; refresh++)
        {
            screen.Refresh();
            Engine.RunFrame();
            Transform content = screen.transform.GetChild(0);
            Assert.Equal(2, content.childCount);
            // The content height is expected to be 200 for two cards.
            Assert.Equal(200f, ((RectTransform)content).sizeDelta.y);
            // Children 1 to 3 of each card are expected to hold the name, the level label and the
            // member count. Level "4" shows "Legendary", and a lobby with no level shows "N/A".
            Assert.Equal(new[] { "Crypt", "Legendary", "2/4", "Cave", "N/A", "1/2" },
                Enumerable.Range(0, 2).SelectMany(card => Enumerable.Range(1, 3).Select(text => content.GetChild(card).GetChild(text).GetComponent<TMP_Text>().text)));
        }
    }

    [Fact]
    public void JoiningFromACardConnectsToTheOwnerAndAFullLobbyRefuses()
    {
        Game.Start();
        // The lobby with one slot is already full with its owner Bo.
        Lobby crypt = SteamMatchmaking.CreateLobbyAs(Game.Ana, 4), full = SteamMatchmaking.CreateLobbyAs(Game.Bo, 1);
        JoinLobbyManager screen = Scenes.JoinLobbyScreen();
        // After two frames the list is populated and both cards exist.
        Game.Frames(2);
        Transform cryptCard = screen.transform.GetChild(0).GetChild(0), fullCard = screen.transform.GetChild(0).GetChild(1);

        // Joining the full lobby logs a failure, keeps its card and leaves its count at 1.
        Game.Click(fullCard, "Join");
        Assert.Equal("Could not join lobby from button", Game.Logs.Last());
        Assert.True(fullCard.gameObject.activeSelf);
        Assert.Equal(1, full.MemberCount);

        Game.Click(cryptCard, "Join");
        // A successful join hides the card at once, before the next frame.
        Assert.False(cryptCard.gameObject.activeSelf);
        Engine.RunFrame();
        AssertClientOf(Game.Ana, crypt);
        Assert.Equal(2, crypt.MemberCount);
    }

    [Fact]
    public void FriendsInviteAndAJoinRequestConnects()
    {
        Game.Start();
        Lobby crypt = SteamMatchmaking.CreateLobbyAs(Game.Ana, 4), closed = SteamMatchmaking.CreateLobbyAs(Game.Bo, 4);
        // A lobby that is not joinable makes the join request fail.
        closed.SetJoinable(false);
        SteamMatchmaking.InviteFrom(Game.Ana, crypt);
        SteamFriends.RequestJoin(Game.Bo, closed);
        Engine.RunFrame();
        Assert.Contains("OnLobbyInvite: Lobby invite from Ana", Game.Logs);
        Assert.Contains("OnGameLobbyJoinRequest: Failed to join lobby", Game.Logs);
        // Neither the invite nor the failed request puts the player in a lobby.
        Assert.Null(Steam.CurrentLobby);

        AcceptJoinRequest(Game.Ana, crypt);
        AssertClientOf(Game.Ana, crypt);
    }

    [Fact]
    public void TheHostAnnouncesMembersAndChatReachesEveryListener()
    {
        Game.Start();
        var heard = new List<string>();
        // The delegate is kept in a variable so that the finally block can remove it from the
        // static event.
        NetworkChatManager.ChatMessageRecieved listener = heard.Add;
        NetworkChatManager.OnChatMessageRecieved += listener;
        try
        {
            Lobby crypt = HostPublicLobby();
            SteamMatchmaking.JoinAs(Game.Ana, crypt);
            Engine.RunFrame();
            SteamMatchmaking.LeaveAs(Game.Ana, crypt);
            Engine.RunFrame();
            // The host's own chat message reaches the listener after the two announcements.
            NetworkChatManager.Instance.SendMessageToServerRpc("hello");
            Assert.Equal(new[] { "Ana has joined the lobby", "Ana has left the lobby", "hello" }, heard);

            // After disconnecting, the player rejoins only as a client of Bo's lobby.
            Steam.Disconnect();
            Lobby cave = SteamMatchmaking.CreateLobbyAs(Game.Bo, 4);
            AcceptJoinRequest(Game.Bo, cave);
            SteamMatchmaking.JoinAs(Game.Ana, cave);
            Engine.RunFrame();
            NetworkChatManager.Instance.ServerMessage("ignored");
            // As a client, neither Ana's join nor a server message reaches the listener, so the
            // count stays at 3.
            Assert.Equal(3, heard.Count);
        }
        finally
        {
            NetworkChatManager.OnChatMessageRecieved -= listener;
        }
    }

    [Fact]
    public async Task LeavingTheLobbyEndsNetcodeAndClosingLeavesIt()
    {
        Game.Start();
        Lobby crypt = HostPublicLobby();
        SteamMatchmaking.JoinAs(Game.Ana, crypt);
        // The hosted public lobby is the only result of the query.
        Assert.Equal(crypt.Id, Assert.Single(await new LobbyQuery().RequestAsync()).Id);

        Steam.Disconnect();
        // Disconnecting leaves the lobby, so only Ana remains.
        Assert.Equal(1, crypt.MemberCount);
        Assert.Null(Steam.CurrentLobby);
        Assert.False(NetworkManager.Singleton.IsServer || NetworkManager.Singleton.IsClient);
        ApplicationController app = ApplicationController.Instance;
        Assert.False(app.isHost || app.isConnected || app.inLobby);
        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);

        Lobby cave = SteamMatchmaking.CreateLobbyAs(Game.Bo, 4);
        AcceptJoinRequest(Game.Bo, cave);
        // As a client, closing the lobby also leaves it, so the count drops from 2 back to 1.
        Steam.CloseLobbyServerRpc();
        Assert.Equal(1, cave.MemberCount);
    }
}
