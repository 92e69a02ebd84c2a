/*
 * Asks the shared PurchaseManager to buy the chosen product and routes the outcome to the success
 * or error event.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory(ActionCategory.StateMachine)]
	[Tooltip("Purchase a product via the PurchaseManager")]
	public class PurchaseProduct : FsmStateAction
	{
		[ObjectType(typeof(global::PurchaseManager.ProductId))]
		public FsmEnum productId;

		public FsmEvent succesEvent;

		public FsmEvent errorEvent;

		[ActionSection("Store Result")]
		public FsmBool isRestorePurchase;

		public override void OnEnter()
		{
			base.OnEnter();
			// A false return sends the error event at once; otherwise the outcome arrives later
			// through OnPurchaseResult.
			if (!Singleton<Toolbox>.Shared.PurchaseManager.BuyProduct(
				(global::PurchaseManager.ProductId)productId.Value,
				OnPurchaseResult
				)) {
				Fsm.Event(errorEvent);
			}
		}

		/// <summary>
		/// On success the restore flag from the result is stored before the success event fires.
		/// </summary>
		public void OnPurchaseResult(global::PurchaseManager.Result aResult) {
			if (aResult.success)
			{
				if (isRestorePurchase != null)
				{
					isRestorePurchase.Value = aResult.isRestorePurchase;
				}
				else
				{
					isRestorePurchase = aResult.isRestorePurchase;
				}
				Fsm.Event(succesEvent);
			}
			else {
				Fsm.Event(errorEvent);
			}
		}
	}
}
