/*
 * Runs time attack: the level ends when timeLimit minus play time reaches zero, and each solved
 * board requests another board from the pool and moves to the next one.
 */
using UnityEngine;

public class TimeAttackGame : BaseGame
{
    #region getters

    /// <summary>
    /// Goes negative after the limit; UpdateInfo clamps the display at 0.
    /// </summary>
    public int timeLeft => properties.timeLimit - playTimeInMs;

    public LevelPropertiesTimeAttack properties => theLevelProperties as LevelPropertiesTimeAttack;

    #endregion getters

    #region lifecycle

    protected override void Awake()
    {
        base.Awake();

        Toolbox.Shared.Analytics.SelectContent("DAILY", "TimeAttack");
    }

    protected override void Update()
    {
        // Setting theHasFinishedLevel here makes the end sequence start only once.
        if (!theHasFinishedLevel && timeLeft <= 0)
        {
            theHasFinishedLevel = true;

            ShowNextEndSequence();
        }

        base.Update();
    }

    #endregion lifecycle

    #region protected methods

    protected override void UpdateInfo()
    {
        base.UpdateInfo();

        theTimerLabel.SetText(Util.GetFormattedTime(timeLeft > 0 ? timeLeft : 0, false));
    }

    protected override void OnBoardDidSolve()
    {
        // base.OnBoardDidSolve is not called. A new board is appended when the pool delivers one,
        // unless the board list is null.
        Toolbox.Shared.BoardPool.GetBoard(theLevelProperties.gameType, theLevelProperties.difficulty, (aBoard) =>
        {
            if (theAllBoardData != null)
            {
                theAllBoardData.Add(aBoard);
            }
        });

        NextBoard();
    }

    protected override void InitProgress()
    {
        theProgressScript.SetBoardAmount(1);
    }

    protected override void UpdateProgress()
    {
        // Example: after 3 solved boards, the bar gets 5 slots with progress 3.
        theProgressScript.SetBoardAmount(theBoardsFinished + 2);
        theProgressScript.SetProgress(theBoardsFinished);
    }

    #endregion protected methods
}
