/*
 * Loads the content index and builds the free content plus at most one premium content: the newest
 * month whose id is not later than the id for the current date. Active reads the mode from
 * PlayerPrefs on each call and falls back to free content when premium is chosen but missing.
 */
using UnityEngine;
using SimpleJSON;

public enum ContentMode
{
    Free,
    Premium
}

// Resources/Content/index.json: {"free":"free","premium":["202612", ...]}; the active mode is kept in PlayerPrefs under CONTENT_MODE.
public class ContentManager
{
    private Content theFreeContent;
    private Content thePremiumContent;

    public Content Free { get { return theFreeContent; } }

    public Content Active
    {
        get
        {
            bool premium = PlayerPrefs.GetInt("CONTENT_MODE", (int)ContentMode.Free) == (int)ContentMode.Premium;
            return premium && thePremiumContent != null ? thePremiumContent : theFreeContent;
        }
    }

    public ContentManager()
    {
        JSONNode index = JSON.Parse(Resources.Load<TextAsset>("Content/index").text);

        theFreeContent = new Content(index["free"].Value);

        // the newest month that has begun
        string newestId = null;
        string nowId = Util.GetContentIdFromDate();
        foreach (JSONNode node in index["premium"].Children)
        {
            string contentId = node.Value;
            // Uses ordinal string order, which follows the date for ids of equal width such as
            // "202612". With current id "202703", "202612" beats "202611" and "202704" is skipped.
            if (string.CompareOrdinal(contentId, nowId) <= 0 && (newestId == null || string.CompareOrdinal(contentId, newestId) > 0))
                newestId = contentId;
        }

        if (newestId != null)
            thePremiumContent = new Content(newestId);
    }

    public void ActivateMode(ContentMode mode)
    {
        PlayerPrefs.SetInt("CONTENT_MODE", (int)mode);
    }

    public int GetGoldCoinCount()
    {
        return theFreeContent.goldCoinCount + (thePremiumContent != null ? thePremiumContent.goldCoinCount : 0);
    }

    public bool HasPreviousContent()
    {
        // True only while premium content is active.
        return Active != theFreeContent;
    }

    public bool HasUnlockedContent()
    {
        return thePremiumContent != null && thePremiumContent.isUnlocked;
    }
}
