/// <summary>
/// The four directions a stage tile can face, numbered 0 to 3.
/// </summary>
public enum StageTileType
{
    Up,
    Left,
    Down,
    Right
}
