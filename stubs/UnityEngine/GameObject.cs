// Stand-in for Unity's GameObject: components, activity, tags, layers, lookups, messages (engine not available here).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine;

public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

public sealed class GameObject : Object
{
    internal readonly List<Component> theComponents = new List<Component>();
    internal bool theActiveSelf = true;
    internal bool theIsTemplate;
    Transform theTransform;

    /// <summary>
    /// Any string is accepted here, and CompareTag and the tag lookups just compare text, while
    /// Unity throws for a tag that is not defined in the project's tag list.
    /// </summary>
    public string tag { get; set; } = "Untagged";
    /// <summary>
    /// Any int is stored here, while Unity takes only layers 0 to 31 and logs an error for other
    /// values.
    /// </summary>
    public int layer { get; set; }
    public Transform transform => theTransform;
    public GameObject gameObject => this;

    public GameObject() : this("New Game Object") { }
    public GameObject(string name) : this(name, false, false) { }
    public GameObject(string name, params Type[] components) : this(name, components.Contains(typeof(RectTransform)), false)
    {
        foreach (Type t in components)
        {
            if (!typeof(Transform).IsAssignableFrom(t))
                AddComponent(t);
        }
    }

    internal GameObject(string name, bool rect, bool template)
    {
        this.name = name;
        theIsTemplate = template;
        theTransform = rect ? new RectTransform() : new Transform();
        theTransform.theGameObject = this;
        theComponents.Add(theTransform);
        if (!template)
            Player.theObjects.Add(this);
    }

    public bool activeSelf => theActiveSelf;
    public bool activeInHierarchy => !theIsTemplate && Visible;
    // active in its own hierarchy (a prefab template's objects count too, for lookups)
    internal bool Visible => !theIsDestroyed && theActiveSelf && (theTransform.theParent == null || theTransform.theParent.gameObject.Visible);

    public void SetActive(bool value)
    {
        if (value == theActiveSelf)
            return;
        bool was = activeInHierarchy;
        theActiveSelf = value;
        if (was && !activeInHierarchy)
            Player.Deactivate(this);
        else if (!was && activeInHierarchy)
            Player.Activate(this);
    }

    public bool CompareTag(string t) { return tag == t; }

    // --- components
    internal Component AddRaw(Type type)
    {
        Component c = (Component)Activator.CreateInstance(type, true);
        c.theGameObject = this;
        theComponents.Add(c);
        return c;
    }

    public Component AddComponent(Type type)
    {
        if (type == typeof(Transform))
            return theTransform;
        if (type == typeof(RectTransform))
        {
            if (!(theTransform is RectTransform))
            {
                RectTransform rt = new RectTransform();
                rt.theGameObject = this;
                rt.theParent = theTransform.theParent;
                theTransform.CopyTo(rt);
                if (rt.theParent != null)
                    rt.theParent.theChildren[rt.theParent.theChildren.IndexOf(theTransform)] = rt;
                rt.theChildren.AddRange(theTransform.theChildren);
                foreach (Transform child in rt.theChildren)
                    child.theParent = rt;
                theTransform.theIsDestroyed = true;
                theComponents[0] = rt;
                theTransform = rt;
            }
            return theTransform;
        }
        foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
        {
            foreach (Type t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
            {
                if (t != null && GetComponent(t) == null)
                    AddComponent(t);
            }
        }
        Component c = AddRaw(type);
        if (activeInHierarchy)
            Player.Activate(c);
        return c;
    }
    public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

    internal IEnumerable<Component> Live(Type type)
    {
        return theComponents.Where(c => !c.theIsDestroyed && type.IsInstanceOfType(c));
    }

    public Component GetComponent(Type type) { return Live(type).FirstOrDefault(); }
    public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
    public T[] GetComponents<T>() { return Live(typeof(T)).Cast<T>().ToArray(); }

    internal IEnumerable<GameObject> Descendants(bool includeInactive)
    {
        if (!includeInactive && !Visible)
            yield break;
        yield return this;
        foreach (Transform child in theTransform.theChildren.ToList())
        {
            foreach (GameObject go in child.gameObject.Descendants(includeInactive))
                yield return go;
        }
    }

    IEnumerable<GameObject> Ancestors(bool includeInactive)
    {
        for (Transform t = theTransform; t != null; t = t.theParent)
        {
            if (includeInactive || t.gameObject.Visible)
                yield return t.gameObject;
        }
    }

    IEnumerable<T> InChildren<T>(bool includeInactive) { return Descendants(includeInactive).SelectMany(g => g.Live(typeof(T))).Cast<T>(); }
    public T GetComponentInChildren<T>(bool includeInactive = false) { return InChildren<T>(includeInactive).FirstOrDefault(); }
    public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return InChildren<T>(includeInactive).ToArray(); }
    public T GetComponentInParent<T>(bool includeInactive = false) { return GetComponentsInParent<T>(includeInactive).FirstOrDefault(); }
    public T[] GetComponentsInParent<T>(bool includeInactive = false) { return Ancestors(includeInactive).SelectMany(g => g.Live(typeof(T))).Cast<T>().ToArray(); }

    // --- lookups
    public static GameObject Find(string name)
    {
        if (name.Contains("/"))
        {
            string[] parts = name.TrimStart('/').Split(new[] { '/' }, 2);
            foreach (GameObject root in Player.Roots)
            {
                if (root.name == parts[0] && root.activeInHierarchy)
                {
                    Transform t = root.transform.Find(parts[1]);
                    if (t != null && t.gameObject.activeInHierarchy)
                        return t.gameObject;
                }
            }
            return null;
        }
        return Player.theObjects.FirstOrDefault(g => g.name == name && g.activeInHierarchy);
    }

    /// <summary>
    /// An undefined tag simply gives null here, unlike Unity, which throws for a tag that is not
    /// defined.
    /// </summary>
    public static GameObject FindWithTag(string tag) { return Player.theObjects.FirstOrDefault(g => g.tag == tag && g.activeInHierarchy); }
    public static GameObject[] FindGameObjectsWithTag(string tag) { return Player.theObjects.Where(g => g.tag == tag && g.activeInHierarchy).ToArray(); }

    // --- messages (sent to every component's method of that name, private ones included)
    public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { Deliver(new[] { this }, methodName, value, options); }
    public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
    public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { Deliver(Ancestors(true), methodName, value, options); }
    public void SendMessageUpwards(string methodName, SendMessageOptions options) { SendMessageUpwards(methodName, null, options); }
    public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { Deliver(Descendants(false), methodName, parameter, options); }
    public void BroadcastMessage(string methodName, SendMessageOptions options) { BroadcastMessage(methodName, null, options); }

    static void Deliver(IEnumerable<GameObject> targets, string methodName, object value, SendMessageOptions options)
    {
        bool any = false;
        foreach (GameObject go in targets.ToList())
            any |= Player.Send(go, methodName, value);
        if (!any && options == SendMessageOptions.RequireReceiver)
            Debug.LogError("SendMessage " + methodName + " has no receiver!");
    }
}
