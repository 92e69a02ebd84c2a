// Stand-in for the Unity player loop: the host API that steps frames, feeds input and resets the scene, plus Time (engine not available here).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public static class Time
{
    public static float time { get; internal set; }
    public static float deltaTime { get; internal set; }
    public static float unscaledTime { get; internal set; }
    public static float unscaledDeltaTime { get; internal set; }
    /// <summary>
    /// This advances only by each frame's dt in Frame, so it follows the simulated frames; in Unity
    /// it is wall-clock time since startup.
    /// </summary>
    public static float realtimeSinceStartup { get; internal set; }
    public static int frameCount { get; internal set; }
    public static float timeScale { get; set; } = 1f;
}

public static class Player
{
    internal class InvokeEntry { public MonoBehaviour owner; public string method; public float at, repeat; }

    internal static readonly List<GameObject> theObjects = new List<GameObject>();
    internal static readonly List<Component> thePendingStart = new List<Component>();
    internal static readonly List<Coroutine> theCoroutines = new List<Coroutine>();
    internal static readonly List<InvokeEntry> theInvokes = new List<InvokeEntry>();
    internal static readonly List<(Object obj, float at)> theDestroyQueue = new List<(Object, float)>();
    static readonly List<(int kind, Vector2 pos)> theInputQueue = new List<(int, Vector2)>();
    static GameObject theMouseTarget;

    // Exceptions thrown by scripts called from the engine (logged and swallowed, as Unity does).
    public static readonly List<Exception> Exceptions = new List<Exception>();

    public static IEnumerable<GameObject> AllObjects => theObjects.Where(g => !g.theIsDestroyed).ToList();
    public static IEnumerable<GameObject> Roots => theObjects.Where(g => !g.theIsDestroyed && g.transform.theParent == null).ToList();

    public static void MouseDown(Vector2 screenPos) { theInputQueue.Add((0, screenPos)); }
    public static void MouseUp(Vector2 screenPos) { theInputQueue.Add((1, screenPos)); }
    public static void MouseMove(Vector2 screenPos) { theInputQueue.Add((2, screenPos)); }

    public static void Reset()
    {
        foreach (GameObject go in theObjects)
        {
            go.theIsDestroyed = true;
            foreach (Component c in go.theComponents)
                c.theIsDestroyed = true;
        }
        theObjects.Clear();
        thePendingStart.Clear();
        theCoroutines.Clear();
        theInvokes.Clear();
        theDestroyQueue.Clear();
        theInputQueue.Clear();
        theMouseTarget = null;
        Exceptions.Clear();
        Time.time = Time.deltaTime = Time.unscaledTime = Time.unscaledDeltaTime = Time.realtimeSinceStartup = 0;
        Time.frameCount = 0;
        Time.timeScale = 1;
        Input.Clear();
        PlayerPrefs.Load();
        AndroidJavaObject.Vibrations.Clear();
        Application.lastOpenedURL = null;
        Purchasing.UnityPurchasing.Reset();
        GoogleMobileAds.Api.RewardBasedVideoAd.theInstance = new GoogleMobileAds.Api.RewardBasedVideoAd();
    }

    public static void Run(float seconds, float dt = 1f / 30f)
    {
        int frames = (int)Math.Ceiling(seconds / dt - 1e-4);
        for (int i = 0; i < frames; i++)
            Frame(dt);
    }

    // When set (the interactive start), each frame also takes its time on the wall clock, so game
    // clocks that read DateTime move with the frames.
    public static bool RealTime;

    public static void Frame(float dt = 1f / 30f)
    {
        if (RealTime)
            System.Threading.Thread.Sleep((int)(dt * 1000));
        Time.frameCount++;
        Time.unscaledDeltaTime = dt;
        // Unlike Unity, deltaTime here is not capped by a maximum delta time, so a long dt passes
        // through whole, scaled only by timeScale.
        Time.deltaTime = dt * Time.timeScale;
        Time.time += Time.deltaTime;
        Time.unscaledTime += dt;
        Time.realtimeSinceStartup += dt;
        ApplyInput();
        RunStarts();
        // Each frame calls only Update and LateUpdate on components; FixedUpdate is never called
        // here, while Unity runs it on its own fixed time step.
        ForEachRunning("Update");
        foreach (InvokeEntry inv in theInvokes.ToList())
        {
            if (!theInvokes.Contains(inv))
                continue;
            if (inv.owner.theIsDestroyed)
                theInvokes.Remove(inv);
            else if (inv.at <= Time.time)
            {
                if (inv.repeat > 0)
                    inv.at += inv.repeat;
                else
                    theInvokes.Remove(inv);
                Message(inv.owner, inv.method, null);
            }
        }
        RunCoroutines(false);
        ForEachRunning("LateUpdate");
        RunCoroutines(true);
        // Queued destructions that are due happen here, after LateUpdate and after the
        // end-of-frame coroutines have resumed; Unity destroys such objects after the Update loop
        // and before rendering, which is before WaitForEndOfFrame coroutines resume.
        var due = theDestroyQueue.Where(d => d.at <= Time.time).ToList();
        theDestroyQueue.RemoveAll(d => d.at <= Time.time);
        foreach (var d in due)
            DestroyNow(d.obj);
        Input.EndFrame();
    }

    public static void Pause(bool paused)
    {
        foreach (GameObject go in AllObjects)
        {
            if (go.activeInHierarchy)
            {
                foreach (Component c in go.theComponents.ToList())
                    Message(c, "OnApplicationPause", paused);
            }
        }
    }

    // --- input
    static void ApplyInput()
    {
        int n = 0;
        bool down = false, up = false;
        foreach (var e in theInputQueue)
        {
            if ((e.kind == 0 || e.kind == 1) && (down || up))
                break;
            n++;
            Input.theMousePosition = new Vector3(e.pos.x, e.pos.y, 0);
            if (e.kind == 0)
            {
                down = Input.theDown = Input.theHeld = true;
                Collider2D hit = Physics2D.HitScreen(e.pos);
                theMouseTarget = hit != null ? hit.gameObject : null;
                if (theMouseTarget != null)
                    Send(theMouseTarget, "OnMouseDown", null);
            }
            else if (e.kind == 1)
            {
                up = Input.theUp = true;
                Input.theHeld = false;
                GameObject target = theMouseTarget;
                theMouseTarget = null;
                if (target != null)
                {
                    Send(target, "OnMouseUp", null);
                    Collider2D hit = Physics2D.HitScreen(e.pos);
                    if (hit != null && hit.gameObject == target)
                        Send(target, "OnMouseUpAsButton", null);
                }
            }
        }
        theInputQueue.RemoveRange(0, n);
    }

    // --- life cycle
    internal static void Activate(GameObject go)
    {
        foreach (Component c in go.theComponents.ToList())
        {
            if (!go.activeInHierarchy)
                return;
            Activate(c);
        }
        foreach (Transform t in go.transform.theChildren.ToList())
        {
            if (go.activeInHierarchy && t.gameObject.activeInHierarchy)
                Activate(t.gameObject);
        }
    }

    internal static void Activate(Component c)
    {
        if (c.theIsDestroyed)
            return;
        if (!c.theAwoken)
        {
            c.theAwoken = true;
            Message(c, "Awake", null);
        }
        if (c.IsOn && !c.theEnabledCalled && !c.theIsDestroyed && c.gameObject.activeInHierarchy)
        {
            c.theEnabledCalled = true;
            if (!c.theStarted && !thePendingStart.Contains(c))
                thePendingStart.Add(c);
            Message(c, "OnEnable", null);
        }
    }

    internal static void Deactivate(GameObject go)
    {
        foreach (Component c in go.theComponents.ToList())
            Disable(c);
        theCoroutines.RemoveAll(co => co.theOwner.gameObject == go);
        foreach (Transform t in go.transform.theChildren.ToList())
        {
            if (t.gameObject.theActiveSelf)
                Deactivate(t.gameObject);
        }
    }

    static void Disable(Component c)
    {
        if (c.theEnabledCalled)
        {
            c.theEnabledCalled = false;
            Message(c, "OnDisable", null);
        }
    }

    internal static void EnabledChanged(Behaviour b)
    {
        if (b.theIsDestroyed || b.theGameObject == null)
            return;
        if (b.theEnabled && b.gameObject.activeInHierarchy)
            Activate(b);
        else if (!b.theEnabled)
            Disable(b);
    }

    static void RunStarts()
    {
        for (int guard = 0; guard < 100 && thePendingStart.Count > 0; guard++)
        {
            List<Component> list = thePendingStart.ToList();
            thePendingStart.Clear();
            foreach (Component c in list)
            {
                if (!c.theIsDestroyed && c.theEnabledCalled && !c.theStarted)
                {
                    c.theStarted = true;
                    Message(c, "Start", null);
                }
            }
        }
    }

    static void ForEachRunning(string method)
    {
        foreach (GameObject go in theObjects.ToList())
        {
            foreach (Component c in go.theComponents.ToList())
            {
                if (c.theStarted && c.theEnabledCalled && !c.theIsDestroyed && go.activeInHierarchy)
                    Message(c, method, null);
            }
        }
    }

    // --- destroy
    internal static void DestroyNow(Object o)
    {
        if (o is null || o.theIsDestroyed)
            return;
        if (o is GameObject go)
        {
            if (go.activeInHierarchy)
                Deactivate(go);
            Kill(go);
            go.transform.SetParentRaw(null);
        }
        else if (o is Transform t)
            Debug.LogError("Destroying the transform component is not allowed.");
        else if (o is Component c)
        {
            Disable(c);
            if (c.theAwoken)
                Message(c, "OnDestroy", null);
            Forget(c);
            c.gameObject.theComponents.Remove(c);
        }
        else
            o.theIsDestroyed = true;
    }

    static void Kill(GameObject go)
    {
        foreach (Component c in go.theComponents.ToList())
        {
            if (c.theAwoken && !c.theIsDestroyed)
                Message(c, "OnDestroy", null);
            Forget(c);
        }
        foreach (Transform t in go.transform.theChildren.ToList())
            Kill(t.gameObject);
        go.theIsDestroyed = true;
        theObjects.Remove(go);
    }

    static void Forget(Component c)
    {
        thePendingStart.Remove(c);
        theCoroutines.RemoveAll(co => ReferenceEquals(co.theOwner, c));
        theInvokes.RemoveAll(i => ReferenceEquals(i.owner, c));
        c.theIsDestroyed = true;
    }

    // --- coroutines
    internal static void StopCoroutines(Predicate<Coroutine> match)
    {
        foreach (Coroutine co in theCoroutines.Where(c => match(c)).ToList())
        {
            co.theDone = true;
            theCoroutines.Remove(co);
        }
    }

    internal static void Step(Coroutine co)
    {
        while (!co.theDone)
        {
            if (co.theStack.Count == 0)
            {
                co.theDone = true;
                theCoroutines.Remove(co);
                return;
            }
            IEnumerator e = co.theStack.Peek();
            bool more;
            try
            {
                more = e.MoveNext();
            }
            catch (Exception ex)
            {
                Report(ex);
                co.theDone = true;
                theCoroutines.Remove(co);
                return;
            }
            if (!more)
            {
                co.theStack.Pop();
                continue;
            }
            object y = e.Current;
            if (y is IEnumerator nested)
            {
                co.theStack.Push(nested);
                continue;
            }
            co.theWait = y;
            co.theYieldFrame = Time.frameCount;
            if (y is WaitForSeconds w)
                co.theResumeAt = Time.time + w.theSeconds;
            return;
        }
    }

    static void RunCoroutines(bool endOfFrame)
    {
        foreach (Coroutine co in theCoroutines.ToList())
        {
            if (co.theDone || co.theOwner.theIsDestroyed)
            {
                theCoroutines.Remove(co);
                continue;
            }
            object w = co.theWait;
            bool ready = w is WaitForEndOfFrame ? endOfFrame
                : !endOfFrame && Time.frameCount > co.theYieldFrame && (w is WaitForSeconds ? Time.time >= co.theResumeAt
                : w is Coroutine c ? c.theDone
                : !(w is AsyncOperation a) || a.isDone);
            if (ready)
                Step(co);
        }
    }

    // --- messages: found by name, most derived class first, private ones of base classes included
    static readonly Type[] theBaseTypes = { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(object) };
    static readonly Dictionary<(Type, string), MethodInfo[]> theMethods = new Dictionary<(Type, string), MethodInfo[]>();

    static MethodInfo[] Methods(Type type, string name)
    {
        if (!theMethods.TryGetValue((type, name), out MethodInfo[] found))
        {
            found = new MethodInfo[0];
            for (Type t = type; t != null && Array.IndexOf(theBaseTypes, t) < 0 && found.Length == 0; t = t.BaseType)
            {
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(m => m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition).ToArray();
            }
            theMethods[(type, name)] = found;
        }
        return found;
    }

    internal static object Call(Component c, string name, object arg, out bool found)
    {
        MethodInfo[] ms = Methods(c.GetType(), name);
        MethodInfo m = ms.FirstOrDefault(x => x.GetParameters().Length == (arg == null ? 0 : 1) && (arg == null || x.GetParameters()[0].ParameterType.IsInstanceOfType(arg)))
            ?? ms.FirstOrDefault();
        found = m != null;
        if (m == null)
            return null;
        ParameterInfo[] ps = m.GetParameters();
        object[] args = ps.Length == 0 ? null : new[] { arg ?? (ps[0].ParameterType.IsValueType ? Activator.CreateInstance(ps[0].ParameterType) : null) };
        try
        {
            return m.Invoke(c, args);
        }
        catch (TargetInvocationException ex)
        {
            Report(ex.InnerException);
        }
        catch (ArgumentException ex)
        {
            Report(ex);
        }
        return null;
    }

    internal static bool Message(Component c, string name, object arg)
    {
        if (c.theIsDestroyed)
            return false;
        object result = Call(c, name, arg, out bool found);
        if (result is IEnumerator e && c is MonoBehaviour mb && mb.gameObject.activeInHierarchy)
            mb.StartCoroutine(e);
        return found;
    }

    internal static bool Send(GameObject go, string name, object arg)
    {
        bool any = false;
        foreach (Component c in go.theComponents.ToList())
            any |= Message(c, name, arg);
        return any;
    }

    static void Report(Exception ex)
    {
        Exceptions.Add(ex);
        Debug.LogException(ex);
    }
}
