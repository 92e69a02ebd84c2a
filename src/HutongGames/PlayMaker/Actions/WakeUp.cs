/*
 * Wakes one Rigidbody, on either the FSM's owner or a chosen GameObject, then finishes in the same
 * frame.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory(ActionCategory.Physics)]
	[Tooltip("Forces a Game Object's Rigid Body to wake up.")]
	public class WakeUp : ComponentAction<Rigidbody>
	{
		[RequiredField]
		[CheckForComponent(typeof(Rigidbody))]
		public FsmOwnerDefault gameObject;
		
		public override void Reset()
		{			
			gameObject = null;
		}

		public override void OnEnter()
		{
			DoWakeUp();
			
			Finish();
		}
		
		void DoWakeUp()
		{
			GameObject go = (gameObject.OwnerOption == OwnerDefaultOption.UseOwner) ? Owner : gameObject.GameObject.Value;
			
			// When UpdateCache returns false, no body is woken.
			if (UpdateCache(go))
			{
				rigidbody.WakeUp();
			}
		}
	}
}
