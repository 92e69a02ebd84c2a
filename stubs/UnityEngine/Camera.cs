// Stand-in for Unity's Screen and Camera: a 1080x1920 screen, orthographic (or simple perspective) mapping both ways (engine not available here).
using System;
using System.Linq;

namespace UnityEngine;

public static class Screen
{
    /// <summary>
    /// The screen size is fixed here, unlike Unity, where it follows the window or device.
    /// </summary>
    public static int width => 1080;
    public static int height => 1920;
}

public class Camera : Behaviour
{
    public bool orthographic = true;
    public float orthographicSize = 5f;
    public float fieldOfView = 60f;

    public static Camera main => Player.theObjects.Where(g => g.tag == "MainCamera" && g.activeInHierarchy)
        .Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.enabled);

    public float aspect => (float)Screen.width / Screen.height;

    // half the visible height at a distance in front of the camera
    internal float HalfHeight(float distance) { return orthographic ? orthographicSize : (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2) * distance; }

    public Vector3 ViewportToWorldPoint(Vector3 v)
    {
        // Camera rotation is ignored here, as if the camera looks along +z; Unity maps through the
        // camera's full transform.
        Vector3 c = transform.position;
        float h = HalfHeight(v.z);
        return new Vector3(c.x + (v.x - 0.5f) * 2 * h * aspect, c.y + (v.y - 0.5f) * 2 * h, c.z + v.z);
    }
    public Vector3 WorldToViewportPoint(Vector3 w)
    {
        Vector3 c = transform.position;
        float d = w.z - c.z, h = HalfHeight(d);
        return h == 0 ? new Vector3(0.5f, 0.5f, d) : new Vector3((w.x - c.x) / (2 * h * aspect) + 0.5f, (w.y - c.y) / (2 * h) + 0.5f, d);
    }
    public Vector3 ScreenToViewportPoint(Vector3 s) { return new Vector3(s.x / Screen.width, s.y / Screen.height, s.z); }
    public Vector3 ViewportToScreenPoint(Vector3 v) { return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z); }
    public Vector3 ScreenToWorldPoint(Vector3 s) { return ViewportToWorldPoint(ScreenToViewportPoint(s)); }
    public Vector3 WorldToScreenPoint(Vector3 w) { return ViewportToScreenPoint(WorldToViewportPoint(w)); }
}
