/*
 * Displays one starter pack offer and grants its contents. SetProductId must run first because it
 * picks the product from StarterPackManager, sets theBuyableProduct and fills the labels from
 * theItemConfig. OnPurchaseSuccess grants tickets and coins, adds no-ads for pack 2, and notifies
 * StarterPackManager and analytics. ShowReward then plays the reward popup, and its callback calls
 * the Unhide methods before it tells shopFSM the reward is finished.
 */
using UnityEngine;
using TMPro;
using UnityEngine.Events;
using System.Collections.Generic;

public class StarterPackItem : MonoBehaviour {
	/// <summary>
	/// Null until SetProductId has run, and read by every other member.
	/// </summary>
	private PurchaseManager.Buyable theBuyableProduct;
	private bool thePurchaseSuccessFlag;

    /// <summary>
    /// Key is the ticket count and Value is the coin count, so pack 2 gives 100 tickets and 200
    /// coins. Looking up a product that is not listed throws KeyNotFoundException.
    /// </summary>
    private Dictionary<PurchaseManager.ProductId, KeyValuePair<int, int>> theItemConfig = new Dictionary<PurchaseManager.ProductId, KeyValuePair<int,int>> {
        {PurchaseManager.ProductId.pluszle_starter_pack_1, new KeyValuePair<int, int>(30, 50)},
        {PurchaseManager.ProductId.pluszle_starter_pack_2, new KeyValuePair<int, int>(100, 200)},
        {PurchaseManager.ProductId.pluszle_starter_pack_3, new KeyValuePair<int, int>(50, 100)},
    };

	public PlayMakerFSM 		shopFSM;
    public TextMeshProUGUI      priceLabel;
    public TextMeshProUGUI      item1Label;
    public TextMeshProUGUI      item1Description;
    public TextMeshProUGUI      item1Amount;
    public TextMeshProUGUI[]    item2Label;
    public TextMeshProUGUI[]    item3Label;
    public Transform            config1;
    public Transform            config2;

    public bool HasReward
	{ 
		get { return thePurchaseSuccessFlag; }
	}

	public PurchaseManager.ProductId ProductId
	{
		get { return theBuyableProduct.productId; }
	}
    
    public void SetProductId()
    {
        var productId = Toolbox.Shared.StarterPackManager.productId;
        // An unavailable product falls back to pack 1, so the offer always has something to show.
        if (productId == PurchaseManager.ProductId.pluszle_product_unavailable)
            productId = PurchaseManager.ProductId.pluszle_starter_pack_1;
        switch (productId) 
        {
            // Packs 1 and 3 use the config1 layout. Any other product, here pack 2, uses config2.
            case PurchaseManager.ProductId.pluszle_starter_pack_1:
            case PurchaseManager.ProductId.pluszle_starter_pack_3:
                config1.gameObject.SetActive(true);
                config2.gameObject.SetActive(false);
                break;
            
            default:
                config1.gameObject.SetActive(false);
                config2.gameObject.SetActive(true);
                break;
        }

		theBuyableProduct = Toolbox.Shared.PurchaseManager.GetBuyableByProductId(productId.ToString());
        var amountTicket = theItemConfig[productId].Key;
        var amountCoin = theItemConfig[productId].Value;

        priceLabel.SetText(theBuyableProduct.GetLocalizedPrice());
        item1Label.SetText("popup_shop_tickets_item".Localized(amountTicket.ToString()));
        item1Description.SetText("popup_starterpack_tickets_description".Localized(amountTicket.ToString()));
        item1Amount.SetText(amountTicket.ToString());

        foreach (var label in item2Label)
        {
            label.SetText("popup_starterpack_noads_title".Localized());
        }

        foreach (var label in item3Label)
        {
            // The coin amount is wrapped in TextMeshPro rich-text sprite and size tags.
            label.SetText("popup_starterpack_coins_title".Localized("<sprite=1 tint=1><size=150%>" + amountCoin.ToString() + "</size>"));
        }
    }

    public void OnPurchaseSuccess()
	{
		Debug.Log("[StarterPackItem] Purchased: " + theBuyableProduct.productId.ToString() + " (" + theBuyableProduct.GetCurrencyCode() + " " + theBuyableProduct.GetPrice() + ")");

		// This flag switches HasReward and ShowReward from no-ops to granting and showing the
		// reward.
		thePurchaseSuccessFlag = true;

        switch (theBuyableProduct.productId)
        {
            case PurchaseManager.ProductId.pluszle_starter_pack_1:
            case PurchaseManager.ProductId.pluszle_starter_pack_2:
            case PurchaseManager.ProductId.pluszle_starter_pack_3:
                var amountTicket = theItemConfig[theBuyableProduct.productId].Key;
                var amountCoin = theItemConfig[theBuyableProduct.productId].Value;

                // Each grant is preceded by a Hide call for the same amount. ShowReward's callback
                // later calls the matching Unhide methods.
                Toolbox.Shared.User.HidePlayTicket(amountTicket);
                Toolbox.Shared.User.AddPlayTicket(amountTicket);

                Toolbox.Shared.User.HideGoldCoin(amountCoin);
                Toolbox.Shared.User.AddGoldCoin(amountCoin);
                break;

            default:
                break;
        }

        // Of the three packs, only pack 2 also removes ads.
        if (theBuyableProduct.productId == PurchaseManager.ProductId.pluszle_starter_pack_2)
        {
            Toolbox.Shared.User.PurchasedNoAds();
        }

        Toolbox.Shared.StarterPackManager.ReceivedStarterPack(theBuyableProduct.productId);
        Toolbox.Shared.Analytics.Purchase(theBuyableProduct);
	}

	public void ShowReward(PlayMakerFSM sender)
	{
		// Without a purchase, the sender is told at once that showing the reward is finished.
		if (!thePurchaseSuccessFlag)
		{
			sender.SendEvent("ShowRewardFinished");
			return;
		}

		Debug.Log("[ShopItem] ShowReward: " + theBuyableProduct.productId.ToString());

        var reward = theItemConfig[theBuyableProduct.productId].Key;
        // The popup shows only the ticket count. Its completion callback reports to shopFSM rather
        // than to the sender.
        ShopReward.ShowShopReward(theBuyableProduct.productId, "starterpack_reward_title".Localized(), null, reward, () =>
		{
			Toolbox.Shared.User.UnhidePlayTicket(9999999);
			Toolbox.Shared.User.UnhideGoldCoin(9999999);

			shopFSM.SendEvent("ShowRewardFinished");
		});
	}
}
