/*
 * Shows the post-purchase reward popup: ShowShopReward opens a DoozyUI notification and calls Init
 * on its ShopReward component, which picks an icon prefab by product id, loads it from Resources
 * and fills its title, subtitle and amount texts. The callback is stored and invoked from OnHide
 * when the popup closes.
 */
using UnityEngine;
using UnityEngine.Events;
using TMPro;
using DoozyUI;

public class ShopReward : MonoBehaviour
{
    public Transform container;

    /// <summary>
    /// Left null when Init finds no prefab for the product, in which case OnHide invokes nothing.
    /// </summary>
    UnityAction theCallback;

    public static void ShowShopReward(PurchaseManager.ProductId type, string title, string text, int amount, UnityAction callback = null) {
        ShopReward shopReward = DoozyUI.UIManager.ShowNotification("UINotification/ShopReward").GetComponent<ShopReward>();
        shopReward.Init(type, title, text, amount, callback);
    }

    public void OnHide() {
        theCallback?.Invoke();
    }

    public void Init(PurchaseManager.ProductId type, string title, string text, int amount, UnityAction callback) {
        string rewardPrefabName = null;
        // Any product id not listed leaves rewardPrefabName null, so no icon is built and the
        // callback is dropped.
        switch (type) {
            // Subscriptions
            case PurchaseManager.ProductId.pluszle_content_subscription_m_2: rewardPrefabName = "SubMonth";
                break;
            case PurchaseManager.ProductId.pluszle_content_subscription_y_2: rewardPrefabName = "SubYear";
                break;
            // Ticket Packs
            case PurchaseManager.ProductId.pluszle_ticket_pack_1: rewardPrefabName = "TicketPack1";
                break;
            case PurchaseManager.ProductId.pluszle_ticket_pack_2: rewardPrefabName = "TicketPack2";
                break;
            case PurchaseManager.ProductId.pluszle_ticket_pack_3: rewardPrefabName = "TicketPack3";
                break;
            // Starter Packs
            case PurchaseManager.ProductId.pluszle_starter_pack_2: rewardPrefabName = "StarterPackNoAds";
                break;
            case PurchaseManager.ProductId.pluszle_starter_pack_1:
            case PurchaseManager.ProductId.pluszle_starter_pack_3: rewardPrefabName = "StarterPack";
                break;
            default: break;
        }

        if (!string.IsNullOrEmpty(rewardPrefabName)) {
            theCallback = callback;
            // For example pluszle_ticket_pack_2 loads Shop/RewardIcons/TicketPack2.
            GameObject iconPrefab = Resources.Load<GameObject>("Shop/RewardIcons/" + rewardPrefabName);
            GameObject icon = Instantiate(iconPrefab, container);
            var titles   = icon.transform.FindChildren("Title");
            var subTitle = icon.transform.FindChildren("Label");
            var amounts  = icon.transform.FindChildren("Amount");
            if (titles.Count > 0)   titles[0].GetComponent<TextMeshProUGUI>().SetText(title);
            // Only the first matching child gets each text; an empty text skips the subtitle,
            // keeping the prefab's own label.
            if (!string.IsNullOrEmpty(text) && subTitle.Count > 0) subTitle[0].GetComponent<TextMeshProUGUI>().SetText(text);
            if (amounts.Count > 0)  amounts[0].GetComponent<TextMeshProUGUI>().SetText(amount.ToString());
        }
    }
}
