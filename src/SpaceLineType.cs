/// <summary>
/// Two values, Segmented and Continuous, that select the kind of a space line.
/// </summary>
public enum SpaceLineType
{
    Segmented,
    Continuous
}
