/*
 * Exercises a whole run from the start's scene through a Player: each test calls Rolling to start
 * a mode and wait, then acts by steering, riding with the Helpers extensions, placing or dropping
 * prefabs, or moving the ball directly. Results are read from public state, from the printed
 * screen (sounds and "[Game Over]"), and from private fields through Helpers.Field. The
 * constructor reseeds Unity's random generator, so each test meets the same generated track.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The run itself, from the start's scene: the ball on the track, obstacles, bonuses, landing, camera and blur.
/// </summary>
public class RunTests
{
    public RunTests()
    {
        // xUnit builds a new instance for every test, so each test starts from seed 2 whatever ran
        // before it.
        Random.InitState(2);
    }

    /// <summary>
    /// The mode name is passed as a command, and the wait of 3.5 seconds lets the start pass before
    /// the test acts.
    /// </summary>
    private static Player Rolling(string mode = "endless")
    {
        var player = new Player();
        player.Run(mode);
        player.Run("wait 3.5");
        return player;
    }

    /// <summary>
    /// The "(Clone)" suffix Unity gives to instantiated objects leaves out the template chunk;
    /// nothing filters on active state, so parked chunks are counted too.
    /// </summary>
    private static GameObject[] Chunks() => Engine.Objects.Where(o => o.GetComponent<TerrainChunkGenerator>() != null && o.name.EndsWith("(Clone)")).ToArray();

    [Fact]
    public void TheBallRollsDownTheSnowGrowsSpeedsUpWithItsScaleAndSteers()
    {
        Player player = Rolling();
        SnowballController ball = player.Scene.Snowball;
        Vector3 start = ball.transform.position;

        player.RideClear(4f);
        Vector3 rolled = ball.transform.position;
        Assert.True(rolled.z > start.z + 100f && rolled.y < start.y - 25f, $"rolled to {rolled}");
        Assert.True(ball.CurrentScale > 3f);
        // The bound of 1.5 times 25 expects speed to have grown past the base speed of 25 that the
        // bonus test reads back.
        Assert.True(ball.Speed > 25f * 1.5f, $"speed {ball.Speed} at scale {ball.CurrentScale}");

        player.Run("left");
        player.RideClear(0.2f);
        Assert.True(Sideways(ball) < -5f);
        // Right is held twice as long as left, since the leftward motion built up before has to be
        // overcome first.
        player.Run("right");
        player.RideClear(0.4f);
        Assert.True(Sideways(ball) > 5f);
    }

    private static float Sideways(SnowballController ball)
    {
        // For a straight track with forward (0,0,1), up crossed with forward gives (1,0,0), so a
        // positive result means motion to the track's right.
        Vector3 trackRight = Vector3.Cross(Vector3.up, ball.TrackForward);
        return Vector3.Dot(ball.GetComponent<Rigidbody>().linearVelocity, trackRight);
    }

    [Fact]
    public void ChunksComeAheadAndAreRecycledAndTheTrackDirectionFollowsTheTurns()
    {
        Player player = Rolling();
        SnowballController ball = player.Scene.Snowball;
        GameObject[] first = Chunks();
        // A run opens with four chunk clones.
        Assert.Equal(4, first.Length);

        // Rides one frame at a time until the track direction gains a sideways part of at least
        // 0.1, giving up after 3000 frames.
        for (int i = 0; i < 3000 && System.Math.Abs(ball.TrackForward.x) < 0.1f; i++)
        {
            player.RideClear(Player.FrameTime);
            Assert.True(Chunks().Length <= 5);
            // Before the ball passes z = 150 the track direction must be exactly straight ahead.
            Assert.True(ball.transform.position.z > 150f || ball.TrackForward.x == 0f, "the first chunks are straight");
        }

        Assert.True(System.Math.Abs(ball.TrackForward.x) >= 0.1f, "a turn came and the ball's track direction followed it");
        GameObject[] active = Chunks().Where(c => c.activeSelf).ToArray();
        // The first chunk still exists after the turn, so chunks left behind are kept for reuse
        // rather than destroyed.
        Assert.Contains(first[0], Chunks());
        Assert.All(active, c => Assert.True(c.transform.position.z > ball.transform.position.z - 120f));
    }

    [Fact]
    public void TheTrackGoesOnPastTheThousandthChunk()
    {
        Player player = Rolling();
        // Both dictionaries are keyed by chunk index; the loop stops early at the first index with
        // no recorded position.
        var positions = Helpers.Field<System.Collections.Generic.Dictionary<int, Vector3>>(player.Scene.Track, "chunkPositions");
        var chunks = Helpers.Field<System.Collections.Generic.Dictionary<int, GameObject>>(player.Scene.Track, "activeChunks");
        // The ball is carried from chunk to chunk, a frame on each.
        for (int i = 1; i <= 1005 && positions.ContainsKey(i); i++)
        {
            // Before each frame the ball is set two units above the next chunk's recorded
            // position, so a thousand chunks pass in a thousand frames.
            player.RideClear(Player.FrameTime, () => player.Scene.Snowball.transform.position = positions[i] + Vector3.up * 2f);
        }

        // Chunk 1006, one past the last chunk visited, must have been made.
        Assert.True(chunks.ContainsKey(1006), $"chunks {string.Join(", ", chunks.Keys.OrderBy(k => k))}");
    }

    [Fact]
    public void EachChunkAfterTheFirstGetsBarriersObstaclesAndEveryFewChunksABonusAsTheRulesSay()
    {
        Player player = Rolling();
        var chunks = Helpers.Field<System.Collections.Generic.Dictionary<int, GameObject>>(player.Scene.Track, "activeChunks");
        var seen = new System.Collections.Generic.Dictionary<int, (string name, Vector3 at, float size)[]>();
        player.RideClear(12f, () =>
        {
            foreach (var chunk in chunks.Where(c => !seen.ContainsKey(c.Key)))
            {
                // Each chunk's active children are captured the first time it appears, before
                // riding changes them; the x scale serves as the part's size.
                seen[chunk.Key] = chunk.Value.transform.Cast<Transform>().Where(t => t.gameObject.activeSelf).Select(t => (t.name, t.localPosition, t.localScale.x)).ToArray();
            }
        });

        Assert.True(seen.Count >= 8);
        // The first chunk carries a single active child.
        Assert.Single(seen[0]);
        // A chunk counts as holding a bonus when a child's name starts with a CollectibleType
        // name.
        var bonuses = seen.Where(c => c.Value.Any(t => System.Enum.GetNames(typeof(CollectibleType)).Any(t.name.StartsWith))).Select(c => c.Key).OrderBy(i => i).ToArray();
        Assert.True(bonuses.Length >= 2 && bonuses[0] >= 2, $"bonuses at chunks {string.Join(", ", bonuses)}");
        // Bonuses begin at chunk 2 or later and lie at least three chunks apart.
        Assert.All(bonuses.Zip(bonuses.Skip(1)), pair => Assert.True(pair.Second - pair.First >= 3));

        foreach (var parts in seen.Where(c => c.Key > 0).Select(c => c.Value))
        {
            var barriers = parts.Where(t => t.name.Contains("Barrier")).ToArray();
            Assert.True(barriers.Length > 10);
            Assert.All(barriers, b => Assert.InRange(System.Math.Abs(b.at.x), 5f, 10f));
            // With radius 1 for each barrier, barrier centres must lie at least 2 apart.
            Assert.True(Spaced(barriers.Select(b => (b.at, 1f)).ToArray()));

            var obstacles = parts.Where(t => t.name.Contains("Obstacle")).ToArray();
            Assert.InRange(obstacles.Length, 1, 2);
            // Obstacles stay within 8 of the centre line and between z 2 and 48 on the chunk.
            Assert.All(obstacles, o => Assert.True(System.Math.Abs(o.at.x) <= 8f && o.at.z >= 2f && o.at.z <= 48f));
            Assert.True(Spaced(obstacles.Select(o => (o.at, o.size)).ToArray()));
        }

        ObstacleSpawner far = chunks[seen.Keys.Max()].GetComponent<ObstacleSpawner>();
        far.Clear();
        // The farthest chunk is regenerated directly, and one frame later it must hold more than
        // two obstacles, unlike the one or two of an ordinary chunk.
        far.Generate(80, 15f, 0f);
        player.Wait(Player.FrameTime);
        Assert.True(far.transform.Cast<Transform>().Count(t => t.GetComponent<ObstacleDamage>() != null) > 2);
    }

    /// <summary>
    /// Whether no two of the parts stand closer on the chunk than their radii allow.
    /// </summary>
    private static bool Spaced((Vector3 at, float radius)[] parts)
    {
        // Distance is measured in the x-z plane, so height is ignored; a.Equals(b) skips comparing
        // a part with itself, and the 1e-3 slack lets parts that exactly touch pass.
        return parts.All(a => parts.All(b => a.Equals(b) || Vector2.Distance(new Vector2(a.at.x, a.at.z), new Vector2(b.at.x, b.at.z)) >= a.radius + b.radius - 1e-3f));
    }

    [Fact]
    public void ObstaclesShrinkBreakOrEndTheRunByTheirType()
    {
        Player player = Rolling();
        SnowballController ball = player.Scene.Snowball;
        player.RideClear(0.5f);

        // A glancing hit, so that the ball, once shrunk, goes past.
        GameObject small = player.PlaceAhead(player.Scene.ObstaclePrefabs[ObstacleDamage.ObstacleType.Small], 3f, 0.7f);
        float scale = ball.CurrentScale;
        Assert.Contains("damageClip", player.Run("wait 0.6"));
        // A small obstacle that stays standing costs between 0.35 and 0.5 of scale.
        Assert.InRange(ball.CurrentScale, scale - 0.5f, scale - 0.35f);
        Assert.True(small.activeSelf && small.GetComponent<Rigidbody>().isKinematic, "too big to break, it stays");

        // Once grown by 1.5, the ball breaks the small obstacle for at most 0.15 of scale.
        ball.AddScale(1.5f);
        scale = ball.CurrentScale;
        small = player.DropOnBall(player.Scene.ObstaclePrefabs[ObstacleDamage.ObstacleType.Small]);
        Vector3 smallAt = small.transform.position;
        player.Run("wait 0.5");
        Assert.InRange(ball.CurrentScale, scale - 0.15f, scale);
        Assert.False(small.GetComponent<Rigidbody>().isKinematic);
        Assert.True(Vector3.Distance(small.transform.position, smallAt) > 1f, "broken with a body, it is blown away");

        // AddScale takes a change, so adding 10 minus the current scale brings the ball to 10.
        ball.AddScale(10f - ball.CurrentScale);
        player.Run("wait 0.5");
        scale = ball.CurrentScale;
        GameObject medium = player.DropOnBall(player.Scene.ObstaclePrefabs[ObstacleDamage.ObstacleType.Medium]);
        Assert.InRange(ball.CurrentScale, scale - 0.3f, scale - 0.15f);
        Assert.False(medium.activeSelf, "broken without a body, it is hidden");

        string screen = player.Crash();
        Assert.Contains("[Game Over]", screen);
        Assert.Contains("deathClip", screen);
        Assert.True(ball.CurrentScale <= 0.1f);
    }

    [Fact]
    public void AHardLandingThrowsDebrisShakesTheCameraAndSoundsAndTheDebrisGoes()
    {
        Player player = Rolling();
        player.RideClear(1f);
        // Lifting the ball 12 units makes it fall onto the snow for the hard landing.
        player.Scene.Snowball.transform.position += Vector3.up * 12f;

        string screen = player.Run("wait 1");
        Assert.Contains("damageClip", screen);
        Assert.True(Debris().Length >= 3);
        Assert.True(Helpers.Field<float>(player.Scene.Camera, "shakeIntensity") > 0f);

        // Two seconds of clear riding must be enough for all debris to be gone.
        player.RideClear(2f);
        Assert.Empty(Debris());
    }

    private static GameObject[] Debris() => Engine.Objects.Where(o => o.name == "Snow Chunk(Clone)").ToArray();

    [Fact]
    public void EachBonusDoesItsWorkSoundsAndDisappears()
    {
        // Timed mode is used so that TimeRemaining is kept.
        Player player = Rolling("timed");
        SnowballController ball = player.Scene.Snowball;
        player.RideClear(0.5f);

        float scale = ball.CurrentScale;
        GameObject bonus = player.DropOnBall(player.Scene.CollectiblePrefabs[CollectibleType.SnowBoost]);
        Assert.Contains("bonusPickupClip", player.Screen());
        // Unity's == returns true for a destroyed object, so this checks that the bonus was taken
        // away.
        Assert.True(bonus == null);
        Assert.InRange(ball.CurrentScale, scale + 1f, scale + 1.1f);

        float time = GameController.Instance.TimeRemaining;
        player.DropOnBall(player.Scene.CollectiblePrefabs[CollectibleType.TimeBonus]);
        // The bonus adds 10 seconds, less the tenth of a second DropOnBall waits: 10 - 0.1 = 9.9.
        Assert.InRange(GameController.Instance.TimeRemaining, time + 9.85f, time + 9.95f);

        player.DropOnBall(player.Scene.CollectiblePrefabs[CollectibleType.SpeedBoost]);
        // One boost multiplies the base speed of 25 by 1.5, giving 37.5; a second gives 37.5 × 1.5
        // = 56.25.
        Assert.Equal(37.5f, Helpers.Field<float>(ball, "baseSpeed"));
        player.RideClear(1f);
        // A second boost while the first runs: when both have ended, the speed is back where it was.
        player.DropOnBall(player.Scene.CollectiblePrefabs[CollectibleType.SpeedBoost]);
        Assert.Equal(56.25f, Helpers.Field<float>(ball, "baseSpeed"));
        player.RideClear(5f);
        Assert.Equal(25f, Helpers.Field<float>(ball, "baseSpeed"));

        player.DropOnBall(player.Scene.CollectiblePrefabs[CollectibleType.Shield]);
        scale = ball.CurrentScale;
        player.DropOnBall(player.Scene.ObstaclePrefabs[ObstacleDamage.ObstacleType.Deadly]);
        Assert.DoesNotContain("[Game Over]", player.Screen());
        // With the shield, a Deadly hit neither ends the run nor shrinks the ball.
        Assert.True(ball.CurrentScale >= scale);
    }

    [Fact]
    public void TheCameraFollowsBehindPullsBackWithSizeAndSpeedAndShakesOnImpact()
    {
        Player player = Rolling();
        SnowballController ball = player.Scene.Snowball;
        Transform camera = player.Scene.Camera.transform;

        player.RideClear(1f);
        Vector3 early = camera.position - ball.transform.position;
        // After a second the camera sits more than 10 units behind the ball along the track and
        // more than 5 above it.
        Assert.True(Vector3.Dot(early, ball.TrackForward) < -10f && early.y > 5f, $"camera at {early} from the ball");

        player.RideClear(4f);
        Vector3 later = camera.position - ball.transform.position;
        // Four seconds later it is at least 2 units farther back and 1 higher.
        Assert.True(Vector3.Dot(later, ball.TrackForward) < Vector3.Dot(early, ball.TrackForward) - 2f);
        Assert.True(later.y > early.y + 1f);

        Assert.Equal(0f, Helpers.Field<float>(player.Scene.Camera, "shakeIntensity"));
        // Twice, for a shield picked up on the way that takes the first.
        player.DropOnBall(player.Scene.ObstaclePrefabs[ObstacleDamage.ObstacleType.Small]);
        player.DropOnBall(player.Scene.ObstaclePrefabs[ObstacleDamage.ObstacleType.Small]);
        Assert.True(Helpers.Field<float>(player.Scene.Camera, "shakeIntensity") > 0f);
    }

    [Fact]
    public void TheMotionBlurRisesWithSpeedAndFallsWhenTheBallStops()
    {
        Player player = Rolling();
        Assert.Equal(0f, player.Scene.Blur.intensity.value);
        player.RideClear(3f);
        Assert.True(player.Scene.Blur.intensity.value > 0.2f);

        player.Crash();
        player.Run("wait 2");
        // Two seconds after the crash the blur has fallen below 0.01.
        Assert.True(player.Scene.Blur.intensity.value < 0.01f);
    }
}
