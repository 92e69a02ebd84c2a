// Stand-in for Unity's Component, Behaviour, MonoBehaviour and coroutine yields (engine not available here).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine;

public class Component : Object
{
    internal GameObject theGameObject;
    internal bool theAwoken, theEnabledCalled, theStarted;

    public GameObject gameObject => theGameObject;
    public Transform transform => theGameObject?.transform;
    public override string name { get { return theGameObject != null ? theGameObject.name : base.name; } set { if (theGameObject != null) theGameObject.name = value; else base.name = value; } }
    public string tag { get { return theGameObject.tag; } set { theGameObject.tag = value; } }
    public bool CompareTag(string t) { return theGameObject.tag == t; }
    internal virtual bool IsOn => true;

    public Component GetComponent(Type type) { return theGameObject.GetComponent(type); }
    public T GetComponent<T>() { return theGameObject.GetComponent<T>(); }
    public T[] GetComponents<T>() { return theGameObject.GetComponents<T>(); }
    public T GetComponentInChildren<T>(bool includeInactive = false) { return theGameObject.GetComponentInChildren<T>(includeInactive); }
    public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return theGameObject.GetComponentsInChildren<T>(includeInactive); }
    public T GetComponentInParent<T>(bool includeInactive = false) { return theGameObject.GetComponentInParent<T>(includeInactive); }
    public T[] GetComponentsInParent<T>(bool includeInactive = false) { return theGameObject.GetComponentsInParent<T>(includeInactive); }

    public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { theGameObject.SendMessage(methodName, value, options); }
    public void SendMessage(string methodName, SendMessageOptions options) { theGameObject.SendMessage(methodName, null, options); }
    public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { theGameObject.SendMessageUpwards(methodName, value, options); }
    public void SendMessageUpwards(string methodName, SendMessageOptions options) { theGameObject.SendMessageUpwards(methodName, null, options); }
    public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { theGameObject.BroadcastMessage(methodName, parameter, options); }
    public void BroadcastMessage(string methodName, SendMessageOptions options) { theGameObject.BroadcastMessage(methodName, null, options); }
}

public class Behaviour : Component
{
    internal bool theEnabled = true;
    internal override bool IsOn => theEnabled;
    public bool enabled { get { return theEnabled; } set { if (value != theEnabled) { theEnabled = value; Player.EnabledChanged(this); } } }
    public bool isActiveAndEnabled => theEnabled && theGameObject != null && theGameObject.activeInHierarchy;
}

public class MonoBehaviour : Behaviour
{
    public Coroutine StartCoroutine(IEnumerator routine)
    {
        if (routine == null)
            throw new NullReferenceException("routine is null");
        if (!gameObject.activeInHierarchy)
        {
            Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
            return null;
        }
        Coroutine co = new Coroutine { theOwner = this, theRoutine = routine };
        co.theStack.Push(routine);
        Player.theCoroutines.Add(co);
        Player.Step(co);
        return co;
    }
    public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }
    public Coroutine StartCoroutine(string methodName, object value)
    {
        IEnumerator e = Player.Call(this, methodName, value, out bool found) as IEnumerator;
        if (e == null)
        {
            Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
            return null;
        }
        Coroutine co = StartCoroutine(e);
        if (co != null)
            co.theMethod = methodName;
        return co;
    }
    public void StopCoroutine(IEnumerator routine) { Player.StopCoroutines(c => c.theOwner == this && c.theRoutine == routine); }
    public void StopCoroutine(Coroutine routine) { Player.StopCoroutines(c => c == routine); }
    public void StopCoroutine(string methodName) { Player.StopCoroutines(c => c.theOwner == this && c.theMethod == methodName); }
    public void StopAllCoroutines() { Player.StopCoroutines(c => c.theOwner == this); }

    public void Invoke(string methodName, float time) { InvokeRepeating(methodName, time, 0f); }
    public void InvokeRepeating(string methodName, float time, float repeatRate)
    {
        Player.theInvokes.Add(new Player.InvokeEntry { owner = this, method = methodName, at = Time.time + time, repeat = repeatRate });
    }
    public void CancelInvoke() { Player.theInvokes.RemoveAll(i => i.owner == this); }
    public void CancelInvoke(string methodName) { Player.theInvokes.RemoveAll(i => i.owner == this && i.method == methodName); }
    public bool IsInvoking() { return Player.theInvokes.Any(i => i.owner == this); }
    public bool IsInvoking(string methodName) { return Player.theInvokes.Any(i => i.owner == this && i.method == methodName); }
}

public class YieldInstruction { }

public sealed class Coroutine : YieldInstruction
{
    internal MonoBehaviour theOwner;
    internal IEnumerator theRoutine;
    internal string theMethod;
    internal readonly Stack<IEnumerator> theStack = new Stack<IEnumerator>();
    internal object theWait;
    internal int theYieldFrame;
    internal float theResumeAt;
    internal bool theDone;
}

public sealed class WaitForSeconds : YieldInstruction
{
    internal float theSeconds;
    public WaitForSeconds(float seconds) { theSeconds = seconds; }
}

public sealed class WaitForEndOfFrame : YieldInstruction { }

public abstract class CustomYieldInstruction : IEnumerator
{
    public abstract bool keepWaiting { get; }
    public object Current => null;
    public bool MoveNext() { return keepWaiting; }
    public virtual void Reset() { }
}

public class WaitForSecondsRealtime : CustomYieldInstruction
{
    float theUntil = -1;
    public float waitTime { get; set; }
    public WaitForSecondsRealtime(float time) { waitTime = time; }
    public override bool keepWaiting
    {
        get
        {
            if (theUntil < 0)
                theUntil = Time.realtimeSinceStartup + waitTime;
            bool wait = Time.realtimeSinceStartup < theUntil;
            if (!wait)
                theUntil = -1;
            return wait;
        }
    }
    public override void Reset() { theUntil = -1; }
}

public sealed class WaitUntil : CustomYieldInstruction
{
    readonly Func<bool> thePredicate;
    public WaitUntil(Func<bool> predicate) { thePredicate = predicate; }
    public override bool keepWaiting => !thePredicate();
}

public class AsyncOperation : YieldInstruction
{
    /// <summary>
    /// Always done unless a subclass overrides it, whereas Unity's operations report their real
    /// state and progress.
    /// </summary>
    public virtual bool isDone => true;
    public virtual float progress => isDone ? 1f : 0f;
}
