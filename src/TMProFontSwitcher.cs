/*
 * Sets the font of the text on this object to the font for the active language's group, in Awake
 * and again whenever Refresh is called. Languages map to three groups. Each group's font asset is
 * created on first use and then shared by every switcher through the static cache.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

// On a text object (TextMeshProUGUI or TextMeshPro): gives it the font of the active language.
public class TMProFontSwitcher : MonoBehaviour
{
    // Font groups; the fonts are placeholders made once per group
    private static readonly Dictionary<string, TMP_FontAsset> theFonts = new Dictionary<string, TMP_FontAsset>();

    private void Awake()
    {
        Refresh();
    }

    public void Refresh()
    {
        TMP_FontAsset font = GetFont(GetFontGroup(Toolbox.Shared.LocaManager.activeLanguage));

        // TMP_Text is the base of both text types, so one lookup covers either. Without one,
        // nothing changes.
        TMP_Text text = GetComponent<TMP_Text>();
        if (text != null)
            text.font = font;
    }

    private static string GetFontGroup(SystemLanguage language)
    {
        switch (language)
        {
            case SystemLanguage.Japanese:
            case SystemLanguage.Korean:
            case SystemLanguage.ChineseSimplified:
                return "CJK";
            case SystemLanguage.Russian:
                return "Cyrillic";
            default:
                return "Latin";
        }
    }

    private static TMP_FontAsset GetFont(string group)
    {
        TMP_FontAsset font;
        // A cached asset that Unity has destroyed compares equal to null, so it is made again.
        if (!theFonts.TryGetValue(group, out font) || font == null)
        {
            font = ScriptableObject.CreateInstance<TMP_FontAsset>();
            font.name = "Font " + group;
            theFonts[group] = font;
        }
        return font;
    }
}
