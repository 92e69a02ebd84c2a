/*
 * Fills the time-attack result panel by writing the game's finished-board count into one label.
 * Unlike the memory and versus panels, SetData here does not call the base SetData.
 */
using TMPro;
using UnityEngine;

public class GameResultTimeAttackInfo : GameResultInfo
{
    public TextMeshPro boardsLabel;                         // Boards solved number label

    public TimeAttackGame   GameData        { get { return theGameData as TimeAttackGame; } }
    public LevelPropertiesTimeAttack        LevelProperties { get { return GameData.levelProperties as LevelPropertiesTimeAttack; } }

    public override void SetData(BaseGame gameData)
    {
        boardsLabel.SetText(gameData.boardsFinished.ToString());
    }
}
