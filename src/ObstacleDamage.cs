using UnityEngine;

/// <summary>
/// Defines damage amount for an obstacle.
/// Attach to obstacle prefabs to make them deal damage.
/// </summary>
public class ObstacleDamage : MonoBehaviour
{
    /// <summary>
    /// Obstacle damage categories.
    /// </summary>
    public enum ObstacleType
    {
        Small,      // 0.5s - small rocks, grass tufts
        Medium,     // 1s - trees, medium rocks
        Large,      // 3s - big trees, walls
        Deadly      // Instant death - traps, spikes
    }

    [SerializeField] private ObstacleType type = ObstacleType.Medium;

    /// <summary>
    /// Get damage value based on obstacle type.
    /// </summary>
    public float GetDamage()
    {
        // Any value of zero or more replaces the type damage, so 0 makes an obstacle harmless. The
        // default of -1 keeps the type table.
        if (customDamage >= 0f)
        {
            return customDamage;
        }

        switch (type)
        {
            case ObstacleType.Small:
                return 0.5f;
            case ObstacleType.Medium:
                return 1f;
            case ObstacleType.Large:
                return 3f;
            case ObstacleType.Deadly:
                return 999f; // Instant death
            default:
                return 0.5f;
        }
    }

    /// <summary>
    /// Custom damage value (overrides type-based damage when not negative).
    /// </summary>
    [SerializeField] private float customDamage = -1f;

    /// <summary>
    /// Check if snowball is big enough to destroy this obstacle.
    /// </summary>
    public bool CanBeDestroyed(float snowballScale)
    {
        // Depends only on type, and customDamage has no effect here. Each threshold is inclusive,
        // so a Small obstacle breaks at a scale of exactly 2.
        switch (type)
        {
            case ObstacleType.Small:
                return snowballScale >= 2f; // Growing threshold
            case ObstacleType.Medium:
                return snowballScale >= 10f; // Max growth
            case ObstacleType.Large:
                return snowballScale >= 20f; // Boosted max growth
            case ObstacleType.Deadly:
                return false; // Never destroyed
            default:
                return false;
        }
    }
}
