/*
 * A level button for display only: clicks, selection and the unlock animation do nothing, and
 * levelProperties returns null. SetData draws the label and the lock or completion state from the
 * public fields.
 */
using UnityEngine;

public class PreviewLevelButton : LevelButton
{
    public override LevelPropertiesMain levelProperties
    {
        get
        {
            return null;
        }
    }

    private void Awake()
    {
        base.Awake();
        // Clearing the callback keeps the visual from reporting selections.
        theVisual.OnSelectCallback = null;
    }

    protected override void OnMouseUp()
    {
    }

    public override void SelectButton(bool forced = false)
    {
    }

    public override void UnlockAnimated()
    {
    }

    public bool showUnlocked;

    public int completedOnDifficulty;

    public bool showGoldMedal;

    public override void SetData(int aLevelId)
    {
        // Labels are one-based: level id 0 shows as "1".
        theVisual.SetLabel((aLevelId + 1).ToString());
        theVisual.SendEvent(EVENT_TYPE_SET);
        if (showUnlocked)
        {
            // Any difficulty above zero counts as completed: 2 shows "2" and sends EVENT_COMPLETE,
            // while 0 sends EVENT_UNLOCK.
            bool completed = completedOnDifficulty > 0;
            theVisual.difficultyText = completedOnDifficulty.ToString();
            // Without a gold medal, the visual is marked as having used assist mode.
            theVisual.assistModeUsed = !showGoldMedal;
            theVisual.isCompleted = completed;
            if (completed)
            {
                theVisual.SendEvent(EVENT_COMPLETE);
            }
            else
            {
                theVisual.SendEvent(EVENT_UNLOCK);
            }
        }
        else
        {
            theVisual.SendEvent(EVENT_LOCK);
        }
    }
}
