/// <summary>
/// Stage sub-states: running, powerup, match, and a round completed or failed.
/// </summary>
public enum StageSubState
{
    Running,
    Powerup,
    Match,
    RoundComplete,
    RoundFailed
}
