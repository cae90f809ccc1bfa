/*
 * Mirrors every Unity log message into an on-screen scrolling list that survives scene loads.
 * Awake subscribes to Application.logMessageReceived and the two buttons, and OnDisable removes
 * those same three subscriptions. Each log line becomes a text entry, red for errors and
 * exceptions and white otherwise. The container's height grows by a fixed 75 units per entry, so
 * the list scrolls. Once the entry count passes maxConsoleInputs, the oldest entry is destroyed.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ConsoleUIManager : MonoBehaviour
{
    /// <summary>
    /// Static handle to the first manager that ran Awake.
    /// </summary>
    public static ConsoleUIManager Instance { get; private set; }
    [SerializeField] private GameObject consoleDisplaySingle;
    [SerializeField] private RectTransform container;
    /// <summary>
    /// Upper bound on entries kept. Adding one more evicts the oldest.
    /// </summary>
    [SerializeField] private int maxConsoleInputs;

    [SerializeField] private Button clearListButton;
    [SerializeField] private Button hideConsoleManagerButton;
    [SerializeField] private GameObject consoleDisplayContainer;

    private readonly List<GameObject> consoleInputs = new();
    private Vector2 containerSizeDelta;
    private float originalHeight;
    /// <summary>
    /// Scratch reference to the evicted oldest entry, used only inside OnLogMessageRecieved.
    /// </summary>
    private GameObject displayToBeRemoved;
    private bool isError;
    private bool isActive = true;

    private TMP_Text displayText;

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
        }

        // Working copy of the container size. Every add, evict and clear edits this copy and then
        // writes it back to the container.
        containerSizeDelta = container.sizeDelta;
        // Fixed height per entry, added for each new line and subtracted for each removed line.
        originalHeight = 75f;
        
        Application.logMessageReceived += OnLogMessageRecieved;
        clearListButton.onClick.AddListener(OnClearListButtonClick);
        hideConsoleManagerButton.onClick.AddListener(OnSetShowOrHide);
        DontDestroyOnLoad(gameObject);
    }

    /// <summary>
    /// Toggles the list's visibility and swaps the button label between "X" (shown) and "V"
    /// (hidden).
    /// </summary>
    private void OnSetShowOrHide()
    {
        if (!isActive)
        {
            isActive = true;
            consoleDisplayContainer.SetActive(true);
            hideConsoleManagerButton.GetComponentInChildren<TMP_Text>().text = "X";
        }
        else
        {
            isActive = false;
            consoleDisplayContainer.SetActive(false);
            hideConsoleManagerButton.GetComponentInChildren<TMP_Text>().text = "V";
        }
    }

    /// <summary>
    /// Destroys every entry, zeroes the container height and empties the tracking list, so the next
    /// message starts counting from an empty list.
    /// </summary>
    private void OnClearListButtonClick()
    {
        foreach (GameObject input in consoleInputs)
        {
            Destroy(input);
        }
        containerSizeDelta.y = 0f;
        container.sizeDelta = containerSizeDelta;
        consoleInputs.Clear();
    }

    private void OnDisable()
    {
        Application.logMessageReceived -= OnLogMessageRecieved;
        clearListButton.onClick.RemoveListener(OnClearListButtonClick);
        hideConsoleManagerButton.onClick.RemoveListener(OnSetShowOrHide);
    }

    /// <summary>
    /// Called for every log message. It instantiates an entry under the container, fills in the
    /// text and colour, and then grows and trims the list.
    /// </summary>
    private void OnLogMessageRecieved(string condition, string stackTrace, LogType type)
    {
        isError = type == LogType.Error || type == LogType.Exception;
        GameObject consoleDisplay = Instantiate(consoleDisplaySingle, container.transform);
        displayText = consoleDisplay.GetComponentInChildren<TMP_Text>();

        if (displayText == null)
        {
            Destroy(consoleDisplaySingle);
            return;
        }

        displayText.text = condition;
        displayText.color = isError ? Color.red : Color.white;
        consoleInputs.Add(consoleDisplay);

        containerSizeDelta.y += originalHeight;

        // Trims the list so it never holds more than the limit. With maxConsoleInputs 3, the
        // fourth message adds 75 and the oldest entry's removal subtracts 75, so the height stays
        // at three entries' worth.
        if (consoleInputs.Count > maxConsoleInputs)
        {
            displayToBeRemoved = consoleInputs[0];
            consoleInputs.RemoveAt(0);
            Destroy(displayToBeRemoved);
            containerSizeDelta.y -= originalHeight;
        }

        container.sizeDelta = containerSizeDelta;
    }
}
