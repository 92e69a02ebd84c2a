// Stands in for PlayMaker's FsmStateAction and ComponentAction<T>, the bases of the custom actions.
using UnityEngine;

namespace HutongGames.PlayMaker
{
    public abstract class FsmStateAction
    {
        public Fsm Fsm { get; private set; }
        public GameObject Owner { get { return Fsm.GameObject; } }
        public bool Finished { get; private set; }

        public void Init(Fsm fsm)
        {
            Fsm = fsm;
            Finished = false;
        }

        public virtual void Reset() { }
        public virtual void OnEnter() { }
        public virtual void OnUpdate() { }

        /// <summary>
        /// Only raises the flag here; PlayMaker's Finish also deactivates the action and tells its
        /// state, which sends FINISHED once all its actions finish.
        /// </summary>
        public void Finish()
        {
            Finished = true;
        }
    }

    public abstract class ComponentAction<T> : FsmStateAction where T : Component
    {
        protected GameObject cachedGameObject;
        protected T cachedComponent;

        protected Rigidbody rigidbody { get { return cachedComponent as Rigidbody; } }

        protected bool UpdateCache(GameObject go)
        {
            if (go == null)
            {
                return false;
            }
            if (cachedComponent == null || cachedGameObject != go)
            {
                cachedComponent = go.GetComponent<T>();
                cachedGameObject = go;
            }
            return cachedComponent != null;
        }
    }
}

namespace HutongGames.PlayMaker.Ecosystem
{
    // The ecosystem's helpers: none are used; the namespace is imported by an action.
    internal static class EcosystemUtils
    {
    }
}
