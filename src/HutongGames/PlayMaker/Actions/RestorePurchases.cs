/*
 * Starts a purchase restore through the shared PurchaseManager. When its callback reports back, it
 * sends the success event for true or the error event for false.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory(ActionCategory.StateMachine)]
	[Tooltip("Restore purchases via the PurchaseManager")]
	public class RestorePurchases : FsmStateAction
	{
		public FsmEvent succesEvent;

		public FsmEvent errorEvent;

		public override void OnEnter()
		{
			base.OnEnter();
			Singleton<Toolbox>.Shared.PurchaseManager.RestorePurchases(OnRestorePurchasesFinished);
		}

		public void OnRestorePurchasesFinished(bool aResult)
		{
			Fsm.Event(aResult ? succesEvent : errorEvent);
		}
	}
}
