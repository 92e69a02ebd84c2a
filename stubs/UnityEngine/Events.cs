// Stand-in for Unity's UnityEvent/UnityAction, EventSystems, SceneManagement and U2D sprite atlases (engine not available here).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);
    public delegate void UnityAction<T0, T1, T2, T3>(T0 arg0, T1 arg1, T2 arg2, T3 arg3);

    [Serializable]
    public abstract class UnityEventBase
    {
        internal readonly List<Delegate> theListeners = new List<Delegate>();
        public void RemoveAllListeners() { theListeners.Clear(); }
        internal List<T> Listeners<T>() { return theListeners.Cast<T>().ToList(); }
        // Calls set in the editor (a prefab's [{"target": path, "method": name, "arg": path or "string": text}]), sent as SendMessage.
        internal readonly List<(GameObject target, string method, object arg)> thePersistent = new List<(GameObject, string, object)>();
        /// <summary>
        /// Unity calls each editor-set method on the one component picked for it, while SendMessage
        /// here reaches every component of the target that has a method of that name, and logs an
        /// error when none has.
        /// </summary>
        protected void InvokePersistent() { foreach (var c in thePersistent.ToList()) if (c.target) c.target.SendMessage(c.method, c.arg); }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { theListeners.Add(call); }
        public void RemoveListener(UnityAction call) { theListeners.Remove(call); }
        public void Invoke() { InvokePersistent(); foreach (var a in Listeners<UnityAction>()) a(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { theListeners.Add(call); }
        public void RemoveListener(UnityAction<T0> call) { theListeners.Remove(call); }
        /// <summary>
        /// Only the no-argument Invoke runs thePersistent in this stub, so editor-set calls on
        /// events with arguments never fire, unlike Unity, which runs persistent calls for these
        /// events too.
        /// </summary>
        public void Invoke(T0 arg0) { foreach (var a in Listeners<UnityAction<T0>>()) a(arg0); }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) { theListeners.Add(call); }
        public void RemoveListener(UnityAction<T0, T1> call) { theListeners.Remove(call); }
        public void Invoke(T0 arg0, T1 arg1) { foreach (var a in Listeners<UnityAction<T0, T1>>()) a(arg0, arg1); }
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2> call) { theListeners.Add(call); }
        public void RemoveListener(UnityAction<T0, T1, T2> call) { theListeners.Remove(call); }
        public void Invoke(T0 arg0, T1 arg1, T2 arg2) { foreach (var a in Listeners<UnityAction<T0, T1, T2>>()) a(arg0, arg1, arg2); }
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2, T3> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2, T3> call) { theListeners.Add(call); }
        public void RemoveListener(UnityAction<T0, T1, T2, T3> call) { theListeners.Remove(call); }
        public void Invoke(T0 arg0, T1 arg1, T2 arg2, T3 arg3) { foreach (var a in Listeners<UnityAction<T0, T1, T2, T3>>()) a(arg0, arg1, arg2, arg3); }
    }
}

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive() { return isActiveAndEnabled; }
    }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public Vector2 position { get; set; }
    }

    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
        public BaseRaycaster module;
        public Vector2 screenPosition;
        public Vector3 worldPosition;
    }

    public abstract class BaseRaycaster : UIBehaviour
    {
        public abstract void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList);
    }

    public class EventSystem : UIBehaviour { }
}

namespace UnityEngine.SceneManagement
{
    // The game only imports this namespace; one type makes it exist.
    public struct Scene
    {
        public string name { get; internal set; }
    }
}

namespace UnityEngine.U2D
{
    public class SpriteAtlas : Object
    {
        /// <summary>
        /// This gives a new Sprite for any name, even one the atlas does not hold, while Unity
        /// returns null for a sprite that is not in the atlas.
        /// </summary>
        public Sprite GetSprite(string name) { return new Sprite { name = name }; }
    }
}
