/*
 * Holds settings shared by the four game types. Prepare records the start time, resets the board
 * list and copies difficulty and assist mode from TempData. Subclasses override the content and
 * text queries, which by default return false or empty strings, except the subtitle. LevelLoaded
 * must follow Prepare, because it measures the time elapsed since then before scheduling the
 * "LevelLoaded" broadcast.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class LevelPropertiesBase
{
    public enum GameType
    {
        Main,
        TimeAttack,
        Memory,
        Versus
    }

    public readonly GameType gameType;
    
    protected List<Board>       theBoardData;
    protected Difficulty        theDifficultyLevel;
    protected bool              theAssistModeFlag;

    private System.DateTime     theStartPrepareTime;

    public Difficulty               difficulty      { get { return theDifficultyLevel; } }
    public List<Board>              boardData       { get { return theBoardData; } }
    public bool                     assistModeEnabled       { get { return theAssistModeFlag; } }

    public LevelPropertiesBase(GameType gameType)
    {
        this.gameType = gameType;
    }

    public virtual void Prepare()
    {
        theStartPrepareTime = System.DateTime.Now;
        theBoardData = new List<Board>();
        theDifficultyLevel = Toolbox.Shared.TempData.selectedDiff;
        theAssistModeFlag = Toolbox.Shared.TempData.assistMode;
    }

    public virtual bool HasContentForDifficulty(Difficulty diff)
    {
        return false;
    }

    public virtual string GetTitle()
    {
        return string.Empty;
    }

    public virtual string GetSubtitle()
    {
        return Toolbox.Shared.User.GetContentTitle();
    }

    public virtual string GetSweetTalk()
    {
        return string.Empty;
    }

    public void LevelLoaded()
    {
        float elapsedSeconds = (float)System.DateTime.Now.Subtract(theStartPrepareTime).TotalMilliseconds / 1000f;

        // The delay is half a second minus the preparation time; e.g. 0.2 s of loading waits 0.3 s
        // more, while loading longer than 0.5 s passes a negative delay.
        Toolbox.Shared.DelayedCallScaled(.5f - elapsedSeconds, () => { PlayMakerFSM.BroadcastEvent("LevelLoaded"); });
    }
}
