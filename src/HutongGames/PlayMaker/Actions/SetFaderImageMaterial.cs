/*
 * Swaps the image's material for the given one when the state is entered, then finishes in the
 * same frame.
 */
using UnityEngine;
using UnityEngine.UI;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory(ActionCategory.UI)]

	[Tooltip("")]
	public class SetFaderImageMaterial : FsmStateAction
	{
		[UIHint(UIHint.Variable)]
		public Material material;

		[UIHint(UIHint.Variable)]
		public Image image;

		public override void Reset()
		{
			
		}

		public override void OnEnter()
		{
			image.material = material;

			Finish();
		}
	}
}
