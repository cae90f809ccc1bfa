/*
 * Fills a scroll list with cards for up to ten Steam lobbies. Start and Refresh both call
 * CreateCardsFromList, which awaits the lobby query and instantiates one card per lobby. It then
 * grows the container's height by each card's height. Refresh first destroys the old cards and
 * restores the height recorded in Start, so heights do not pile up across refreshes.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

public class JoinLobbyManager : MonoBehaviour
{
    [SerializeField] private GameObject lobbyDisplaySingle, container;

    private List<GameObject> currentLobbyList = new List<GameObject>(); 
    private Steamworks.Data.LobbyQuery lobbyQuery;
    private LobbyDisplaySingleManager displayScript;
    /// <summary>
    /// Container size captured in Start. It is the baseline that Refresh returns to.
    /// </summary>
    private Vector2 originalSizeDelta; 
    private GameObject newDisplaySingle;
    private Vector2 containerSizeDelta;
    private int difficulty;

    void Start()
    {
        containerSizeDelta = container.GetComponent<RectTransform>().sizeDelta;
        originalSizeDelta = containerSizeDelta;
        CreateCardsFromList();
    }

    public void Refresh() 
    {
        containerSizeDelta = originalSizeDelta;
        
        foreach (GameObject lobby in currentLobbyList)
        {
            Destroy(lobby);
        }

        container.GetComponent<RectTransform>().sizeDelta = containerSizeDelta;

        currentLobbyList.Clear();
        CreateCardsFromList();
    }


    /// <summary>
    /// Async void, so the cards appear after the Steam query completes rather than when the caller
    /// returns.
    /// </summary>
    async private void CreateCardsFromList()
    {
        lobbyQuery.WithMaxResults(10);
        Steamworks.Data.Lobby[] lobbies = await lobbyQuery.RequestAsync();

        if(lobbies != null)
        {
            foreach (Steamworks.Data.Lobby lobby in lobbies)
            {
                // Reads the first character of the lobby's "level" data as a digit. A value of "3"
                // gives character code 51, which becomes 3, and empty data yields '\0', which
                // becomes -1.
                difficulty = ASCIIToInt(lobby.GetData("level").ToCharArray().FirstOrDefault());
                newDisplaySingle = Instantiate(lobbyDisplaySingle, container.transform);
                displayScript = newDisplaySingle.GetComponent<LobbyDisplaySingleManager>();
                displayScript.SetCard(lobby.GetData("name"), lobby.Id ,difficulty, lobby.MemberCount, lobby.MaxMembers, lobby);
                containerSizeDelta.y += newDisplaySingle.GetComponent<RectTransform>().sizeDelta.y;
                currentLobbyList.Add(newDisplaySingle);
            }
        }
        else
        {
            Debug.Log("No matching lobbies found.");
        }
        // Runs in both branches, so the container is resized even when no lobby is found.
        container.GetComponent<RectTransform>().sizeDelta = containerSizeDelta;
    }

    /// <summary>
    /// Maps the character codes for '0' to '9' (48 to 57) to the numbers 0 to 9. Any other code
    /// returns -1.
    /// </summary>
    private int ASCIIToInt(int asciiValue)
    {
        if (asciiValue >= 48 && asciiValue <= 57)
        {
            return asciiValue - 48;
        }
        // Handle invalid ASCII values (outside the range for digits)
        return -1;
    }
}
