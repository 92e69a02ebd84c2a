// Stand-in for Unity's 2D colliders, point raycasts and rigid bodies (no simulation) (engine not available here).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine;

public class Collider2D : Behaviour
{
    public Vector2 offset;
    internal Vector2 Center => (Vector2)transform.position + Vector2.Scale(offset, transform.lossyScale);
    public virtual bool OverlapPoint(Vector2 p) { return false; }
}

public class BoxCollider2D : Collider2D
{
    public Vector2 size = Vector2.one;
    public override bool OverlapPoint(Vector2 p)
    {
        Vector2 half = Vector2.Scale(size, transform.lossyScale) / 2, d = p - Center;
        return Mathf.Abs(d.x) <= Mathf.Abs(half.x) && Mathf.Abs(d.y) <= Mathf.Abs(half.y);
    }
}

public class CircleCollider2D : Collider2D
{
    public float radius = 0.5f;
    public override bool OverlapPoint(Vector2 p)
    {
        Vector3 s = transform.lossyScale;
        return (p - Center).magnitude <= radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y));
    }
}

public struct RaycastHit2D
{
    public Collider2D collider { get; set; }
    public Vector2 point { get; set; }
    public float distance { get; set; }
    public Transform transform => collider != null ? collider.transform : null;
    public static implicit operator bool(RaycastHit2D hit) { return hit.collider != null; }
}

public static class Physics2D
{
    public const int DefaultRaycastLayers = ~(1 << 2);

    // active, enabled colliders, nearest the camera (smallest z) first
    static List<Collider2D> Colliders(int layerMask)
    {
        return Object.FindObjectsOfType<Collider2D>().Where(c => c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0)
            .OrderBy(c => c.transform.position.z).ToList();
    }

    // A zero direction asks for the collider containing the origin; otherwise the ray is walked in small steps.
    public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
    {
        List<Collider2D> all = Colliders(layerMask);
        Vector2 dir = direction.normalized;
        // Unity computes the exact intersection, but here the ray is sampled every 0.01 units and
        // stops at 1000 units. A farther hit is missed, and the point and distance are only as
        // close as that step.
        float max = dir == Vector2.zero ? 0 : Mathf.Min(distance, 1000f);
        for (float d = 0; d <= max; d += 0.01f)
        {
            Vector2 p = origin + dir * d;
            Collider2D hit = all.FirstOrDefault(c => c.OverlapPoint(p));
            if (hit != null)
                return new RaycastHit2D { collider = hit, point = p, distance = d };
        }
        return new RaycastHit2D();
    }

    // the collider under a screen point as the main camera sees it (Unity's OnMouseDown picking)
    internal static Collider2D HitScreen(Vector2 screen)
    {
        Camera cam = Camera.main;
        if (cam == null)
            return null;
        float camZ = cam.transform.position.z;
        return Colliders(DefaultRaycastLayers).Where(c => c.transform.position.z >= camZ)
            .FirstOrDefault(c => c.OverlapPoint(cam.ScreenToWorldPoint(new Vector3(screen.x, screen.y, c.transform.position.z - camZ))));
    }
}

public class Rigidbody : Component
{
    bool theSleeping;
    public Vector3 velocity { get; set; }
    public void WakeUp() { theSleeping = false; }
    public void Sleep() { theSleeping = true; velocity = Vector3.zero; }
    public bool IsSleeping() { return theSleeping; }
}

public class Rigidbody2D : Component
{
    bool theSleeping;
    public Vector2 velocity { get; set; }
    public void WakeUp() { theSleeping = false; }
    public void Sleep() { theSleeping = true; velocity = Vector2.zero; }
    public bool IsSleeping() { return theSleeping; }
}
