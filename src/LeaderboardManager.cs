/*
 * Connects to Unity Services on Start with anonymous sign-in. Other code can then submit a
 * distance score, show the top entries as rows built from a prefab, and set the player's display
 * name. isInitialized becomes true only after a successful sign-in, and every network call returns
 * early until then, so calls made before the connection finishes or after it fails do nothing. The
 * network methods are async void: callers such as GameController.EndGame do not wait, and failures
 * are caught and reported through the optional statusText label and the console.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using Unity.Services.Core;
using Unity.Services.Authentication;
using Unity.Services.Leaderboards;
using Unity.Services.Leaderboards.Models;
using TMPro;

/// <summary>
/// Manages Unity Leaderboards integration with custom UI.
/// </summary>
public class LeaderboardManager : MonoBehaviour
{
    #region Fields

    [Header("Settings")]
    [SerializeField] private string leaderboardId = "snowball_distance";
    /// <summary>
    /// Passed as the Limit when fetching, so at most this many rows are built.
    /// </summary>
    [SerializeField] private int maxEntries = 10;

    [Header("UI")]
    [SerializeField] private GameObject leaderboardPanel;
    [SerializeField] private Transform entriesContainer;
    [SerializeField] private GameObject entryPrefab;
    [SerializeField] private TMP_InputField playerNameInput;
    [SerializeField] private TMP_Text statusText;

    // State
    public static LeaderboardManager Instance { get; private set; }
    private bool isInitialized = false;
    /// <summary>
    /// Set after sign-in and compared with each entry's PlayerId to highlight the local player's
    /// row.
    /// </summary>
    private string playerId;

    #endregion

    #region Unity Lifecycle

    private void Awake()
    {
        // Read by GameController when a round ends; each new instance overwrites the reference.
        Instance = this;
    }

    private async void Start()
    {
        // Start is async void so Unity can call it; Initialize catches its own exceptions.
        await Initialize();
    }

    #endregion

    #region Initialization

    /// <summary>
    /// Services must be initialized before the Authentication service is used; the IsSignedIn check
    /// avoids signing in again when a session already exists.
    /// </summary>
    private async Task Initialize()
    {
        try
        {
            SetStatus("Connecting...");

            // Initialize Unity Services
            await UnityServices.InitializeAsync();

            // Sign in anonymously
            if (!AuthenticationService.Instance.IsSignedIn)
            {
                await AuthenticationService.Instance.SignInAnonymouslyAsync();
            }

            playerId = AuthenticationService.Instance.PlayerId;
            // Set only after PlayerId is known, so SubmitScore and RefreshLeaderboard never run
            // without a player.
            isInitialized = true;

            SetStatus("Connected!");

            // Load saved player name
            string savedName = PlayerPrefs.GetString("PlayerName", "");
            // The saved name only fills the input field; it reaches the server only when
            // SetPlayerName runs.
            if (playerNameInput != null && !string.IsNullOrEmpty(savedName))
            {
                playerNameInput.text = savedName;
            }
        }
        catch (Exception e)
        {
            SetStatus("Connection failed");
            Debug.LogError($"Unity Services init failed: {e.Message}");
        }
    }

    #endregion

    #region Score Submission

    /// <summary>
    /// Submit a score to the leaderboard.
    /// </summary>
    public async void SubmitScore(int score)
    {
        if (!isInitialized)
        {
            Debug.LogWarning("Unity Services not initialized");
            return;
        }

        try
        {
            SetStatus("Submitting score...");

            // The score is whole meters, as rounded by GameController.
            await LeaderboardsService.Instance.AddPlayerScoreAsync(leaderboardId, score);

            SetStatus("Score submitted!");

            // Refresh leaderboard
            RefreshLeaderboard();
        }
        catch (Exception e)
        {
            SetStatus("Submit failed");
            Debug.LogError($"Score submit failed: {e.Message}");
        }
    }

    #endregion

    #region Leaderboard Retrieval

    /// <summary>
    /// Refresh and display the leaderboard.
    /// </summary>
    public async void RefreshLeaderboard()
    {
        if (!isInitialized) return;

        try
        {
            SetStatus("Loading...");

            // Limits the fetch to the top maxEntries scores.
            var options = new GetScoresOptions { Limit = maxEntries };
            var scores = await LeaderboardsService.Instance.GetScoresAsync(leaderboardId, options);

            DisplayLeaderboard(scores.Results);

            // An empty status clears the label after a successful load.
            SetStatus("");
        }
        catch (Exception e)
        {
            SetStatus("Load failed");
            Debug.LogError($"Leaderboard load failed: {e.Message}");
        }
    }

    /// <summary>
    /// Rows are rebuilt from scratch. Destroy is deferred to the end of the frame, so old rows
    /// still sit in entriesContainer while the new ones are added after them.
    /// </summary>
    private void DisplayLeaderboard(List<LeaderboardEntry> entries)
    {
        // Clear existing entries
        foreach (Transform child in entriesContainer)
        {
            Destroy(child.gameObject);
        }

        // Create new entries
        foreach (var entry in entries)
        {
            GameObject entryObj = Instantiate(entryPrefab, entriesContainer);

            // Find text components
            var texts = entryObj.GetComponentsInChildren<TMP_Text>();
            // Texts come back in hierarchy order from GetComponentsInChildren, so the prefab's
            // first three TMP_Text components must be rank, name and score; a row with fewer keeps
            // its prefab text.
            if (texts.Length >= 3)
            {
                // Rank is shown one-based, so rank 0 prints as "1".
                texts[0].text = (entry.Rank + 1).ToString(); // Rank
                texts[1].text = string.IsNullOrEmpty(entry.PlayerName) ? "Player" : entry.PlayerName; // Name
                // Scores are in meters, so 2500 shows as "2.50 km", matching the in-game display.
                float km = (float)entry.Score / 1000f;
                texts[2].text = $"{km:F2} km"; // Score in km
            }

            // Highlight current player
            if (entry.PlayerId == playerId)
            {
                var image = entryObj.GetComponent<UnityEngine.UI.Image>();
                if (image != null)
                {
                    // Applies only when the row root has an Image; the colour is a translucent
                    // pale yellow.
                    image.color = new Color(1f, 1f, 0.5f, 0.5f);
                }
            }
        }
    }

    #endregion

    #region Player Name

    /// <summary>
    /// Set player display name.
    /// </summary>
    public async void SetPlayerName()
    {
        if (!isInitialized || playerNameInput == null) return;

        // Trimmed so that a name of only spaces counts as empty and is ignored.
        string playerName = playerNameInput.text.Trim();

        if (string.IsNullOrEmpty(playerName)) return;

        try
        {
            SetStatus("Saving name...");

            // The local PlayerPrefs copy is written only after this server update succeeds, so a
            // failed save keeps the old stored name.
            await AuthenticationService.Instance.UpdatePlayerNameAsync(playerName);

            // Save locally
            PlayerPrefs.SetString("PlayerName", playerName);

            SetStatus("Name saved!");
        }
        catch (Exception e)
        {
            SetStatus("Name save failed");
            Debug.LogError($"Name update failed: {e.Message}");
        }
    }

    #endregion

    #region UI

    /// <summary>
    /// Show leaderboard panel.
    /// </summary>
    public void ShowLeaderboard()
    {
        if (leaderboardPanel != null)
        {
            leaderboardPanel.SetActive(true);
            // The list is fetched each time the panel opens, and only when a panel is assigned.
            RefreshLeaderboard();
        }
    }

    /// <summary>
    /// Hide leaderboard panel.
    /// </summary>
    public void HideLeaderboard()
    {
        if (leaderboardPanel != null)
        {
            leaderboardPanel.SetActive(false);
        }
    }

    private void SetStatus(string message)
    {
        if (statusText != null)
        {
            statusText.text = message;
        }
    }

    #endregion
}
