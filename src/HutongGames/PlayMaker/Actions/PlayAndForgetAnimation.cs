/*
 * Runs the inherited PlayAnimation entry step, then marks the action finished at once.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	public class PlayAndForgetAnimation : PlayAnimation
	{
		public override void OnEnter()
		{
			base.OnEnter();
			Finish();
		}
	}
}
