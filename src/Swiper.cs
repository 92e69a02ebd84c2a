/*
 * Lets the player pan the camera sideways by dragging, and moves or zooms it with timed, eased
 * animations, keeping x within the bounds set by SetCameraBounds. Each frame, Update handles the
 * drag first, then the move tween writes x through SetX, then the zoom tween writes z. A press
 * becomes a drag only after the pointer has moved more than DragThreshold pixels. On release, the
 * final x is saved in PlayerPrefs under a key for the active content. The first call that touches
 * z records the camera's starting z as defaultCameraZ.
 */
using System;
using UnityEngine;

// The map's camera control (object "Swiper" inside the Adventure screen): a horizontal drag
// moves the camera (targetCamera, else the main camera) within the world's bounds; moves and
// zooms animate over time; the camera position is kept per content in PlayerPrefs.
public class Swiper : MonoBehaviour
{
    /// <summary>
    /// One animated float value. startTime already includes the delay. active turns false when the
    /// tween ends, or when a direct set cancels it (MoveToPosition without animation for x,
    /// SetCameraZ for z).
    /// </summary>
    private class Tween
    {
        public bool active;
        public float from;
        public float to;
        public float startTime;
        public float duration;
        /// <summary>
        /// UpdateTween calls this once, in the frame the tween reaches its end. If Begin restarts
        /// the tween first, the old callback is replaced and never called.
        /// </summary>
        public Action onComplete;
    }

    private const float MoveTime = 0.8f;
    private const float DragThreshold = 20f; // pixels before a press counts as a drag
    /// <summary>
    /// SavedPositionKey adds the active content's id to this prefix, so each content keeps its own
    /// saved x.
    /// </summary>
    private const string SAVED_CAMERA_X = "MAP_CAMERA_X_";

    public Camera targetCamera;

    /// <summary>
    /// The bounds start out infinite, so Mathf.Clamp leaves x unchanged until SetCameraBounds is
    /// called.
    /// </summary>
    private float theMinX = float.NegativeInfinity;
    private float theMaxX = float.PositiveInfinity;
    private bool theButtonsEnabled = true;
    private bool theDraggingEnabled = true;
    private bool theBlockedFlag = false;

    /// <summary>
    /// Set only for a press that began while dragging was allowed. Release, DisableDragging and
    /// OnUIBlocked clear it, which stops a drag that is under way.
    /// </summary>
    private bool thePressFlag = false;
    /// <summary>
    /// Set once the pointer passes DragThreshold. It stays set after release until the next press,
    /// so isUIEnabled stays false until then.
    /// </summary>
    private bool theDidDragFlag = false;
    /// <summary>
    /// The drag offset is measured from these press-time values rather than from the last frame, so
    /// the camera keeps a fixed relation to the pointer.
    /// </summary>
    private float theDragStartMouseX;
    private float theDragStartCameraX;

    private readonly Tween theMoveTween = new Tween();
    private readonly Tween theZoomTween = new Tween();

    /// <summary>
    /// KeepDefaultZ records z only once, so later zooms never change theDefaultZ.
    /// </summary>
    private bool theHasDefaultZ = false;
    private float theDefaultZ;

    private Transform cameraTransform
    {
        // Camera.main is looked up on every read, so with a null targetCamera this follows
        // whichever camera is main at that moment.
        get { return (targetCamera != null ? targetCamera : Camera.main).transform; }
    }

    public float worldX
    {
        get { return cameraTransform.position.x; }
    }

    // The camera's z before the first zoom
    public float defaultCameraZ
    {
        get
        {
            // If this is read before any zoom, it records the current z.
            KeepDefaultZ();
            return theDefaultZ;
        }
    }

    public bool isAnimating
    {
        get { return theMoveTween.active || theZoomTween.active; }
    }

    // Level buttons react only while this is true (not blocked, not moving, no drag under way)
    public bool isUIEnabled
    {
        get { return theButtonsEnabled && !theBlockedFlag && !isAnimating && !theDidDragFlag; }
    }

    /// <summary>
    /// Only stores the bounds. The current x is not clamped until the next SetX, drag or AnimateTo.
    /// </summary>
    public void SetCameraBounds(float minX, float maxX)
    {
        theMinX = minX;
        theMaxX = maxX;
    }

    /// <summary>
    /// Without animation, any running move is cancelled, x is clamped and set at once, delay is
    /// ignored, and onComplete runs before the method returns.
    /// </summary>
    public void MoveToPosition(float x, bool animated, float delay, Action onComplete = null)
    {
        if (animated)
        {
            AnimateTo(x, MoveTime, delay, onComplete);
        }
        else
        {
            theMoveTween.active = false;
            SetX(x);
            if (onComplete != null)
                onComplete();
        }
    }

    public void AnimateTo(float x, float time, float delay, Action onComplete = null)
    {
        // Only the target is clamped, while from is the current x. With bounds 0..10,
        // AnimateTo(15, ...) eases from the present x to 10.
        Begin(theMoveTween, worldX, Mathf.Clamp(x, theMinX, theMaxX), time, delay, onComplete);
    }

    public void AnimateCameraZ(float z, float time, float delay)
    {
        KeepDefaultZ();
        // The z target is not clamped and the zoom has no completion callback.
        Begin(theZoomTween, cameraTransform.position.z, z, time, delay, null);
    }

    public void SetCameraZ(float z)
    {
        KeepDefaultZ();
        theZoomTween.active = false;
        Vector3 p = cameraTransform.position;
        cameraTransform.position = new Vector3(p.x, p.y, z);
    }

    public void EnableButtons() { theButtonsEnabled = true; }
    public void DisableButtons() { theButtonsEnabled = false; }
    public void EnableDragging() { theDraggingEnabled = true; }
    public void DisableDragging() { theDraggingEnabled = false; thePressFlag = false; }
    public void OnUIBlocked() { theBlockedFlag = true; thePressFlag = false; }
    public void OnUIUnblocked() { theBlockedFlag = false; }

    public float GetSavedCameraPosition()
    {
        // With no saved value, this falls back to the left bound, or to the current x while no
        // bounds are set. The key depends on the content that is active when this is called.
        return PlayerPrefs.GetFloat(SavedPositionKey(), theMinX > float.NegativeInfinity ? theMinX : worldX);
    }

    public void SaveCameraPosition(float x)
    {
        PlayerPrefs.SetFloat(SavedPositionKey(), x);
    }

    private void Update()
    {
        // The move tween writes x after the drag, so in a frame where both are active the tween's
        // value wins.
        UpdateDrag();
        UpdateTween(theMoveTween, SetX);
        UpdateTween(theZoomTween, z =>
        {
            Vector3 p = cameraTransform.position;
            cameraTransform.position = new Vector3(p.x, p.y, z);
        });
    }

    private void UpdateDrag()
    {
        if (Input.GetMouseButtonDown(0))
        {
            theDidDragFlag = false;
            // A press arms a drag only when nothing blocks it, including a notification on screen.
            // theDidDragFlag resets on every press.
            thePressFlag = theDraggingEnabled && !theBlockedFlag && !isAnimating && !Util.IsShowingNotification();
            theDragStartMouseX = Input.mousePosition.x;
            theDragStartCameraX = worldX;
        }

        if (thePressFlag && Input.GetMouseButton(0))
        {
            float dx = Input.mousePosition.x - theDragStartMouseX;
            // Once past 20 pixels the flag stays set even if the pointer comes back, so the camera
            // keeps following.
            if (Mathf.Abs(dx) > DragThreshold)
                theDidDragFlag = true;
            if (theDidDragFlag)
                SetX(theDragStartCameraX - dx * UnitsPerPixel());
        }

        if (Input.GetMouseButtonUp(0))
        {
            // Only a real drag saves. A tap leaves the saved x as it was.
            if (thePressFlag && theDidDragFlag)
                SaveCameraPosition(worldX);
            thePressFlag = false;
        }
    }

    private void Begin(Tween tween, float from, float to, float time, float delay, Action onComplete)
    {
        tween.active = true;
        tween.from = from;
        tween.to = to;
        // UpdateTween skips the tween until this time, while from stays as it was read here.
        tween.startTime = Time.time + delay;
        tween.duration = time;
        tween.onComplete = onComplete;
    }

    private void UpdateTween(Tween tween, Action<float> apply)
    {
        if (!tween.active || Time.time < tween.startTime)
            return;

        // A duration of zero or less jumps straight to the end on the first frame after the start.
        float p = tween.duration > 0 ? Mathf.Clamp01((Time.time - tween.startTime) / tween.duration) : 1f;
        // Smoothstep easing. At p = 0.5 the eased value is 0.5; at p = 0.25 it is 0.0625 × 2.5 =
        // 0.15625.
        apply(Mathf.Lerp(tween.from, tween.to, p * p * (3f - 2f * p)));
        if (p >= 1f)
        {
            // The tween is cleared before the callback runs, so onComplete can start a new tween
            // on the same object.
            tween.active = false;
            if (tween.onComplete != null)
                tween.onComplete();
        }
    }

    private void KeepDefaultZ()
    {
        if (!theHasDefaultZ)
        {
            theDefaultZ = cameraTransform.position.z;
            theHasDefaultZ = true;
        }
    }

    private void SetX(float x)
    {
        Vector3 p = cameraTransform.position;
        cameraTransform.position = new Vector3(Mathf.Clamp(x, theMinX, theMaxX), p.y, p.z);
    }

    // World units per screen pixel at the map's plane (z = 0)
    private float UnitsPerPixel()
    {
        Camera cam = targetCamera != null ? targetCamera : Camera.main;
        // A camera at z = -10 gives a distance of 10, the depth at which ScreenToWorldPoint places
        // both points.
        float distance = -cam.transform.position.z;
        // This is the world-x difference between two screen points one pixel apart. For a
        // perspective camera it grows with distance.
        return cam.ScreenToWorldPoint(new Vector3(1, 0, distance)).x - cam.ScreenToWorldPoint(new Vector3(0, 0, distance)).x;
    }

    private string SavedPositionKey()
    {
        Content content = Toolbox.Shared.ContentManager.Active;
        // With no active content, the key is the bare prefix.
        return SAVED_CAMERA_X + (content != null ? content.id : string.Empty);
    }
}
