/*
 * Level button on the level map. Awake instantiates a LevelButtonVisual child whose select
 * callback stores this level in TempData and broadcasts "LevelSelect". SetData looks up the
 * level's properties and best record and sends the visual one state event. A click, when no
 * notification is showing and the Swiper UI is enabled, sends "PlayLevel" to the visual and saves
 * the camera position. The path directions are used only for editor gizmos here.
 */
using UnityEngine;

public class LevelButton : MonoBehaviour 
{
    public const string EVENT_LOCK = "Lock";
    public const string EVENT_UNLOCK = "Unlock";
    public const string EVENT_NEW_UNLOCK = "UnlockAnimated";
    public const string EVENT_COMPLETE = "Complete";
    public const string EVENT_PLAY = "PlayLevel";
    public const string EVENT_LEVEL_SELECT = "LevelSelect";
    public const string EVENT_TYPE_SET = "TypeSet";

    protected LevelButtonVisual         theVisual;

    protected LevelPropertiesMain       theLevelProperties;

    public LevelPathDirection   pathInDirection = LevelPathDirection.Left;
    public LevelPathDirection   pathOutDirection = LevelPathDirection.Right;

    public virtual LevelPropertiesMain      levelProperties { get { return theLevelProperties; } }

    /// <summary>
    /// Must run before SetData or any selection call, since they all use theVisual.
    /// </summary>
    protected virtual void Awake()
    {
        GameObject prefab = Resources.Load<GameObject>("LevelButtonVisual");
        GameObject view = Instantiate<GameObject>(prefab, transform);
        theVisual = view.GetComponent<LevelButtonVisual>();
        theVisual.OnSelectCallback = () =>
        {
            Toolbox.Shared.TempData.selectedLevel = theLevelProperties;
            PlayMakerFSM.BroadcastEvent(EVENT_LEVEL_SELECT);
        };
    }

    /// <summary>
    /// Draws a white square for the button, a green sphere one unit out on the path-in side and a
    /// red sphere on the path-out side.
    /// </summary>
    void OnDrawGizmos()
    {
        Gizmos.color = Color.white;
        Gizmos.DrawCube(transform.position, new Vector3(1.5f, 1.5f, 0));
        Gizmos.color = Color.green;
        switch (pathInDirection)
        {
            case LevelPathDirection.Up:
                Gizmos.DrawSphere(transform.position + Vector3.up, 0.2f);
                break;
            case LevelPathDirection.Right:
                Gizmos.DrawSphere(transform.position + Vector3.right, 0.2f);
                break;
            case LevelPathDirection.Down:
                Gizmos.DrawSphere(transform.position + Vector3.down, 0.2f);
                break;
            case LevelPathDirection.Left:
                Gizmos.DrawSphere(transform.position + Vector3.left, 0.2f);
                break;
        }

        Gizmos.color = Color.red;
        switch (pathOutDirection)
        {
            case LevelPathDirection.Up:
                Gizmos.DrawSphere(transform.position + Vector3.up, 0.2f);
                break;
            case LevelPathDirection.Right:
                Gizmos.DrawSphere(transform.position + Vector3.right, 0.2f);
                break;
            case LevelPathDirection.Down:
                Gizmos.DrawSphere(transform.position + Vector3.down, 0.2f);
                break;
            case LevelPathDirection.Left:
                Gizmos.DrawSphere(transform.position + Vector3.left, 0.2f);
                break;
        }
    }

    /// <summary>
    /// Clicks are ignored while a notification is up or while Swiper reports its UI disabled; the
    /// saved camera position is this button's local x.
    /// </summary>
    protected virtual void OnMouseUp()
    {
        if (!Util.IsShowingNotification())
        {
            Swiper swiper = GameObject.Find("Swiper").GetComponent<Swiper>();
            if (swiper.isUIEnabled)
            {
                SelectButton(false);
                swiper.SaveCameraPosition(transform.localPosition.x);
            }
        }
    }

    /// <summary>
    /// Forced selection runs the select callback directly; otherwise only "PlayLevel" is sent to
    /// the visual's FSM.
    /// </summary>
    public virtual void SelectButton(bool forced = false)
    {
        if (forced)
        {
            theVisual.OnSelectCallback();
        }
        else
        {
            theVisual.SendEvent(EVENT_PLAY);
        }
    }

    public virtual void UnlockAnimated()
    {
        theVisual.SendEvent(EVENT_NEW_UNLOCK);
    }

    public virtual void SetData(int aLevelId)
    {
        theLevelProperties = Toolbox.Shared.ContentManager.Active.GetLevelProperties(aLevelId);

        int highest = Toolbox.Shared.ContentManager.Active.highestLevel;

        if (theLevelProperties != null)
        {
            // Ids are zero-based: the label shows levelId + 1, and a level is reachable when its
            // id is at most highestLevel; e.g. highest 4 makes ids 0 to 4, labelled 1 to 5,
            // reachable.
            bool canUnlock = theLevelProperties.levelId <= highest;
            theVisual.SetLabel((theLevelProperties.levelId + 1).ToString());
            theVisual.SendEvent(EVENT_TYPE_SET);
            if (canUnlock)
            {
                // Only reachable levels read a record; the best record supplies the difficulty
                // number, assist flag and completion state shown on the visual.
                LevelRecord.DifficultyRecord record = Toolbox.Shared.ContentManager.Active.GetLevelRecordInfo(theLevelProperties.levelId).GetBestRecord();
                theVisual.difficultyText = ((int)record.difficulty).ToString();
                theVisual.assistModeUsed = record.assistModeUsed;
                theVisual.isCompleted = record.isFinished;
                // A finished level gets Complete; the focus level stays locked unless it is the
                // last unlocked level; every other reachable level gets Unlock.
                if (record.isFinished)
                {
                    theVisual.SendEvent(EVENT_COMPLETE);
                }
                else if (Toolbox.Shared.TempData.focusLevel != null &&
                         Toolbox.Shared.TempData.focusLevel.levelId == theLevelProperties.levelId &&
                         theLevelProperties.levelId != Toolbox.Shared.TempData.lastUnlockedLevel)
                {
                    theVisual.SendEvent(EVENT_LOCK);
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
        else
        {
            // Missing properties only log a message, and the visual keeps whatever state it
            // already had.
            Debug.Log("Missing data for level " + aLevelId + "!");
        }
    }

    public void SpawnGoldCoin(int sequenceId = 0)
    {
        theVisual.SpawnGoldCoin(sequenceId);
    }

    public void LockContent()
    {
        theVisual.GetComponent<Animator>().Play("Hide");
    }

    public void UnlockContent()
    {
        theVisual.GetComponent<Animator>().Play("Show");
    }
}
