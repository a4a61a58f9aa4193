using System;
using System.Globalization;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The Unity player's part: loads the first scene, runs frames, turns typed commands into the player's keys
/// and button clicks, and shows what the screen shows.
/// </summary>
public sealed class Player
{
    public const float FrameTime = 1f / 60f;

    public const string Commands =
        "Commands: timed, endless, pause, resume, restart, menu, quit, board, hide, name TEXT, " +
        "left, right, straight, esc, wait SECONDS, volume ambient|music|sfx VALUE, mute on|off";

    private AudioSource soundSource;
    private int soundsShown;

    /// <summary>
    /// Starts the game: registers the scene and loads it, as the player does at launch.
    /// </summary>
    public Player()
    {
        Engine.Reset();
        Engine.RegisterScene(0, GameScene.Build);
        SceneManager.LoadScene(0);
        Engine.Step(FrameTime);
    }

    public GameScene Scene => GameScene.Current;
    public bool Quit => Engine.QuitRequested;

    /// <summary>
    /// Carries out one command and returns the screen that follows it.
    /// </summary>
    public string Run(string command)
    {
        string[] words = command.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
        string argument = words.Length > 1 ? words[1] : "";
        string said = words.Length == 0 ? Commands : Act(words[0].ToLowerInvariant(), argument);
        return said == null ? Screen() : said + Environment.NewLine + Screen();
    }

    /// <summary>
    /// Runs frames of 1/60 s for the given seconds.
    /// </summary>
    public void Wait(float seconds)
    {
        for (int i = Mathf.RoundToInt(seconds / FrameTime); i > 0 && !Quit; i--)
        {
            Engine.Step(FrameTime);
        }
    }

    private string Act(string verb, string argument)
    {
        GameController game = GameController.Instance;
        LeaderboardManager board = LeaderboardManager.Instance;
        AudioController audio = AudioController.Instance;

        switch (verb)
        {
            case "timed": return Click(game.SelectTimedMode, Scene.MainMenuPanel);
            case "endless": return Click(game.SelectEndlessMode, Scene.MainMenuPanel);
            case "pause": return Click(game.PauseGame, Scene.HudPanel);
            case "resume": return Click(game.ResumeGame, Scene.PausePanel);
            case "restart": return Click(game.RestartGame, Scene.PausePanel, Scene.GameOverPanel);
            case "menu": return Click(game.QuitToMenu, Scene.PausePanel, Scene.GameOverPanel);
            case "quit": return Click(game.QuitGame, Scene.MainMenuPanel, Scene.PausePanel, Scene.GameOverPanel);
            case "board": return Click(board.ShowLeaderboard, Scene.MainMenuPanel, Scene.GameOverPanel);
            case "hide": return Click(board.HideLeaderboard, Scene.LeaderboardPanel);
            case "name": return Click(() => { Scene.NameInput.text = argument; board.SetPlayerName(); }, Scene.LeaderboardPanel);
            case "left": return Steer(-1f);
            case "right": return Steer(1f);
            case "straight": return Steer(0f);
            case "esc":
                Input.PressKey(KeyCode.Escape);
                Engine.Step(FrameTime);
                return null;
            case "wait":
                if (!TryNumber(argument, out float seconds) || seconds < 0f) return "wait takes a number of seconds";
                Wait(seconds);
                return null;
            case "volume":
                string[] parts = argument.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length != 2 || !TryNumber(parts[1], out float volume)) return "volume takes ambient, music or sfx and a value from 0 to 1";
                switch (parts[0])
                {
                    case "ambient": audio.SetAmbientVolume(volume); break;
                    case "music": audio.SetMusicVolume(volume); break;
                    case "sfx": audio.SetSFXVolume(volume); break;
                    default: return "volume takes ambient, music or sfx and a value from 0 to 1";
                }
                return null;
            case "mute":
                if (argument != "on" && argument != "off") return "mute takes on or off";
                audio.SetMasterMute(argument == "on");
                return null;
            default:
                return Commands;
        }
    }

    /// <summary>
    /// Clicks a button on one of the given panels, if one of them is on the screen. Each button's second
    /// listener plays the click sound. A frame then runs.
    /// </summary>
    private string Click(Action onClick, params GameObject[] panels)
    {
        if (!panels.Any(p => p.activeInHierarchy))
        {
            return "That button is not on the screen.";
        }
        onClick();
        AudioController.Instance?.PlayButtonClick();
        Engine.Step(FrameTime);
        return null;
    }

    private static string Steer(float axis)
    {
        Input.SetAxis("Horizontal", axis);
        Engine.Step(FrameTime);
        return null;
    }

    private static bool TryNumber(string text, out float value)
    {
        return float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
    }

    /// <summary>
    /// What the screen shows: the texts of each active panel, then one line for the rest.
    /// </summary>
    public string Screen()
    {
        GameScene scene = Scene;
        var screen = new StringBuilder();
        if (Quit)
        {
            return "(the game has quit)";
        }
        if (scene.MainMenuPanel.activeInHierarchy)
        {
            screen.AppendLine($"[Main menu] {scene.ModeText.text}   buttons: timed, endless, board, quit");
        }
        if (scene.HudPanel.activeInHierarchy)
        {
            screen.AppendLine($"[HUD] {scene.TimerText.text}   {scene.DistanceText.text}");
        }
        if (scene.CountdownText.gameObject.activeInHierarchy)
        {
            screen.AppendLine($"[Countdown] {scene.CountdownText.text}");
        }
        if (scene.PausePanel.activeInHierarchy)
        {
            screen.AppendLine("[Paused]   buttons: resume, restart, menu, quit");
        }
        if (scene.GameOverPanel.activeInHierarchy)
        {
            screen.AppendLine($"[{scene.TitleText.text}] {scene.FinalDistanceText.text}   {scene.FinalTimeText.text}   buttons: restart, menu, quit, board");
        }
        if (scene.LeaderboardPanel.activeInHierarchy)
        {
            screen.AppendLine($"[Leaderboard] {scene.StatusText.text}   name: {scene.NameInput.text}   buttons: name, hide");
            foreach (Transform row in scene.Entries)
            {
                string[] cells = row.gameObject.GetComponentsInChildren<TMP_Text>().Select(t => t.text).ToArray();
                bool highlighted = row.gameObject.GetComponent<Image>().color != Color.white;
                screen.AppendLine($"  {string.Join("  ", cells)}{(highlighted ? "   <- you" : "")}");
            }
        }

        screen.AppendLine(View(scene));
        SnowballController ball = scene.Snowball;
        AudioSource music = scene.Music;
        string musicText = music.isPlaying ? $"{music.clip.name} at {music.volume * AudioListener.volume:F2}" : "none";
        var sounds = scene.Sfx.oneShots;
        if (soundSource != scene.Sfx)
        {
            soundSource = scene.Sfx;
            soundsShown = 0;
        }
        string soundText = sounds.Count > soundsShown
            ? string.Join(", ", sounds.Skip(soundsShown).Select(s => $"{s.clip.name} at {scene.Sfx.volume * s.volumeScale * AudioListener.volume:F2}"))
            : "none";
        soundsShown = sounds.Count;
        screen.Append(FormattableString.Invariant(
            $"ball x{ball.CurrentScale:F2} speed {ball.Speed:F1}   music: {musicText}   sounds: {soundText}   blur {scene.Blur.intensity.value:F2}"));
        return screen.ToString();
    }

    /// <summary>
    /// What the camera shows of the world: the track and what lies on it within 60 m ahead of the ball, the
    /// flying debris and where the camera stands.
    /// </summary>
    private static string View(GameScene scene)
    {
        Transform ball = scene.Snowball.transform;
        Vector3 forward = scene.Snowball.TrackForward;
        Vector3 right = Vector3.Cross(Vector3.up, forward);
        GameObject[] shown = Engine.Objects.Where(o => o.activeInHierarchy).ToArray();
        float Ahead(GameObject o) => Vector3.Dot(o.transform.position - ball.position, forward);

        var view = new StringBuilder("view: ");
        GameObject[] chunks = Engine.Objects.Where(o => o.GetComponent<TerrainChunkGenerator>() != null && o.transform.parent == null).ToArray();
        view.Append($"{chunks.Count(c => c.activeSelf)} chunks on the track, {chunks.Count(c => !c.activeSelf)} in the pool");
        foreach (GameObject chunk in chunks.Where(c => c.activeSelf && Ahead(c) > 0f).OrderBy(Ahead))
        {
            Vector3 heading = chunk.transform.forward;
            double turn = Math.Atan2(Vector3.Dot(Vector3.Cross(forward, heading), Vector3.up), Vector3.Dot(forward, heading)) * Mathf.Rad2Deg;
            if (Math.Abs(turn) > 5)
            {
                view.Append(FormattableString.Invariant($"; it turns {Math.Abs(turn):F0}° {(turn < 0 ? "left" : "right")} {Ahead(chunk):F0} m ahead"));
                break;
            }
        }

        var things = shown.Where(o => (o.GetComponent<ObstacleDamage>() != null || o.GetComponent<Collectible>() != null) && Ahead(o) > 0f && Ahead(o) < 60f);
        foreach (GameObject thing in things.OrderBy(Ahead))
        {
            float side = Vector3.Dot(thing.transform.position - ball.position, right);
            view.Append(FormattableString.Invariant($"; {thing.name.Replace("(Clone)", "")} {Ahead(thing):F0} m ahead, {Math.Abs(side):F0} m {(side < 0 ? "left" : "right")}"));
        }

        int barriers = shown.Count(o => o.name.Contains("Barrier") && Ahead(o) > 0f && Ahead(o) < 60f);
        int debris = shown.Count(o => o.name == "Snow Chunk(Clone)");
        Vector3 camera = scene.Camera.transform.position - ball.position;
        view.Append(FormattableString.Invariant($"; {barriers} barriers at the edges; {debris} snow chunks flying; camera {-Vector3.Dot(camera, forward):F1} m behind, {camera.y:F1} m up"));
        return view.ToString();
    }
}
