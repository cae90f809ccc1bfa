// Stand-in for Facepunch.Steamworks and Steam behind it: this process is one Steam user, the lobbies
// a store in its memory. Callbacks wait for SteamClient.RunCallbacks, as Steam's come on a later frame.
// Other Steam users' acts, the stand-in's own: SteamMatchmaking's ...As and InviteFrom, SteamFriends.RequestJoin.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Steamworks.Data;

namespace Steamworks
{
    public enum Result { OK, Fail }

    public enum RoomEnter { Success, DoesntExist, NotAllowed, Full }

    public struct SteamId
    {
        public ulong Value;
        public static implicit operator ulong(SteamId id) => id.Value;
        public static implicit operator SteamId(ulong value) => new SteamId { Value = value };
    }

    public struct Friend
    {
        public SteamId Id;
        public string Name;

        public Friend(SteamId id, string name)
        {
            Id = id;
            Name = name;
        }
    }

    public static class SteamClient
    {
        static readonly Queue<Action> callbacks = new Queue<Action>();
        /// <summary>
        /// The id and name are fixed here, whereas Facepunch reads both from the Steam client that
        /// is logged in.
        /// </summary>
        public static SteamId SteamId => 76561190000000001;
        public static string Name => "Delver";
        internal static Friend Me => new Friend(SteamId, Name);

        internal static void Post(Action callback) => callbacks.Enqueue(callback);

        public static void RunCallbacks()
        {
            while (callbacks.Count > 0)
            {
                callbacks.Dequeue()();
            }
        }

        // Stand-in only: Steam anew, with no lobby and no callback waiting.
        public static void Reset()
        {
            callbacks.Clear();
            SteamMatchmaking.lobbies.Clear();
        }
    }

    public static class SteamMatchmaking
    {
        internal class LobbyRecord
        {
            public Friend Owner;
            public readonly List<Friend> Members = new List<Friend>();
            public int MaxMembers;
            public bool IsPublic = true, Joinable = true;
            public readonly Dictionary<string, string> Data = new Dictionary<string, string>();
            public SteamId GameServer;
        }

        internal static readonly Dictionary<ulong, LobbyRecord> lobbies = new Dictionary<ulong, LobbyRecord>();
        static ulong lastLobbyId = 109775240000000000;

        public static event Action<Result, Lobby> OnLobbyCreated;
        public static event Action<Lobby> OnLobbyEntered;
        public static event Action<Lobby, Friend> OnLobbyMemberJoined, OnLobbyMemberLeave;
        public static event Action<Friend, Lobby> OnLobbyInvite;
        public static event Action<Lobby, uint, ushort, SteamId> OnLobbyGameCreated;

        public static Task<Lobby?> CreateLobbyAsync(int maxMembers)
        {
            // Creation never fails here and the lobby exists at once; only the created and entered
            // events wait for RunCallbacks. Facepunch instead awaits Steam's answer and may return
            // null.
            Lobby lobby = CreateLobbyAs(SteamClient.Me, maxMembers);
            SteamClient.Post(() => OnLobbyCreated?.Invoke(Result.OK, lobby));
            SteamClient.Post(() => OnLobbyEntered?.Invoke(lobby));
            return Task.FromResult<Lobby?>(lobby);
        }

        // Stand-in only, with JoinAs, LeaveAs and InviteFrom: another Steam user's acts.
        public static Lobby CreateLobbyAs(Friend owner, int maxMembers)
        {
            var record = new LobbyRecord { Owner = owner, MaxMembers = maxMembers };
            record.Members.Add(owner);
            lobbies[++lastLobbyId] = record;
            return new Lobby(lastLobbyId);
        }

        public static RoomEnter JoinAs(Friend user, Lobby lobby)
        {
            if (!lobbies.TryGetValue(lobby.Id, out LobbyRecord record))
            {
                return RoomEnter.DoesntExist;
            }
            if (!record.Joinable)
            {
                return RoomEnter.NotAllowed;
            }
            if (record.Members.Count >= record.MaxMembers)
            {
                return RoomEnter.Full;
            }
            record.Members.Add(user);
            if (user.Id == SteamClient.SteamId)
            {
                SteamClient.Post(() => OnLobbyEntered?.Invoke(lobby));
            }
            else if (IsMember(record))
            {
                SteamClient.Post(() => OnLobbyMemberJoined?.Invoke(lobby, user));
            }
            return RoomEnter.Success;
        }

        public static void LeaveAs(Friend user, Lobby lobby)
        {
            if (!lobbies.TryGetValue(lobby.Id, out LobbyRecord record) || record.Members.RemoveAll(m => m.Id == user.Id) == 0)
            {
                return;
            }
            if (record.Members.Count == 0)
            {
                lobbies.Remove(lobby.Id);
            }
            else if (record.Owner.Id == user.Id)
            {
                record.Owner = record.Members[0];
            }
            if (IsMember(record))
            {
                SteamClient.Post(() => OnLobbyMemberLeave?.Invoke(lobby, user));
            }
        }

        public static void InviteFrom(Friend friend, Lobby lobby) => SteamClient.Post(() => OnLobbyInvite?.Invoke(friend, lobby));

        internal static bool IsMember(LobbyRecord record) => record.Members.Any(m => m.Id == SteamClient.SteamId);

        internal static void GameCreated(Lobby lobby, SteamId server)
        {
            if (IsMember(lobby.Record))
            {
                // The event carries IP 0 and port 0, because only a Steam server id is passed in.
                SteamClient.Post(() => OnLobbyGameCreated?.Invoke(lobby, 0, 0, server));
            }
        }
    }

    public static class SteamFriends
    {
        public static event Action<Lobby, SteamId> OnGameLobbyJoinRequested;

        // Stand-in only: this user asks, through Steam's overlay, to join a friend's lobby.
        public static void RequestJoin(Friend friend, Lobby lobby) => SteamClient.Post(() => OnGameLobbyJoinRequested?.Invoke(lobby, friend.Id));
    }
}

namespace Steamworks.Data
{
    public struct Lobby
    {
        public Lobby(SteamId id)
        {
            Id = id;
        }

        public SteamId Id { get; }
        // A lobby that is gone reads as an empty one.
        internal SteamMatchmaking.LobbyRecord Record =>
            SteamMatchmaking.lobbies.TryGetValue(Id, out SteamMatchmaking.LobbyRecord record) ? record : new SteamMatchmaking.LobbyRecord();
        public Friend Owner => Record.Owner;
        public int MemberCount => Record.Members.Count;
        public int MaxMembers => Record.MaxMembers;

        public Task<RoomEnter> Join() => Task.FromResult(SteamMatchmaking.JoinAs(SteamClient.Me, this));
        public void Leave() => SteamMatchmaking.LeaveAs(SteamClient.Me, this);
        /// <summary>
        /// These setters return nothing, where Facepunch's return a bool with Steam's answer. On a
        /// lobby that is gone they write to a throwaway record, so nothing changes.
        /// </summary>
        public void SetPublic() => Record.IsPublic = true;
        public void SetPrivate() => Record.IsPublic = false;
        public void SetJoinable(bool joinable) => Record.Joinable = joinable;
        public void SetData(string key, string value) => Record.Data[key] = value;
        public string GetData(string key) => Record.Data.TryGetValue(key, out string value) ? value : "";

        public void SetGameServer(SteamId steamServer)
        {
            Record.GameServer = steamServer;
            SteamMatchmaking.GameCreated(this, steamServer);
        }
    }

    public struct LobbyQuery
    {
        int? maxResults;

        public LobbyQuery WithMaxResults(int max)
        {
            maxResults = max;
            return this;
        }

        // The public, joinable lobbies; null where none is found.
        public Task<Lobby[]> RequestAsync()
        {
            Lobby[] found = SteamMatchmaking.lobbies.Where(l => l.Value.IsPublic && l.Value.Joinable)
                .Take(maxResults ?? int.MaxValue).Select(l => new Lobby(l.Key)).ToArray();
            return Task.FromResult(found.Length > 0 ? found : null);
        }
    }
}
