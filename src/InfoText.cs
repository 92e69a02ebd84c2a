/*
 * Static registry of on-screen info boxes. ShowAbove and ShowBelow convert an anchor object's
 * world position to canvas coordinates, instantiate the "InfoBox" prefab under the "DoozyUI"
 * canvas, configure it and track it in theBoxes. Hide and HideAll start each box's exit and drop
 * it from the list, so isShowingInfo turns false as soon as hiding begins rather than when the box
 * is destroyed. IsPointOnInfoBox raycasts a screen point against the tracked boxes' raycasters.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public static class InfoText
{
    public enum Layout
    {
        Above,
        Below
    }

    static private GameObject theInfoBoxPrefab;

    static private List<GameObject> theBoxes = new List<GameObject>();

    public static bool isShowingInfo { get { return theBoxes.Count > 0; } }

    public static InfoTextElement ShowAbove(string label, GameObject anchor, bool withPointer = false, float lifeTime = 0f,
        float delay = 0f,
        UnityEngine.Events.UnityAction onShow = null, UnityEngine.Events.UnityAction onClose = null)
    {
        Vector2 uiPosition = GetUIPosition(anchor);
        return Show(label, uiPosition, Layout.Above, withPointer, lifeTime, delay, onShow, onClose);
    }

    public static InfoTextElement ShowBelow(string label, GameObject anchor, bool withPointer = false, float lifeTime = 0f,
        float delay = 0f,
        UnityEngine.Events.UnityAction onShow = null, UnityEngine.Events.UnityAction onClose = null)
    {
        Vector2 uiPosition = GetUIPosition(anchor);
        return Show(label, uiPosition, Layout.Below, withPointer, lifeTime, delay, onShow, onClose);
    }

    public static void Hide(InfoTextElement info)
    {
        if (info != null)
        {
            // InfoTextElement.Hide also calls back into this method; its closing flag keeps the
            // second call from restarting the exit, and removing an already removed object leaves
            // the list unchanged.
            info.Hide();
            theBoxes.Remove(info.gameObject);
        }
    }

    public static void HideAll()
    {
        // Walks backwards because each Hide removes its entry from theBoxes.
        for(int i = theBoxes.Count - 1; i >= 0; i--)
        {
            Hide(theBoxes[i].GetComponent<InfoTextElement>());
        }
    }

    public static bool IsPointOnInfoBox(Vector3 touchPosition)
    {
        PointerEventData eventData = new PointerEventData(null);
        eventData.position = touchPosition;
        List<RaycastResult> results = new List<RaycastResult>();

        foreach (GameObject box in theBoxes)
        {
            GraphicRaycaster graphicRaycaster = box.GetComponent<GraphicRaycaster>();
            if(graphicRaycaster != null && graphicRaycaster.enabled)
            {
                graphicRaycaster.Raycast(eventData, results);
            }
        }
        // Hits from all boxes accumulate in one list, so a hit on any enabled raycaster returns
        // true.
        return results.Count > 0;
    }

    #region Helpers
    
    private static InfoTextElement Show(string label, Vector2 anchorPosInUnits, Layout layout,
        bool withPointer, float lifetime = 0f, float delay = 0f,
        UnityEngine.Events.UnityAction onShow = null, UnityEngine.Events.UnityAction onClose = null)
    {
        // The prefab is loaded on the first show and cached for later calls.
        if(theInfoBoxPrefab == null)
        {
            theInfoBoxPrefab = Resources.Load<GameObject>("InfoBox");
        }

        GameObject doozyUI = GameObject.Find("DoozyUI");
        GameObject infoBox = Object.Instantiate<GameObject>(theInfoBoxPrefab, doozyUI.transform);
        InfoTextElement info = infoBox.GetComponent<InfoTextElement>();
        info.Set(label, anchorPosInUnits, layout, withPointer, lifetime, delay, onShow, onClose);
        theBoxes.Add(infoBox);
        return info;
    }

    private static Vector2 GetUIPosition(GameObject anchor)
    {
        GameObject doozyUI = GameObject.Find("DoozyUI");
        return doozyUI.GetComponent<Canvas>().WorldToCanvas(anchor);
    }
    #endregion
}
