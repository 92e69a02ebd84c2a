/*
 * Clones the GameObject or prefab held in the variable and places the copy under the optional
 * parent. It then writes the copy to storeObject and finishes on entry.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory(ActionCategory.GameObject)]
	[Tooltip("Instantiate a GameObject.")]
	public class InstantiateObject : FsmStateAction
	{
		[RequiredField]
		[Tooltip("The GameObject/Prefab")]
		public FsmGameObject gameObject;

		[Tooltip("The parent")]
		public FsmGameObject parent;

		[UIHint(UIHint.Variable)]
		[Tooltip("Optionally store the created object.")]
		public FsmGameObject storeObject;

		public override void Reset()
		{
			gameObject = null;
			parent = null;
		}

		public override void OnEnter()
		{
			var go = gameObject.Value;

			if (go != null)
			{
				GameObject instObject;
				var par = parent.Value;
				// With a parent the copy becomes its child; without one it is created at the scene
				// root.
				if (par != null)
				{
					instObject = GameObject.Instantiate(go, par.transform);
				}
				else {
					instObject = GameObject.Instantiate(go);
				}

				storeObject.Value = instObject;
			}

			Finish();
		}
	}
}
