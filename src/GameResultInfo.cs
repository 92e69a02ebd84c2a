/*
 * Base result panel that keeps the finished game from SetData; subclasses override the show and
 * tip hooks.
 */
using UnityEngine;

public class GameResultInfo : MonoBehaviour
{
    protected BaseGame theGameData;

    public virtual void ShowResults()
    {
    }

    public virtual float ShowTips()
    {
        return 0;
    }

    public virtual void SetData(BaseGame gameData)
    {
        theGameData = gameData;
    }
}
