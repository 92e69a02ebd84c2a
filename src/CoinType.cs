/// <summary>
/// Coin kinds; each name matches a child face of the result coin.
/// </summary>
public enum CoinType
{
    Normal6,
    Normal9,
    Hint6,
    Hint9
}
