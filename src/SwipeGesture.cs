/*
 * Reports a left or right swipe through OnSwipe. Update follows one press at a time: a press
 * stores the start point, and while the button is held or on release the horizontal distance is
 * checked against the threshold.
 */
using UnityEngine;
using UnityEngine.Events;

public enum SwipeDirection
{
    Left,
    Right
}

/// <summary>
/// A concrete subclass, since Unity serializes only non-generic UnityEvent types for the Inspector.
/// </summary>
[System.Serializable]
public class SwipeEvent : UnityEvent<SwipeDirection>
{
}

// A horizontal drag of the mouse (or first touch) further than a tenth of the screen width.
public class SwipeGesture : MonoBehaviour
{
    public SwipeEvent OnSwipe = new SwipeEvent();

    /// <summary>
    /// False until SetEnabled(true) is called, so a new component reports nothing.
    /// </summary>
    private bool    theEnabledFlag;
    private bool    theDraggingFlag;
    private Vector3 theStartPosition;

    public void SetEnabled(bool isEnabled)
    {
        theEnabledFlag = isEnabled;
        // Clearing the drag keeps a press that began before the change from firing afterwards.
        theDraggingFlag = false;
    }

    private void Update()
    {
        if (!theEnabledFlag)
            return;

        if (Input.GetMouseButtonDown(0))
        {
            theDraggingFlag = true;
            theStartPosition = Input.mousePosition;
        }
        else if (theDraggingFlag && (Input.GetMouseButton(0) || Input.GetMouseButtonUp(0)))
        {
            float dx = Input.mousePosition.x - theStartPosition.x;
            // Example: on a 1080 px wide screen the drag must exceed 108 px; a negative dx means
            // the pointer moved left.
            if (Mathf.Abs(dx) > Screen.width * 0.1f)
            {
                // Cleared before invoking, so one press gives at most one swipe.
                theDraggingFlag = false;
                OnSwipe.Invoke(dx < 0 ? SwipeDirection.Left : SwipeDirection.Right);
            }
            else if (Input.GetMouseButtonUp(0))
            {
                // A release short of the threshold ends the drag without an event.
                theDraggingFlag = false;
            }
        }
    }
}
