using UnityEngine;

/// <summary>
/// Defines an obstacle type with its properties.
/// </summary>
[System.Serializable]
public class ObstacleData
{
    /// <summary>
    /// How frequently this obstacle spawns.
    /// </summary>
    public enum SpawnFrequency
    {
        Rare = 1,
        Medium = 3,
        Common = 6
    }

    /// <summary>
    /// Direction relative to track.
    /// </summary>
    public enum ObstacleDirection
    {
        SameAsTrack,        // Same as track direction
        OppositeToTrack,    // Opposite to track direction
        Perpendicular,      // Perpendicular to track (sideways)
        Random              // Random direction
    }

    public GameObject prefab;
    public ObstacleDirection direction = ObstacleDirection.SameAsTrack;
    public SpawnFrequency frequency = SpawnFrequency.Medium;
    public float radius = 2f;

    /// <summary>
    /// The enum value is the weight, giving Rare:Medium:Common as 1:3:6. With one of each, Common
    /// is picked 6 times in 10.
    /// </summary>
    public int Weight => (int)frequency;

    /// <summary>
    /// Get rotation Y angle based on direction.
    /// </summary>
    public float GetRotationY(float trackDirectionY)
    {
        switch (direction)
        {
            case ObstacleDirection.SameAsTrack:
                return trackDirectionY;
            case ObstacleDirection.OppositeToTrack:
                // Angles may pass 360, as in 270 + 180 = 450. An Euler rotation treats that the
                // same as 90.
                return trackDirectionY + 180f;
            case ObstacleDirection.Perpendicular:
                return trackDirectionY + 90f;
            case ObstacleDirection.Random:
                // Random here is UnityEngine.Random. The enum member is only reached as
                // ObstacleDirection.Random.
                return Random.Range(0f, 360f);
            default:
                return trackDirectionY;
        }
    }
}
