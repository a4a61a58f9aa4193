/*
 * Runs one round of the game through a menu, a countdown, active play and a game-over screen,
 * driving each stage from Update using the flags isInMenu, isCountingDown, IsPlaying and IsPaused.
 * A round starts from a menu button or, after RestartGame reloads the scene, straight from Start
 * using the mode kept in static fields. During play it counts time and sums the snowball's
 * horizontal travel as Distance. The round ends on timeout in timed mode or on the snowball's
 * OnDeath event. Pausing stops time through Time.timeScale, and every scene load or quit sets it
 * back to 1 first.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;

/// <summary>
/// Main game controller - manages game state, UI, and flow.
/// </summary>
public class GameController : MonoBehaviour
{
    #region Fields

    [Header("Game Settings")]
    [SerializeField] private float gameDuration = 60f;
    /// <summary>
    /// Seconds the countdown runs before "GO!" appears; play starts half a second after it reaches
    /// zero.
    /// </summary>
    [SerializeField] private float countdownTime = 3f;
    [SerializeField] private bool useLeaderboard = false; // Enable after Unity Dashboard setup
    /// <summary>
    /// Only read in Update, and only while a round is actually running, so the key does nothing in
    /// the menu or during the countdown.
    /// </summary>
    [SerializeField] private KeyCode pauseKey = KeyCode.Escape;

    [Header("References")]
    [SerializeField] private SnowballController snowball;
    [SerializeField] private Transform startPosition;

    [Header("UI - Main Menu")]
    [SerializeField] private GameObject mainMenuPanel;
    [SerializeField] private TMP_Text gameModeText;

    [Header("UI - Game")]
    [SerializeField] private TMP_Text timerText;
    [SerializeField] private TMP_Text distanceText;
    [SerializeField] private TMP_Text countdownText;

    [Header("UI - Pause")]
    [SerializeField] private GameObject pausePanel;

    [Header("UI - Game Over")]
    [SerializeField] private GameObject gameOverPanel;
    [SerializeField] private TMP_Text finalDistanceText;
    [SerializeField] private TMP_Text finalTimeText;
    [SerializeField] private TMP_Text gameOverTitleText;

    // Static field to remember mode between scene reloads (for restart)
    private static GameMode savedMode = GameMode.Timed;
    /// <summary>
    /// Set just before RestartGame reloads the scene and consumed by the next Start, which clears
    /// it so that a later plain load shows the menu again. Static fields survive the reload, unlike
    /// this component's instance fields.
    /// </summary>
    private static bool isRestarting = false;

    // State
    public static GameController Instance { get; private set; }
    /// <summary>
    /// True only between StartGame and EndGame; it gates pausing, per-frame game updates and death
    /// handling.
    /// </summary>
    public bool IsPlaying { get; private set; }
    public bool IsPaused { get; private set; }
    /// <summary>
    /// Horizontal meters travelled in the current round plus any AddDistance bonuses; shown in
    /// kilometres and submitted rounded to whole meters.
    /// </summary>
    public float Distance { get; private set; }
    /// <summary>
    /// Counts down only in timed mode; in endless mode it keeps the value set at StartGame.
    /// </summary>
    public float TimeRemaining { get; private set; }
    /// <summary>
    /// Counts up in both modes and is the time shown on the game-over panel.
    /// </summary>
    public float ElapsedTime { get; private set; }
    public GameMode CurrentMode { get; private set; }

    // Events
    public event Action OnGameStart;
    public event Action OnGameOver;
    /// <summary>
    /// Raised with true on pause and false on resume.
    /// </summary>
    public event Action<bool> OnPauseChanged;

    // Internal
    private bool isInMenu = true;
    /// <summary>
    /// Snowball position from the previous play frame; set at StartGame so the first frame adds no
    /// distance from the countdown spot.
    /// </summary>
    private Vector3 lastPosition;
    private float countdownTimer;
    /// <summary>
    /// True from StartCountdown until StartGame; it blocks pausing and routes Update to
    /// UpdateCountdown.
    /// </summary>
    private bool isCountingDown;

    #endregion

    #region Unity Lifecycle

    private void Awake()
    {
        // Each new controller overwrites the static reference, so after a scene reload it points
        // to the controller of the new scene.
        Instance = this;
    }

    private void Start()
    {
        // Hide panels
        if (gameOverPanel != null)
        {
            gameOverPanel.SetActive(false);
        }

        if (pausePanel != null)
        {
            pausePanel.SetActive(false);
        }

        // Check if we're restarting after death/timeout
        if (isRestarting)
        {
            // Cleared first so that only this one reload skips the menu.
            isRestarting = false;
            CurrentMode = savedMode;
            if (mainMenuPanel != null)
            {
                mainMenuPanel.SetActive(false);
            }
            isInMenu = false;
            // Skips the menu and the mode buttons; the mode comes from savedMode instead.
            StartCountdown();
        }
        else
        {
            // Show main menu
            ShowMainMenu();
        }
    }

    /// <summary>
    /// Subscribing here and removing the handler in OnDisable keeps the snowball from calling into
    /// a disabled or destroyed controller, for example after a scene reload.
    /// </summary>
    private void OnEnable()
    {
        if (snowball != null)
        {
            snowball.OnDeath += OnSnowballDeath;
        }
    }

    private void OnDisable()
    {
        if (snowball != null)
        {
            snowball.OnDeath -= OnSnowballDeath;
        }
    }

    private void Update()
    {
        // Nothing runs while the menu is open; a round starts only through the mode buttons or a
        // restart.
        if (isInMenu) return;

        // Handle pause toggle with ESC
        if (Input.GetKeyDown(pauseKey) && IsPlaying && !isCountingDown)
        {
            TogglePause();
        }

        // While paused, neither the countdown nor the game stats advance.
        if (IsPaused) return;

        if (isCountingDown)
        {
            UpdateCountdown();
        }
        else if (IsPlaying)
        {
            UpdateGame();
        }
    }

    #endregion

    #region Main Menu

    private void ShowMainMenu()
    {
        isInMenu = true;
        IsPlaying = false;

        if (mainMenuPanel != null)
        {
            mainMenuPanel.SetActive(true);
        }

        // Freeze snowball
        if (snowball != null)
        {
            // Keeps the snowball still behind the menu until a mode is chosen.
            snowball.SetFrozen(true);
        }

        UpdateModeText();
    }

    private void UpdateModeText()
    {
        if (gameModeText != null)
        {
            gameModeText.text = CurrentMode == GameMode.Timed ? "Time Attack (1 min)" : "Endless Mode";
        }
    }

    /// <summary>
    /// Called by Timed Mode button.
    /// </summary>
    public void SelectTimedMode()
    {
        CurrentMode = GameMode.Timed;
        StartGameFromMenu();
    }

    /// <summary>
    /// Called by Endless Mode button.
    /// </summary>
    public void SelectEndlessMode()
    {
        CurrentMode = GameMode.Endless;
        StartGameFromMenu();
    }

    /// <summary>
    /// Shared by both mode buttons after they set CurrentMode; it hides the menu and hands over to
    /// the countdown.
    /// </summary>
    private void StartGameFromMenu()
    {
        isInMenu = false;

        if (mainMenuPanel != null)
        {
            mainMenuPanel.SetActive(false);
        }

        StartCountdown();
    }

    #endregion

    #region Countdown

    private void StartCountdown()
    {
        isCountingDown = true;
        // Resets the countdown to the full time on every call, so a restart always counts from the
        // top.
        countdownTimer = countdownTime;
        IsPlaying = false;

        if (snowball != null)
        {
            snowball.SetFrozen(true);
        }

        if (countdownText != null)
        {
            countdownText.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// countdownTimer falls from countdownTime toward -0.5. While it is above zero, the label shows
    /// its ceiling: with 3 seconds, "3" shows in (2, 3], "2" in (1, 2] and "1" in (0, 1]. Comparing
    /// the new string with the current label finds the frame where the number changes.
    /// </summary>
    private void UpdateCountdown()
    {
        countdownTimer -= Time.deltaTime;

        if (countdownText != null)
        {
            // Each number, then GO!, sounds once, in the frame that it appears.
            if (countdownTimer > 0)
            {
                string number = Mathf.CeilToInt(countdownTimer).ToString();
                if (number != countdownText.text && AudioController.Instance != null)
                    AudioController.Instance.PlayCountdownTick();
                countdownText.text = number;
            }
            else
            {
                if (countdownText.text != "GO!" && AudioController.Instance != null)
                    AudioController.Instance.PlayCountdownGo();
                countdownText.text = "GO!";
            }
        }

        // "GO!" stays on screen for the half second between zero and -0.5 before play starts.
        if (countdownTimer <= -0.5f)
        {
            StartGame();
        }
    }

    #endregion

    #region Game Flow

    private void StartGame()
    {
        isCountingDown = false;
        IsPlaying = true;
        // Round stats are reset here, when play actually begins, not when the countdown starts.
        Distance = 0f;
        ElapsedTime = 0f;
        TimeRemaining = gameDuration;

        if (snowball != null)
        {
            // Taking the position before unfreezing means distance is counted only from this
            // moment.
            lastPosition = snowball.transform.position;
            snowball.SetFrozen(false);
        }

        if (countdownText != null)
        {
            countdownText.gameObject.SetActive(false);
        }

        // Listeners run after the snowball is unfrozen and the stats are reset.
        OnGameStart?.Invoke();
    }

    private void UpdateGame()
    {
        ElapsedTime += Time.deltaTime;

        // Update timer (only in timed mode)
        if (CurrentMode == GameMode.Timed)
        {
            // Time.deltaTime is scaled, so this stops while paused with timeScale at 0.
            TimeRemaining -= Time.deltaTime;

            if (TimeRemaining <= 0)
            {
                TimeRemaining = 0;
                // A timeout passes false (not a death), which gives the "Time's Up!" title; the
                // return skips adding distance and updating the UI this frame.
                EndGame(false);
                return;
            }
        }

        // Calculate distance traveled
        if (snowball != null)
        {
            Vector3 currentPosition = snowball.transform.position;
            // Y is dropped so only horizontal travel counts: a move from (0, 5, 0) to (3, 1, 4)
            // adds 5, not the full 3D length.
            float moveDistance = Vector3.Distance(
                new Vector3(currentPosition.x, 0, currentPosition.z),
                new Vector3(lastPosition.x, 0, lastPosition.z)
            );
            Distance += moveDistance;
            lastPosition = currentPosition;
        }

        UpdateUI();
    }

    private void UpdateUI()
    {
        // Timer display
        if (timerText != null)
        {
            if (CurrentMode == GameMode.Timed)
            {
                // Both branches show whole minutes and seconds: 75.9 seconds floors to 1 minute
                // and 15 seconds, shown as "01:15".
                int minutes = Mathf.FloorToInt(TimeRemaining / 60f);
                int seconds = Mathf.FloorToInt(TimeRemaining % 60f);
                timerText.text = $"{minutes:00}:{seconds:00}";
            }
            else
            {
                int minutes = Mathf.FloorToInt(ElapsedTime / 60f);
                int seconds = Mathf.FloorToInt(ElapsedTime % 60f);
                timerText.text = $"{minutes:00}:{seconds:00}";
            }
        }

        // Distance display
        if (distanceText != null)
        {
            // Distance is in meters, so 2500 shows as "2.50 km".
            float km = Distance / 1000f;
            distanceText.text = $"{km:F2} km";
        }
    }

    private void OnSnowballDeath()
    {
        // A death outside active play, such as during the countdown or after the round has ended,
        // is ignored, so EndGame runs at most once per round.
        if (IsPlaying)
        {
            EndGame(true);
        }
    }

    private void EndGame(bool isDeath)
    {
        // Clearing IsPlaying first stops UpdateGame and any later death event from ending the
        // round again.
        IsPlaying = false;

        if (snowball != null)
        {
            snowball.SetFrozen(true);
        }

        // Submit score to leaderboard
        if (useLeaderboard && LeaderboardManager.Instance != null)
        {
            // The score is in whole meters, so 1234.6 submits 1235. SubmitScore is async void, so
            // this call does not wait for the upload.
            LeaderboardManager.Instance.SubmitScore(Mathf.RoundToInt(Distance));
        }

        // Show game over panel
        if (gameOverPanel != null)
        {
            gameOverPanel.SetActive(true);

            if (gameOverTitleText != null)
            {
                if (isDeath)
                {
                    gameOverTitleText.text = "Game Over";
                }
                else
                {
                    gameOverTitleText.text = "Time's Up!";
                }
            }

            if (finalDistanceText != null)
            {
                float km = Distance / 1000f;
                finalDistanceText.text = $"Distance: {km:F2} km";
            }

            if (finalTimeText != null)
            {
                // Shows ElapsedTime in both modes, so timed mode reports time played rather than
                // time left.
                int minutes = Mathf.FloorToInt(ElapsedTime / 60f);
                int seconds = Mathf.FloorToInt(ElapsedTime % 60f);
                finalTimeText.text = $"Time: {minutes:00}:{seconds:00}";
            }
        }

        OnGameOver?.Invoke();
    }

    #endregion

    #region Pause

    /// <summary>
    /// Toggle pause state.
    /// </summary>
    public void TogglePause()
    {
        if (IsPaused)
            ResumeGame();
        else
            PauseGame();
    }

    /// <summary>
    /// Pause the game.
    /// </summary>
    public void PauseGame()
    {
        // Pausing is allowed only during active play, and a second pause call does nothing.
        if (!IsPlaying || IsPaused) return;

        IsPaused = true;
        // Time.timeScale is global, so everything that uses scaled time stops, not just this
        // controller.
        Time.timeScale = 0f;

        if (pausePanel != null)
        {
            pausePanel.SetActive(true);
        }

        OnPauseChanged?.Invoke(true);
    }

    /// <summary>
    /// Resume the game.
    /// </summary>
    public void ResumeGame()
    {
        // Does nothing unless paused; timeScale goes back to exactly 1.
        if (!IsPaused) return;

        IsPaused = false;
        Time.timeScale = 1f;

        if (pausePanel != null)
        {
            pausePanel.SetActive(false);
        }

        OnPauseChanged?.Invoke(false);
    }

    #endregion

    #region Button Handlers (Public for UI buttons)

    /// <summary>
    /// Called by Restart button.
    /// </summary>
    public void RestartGame()
    {
        // Time.timeScale is global and survives a scene load, so it is reset before reloading in
        // case the game was paused.
        Time.timeScale = 1f;
        // These statics are read by Start of the controller in the reloaded scene.
        savedMode = CurrentMode; // Remember mode for restart
        isRestarting = true;
        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
    }

    /// <summary>
    /// Called by Main Menu button (from game over).
    /// </summary>
    public void QuitToMenu()
    {
        Time.timeScale = 1f;
        // isRestarting stays false, so a GameController loaded with this scene opens its main
        // menu.
        SceneManager.LoadScene(0);
    }

    /// <summary>
    /// Called by Quit button.
    /// </summary>
    public void QuitGame()
    {
        // Application.Quit does nothing in the Unity Editor, so this only ends a built player.
        Time.timeScale = 1f;
        Application.Quit();
    }

    #endregion

    #region Collectibles

    /// <summary>
    /// Add bonus time.
    /// </summary>
    public void AddTime(float seconds)
    {
        // There is no mode or state check and no upper limit; in endless mode the added time has
        // no visible effect.
        TimeRemaining += seconds;
    }

    /// <summary>
    /// Add bonus distance.
    /// </summary>
    public void AddDistance(float meters)
    {
        // Counts toward the score the same as travelled distance, with no mode check.
        Distance += meters;
    }

    #endregion
}
