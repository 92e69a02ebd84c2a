/*
 * Fills the subscription detail page for one buyable: Init writes the localized title, the price
 * and the body, and OnHide clears them.
 */
using UnityEngine;
using TMPro;

// The shop's page about one subscription. Children: "Title", "Price", "Body" (texts).
public class SubscriptionDetails : MonoBehaviour
{
    private TextMeshProUGUI theTitle;
    private TextMeshProUGUI thePrice;
    private TextMeshProUGUI theBody;

    private void Awake()
    {
        // The children are looked up once; if one is missing, this line throws.
        theTitle = transform.Find("Title").GetComponent<TextMeshProUGUI>();
        thePrice = transform.Find("Price").GetComponent<TextMeshProUGUI>();
        theBody = transform.Find("Body").GetComponent<TextMeshProUGUI>();
    }

    public void Init(PurchaseManager.Buyable aBuyable)
    {
        // Only this one product counts as yearly; any other product gets the monthly title.
        bool yearly = aBuyable.productId == PurchaseManager.ProductId.pluszle_content_subscription_y_2;

        theTitle.SetText((yearly ? "subscription_details_year_title" : "subscription_details_month_title").Localized());
        thePrice.SetText(aBuyable.GetLocalizedPrice());
        // The body's localization key takes the price as its format argument.
        theBody.SetText("subscription_details_body".Localized(aBuyable.GetLocalizedPrice()));
    }

    public void OnHide()
    {
        theTitle.SetText(string.Empty);
        thePrice.SetText(string.Empty);
        theBody.SetText(string.Empty);
    }
}
