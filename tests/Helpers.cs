using System.Linq;
using UnityEngine;
using Xunit;

// The engine stand-in is static state, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Ways through the start's scene that the tests share.
/// </summary>
public static class Helpers
{
    /// <summary>
    /// Waits while the ball steers clear of every obstacle and bonus (each one is hidden as it comes), so that a
    /// long run is not ended, held up or changed by what the track throws at it.
    /// </summary>
    public static string RideClear(this Player player, float seconds, System.Action beforeEachFrame = null)
    {
        for (int i = Mathf.RoundToInt(seconds / Player.FrameTime); i > 0; i--)
        {
            beforeEachFrame?.Invoke();
            foreach (GameObject thing in Engine.Objects.Where(o => o.activeInHierarchy && (o.GetComponent<ObstacleDamage>() != null || o.GetComponent<Collectible>() != null)).ToArray())
            {
                thing.SetActive(false);
            }
            player.Wait(Player.FrameTime);
        }
        return player.Screen();
    }

    /// <summary>
    /// Ends the run on a Deadly obstacle dropped onto the ball, and another for a shield that takes the first.
    /// </summary>
    public static string Crash(this Player player)
    {
        for (int i = 0; i < 3 && GameController.Instance.IsPlaying; i++)
        {
            player.DropOnBall(player.Scene.ObstaclePrefabs[ObstacleDamage.ObstacleType.Deadly]);
        }
        return player.Screen();
    }

    /// <summary>
    /// Drops a copy of a prefab where the ball will be at the next physics step, then waits a tenth of a second.
    /// </summary>
    public static GameObject DropOnBall(this Player player, GameObject prefab)
    {
        Transform ball = player.Scene.Snowball.transform;
        Vector3 nextStep = ball.position + ball.GetComponent<Rigidbody>().linearVelocity * Time.fixedDeltaTime;
        GameObject copy = Object.Instantiate(prefab, nextStep, Quaternion.identity);
        player.Wait(0.1f);
        return copy;
    }

    /// <summary>
    /// Places a copy of one of the scene's prefabs on the track ahead of the ball, and to its right by side,
    /// resting on the snow.
    /// </summary>
    public static GameObject PlaceAhead(this Player player, GameObject prefab, float distance, float side = 0f)
    {
        SnowballController ball = player.Scene.Snowball;
        Vector3 spot = ball.transform.position + ball.TrackForward * distance + Vector3.Cross(Vector3.up, ball.TrackForward) * side;
        Physics.SphereCast(spot + Vector3.up * 10f, 0.1f, Vector3.down, out RaycastHit ground, 40f, 1 << GameScene.SnowLayer);
        return Object.Instantiate(prefab, ground.point + Vector3.up * (prefab.transform.localScale.y * 0.5f), Quaternion.LookRotation(ball.TrackForward));
    }

    /// <summary>
    /// Reads a private field of one of the game's scripts.
    /// </summary>
    public static T Field<T>(object target, string name)
    {
        return (T)target.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(target);
    }
}
