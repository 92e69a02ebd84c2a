/*
 * Pages the shop horizontally by moving the anchors of its Contents child so each page is one
 * container width. ScrollToPage tweens there while a transparent layer covers the view, and swaps
 * the close and back buttons when leaving or returning to page 0. ShowSubscriptionDetails and Back
 * move between list and details, and in the editor Update previews showPage.
 */
using UnityEngine;
using UnityEngine.UI;
using DoozyUI;
using DG.Tweening;
using TMPro;

[ExecuteInEditMode]
[RequireComponent(typeof(Mask))]
[RequireComponent(typeof(Image))]
public class ShopSideScroll : MonoBehaviour
{
    /// <summary>
    /// ScrollToPage sets this at once, before the tween ends, and only when the target differs.
    /// </summary>
    int currentPage;

    public int showPage;

    public Transform CloseButton;
    public Transform BackButton;

    public PlayMakerFSM ShopFsm;

    public SubscriptionDetails SubscriptionDetails;
    
    float theScrollDuration = 0.65f;

    void Awake() {
        CloseButton.GetComponent<Animator>().Play("Visible");
        BackButton.GetComponent<Animator>().Play("Hidden");
        SetPage(0);
    }

    public void ShowSubscriptionDetails(PurchaseManager.Buyable buyableProduct) {
        // Only opens from page 0, so repeated calls while details are shown or scrolling do
        // nothing.
        if(currentPage == 0) {
            SubscriptionDetails.Init(buyableProduct);
            ScrollToPage(1);
            ShopFsm.SendEvent("SubDetails");
        }
    }

    public void Back() {
        if(currentPage > 0) {
            ScrollToPage(currentPage - 1);
            // ScrollToPage has already updated currentPage, so this checks the page being scrolled
            // to.
            if(currentPage == 0) {
                SubscriptionDetails.OnHide();
            }
        }
    }

    Vector2 GetMinMax(int page) {
        // Example: page 1 gives (-1, 0), shifting Contents left one full width to show its second
        // page.
        float x = -page;
        return new Vector2(x, x + 1.0f);
    }

    GameObject CreateBlockLayer() {
        GameObject block = new GameObject();
        // Added as the last child so it draws above the contents; a clear Image is still a raycast
        // target by default and absorbs clicks during the scroll.
        block.transform.parent = transform;

        RectTransform rect = block.AddComponent<RectTransform>();
        Image img = block.AddComponent<Image>();
        img.color = Color.clear;

        rect.anchoredPosition = Vector2.zero;
        rect.anchorMin = Vector2.zero;
        rect.anchorMax = Vector2.one;
        rect.localScale = Vector3.one;
        rect.offsetMin = Vector2.zero;
        rect.offsetMax = Vector2.zero;

        return block;
    }

    void SetPage(int page) {
        currentPage = page;

        RectTransform rectTransform = transform.Find("Contents").GetComponent<RectTransform>();
        Vector2 anchorMin = rectTransform.anchorMin;
        Vector2 anchorMax = rectTransform.anchorMax;

        Vector2 minMax = GetMinMax(page);
        anchorMin.x = minMax.x;
        anchorMax.x = minMax.y;

        rectTransform.anchorMin = anchorMin;
        rectTransform.anchorMax = anchorMax;
    }

    void ScrollToPage(int page) {
        RectTransform rectTransform = transform.Find("Contents").GetComponent<RectTransform>();
        Vector2 anchorMin = rectTransform.anchorMin;
        Vector2 anchorMax = rectTransform.anchorMax;

        Vector2 minMax = GetMinMax(page);
        anchorMin.x = minMax.x;
        anchorMax.x = minMax.y;

        var blockLayer = CreateBlockLayer();

        // Tween the change to the new values
        rectTransform.DOAnchorMin(anchorMin, theScrollDuration).SetEase(Ease.OutExpo);
        // The block layer is destroyed only when the anchorMax tween completes; both tweens share
        // one duration.
        rectTransform.DOAnchorMax(anchorMax, theScrollDuration).SetEase(Ease.OutExpo).OnComplete(delegate {
            Destroy(blockLayer);
        });

        // Buttons swap only when entering or leaving page 0; moving between two non-zero pages
        // leaves them unchanged.
        if (page != currentPage) {
            if (page == 0) {
                CloseButton.GetComponent<Animator>().SetTrigger("Show");
                BackButton.GetComponent<Animator>().SetTrigger("Hide");
            }
            else if (currentPage == 0) {
                CloseButton.GetComponent<Animator>().SetTrigger("Hide");
                BackButton.GetComponent<Animator>().SetTrigger("Show");
            }

            currentPage = page;
        }
    }

    void Update() {
        if (Application.isEditor && !Application.isPlaying) {
            RectTransform rectTransform = transform.Find("Contents").GetComponent<RectTransform>();
            Vector2 anchorMin = rectTransform.anchorMin;
            Vector2 anchorMax = rectTransform.anchorMax;

            Vector2 minMax = GetMinMax(showPage);
            anchorMin.x = minMax.x;
            anchorMax.x = minMax.y;

            rectTransform.anchorMin = anchorMin;
            rectTransform.anchorMax = anchorMax;
        }
    }
}
