/// <summary>
/// How a run ends: against the clock, or only on death.
/// </summary>
public enum GameMode
{
    Timed,
    Endless
}
