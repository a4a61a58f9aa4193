/*
 * Each test builds a new Player, feeds it text commands such as "timed", "wait 1" or "esc", and
 * checks the screen text those calls return. It also checks state read from
 * GameController.Instance, Time.timeScale, PlayerPrefs and the Player's Scene objects. The tests
 * depend on timing: "wait 3.5" gets past the three counted seconds and GO, and RideClear is given
 * seconds of riding. The timer texts checked afterwards follow from those seconds.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The game's flow, played through the start's commands: modes, countdown, timer, pause, restart, menu,
/// quit, the leaderboard and the sound settings.
/// </summary>
public class GameFlowTests
{
    public GameFlowTests()
    {
        // Fixing the seed makes the random values drawn in each test the same on every run.
        Random.InitState(2);
    }

    [Fact]
    public void TimeAttackCountsDownThenTheTimerRunsDownAndTheDistanceGrows()
    {
        var player = new Player();
        Assert.Contains("[Main menu] Time Attack (1 min)", player.Screen());
        // The countdown shows 3 as soon as the mode is picked, and each "wait 1" steps it down
        // once, to 2, 1 and then GO!.
        Assert.Contains("[Countdown] 3", player.Run("timed"));
        Assert.Contains("[Countdown] 2", player.Run("wait 1"));
        Assert.Contains("[Countdown] 1", player.Run("wait 1"));
        Assert.Contains("[Countdown] GO!", player.Run("wait 1"));

        string started = player.RideClear(1f);
        // One second into the one-minute Time Attack the timer reads 00:59, and the countdown text
        // is gone.
        Assert.Contains("[HUD] 00:59", started);
        Assert.DoesNotContain("[Countdown]", started);
        float distance = GameController.Instance.Distance;
        Assert.True(distance > 0f);

        Assert.Contains("[HUD] 00:54", player.RideClear(5f));
        // Five more seconds must add more than 50 metres, which means an average speed above 10
        // metres per second.
        Assert.True(GameController.Instance.Distance > distance + 50f);
    }

    [Fact]
    public void EndlessCountsUpPastAMinuteAndGoesOn()
    {
        var player = new Player();
        player.Run("endless");
        player.Run("wait 3.5");

        // The endless timer counts up instead of down. It passes 01:01 without ending, where a
        // timed run would already be over.
        Assert.Contains("[HUD] 00:30", player.RideClear(31f));
        string screen = player.RideClear(31f);

        Assert.Contains("[HUD] 01:01", screen);
        Assert.True(GameController.Instance.IsPlaying);
        Assert.DoesNotContain("Game Over", screen);
    }

    [Fact]
    public void ATimedRunEndsWithTimesUpItsDistanceAndTimeAndTheMenuMusic()
    {
        var player = new Player();
        player.Run("timed");
        player.Run("wait 3.5");
        // 61 seconds outlasts the one-minute limit, and the following "wait 1" shows the result
        // screen.
        player.RideClear(61f);

        string screen = player.Run("wait 1");
        float km = GameController.Instance.Distance / 1000f;
        // The pattern is built from the live Distance in km with two decimals, and it accepts
        // either 00:59 or 01:00 as the shown time.
        Assert.Matches($@"\[Time's Up!\] Distance: {km:F2} km   Time: (00:59|01:00)", screen);
        Assert.Contains("music: menuMusic at 0.50", screen);
        Assert.False(GameController.Instance.IsPlaying);
    }

    [Fact]
    public void EscPausesAndResumesButNotDuringTheCountdown()
    {
        var player = new Player();
        player.Run("timed");
        // Esc during the countdown must not pause, and the countdown keeps showing.
        Assert.DoesNotContain("[Paused]", player.Run("esc"));
        Assert.Contains("[Countdown]", player.Screen());

        player.Run("wait 3.5");
        player.RideClear(1f);
        string paused = player.Run("esc");
        Assert.Contains("[Paused]", paused);
        Assert.Equal(0f, Time.timeScale);
        string timer = player.Scene.TimerText.text;
        // With timeScale at 0, two seconds of waiting must leave the timer text unchanged.
        player.Run("wait 2");
        Assert.Equal(timer, player.Scene.TimerText.text);

        Assert.DoesNotContain("[Paused]", player.Run("esc"));
        player.RideClear(2f);
        Assert.NotEqual(timer, player.Scene.TimerText.text);
    }

    [Fact]
    public void RestartCountsDownAgainInTheSameModeMenuShowsTheMenuAndQuitEnds()
    {
        var player = new Player();
        player.Run("endless");
        player.Run("wait 3.5");
        player.RideClear(1f);
        player.Run("esc");

        // Restarting from the pause screen starts a new countdown and removes the pause screen.
        // The mode stays Endless, so the timer counts up from zero again.
        string restarted = player.Run("restart");
        Assert.Contains("[Countdown] 3", restarted);
        Assert.DoesNotContain("[Paused]", restarted);
        player.Run("wait 3.5");
        Assert.Contains("[HUD] 00:01", player.RideClear(1.5f));
        Assert.Equal(GameMode.Endless, GameController.Instance.CurrentMode);

        player.Run("pause");
        Assert.Contains("[Main menu] Time Attack (1 min)", player.Run("menu"));
        Assert.DoesNotContain("[Countdown]", player.Screen());

        // Quit returns exactly this text and sets the Player's Quit flag.
        Assert.Equal("(the game has quit)", player.Run("quit"));
        Assert.True(player.Quit);
    }

    [Fact]
    public void TheLeaderboardShowsTheRunInKmWithTheOwnRowAndItsSavedName()
    {
        var player = new Player();
        Assert.Equal("Connected!", player.Scene.StatusText.text);
        // The board keeps the player's best, so this run gets bonus metres past any that an earlier test made.
        string before = OwnRow(player.Run("board"));
        float best = before == null ? 0f : float.Parse(System.Text.RegularExpressions.Regex.Match(before, @"([\d.]+) km").Groups[1].Value);
        player.Run("hide");
        player.Run("endless");
        player.Run("wait 3.5");
        player.RideClear(3f);
        // Adding the earlier best in metres (km times 1000) makes this run longer than it, so the
        // own row shows this run.
        GameController.Instance.AddDistance(best * 1000f);
        Assert.Contains("[Game Over]", player.Crash());

        // The row shows the distance rounded to whole metres, then printed in km with two
        // decimals. For example, 1234.4 m rounds to 1234 and shows as 1.23 km.
        string own = $"{Mathf.RoundToInt(GameController.Instance.Distance) / 1000f:F2} km   <- you";
        Assert.EndsWith(own, OwnRow(player.Run("board")));

        player.Run("name Alice");
        Assert.Contains("Name saved!", player.Screen());
        player.Run("hide");
        Assert.EndsWith("Alice  " + own, OwnRow(player.Run("board")));

        // A name made only of spaces is not saved: the stored name stays Alice and no confirmation
        // appears.
        player.Run("name    ");
        Assert.Equal("Alice", PlayerPrefs.GetString("PlayerName"));
        Assert.DoesNotContain("Name saved!", player.Screen());
    }

    private static string OwnRow(string screen)
    {
        // Returns null when no line ends with the marker, and the caller then takes the best as 0.
        return System.Array.Find(screen.Split('\n'), line => line.EndsWith("<- you"));
    }

    [Fact]
    public void VolumeAndMuteSetWhatTheSourcesPlayAtAndTheMusicFollowsTheRun()
    {
        var player = new Player();
        player.Run("wait 1");
        // Volumes are shown with two decimals. Muting shows 0.00, and unmuting restores the 0.20
        // set before.
        Assert.Contains("music: menuMusic at 0.20", player.Run("volume music 0.2"));
        Assert.Contains("music: menuMusic at 0.00", player.Run("mute on"));
        Assert.Contains("music: menuMusic at 0.20", player.Run("mute off"));
        player.Run("volume ambient 0.6");
        Assert.Equal(0.6f, player.Scene.Ambient.volume);
        player.Run("volume sfx 0.5");

        // The click from starting a mode plays at the sfx volume of 0.5.
        Assert.Contains("sounds: buttonClickClip at 0.50", player.Run("timed"));
        player.Run("wait 3.1");
        // Once the run begins, gameMusic takes over at the same music volume.
        Assert.Contains("music: gameMusic at 0.20", player.RideClear(1.5f));

        player.Crash();
        // After the crash, menuMusic comes back at the music volume.
        Assert.Contains("music: menuMusic at 0.20", player.Run("wait 1.5"));
    }

    [Fact]
    public void TheCountdownTicksAsEachNumberAppearsAndSoundsGo()
    {
        var player = new Player();
        Assert.Contains("countdownTickClip", player.Run("timed"));
        Assert.Contains("sounds: countdownTickClip", player.Run("wait 1"));
        Assert.Contains("sounds: countdownTickClip", player.Run("wait 1"));
        Assert.Contains("sounds: countdownGoClip", player.Run("wait 1"));
        // By 0.4 seconds after GO no further sound plays. The whole countdown gives exactly three
        // ticks and one go sound.
        Assert.Contains("sounds: none", player.Run("wait 0.4"));

        var sounds = player.Scene.Sfx.oneShots.Select(s => s.clip.name).ToArray();
        Assert.Equal(3, sounds.Count(s => s == "countdownTickClip"));
        Assert.Equal(1, sounds.Count(s => s == "countdownGoClip"));
    }

    [Fact]
    public void AfterARestartTheNewTrackGivesBonusesFromChunkTwoAgain()
    {
        var player = new Player();
        player.Run("endless");
        player.Run("wait 3.5");
        player.RideClear(10f);
        player.Run("pause");
        player.Run("restart");

        // The Track's activeChunks map is read directly. After a restart it must hold chunks 0 to
        // 3, and at least one chunk from 2 on must carry a Collectible.
        var chunks = Helpers.Field<System.Collections.Generic.Dictionary<int, GameObject>>(player.Scene.Track, "activeChunks");
        Assert.Equal(new[] { 0, 1, 2, 3 }, chunks.Keys.OrderBy(i => i));
        Assert.Contains(chunks.Where(c => c.Key >= 2), c => c.Value.GetComponentsInChildren<Collectible>().Length > 0);
    }
}
