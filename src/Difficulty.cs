/// <summary>
/// Six difficulties numbered from one, matching level JSON keys "1" to "6".
/// </summary>
public enum Difficulty
{
    One = 1,
    Two,
    Three,
    Four,
    Five,
    Six
}
