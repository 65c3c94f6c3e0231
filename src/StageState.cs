/// <summary>
/// The stage's top-level states, from starting and running to each way it ends.
/// </summary>
public enum StageState
{
    Starting,
    Running,
    Finished,
    NewGame,
    ExitToMenu,
    ExitToShop,
    Paused,
    Quit
}
