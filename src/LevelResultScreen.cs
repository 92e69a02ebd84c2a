/*
 * Shows the end-of-game results. Set activates the one result panel whose exact type matches the
 * game type (the main panel for any other type), hides the others and hands the chosen one the
 * game. ShowResults then reveals the results and tips and hooks up the back action, so Set has to
 * run first, because ShowResults works on the panel Set picked.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

// GameFinishedInterface: children holding GameResultMainInfo, GameResultMemoryInfo, GameResultTimeAttackInfo and GameResultVersusInfo (kept inactive, the one for the game is activated), and a child "BackButton" (anywhere below) with a Button.
public class LevelResultScreen : MonoBehaviour
{
    private GameResultInfo theInfo;

    public void Set(BaseGame game)
    {
        System.Type infoType;
        switch (game.levelProperties.gameType)
        {
            case LevelPropertiesBase.GameType.Memory:
                infoType = typeof(GameResultMemoryInfo);
                break;
            case LevelPropertiesBase.GameType.TimeAttack:
                infoType = typeof(GameResultTimeAttackInfo);
                break;
            case LevelPropertiesBase.GameType.Versus:
                infoType = typeof(GameResultVersusInfo);
                break;
            default:
                infoType = typeof(GameResultMainInfo);
                break;
        }

        // Passing true includes inactive panels, which the hidden ones are; the match is on exact
        // type, so a subclass of a panel type would not count.
        foreach (GameResultInfo info in GetComponentsInChildren<GameResultInfo>(true))
        {
            bool isMatch = info.GetType() == infoType;
            info.gameObject.SetActive(isMatch);
            if (isMatch)
                theInfo = info;
        }

        theInfo.SetData(game);
    }

    public void ShowResults(UnityAction onBack)
    {
        theInfo.ShowResults();
        theInfo.ShowTips();

        // Each call adds onBack as one more listener.
        transform.FindChildren("BackButton")[0].GetComponent<Button>().onClick.AddListener(onBack);
    }
}
