/*
 * Removes the GameObject held in the variable at once, rather than at the end of the frame, and
 * finishes in the same frame its state is entered.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory(ActionCategory.GameObject)]
	[Tooltip("Destroys a Game Object immediately.")]
	public class DestroyObjectImmediate : FsmStateAction
	{
		[RequiredField]
		[Tooltip("The GameObject to destroy immediately.")]
		public FsmGameObject gameObject;

		public override void Reset()
		{
			gameObject = null;
		}

		public override void OnEnter()
		{
			var go = gameObject.Value;

			if (go != null)
			{
				GameObject.DestroyImmediate(go);
			}

			Finish();
		}
	}
}
