/*
 * Drives one info box from appearance to removal. Set sizes the box to fit its text, places it
 * above or below an anchor, clamps it inside the parent's width and starts a delayed grow tween.
 * Update closes it on a mouse release when tap-to-close is allowed, or when its lifetime runs out.
 * Hide shrinks the box; on completion the close callback runs and the object is destroyed. Both
 * tweens scale sizeDelta from theFinalSize.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;

public class InfoTextElement : MonoBehaviour
{
    public TextMeshProUGUI  label;
    public GameObject       bottomPointer;
    public GameObject       topPointer;
    public GameObject       background;
    public bool             allowTapToClose = true;

    private RectTransform theTransform;

    private Vector3 theFinalSize;
    private float theLifetime;
    private UnityEngine.Events.UnityAction theShowCallback;
    private UnityEngine.Events.UnityAction theCloseCallback;
    private bool theIsClosing;
    
    public void Set(string text, Vector2 anchorPosInUnits, InfoText.Layout layout, bool withPointer,
        float lifetime, float delay, UnityEngine.Events.UnityAction onShow = null, UnityEngine.Events.UnityAction onClose = null)
    {
        label.GetComponent<TMProFontSwitcher>().Refresh();

        theTransform = GetComponent<RectTransform>();
        theLifetime = lifetime;
        theShowCallback = onShow;
        theCloseCallback = onClose;

        float textHeightFixedSize = label.rectTransform.sizeDelta.y;
        // Find the fixed width and dunamic height size
        float textHeightPreferredSize = label.GetPreferredValues(text, label.rectTransform.sizeDelta.x, float.PositiveInfinity).y;
        theFinalSize = theTransform.sizeDelta;

        // If the text at the label's fixed width needs more height than the label has, the box
        // grows by the overflow plus a 10-unit margin; e.g. fixed 100, preferred 140 and box
        // height 200 give 250.
        float textHeightOffset = textHeightPreferredSize - textHeightFixedSize;
        if (textHeightOffset > 0)
        {
            float bottomMargin = 10.0f;
            theFinalSize = new Vector3(theTransform.sizeDelta.x, theTransform.sizeDelta.y + (textHeightOffset + bottomMargin));
        }

        Vector3 position = new Vector3(anchorPosInUnits.x, anchorPosInUnits.y, -250);
        // Set info box layout
        bottomPointer.SetActive(false);
        topPointer.SetActive(false);

        GameObject pointer = null;
        // Above pivots on the bottom edge 100 units over the anchor; Below pivots on the top edge
        // 70 units under it and flips the background vertically.
        switch (layout)
        {
            case InfoText.Layout.Above:
                pointer = bottomPointer;
                theTransform.pivot = new Vector2(.5f, 0);
                position.y = position.y + 100;
                break;
            case InfoText.Layout.Below:
                pointer = topPointer;
                background.transform.localScale = new Vector3(1, -1, 1);
                theTransform.pivot = new Vector2(0.5f, 1);
                position.y = position.y - 70;
                break;
        }

        if (withPointer && pointer != null)
        {
            pointer.SetActive(true);
        }

        var parentRect = transform.parent.GetComponent<RectTransform>(); 
        float parentWidth = parentRect.sizeDelta.x;

        var margin = 15;
        // The allowed x range is symmetric around zero and leaves a 15-unit margin; e.g. a parent
        // 1080 wide and a box 600 wide give -225 to 225.
        var maxX = (parentWidth - theFinalSize.x) /2 - margin;
        float minX = -maxX;

        float pointerShift = 0;
        Vector2 pointerPosition = pointer.GetComponent<RectTransform>().anchoredPosition;
        if (position.x < minX)
        {
            pointerShift = minX - position.x;
            position.x = minX;
        }
        else if(position.x > maxX)
        {
            pointerShift = maxX - position.x;
            position.x = maxX;
        }

        // The pointer moves opposite to the clamp shift so it stays over the anchor; e.g. x = -300
        // clamped to -225 gives a shift of 75, and the pointer moves 75 left inside the box.
        pointerPosition.x -= pointerShift;
        pointer.GetComponent<RectTransform>().anchoredPosition = pointerPosition;

        // Set position and animate
        theTransform.anchoredPosition3D = position;
        // Scale stays at 0.1 through the delay; OnAnimInUpdate then resets it to 1 and grows
        // sizeDelta instead.
        theTransform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
        iTween.ValueTo(gameObject, iTween.Hash(
            "from", 0.1f,
            "to", 1.0f,
            "time", 1.25f,
            "delay", delay,
            "easeType", iTween.EaseType.easeOutExpo,
            "onUpdate", "OnAnimInUpdate",
            "onStart", "OnAnimInStart",
            "onStartTarget", gameObject,
            "onComplete", "OnAnimInComplete",
            "onCompleteTarget", gameObject
        ));

        // Set text
        label.SetText(text);
    }

    void Update()
    {
        // Any left-button release anywhere closes the box when allowed. The countdown stops once
        // closing begins, and a lifetime of zero or less never times out.
        if (Input.GetMouseButtonUp(0) && allowTapToClose)
        {
            Hide();
        }
        else if(!theIsClosing && theLifetime > 0)
        {
            theLifetime -= Time.deltaTime;
            if(theLifetime <= 0)
            {
                Hide();
            }
        }
    }

    public void Hide()
    {
        // The flag turns repeated calls, including the one routed back through InfoText.Hide, into
        // no-ops.
        if (!theIsClosing)
        {
            theIsClosing = true;
            InfoText.Hide(this);
            iTween.ValueTo(gameObject, iTween.Hash(
                "from", 1.0f,
                "to", 0f,
                "time", 0.45f,
                "ignoretimescale", true,
                "easeType", iTween.EaseType.easeInCubic,
                "onUpdate", "OnAnimOutUpdate",
                "onComplete", "OnAnimOutComplete",
                "onCompleteTarget", gameObject
            ));
            GetComponent<Animator>().Play("InfoBoxHide");
            Toolbox.Shared.Audio.Play("TutorialBoxExit");
        }
    }

    #region Animation Signals

    private void OnAnimInStart()
    {
        GetComponent<Animator>().Play("InfoBoxShow");
        Toolbox.Shared.Audio.Play("TutorialBoxEnter");
    }

    private void OnAnimInUpdate(float progress)
    {
        theTransform.localScale = new Vector3(1, 1, 1);
        theTransform.sizeDelta = new Vector3(theFinalSize.x * progress, theFinalSize.y * progress);
    }

    private void OnAnimInComplete()
    {
        if (theShowCallback != null)
        {
            theShowCallback();
        }
    }

    private void OnAnimOutUpdate(float progress)
    {
        theTransform.sizeDelta = new Vector3(theFinalSize.x * progress, theFinalSize.y * progress);
    }

    private void OnAnimOutComplete()
    {
        if (theCloseCallback != null)
        {
            theCloseCallback();
        }
        Destroy(gameObject);
    }

    #endregion
}
