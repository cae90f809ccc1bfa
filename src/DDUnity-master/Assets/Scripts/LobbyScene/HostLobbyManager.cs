/*
 * Collects host settings for a new lobby (name, public or private, difficulty 1 to 4) and hands
 * them to SteamNetworkManager on submit. Each choice is shown by scaling the selected button up by
 * 1.4 and resetting the others to scale one. Listeners are added in OnEnable and removed in
 * OnDisable.
 */
using System.Runtime.CompilerServices;
using DungeonDelvers.BaseNetwork;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class HostLobbyManager : MonoBehaviour
{
    public bool isPrivate {get; private set;}
    public int difficultyLevel {get; private set;}
    private Vector3 origScale = Vector3.one;


    [SerializeField] private TMP_InputField lobbyNameInput;
    [SerializeField] private Button privateButton, publicButton, easyButton, mediumButton, hardButton, legendaryButton, submitButton;

    /// <summary>
    /// Starts with sentinel values so the guards in SetPublic and SetEasy pass. The defaults are
    /// therefore public and Easy, each with its button enlarged.
    /// </summary>
    private void Awake()
    {
        isPrivate = true;
        SetPublic();
        difficultyLevel = 0;
        SetEasy();
    }

    private void OnEnable()
    {
        privateButton.onClick.AddListener(SetPrivate);
        publicButton.onClick.AddListener(SetPublic);
        easyButton.onClick.AddListener(SetEasy);
        mediumButton.onClick.AddListener(SetMedium);
        hardButton.onClick.AddListener(SetHard);
        legendaryButton.onClick.AddListener(SetLegendary);
        submitButton.onClick.AddListener(SubmitLobby);
    }

    private void OnDisable()
    {
        privateButton.onClick.RemoveListener(SetPrivate);
        publicButton.onClick.RemoveListener(SetPublic);
        easyButton.onClick.RemoveListener(SetEasy);
        mediumButton.onClick.RemoveListener(SetMedium);
        hardButton.onClick.RemoveListener(SetHard);
        legendaryButton.onClick.RemoveListener(SetLegendary);
        submitButton.onClick.RemoveListener(SubmitLobby);
    }

    private void SubmitLobby()
    {
        Debug.Log("Submit Button Pressed");
        // The third argument is the negation of isPrivate, so choosing public sends true.
        SteamNetworkManager.Instance.SetLobbyPreferences(lobbyNameInput.text, difficultyLevel, !isPrivate);
        SteamNetworkManager.Instance.InitiateHost();
    }

    private void SetPrivate()
    {
        // The early return stops repeated clicks from compounding the scale. Without it, a second
        // click would grow the button to 1.96.
        if(isPrivate)
            return;
        privateButton.transform.localScale *= 1.4f;
        publicButton.transform.localScale = origScale;
        isPrivate = true;
    }

    private void SetPublic()
    {
        if(!isPrivate)
            return;
        publicButton.transform.localScale *= 1.4f;
        privateButton.transform.localScale = origScale;
        isPrivate = false;
    }

    private void SetLegendary()
    {
        // As in the other setters, returning when the level is already chosen keeps the enlarged
        // button at 1.4 rather than multiplying it again.
        if(difficultyLevel == 4)
            return;
        
        easyButton.transform.localScale = origScale;
        mediumButton.transform.localScale = origScale;
        hardButton.transform.localScale = origScale;
        legendaryButton.transform.localScale *= 1.4f;
        difficultyLevel = 4;
    }
    private void SetEasy()
    {
        if(difficultyLevel == 1)
            return;
        
        easyButton.transform.localScale *= 1.4f;
        legendaryButton.transform.localScale = origScale;
        mediumButton.transform.localScale = origScale;
        hardButton.transform.localScale = origScale;
        difficultyLevel = 1;
    }
    private void SetMedium()
    {
        if(difficultyLevel == 2)
            return;
        
        easyButton.transform.localScale = origScale;
        mediumButton.transform.localScale *= 1.4f;
        hardButton.transform.localScale = origScale;
        legendaryButton.transform.localScale = origScale;
        difficultyLevel = 2;
    }
    private void SetHard()
    {
        if(difficultyLevel == 3)
            return;
        
        easyButton.transform.localScale = origScale;
        mediumButton.transform.localScale = origScale;
        legendaryButton.transform.localScale = origScale;
        hardButton.transform.localScale *= 1.4f;
        difficultyLevel = 3;
    }
}
