/*
 * Copies the float into the "_Cutoff" property of the image's material on entry, and again on
 * every update while the state stays active.
 */
using UnityEngine;
using UnityEngine.UI;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory(ActionCategory.UI)]

	[Tooltip("")]
	public class SetFaderImageCutoff : FsmStateAction
	{
		[UIHint(UIHint.Variable)]
		public FsmFloat value;

		[UIHint(UIHint.Variable)]
		public Image image;

		public override void OnEnter()
		{
			image.material.SetFloat("_Cutoff", value.Value);
		}

		public override void OnUpdate()
		{
			image.material.SetFloat("_Cutoff", value.Value);
		}
	}
}
