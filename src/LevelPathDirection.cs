/// <summary>
/// Four path directions listed clockwise, starting from Up.
/// </summary>
public enum LevelPathDirection
{
    Up,
    Right,
    Down,
    Left
}
