/*
 * Shows one lobby's name, difficulty and player count, and joins that lobby when its button is
 * clicked. SetCard must run before a click, because OnJoinLobbyClick uses the stored lobby.
 */
using DungeonDelvers.BaseNetwork;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LobbyDisplaySingleManager : MonoBehaviour
{
    [SerializeField] private Button JoinLobbyButton;
    [SerializeField] private TMP_Text LobbyName, Difficulty, PlayerCount;
    private ulong lobbyID;
    public int maxPlayers;
    public Steamworks.Data.Lobby lobby;


    public void SetCard(string lobbyName, ulong lobbyId, int difficulty, int players, int maxPlayers, Steamworks.Data.Lobby lobby)
    {
        this.lobby = lobby;
        lobbyID = lobbyId;
        LobbyName.text = lobbyName;
        Difficulty.text = AnalyzeDifficulty(difficulty);
        // Shown as current/max, for example "2/4".
        PlayerCount.text = players.ToString() + "/" + maxPlayers.ToString();
    }

    /// <summary>
    /// Turns levels 1 to 4 into labels. Anything else, including the -1 and 0 JoinLobbyManager can
    /// produce, shows "N/A".
    /// </summary>
    private string AnalyzeDifficulty(int number)
    {
       switch(number)
        {
            case 1:
                return "Easy";
            case 2:
                return "Medium";
            case 3:
                return "Hard";
            case 4:
                return "Legendary";
            default:
                return "N/A";
        }
    }

    public void Start()
    {
        JoinLobbyButton.onClick.AddListener(OnJoinLobbyClick);
    }

    /// <summary>
    /// On a successful join the card hides itself. On any other result it stays visible and only
    /// logs.
    /// </summary>
    private async void OnJoinLobbyClick()
    {
        var result = await lobby.Join();
        if (result == Steamworks.RoomEnter.Success)
        {
            gameObject.SetActive(false);
            Debug.Log("Successfully entered " + lobby.Owner.Name + "'s lobby");
        }
        else
        {
            Debug.Log("Could not join lobby from button");
        }
    }
}
