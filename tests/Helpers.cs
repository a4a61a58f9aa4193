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
    /// Waits while the ball steers clear of every obstacle (each one is hidden as it comes), so that a long run
    /// is not ended or held up by what the track throws at it.
    /// </summary>
    public static string RideClear(this Player player, float seconds)
    {
        for (int i = Mathf.RoundToInt(seconds / Player.FrameTime); i > 0; i--)
        {
            foreach (GameObject obstacle in Engine.objects.Where(o => o.activeInHierarchy && o.GetComponent<ObstacleDamage>() != null))
            {
                obstacle.SetActive(false);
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
        GameObject deadly = player.Scene.ObstaclePrefabs[ObstacleDamage.ObstacleType.Deadly];
        for (int i = 0; i < 3 && GameController.Instance.IsPlaying; i++)
        {
            Transform ball = player.Scene.Snowball.transform;
            Vector3 nextStep = ball.position + ball.GetComponent<Rigidbody>().linearVelocity * Time.fixedDeltaTime;
            Object.Instantiate(deadly, nextStep, Quaternion.identity);
            player.Wait(0.1f);
        }
        return player.Screen();
    }

    /// <summary>
    /// Places a copy of one of the scene's prefabs on the track ahead of the ball, resting on the snow.
    /// </summary>
    public static GameObject PlaceAhead(this Player player, GameObject prefab, float distance)
    {
        SnowballController ball = player.Scene.Snowball;
        Vector3 spot = ball.transform.position + ball.TrackForward * distance;
        Physics.SphereCast(spot + Vector3.up * 10f, 0.1f, Vector3.down, out RaycastHit ground, 40f, 1 << GameScene.SnowLayer);
        return Object.Instantiate(prefab, ground.point + Vector3.up * (prefab.transform.localScale.y * 0.5f), Quaternion.LookRotation(ball.TrackForward));
    }
}
