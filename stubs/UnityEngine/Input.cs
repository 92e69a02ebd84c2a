// Stand-in for Unity's Input: mouse state per frame, fed by the host through Player (engine not available here).
using System.Collections.Generic;

namespace UnityEngine;

public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

public struct Touch
{
    public int fingerId { get; set; }
    public Vector2 position { get; set; }
    public TouchPhase phase { get; set; }
}

public static class Input
{
    internal static bool theDown, theHeld, theUp;
    internal static Vector3 theMousePosition;
    internal static readonly List<Touch> theTouches = new List<Touch>();

    public static bool multiTouchEnabled { get; set; } = true;
    public static Vector3 mousePosition => theMousePosition;
    /// <summary>
    /// Only button 0 can ever read true here, while Unity also reports the right (1) and middle (2)
    /// buttons.
    /// </summary>
    public static bool GetMouseButtonDown(int button) { return button == 0 && theDown; }
    public static bool GetMouseButton(int button) { return button == 0 && theHeld; }
    public static bool GetMouseButtonUp(int button) { return button == 0 && theUp; }
    public static int touchCount => theTouches.Count;
    public static Touch[] touches => theTouches.ToArray();

    internal static void EndFrame() { theDown = theUp = false; }

    internal static void Clear()
    {
        theDown = theHeld = theUp = false;
        theMousePosition = Vector3.zero;
        theTouches.Clear();
        multiTouchEnabled = true;
    }
}
