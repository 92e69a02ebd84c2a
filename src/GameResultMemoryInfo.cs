/*
 * Fills the memory-game result panel: after the base class handles the game data, it writes the
 * number of hints used and the short-formatted play time into two labels.
 */
using TMPro;
using UnityEngine;

public class GameResultMemoryInfo : GameResultInfo
{
    public TextMeshPro  timeLabel;
    public TextMeshPro  hintsLabel;                 // Hints used number label

    public MemoryGame               GameData            { get { return theGameData as MemoryGame; } }
    public LevelPropertiesMemory    LevelProperties     { get { return GameData.levelProperties as LevelPropertiesMemory; } }

    public override void SetData(BaseGame gameData)
    {
        base.SetData(gameData);

        hintsLabel.SetText(gameData.hintsUsed.ToString());
        timeLabel.SetText(Util.GetFormattedTimeShort(gameData.playTimeInMs));
    }
}
