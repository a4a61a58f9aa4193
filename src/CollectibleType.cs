/// <summary>
/// What a collectible does when the snowball picks it up.
/// </summary>
public enum CollectibleType
{
    SnowBoost,
    SpeedBoost,
    Shield,
    TimeBonus
}
