// Stand-in for Unity's Transform and RectTransform: hierarchy, positions and scales (rotation kept, not applied) (engine not available here).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine;

public class Transform : Component, IEnumerable
{
    internal Transform theParent;
    internal readonly List<Transform> theChildren = new List<Transform>();
    internal Vector3 theLocalPosition;
    internal Quaternion theLocalRotation = Quaternion.identity;
    internal Vector3 theLocalScale = Vector3.one;

    internal virtual Vector3 LocalPos { get { return theLocalPosition; } set { theLocalPosition = value; } }

    internal virtual void CopyTo(Transform t)
    {
        t.theLocalPosition = theLocalPosition;
        t.theLocalRotation = theLocalRotation;
        t.theLocalScale = theLocalScale;
        if (t is RectTransform && !(this is RectTransform))
            t.LocalPos = theLocalPosition;
    }

    public Vector3 localPosition { get { return LocalPos; } set { LocalPos = value; } }
    public Vector3 localScale { get { return theLocalScale; } set { theLocalScale = value; } }
    public Vector3 lossyScale => theParent == null ? theLocalScale : Vector3.Scale(theParent.lossyScale, theLocalScale);

    public Vector3 position
    {
        get { return theParent == null ? LocalPos : theParent.position + Vector3.Scale(LocalPos, theParent.lossyScale); }
        set { LocalPos = theParent == null ? value : Divide(value - theParent.position, theParent.lossyScale); }
    }
    public Quaternion rotation
    {
        get { return theParent == null ? theLocalRotation : theParent.rotation * theLocalRotation; }
        set { theLocalRotation = theParent == null ? value : Quaternion.Inverse(theParent.rotation) * value; }
    }
    public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }

    static Vector3 Divide(Vector3 v, Vector3 s) { return new Vector3(s.x != 0 ? v.x / s.x : 0, s.y != 0 ? v.y / s.y : 0, s.z != 0 ? v.z / s.z : 0); }
    public Vector3 InverseTransformPoint(Vector3 p) { return Divide(p - position, lossyScale); }

    // --- hierarchy
    public Transform parent { get { return theParent; } set { SetParent(value, true); } }
    public Transform root => theParent == null ? this : theParent.root;
    public int childCount => theChildren.Count;
    public Transform GetChild(int index) { return theChildren[index]; }
    public IEnumerator GetEnumerator() { return new List<Transform>(theChildren).GetEnumerator(); }
    public bool IsChildOf(Transform p) { for (Transform t = this; t != null; t = t.theParent) if (t == p) return true; return false; }

    public void SetParent(Transform p) { SetParent(p, true); }
    public void SetParent(Transform p, bool worldPositionStays)
    {
        if (p == theParent)
            return;
        bool was = gameObject.activeInHierarchy;
        Vector3 world = position;
        Vector3 scale = lossyScale;
        SetParentRaw(p);
        if (worldPositionStays)
        {
            position = world;
            theLocalScale = theParent == null ? scale : Divide(scale, theParent.lossyScale);
        }
        if (was && !gameObject.activeInHierarchy)
            Player.Deactivate(gameObject);
        else if (!was && gameObject.activeInHierarchy)
            Player.Activate(gameObject);
    }

    internal void SetParentRaw(Transform p)
    {
        theParent?.theChildren.Remove(this);
        theParent = p;
        p?.theChildren.Add(this);
    }

    public Transform Find(string n)
    {
        Transform t = this;
        foreach (string part in n.Split('/'))
        {
            if (part == "" || part == ".")
                continue;
            Transform next = null;
            foreach (Transform c in t.theChildren)
            {
                if (c.name == part)
                {
                    next = c;
                    break;
                }
            }
            if (next == null)
                return null;
            t = next;
        }
        return t;
    }
}

public class RectTransform : Transform
{
    Vector2 theAnchorMin = new Vector2(0.5f, 0.5f), theAnchorMax = new Vector2(0.5f, 0.5f), thePivot = new Vector2(0.5f, 0.5f);
    Vector2 theAnchored, theSizeDelta = new Vector2(100, 100);
    float theZ;

    public Vector2 anchorMin { get { return theAnchorMin; } set { theAnchorMin = value; } }
    public Vector2 anchorMax { get { return theAnchorMax; } set { theAnchorMax = value; } }
    public Vector2 pivot { get { return thePivot; } set { thePivot = value; } }
    public Vector2 anchoredPosition { get { return theAnchored; } set { theAnchored = value; } }
    public Vector2 sizeDelta { get { return theSizeDelta; } set { theSizeDelta = value; } }
    public Vector3 anchoredPosition3D { get { return new Vector3(theAnchored.x, theAnchored.y, theZ); } set { theAnchored = value; theZ = value.z; } }

    Rect ParentRect => theParent is RectTransform p ? p.rect : new Rect(0, 0, 0, 0);
    Vector2 AnchorSpan => Vector2.Scale(ParentRect.size, theAnchorMax - theAnchorMin);
    Vector2 AnchorRef
    {
        get
        {
            Rect pr = ParentRect;
            Vector2 min = pr.position + Vector2.Scale(pr.size, theAnchorMin);
            return min + Vector2.Scale(AnchorSpan, thePivot);
        }
    }
    internal override Vector3 LocalPos
    {
        get { Vector2 p = AnchorRef + theAnchored; return new Vector3(p.x, p.y, theZ); }
        set { theAnchored = (Vector2)value - AnchorRef; theZ = value.z; }
    }

    public Rect rect
    {
        get
        {
            Vector2 size = AnchorSpan + theSizeDelta;
            return new Rect(-thePivot.x * size.x, -thePivot.y * size.y, size.x, size.y);
        }
    }
    public Vector2 offsetMin
    {
        get { return theAnchored - Vector2.Scale(theSizeDelta, thePivot); }
        set { Vector2 d = value - offsetMin; theSizeDelta -= d; theAnchored += Vector2.Scale(d, Vector2.one - thePivot); }
    }
    public Vector2 offsetMax
    {
        get { return theAnchored + Vector2.Scale(theSizeDelta, Vector2.one - thePivot); }
        set { Vector2 d = value - offsetMax; theSizeDelta += d; theAnchored += Vector2.Scale(d, thePivot); }
    }

    internal override void CopyTo(Transform t)
    {
        base.CopyTo(t);
        if (t is RectTransform r)
        {
            r.theAnchorMin = theAnchorMin; r.theAnchorMax = theAnchorMax; r.thePivot = thePivot;
            r.theAnchored = theAnchored; r.theSizeDelta = theSizeDelta; r.theZ = theZ;
        }
    }
}
