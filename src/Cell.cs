/*
 * Keeps one board cell's position, value, state (idle, active or inactive) and lock flag, and
 * shows them by playing an Animator state named after the state, capitalised, with "Locked"
 * appended when locked. Init resets everything and starts Appear, delayed by a coroutine when
 * cellDelay is positive; once Appear plays, UpdateVisual plays the current state. Cells created as
 * targets keep their state: Toggle, Inactivate and Hint refuse them and ForceState only changes
 * their lock. The label shows the value; HideCell clears it and raises FadeOutEvent.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

// Cell, TargetCell, CornerCell prefabs: an Animator on the root (states Appear, Disappear, Idle, Active, Inactive, and IdleLocked/ActiveLocked/InactiveLocked), a child "Label" with a TextMeshPro (the value), and in Cell a child "HintCell" with the PlayMakerFSM "HintCell" (events HideCell, ShowCell -> the methods of the same name).
public class Cell : MonoBehaviour
{
    public const string STATE_IDLE = "idle";
    public const string STATE_ACTIVE = "active";
    public const string STATE_INACTIVE = "inactive";

    public UnityEvent FadeOutEvent = new UnityEvent();

    private Animator        theAnimator;
    private TextMeshPro     theLabel;

    private int             theCol;
    private int             theRow;
    private int             theValue;
    private bool            theIsTarget;
    private bool            theKeepsStateFlag = true;     // targets and the corner (never initialised)
    private bool            theLockedFlag;
    private string          theState = STATE_IDLE;

    public int      col                 { get { return theCol; } }
    public int      row                 { get { return theRow; } }
    public bool     isTarget            { get { return theIsTarget; } }
    public bool     isIdle              { get { return theState == STATE_IDLE; } }
    public bool     isActive            { get { return theState == STATE_ACTIVE; } }
    public bool     isInactive          { get { return theState == STATE_INACTIVE; } }
    /// <summary>
    /// Gives names such as "activeLocked" that ForceState accepts back, restoring both the state
    /// and the lock.
    /// </summary>
    public string   activeStateName     { get { return theLockedFlag ? theState + "Locked" : theState; } }
    /// <summary>
    /// Non-active cells contribute 0, so summing activeVal over cells adds only active values.
    /// </summary>
    public int      activeVal           { get { return isActive ? theValue : 0; } }

    private void Awake()
    {
        theAnimator = GetComponent<Animator>();

        Transform label = transform.Find("Label");
        if (label != null)
            theLabel = label.GetComponent<TextMeshPro>();
    }

    public void Init(int col, int row, int value, bool isTarget, float cellDelay = 0f)
    {
        theCol = col;
        theRow = row;
        theValue = value;
        theIsTarget = isTarget;
        // Only target cells keep their state; an ordinary cell loses the field's initial true
        // here.
        theKeepsStateFlag = isTarget;
        theLockedFlag = false;
        theState = STATE_IDLE;

        ShowOriginalTargetValue();
        UpdateVisual();
        Appear(cellDelay);
    }

    // ---------------------------------------
    // Animation
    // ---------------------------------------

    public void Appear(float cellDelay = 0f)
    {
        StartCoroutine(PlayDelayed("Appear", cellDelay));
    }

    public void Disappear(float cellDelay = 0f)
    {
        StartCoroutine(PlayDelayed("Disappear", cellDelay));
    }

    private IEnumerator PlayDelayed(string stateName, float delay)
    {
        // With no delay the coroutine runs straight through, so the state plays within the calling
        // frame.
        if (delay > 0f)
            yield return new WaitForSeconds(delay);

        PlayState(stateName);
        if (stateName == "Appear")
            UpdateVisual();     // then the state it has (a restored cell may be locked)
    }

    private void PlayState(string stateName)
    {
        if (theAnimator != null)
            theAnimator.Play(stateName);
    }

    private void UpdateVisual()
    {
        // theState is always one of the three non-empty constants, so index 0 exists; "idle"
        // becomes "Idle", or "IdleLocked" when locked.
        string stateName = char.ToUpper(theState[0]) + theState.Substring(1);
        PlayState(theLockedFlag ? stateName + "Locked" : stateName);
    }

    // ---------------------------------------
    // State
    // ---------------------------------------

    // a name may end in "Locked" (as activeStateName gives it): the cell is locked too
    public void ForceState(string stateName)
    {
        // The lock is only ever added here, never cleared; SetState clears it first when a fresh
        // state is wanted.
        theLockedFlag |= stateName.EndsWith("Locked");
        stateName = stateName.Replace("Locked", string.Empty);
        // Only the exact lowercase names change the state, so "Active" or an unknown name only
        // replays the current visual.
        if (!theKeepsStateFlag && (stateName == STATE_IDLE || stateName == STATE_ACTIVE || stateName == STATE_INACTIVE))
        {
            theState = stateName;
        }
        UpdateVisual();
    }

    public void SetState(string stateName)
    {
        theLockedFlag = false;
        ForceState(stateName);
    }

    public bool Toggle()
    {
        // An inactive cell is not active, so toggling it makes it active; a locked or target cell
        // stays as it is and reports false.
        if (theLockedFlag || theKeepsStateFlag)
            return false;

        theState = isActive ? STATE_IDLE : STATE_ACTIVE;
        UpdateVisual();
        return true;
    }

    public bool Inactivate()
    {
        // Returns false when nothing changes, including a cell that is already inactive.
        if (theLockedFlag || theKeepsStateFlag || isInactive)
            return false;

        theState = STATE_INACTIVE;
        UpdateVisual();
        return true;
    }

    public bool Hint(bool solution)
    {
        if (theLockedFlag || theKeepsStateFlag)
            return false;

        theState = solution ? STATE_ACTIVE : STATE_INACTIVE;
        // Lock also refreshes the animation, so the hinted state shows already locked.
        Lock();
        return true;
    }

    public void Lock()
    {
        theLockedFlag = true;
        UpdateVisual();
    }

    public void LockWithDelay(float seconds)
    {
        // Invoke looks the method up by its name, so renaming Lock silently stops the delayed
        // lock.
        Invoke("Lock", seconds);
    }

    // ---------------------------------------
    // Label
    // ---------------------------------------

    public void ShowTemporaryTargetValue(int value)
    {
        if (theLabel != null)
            theLabel.text = value.ToString();
    }

    public void ShowOriginalTargetValue()
    {
        // Restores the label after ShowTemporaryTargetValue.
        if (theLabel != null)
            theLabel.text = theValue.ToString();
    }

    // sent by the HintCell graph (memory mode)
    public void HideCell()
    {
        if (theLabel != null)
            theLabel.text = string.Empty;

        FadeOutEvent.Invoke();
    }

    public void ShowCell()
    {
        ShowOriginalTargetValue();
    }
}
