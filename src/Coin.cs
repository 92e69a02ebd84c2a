using System;
using UnityEngine;

// The result screen's coin. Children: "Label" (text: the difficulty), and one child per
// CoinType ("Normal6", "Normal9", "Hint6", "Hint9"), of which only the coin's type is shown.
public class Coin : MonoBehaviour
{
    public int difficulty;
    public CoinType type;

    private Transform theLabel;

    private void Awake()
    {
        theLabel = transform.Find("Label");
    }

    public void SetDifficulty(int aDifficulty)
    {
        difficulty = aDifficulty;
        if (theLabel != null)
            theLabel.gameObject.SetTMPComponentText(aDifficulty.ToString());
    }

    public void SetType(CoinType aType)
    {
        type = aType;
        foreach (CoinType t in Enum.GetValues(typeof(CoinType)))
        {
            Transform face = transform.Find(t.ToString());
            if (face != null)
                face.gameObject.SetActive(t == aType);
        }
    }
}
