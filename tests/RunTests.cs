using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// The run itself, from the start's scene: the ball on the track, obstacles, bonuses, landing, camera and blur.
/// </summary>
public class RunTests
{
    public RunTests()
    {
        Random.InitState(2);
    }

    private static Player Rolling(string mode = "endless")
    {
        var player = new Player();
        player.Run(mode);
        player.Run("wait 3.5");
        return player;
    }

    private static T Field<T>(object target, string name)
    {
        return (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
    }

    private static GameObject[] Chunks() => Engine.objects.Where(o => !o.destroyed && o.GetComponent<TerrainChunkGenerator>() != null && o.name.EndsWith("(Clone)")).ToArray();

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
        Assert.True(ball.Speed > 25f * 1.5f, $"speed {ball.Speed} at scale {ball.CurrentScale}");

        player.Run("left");
        player.RideClear(0.2f);
        Assert.True(Sideways(ball) < -5f);
        player.Run("right");
        player.RideClear(0.4f);
        Assert.True(Sideways(ball) > 5f);
    }

    private static float Sideways(SnowballController ball)
    {
        Vector3 trackRight = Vector3.Cross(Vector3.up, ball.TrackForward);
        return Vector3.Dot(ball.GetComponent<Rigidbody>().linearVelocity, trackRight);
    }

    [Fact]
    public void ChunksComeAheadAndAreRecycledAndTheTrackDirectionFollowsTheTurns()
    {
        Player player = Rolling();
        SnowballController ball = player.Scene.Snowball;
        GameObject[] first = Chunks();
        Assert.Equal(4, first.Length);

        for (int i = 0; i < 3000 && System.Math.Abs(ball.TrackForward.x) < 0.1f; i++)
        {
            player.RideClear(Player.FrameTime);
            Assert.True(Chunks().Length <= 5);
            Assert.True(ball.transform.position.z > 150f || ball.TrackForward.x == 0f, "the first chunks are straight");
        }

        Assert.True(System.Math.Abs(ball.TrackForward.x) >= 0.1f, "a turn came and the ball's track direction followed it");
        GameObject[] active = Chunks().Where(c => c.activeSelf).ToArray();
        Assert.Contains(first[0], Chunks());
        Assert.All(active, c => Assert.True(c.transform.position.z > ball.transform.position.z - 120f));
    }
}
