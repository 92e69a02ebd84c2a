// Stands in for PlayMaker's PlayAnimation action: plays the named state on the target's Animator
// (the engine stand-in has no legacy Animation); the placeholder clips have no length, so it finishes at once.
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory(ActionCategory.Animation)]
    [Tooltip("Plays an Animation on a Game Object.")]
    public class PlayAnimation : FsmStateAction
    {
        public FsmOwnerDefault gameObject;
        public FsmString animName;

        public override void Reset()
        {
            gameObject = null;
            animName = null;
        }

        public override void OnEnter()
        {
            GameObject go = Fsm.GetOwnerDefaultTarget(gameObject);
            Animator animator = go != null ? go.GetComponent<Animator>() : null;
            if (animator != null && animName != null)
            {
                animator.Play(animName.Value);
            }
            Finish();
        }
    }
}
