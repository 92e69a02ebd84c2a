/*
 * Shows board progress as "done/amount" on an optional child TextMeshPro named Label; every setter
 * stores its number and rewrites the label, which is silently skipped when Awake found no label.
 */
using TMPro;
using UnityEngine;

// Level Progression: a child "Label" with a TextMeshPro showing the boards done, e.g. "2/5".
public class BaseBoardProgressBar : MonoBehaviour
{
    protected TextMeshPro   theLabel;
    protected int           theBoardAmount;
    protected int           theBoardsDone;
    protected bool          theCompletedFlag;

    protected virtual void Awake()
    {
        Transform label = transform.Find("Label");
        if (label != null)
            theLabel = label.GetComponent<TextMeshPro>();
    }

    public void SetBoardAmount(int amount)
    {
        theBoardAmount = amount;
        UpdateLabel();
    }

    // boards left after the one being played
    public void SetBoardsLeft(int boardsLeft)
    {
        // The current board counts as not done: with 5 boards and 2 left, 5 - 2 - 1 = 2 are done,
        // and the result never drops below 0.
        theBoardsDone = Mathf.Max(theBoardAmount - boardsLeft - 1, 0);
        UpdateLabel();
    }

    public virtual void SetProgress(int boardsDone)
    {
        theBoardsDone = boardsDone;
        UpdateLabel();
    }

    public void SetCompleted()
    {
        theCompletedFlag = true;
        theBoardsDone = theBoardAmount;
        UpdateLabel();
    }

    protected void UpdateLabel()
    {
        if (theLabel != null)
            theLabel.text = theBoardsDone + "/" + theBoardAmount;
    }
}
