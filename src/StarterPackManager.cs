using System;
using UnityEngine;

// The starter pack offer: one of three packs, changing every week since the install, offered at
// most once a day until one is bought, never to subscribers; kept in PlayerPrefs.
public class StarterPackManager
{
    private const string BOUGHT = "STARTER_PACK_BOUGHT";
    private const string LAST_SHOWN = "STARTER_PACK_LAST_SHOWN";

    public int currentOffer
    {
        get { return 1 + ((DateTime.UtcNow - Settings.AppInstallDate).Days / 7) % 3; }
    }

    public PurchaseManager.ProductId productId
    {
        get
        {
            var id = PurchaseManager.ProductId.pluszle_starter_pack_1 + (currentOffer - 1);
            var buyable = Toolbox.Shared.PurchaseManager.GetBuyableByProductId(id.ToString());
            if (hasBoughtStarterPack || buyable == null || buyable.nativeInfo == null || !buyable.nativeInfo.availableToPurchase)
                return PurchaseManager.ProductId.pluszle_product_unavailable;
            return id;
        }
    }

    // True once a day while the offer stands; reading it counts as showing the offer
    public bool shouldShowPopup
    {
        get
        {
            if (hasBoughtStarterPack || Toolbox.Shared.User.hasContentSubscription)
                return false;

            string today = DateTime.UtcNow.ToString("yyyyMMdd");
            if (PlayerPrefs.GetString(LAST_SHOWN, string.Empty) == today)
                return false;

            PlayerPrefs.SetString(LAST_SHOWN, today);
            return true;
        }
    }

    private bool hasBoughtStarterPack
    {
        get { return !string.IsNullOrEmpty(PlayerPrefs.GetString(BOUGHT, string.Empty)); }
    }

    public void ReceivedStarterPack(PurchaseManager.ProductId id)
    {
        PlayerPrefs.SetString(BOUGHT, id.ToString());
    }
}
