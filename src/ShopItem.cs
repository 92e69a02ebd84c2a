/*
 * Drives one purchasable shop entry: Awake resolves its product from the shared purchase manager,
 * builds icon, title and price label, and wires the button. A click either plays a reward video or
 * passes the product id and this instance to the shop PlayMaker FSM with a "PurchaseItem" event.
 * OnPurchaseSuccess grants the purchase and sets a flag that ShowReward reads to choose between
 * the reward popup and just sending "ShowRewardFinished" to the FSM.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DoozyUI;
using UnityEngine.Events;

public class ShopItem : MonoBehaviour
{
    public ShopSideScroll scroller;
    public string title;
    public int amount;
    public string customPriceLabel;
    public PurchaseManager.ProductId productId;
    public GameObject iconPrefab;
    public PlayMakerFSM shopFSM;

    private PurchaseManager.Buyable theBuyableProduct;
    private Transform theView;
    private TextMeshProUGUI theLabelPrice;
    private Button theButton;
    /// <summary>
    /// Set only by OnPurchaseSuccess and never cleared here; while false, ShowReward skips the
    /// popup and the grants.
    /// </summary>
    private bool thePurchaseSuccessFlag;

    void Awake()
    {
        theView = transform.Find("Shop Item");

        theLabelPrice = theView.Find("Button").Find("Price").GetComponent<TextMeshProUGUI>();
        theButton = theView.Find("Button").GetComponent<Button>();

        // The enum name is the lookup key, so enum members must match the purchase manager's ids.
        // For consumables the product's amount replaces the inspector amount, so icon and title
        // show the store count.
        theBuyableProduct = Toolbox.Shared.PurchaseManager.GetBuyableByProductId(productId.ToString());
        if (theBuyableProduct != null)
        {
            if (theBuyableProduct.productType == UnityEngine.Purchasing.ProductType.Consumable)
                amount = theBuyableProduct.amount;
        }

        GameObject icon = Instantiate(iconPrefab, theView.Find("Icon"));

        var amounts = icon.transform.FindChildren("Amount");
        // Only the first child named Amount is filled; icon prefabs without one are left
        // unchanged.
        if (amounts.Count > 0) amounts[0].gameObject.SetTMPComponentText(amount.ToString());

        theView.Find("Title").GetComponent<TextMeshProUGUI>().SetText(title.Localized(amount.ToString()));

        theButton.onClick.AddListener(OnClick);

        UpdateUI();
    }

    /// <summary>
    /// An empty customPriceLabel takes the price from the buyable product, so such items need a
    /// product the manager resolves. For the reward video item, no ready video shows
    /// "button_not_now" and disables the button, so call this again when ad readiness changes.
    /// </summary>
    public void UpdateUI() {
        if(string.IsNullOrEmpty(customPriceLabel))
            theLabelPrice.SetText(theBuyableProduct.GetLocalizedPrice());
        else {
            switch(productId) {
                case PurchaseManager.ProductId.reward_video:
                    if (Toolbox.Shared.AdManager.HasRewardVideoReady()) {
                        theLabelPrice.SetText(customPriceLabel.Localized());
                        theButton.interactable = true;
                    } else {
                        theLabelPrice.SetText("button_not_now".Localized());
                        theButton.interactable = false;
                    }
                    break;
                default: // All others
                    theLabelPrice.SetText(customPriceLabel.Localized());
                    theButton.interactable = true;
                    break;
            }
        }
    }

    public void OnClick() {
        switch(productId) {
            case PurchaseManager.ProductId.reward_video:
                Toolbox.Shared.AdManager.ShowRewardVideo();
                break;
            default:
                // Both variables are set before the event so the FSM sees this item's values when
                // it handles PurchaseItem.
                shopFSM.FsmVariables.GetFsmEnum("ProductId").Value = productId;
                shopFSM.FsmVariables.GetFsmObject("ShopItem").Value = this;
                shopFSM.SendEvent("PurchaseItem");
                break;
        }
    }

    public void OnPurchaseSuccess() {
        Debug.Log("[ShopItem] Purchased: " + theBuyableProduct.productId.ToString() + " (" + theBuyableProduct.GetCurrencyCode() + " " + theBuyableProduct.GetPrice() + ")");
        thePurchaseSuccessFlag = true;
        switch(theBuyableProduct.productType) {
            case UnityEngine.Purchasing.ProductType.Consumable:
                // The bought amount is hidden before being added; ShowReward calls
                // UnhidePlayTicket once the reward is shown.
                Toolbox.Shared.User.HidePlayTicket(theBuyableProduct.amount);
                Toolbox.Shared.User.AddPlayTicket(theBuyableProduct.amount);
                // Starter packs 1 and 3 grant tickets only; every other consumable also calls
                // PurchasedNoAds.
                switch (theBuyableProduct.productId)
                {
                    case PurchaseManager.ProductId.pluszle_starter_pack_1:
                    case PurchaseManager.ProductId.pluszle_starter_pack_3:
                        break;
                    default:
                        Toolbox.Shared.User.PurchasedNoAds();
                        break;
                }
                break;
            case UnityEngine.Purchasing.ProductType.Subscription:
                Toolbox.Shared.User.SubscribeContent();
                break;
            default: break;
        }
        Toolbox.Shared.Analytics.Purchase(theBuyableProduct);
    }

    public void ShowReward()
    {
        if (!thePurchaseSuccessFlag)
        {
            shopFSM.SendEvent("ShowRewardFinished");
            return;
        }

        Debug.Log("[ShopItem] ShowReward: " + theBuyableProduct.productId.ToString());

        // Consumables get the item title with the amount; subscriptions a fixed header with the
        // item title as subtitle. Other types leave rewardTitle null and take the else branch
        // without a popup.
        string rewardTitle = null;
        string rewardSubTitle = null;

        switch (theBuyableProduct.productType)
        {
            case UnityEngine.Purchasing.ProductType.Consumable:
                rewardTitle = title.Localized(theBuyableProduct.amount.ToString());
                break;
            case UnityEngine.Purchasing.ProductType.Subscription:
                rewardTitle = "popup_shop_subscriptions_title".Localized();
                rewardSubTitle = title.Localized(theBuyableProduct.amount.ToString());
                break;
            default: break;
        }

        if (!string.IsNullOrEmpty(rewardTitle))
        {
            // The delegate runs from ShopReward.OnHide, so unhiding, the premium switch and
            // "ShowRewardFinished" wait until the popup closes.
            ShopReward.ShowShopReward(theBuyableProduct.productId, rewardTitle, rewardSubTitle, amount, delegate {
                if (theBuyableProduct.productType == UnityEngine.Purchasing.ProductType.Consumable)
                    Toolbox.Shared.User.UnhidePlayTicket(9999999);
                // Switch content to premium
                Toolbox.Shared.ContentManager.ActivateMode(ContentMode.Premium);
                shopFSM.SendEvent("ShowRewardFinished");
            });
        }
        else
        {
            // This path unhides tickets without checking the product type.
            Toolbox.Shared.User.UnhidePlayTicket(9999999);
            // Switch content to premium
            Toolbox.Shared.ContentManager.ActivateMode(ContentMode.Premium);
            shopFSM.SendEvent("ShowRewardFinished");
        }
    }
}
