/*
 * Loads one language's strings and looks texts up by key. The constructor picks the language once:
 * the one saved in PlayerPrefs, else the device language, else English, each used only if it is in
 * SupportedLanguages. SetLanguage saves and loads a new one. The theLanguages table maps short
 * keys to Unity's SystemLanguage in both directions and is wider than the supported list.
 */
using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;

// The game's strings, one file per language in Resources/Loca/<key>.json ({"key": "text"}).
public class LocaManager
{
    private const string LANGUAGE_KEY = "SETTING_LANGUAGE";
    private const string DEFAULT_LANGUAGE = "en";

    // Languages with a strings file
    public static readonly string[] SupportedLanguages = { "en", "de" };

    private static readonly Dictionary<string, SystemLanguage> theLanguages = new Dictionary<string, SystemLanguage> {
        { "en", SystemLanguage.English },
        { "de", SystemLanguage.German },
        { "fr", SystemLanguage.French },
        { "es", SystemLanguage.Spanish },
        { "it", SystemLanguage.Italian },
        { "nl", SystemLanguage.Dutch },
        { "pt", SystemLanguage.Portuguese },
        { "ru", SystemLanguage.Russian },
        { "ja", SystemLanguage.Japanese },
        { "ko", SystemLanguage.Korean },
        { "zh", SystemLanguage.ChineseSimplified }
    };

    private string theLanguageKey;
    private JSONNode theStrings;

    public LocaManager()
    {
        string key = PlayerPrefs.GetString(LANGUAGE_KEY, string.Empty);
        if (System.Array.IndexOf(SupportedLanguages, key) < 0)
        {
            // Example: a French device gives "fr", which is not in SupportedLanguages, so the key
            // falls back to "en".
            key = EnumToKey(Application.systemLanguage);
            if (System.Array.IndexOf(SupportedLanguages, key) < 0)
                key = DEFAULT_LANGUAGE;
        }
        Load(key);
    }

    public SystemLanguage activeLanguage
    {
        get { return KeyToEnum(theLanguageKey); }
    }

    public string activeLanguageKey
    {
        get { return theLanguageKey; }
    }

    public void SetLanguage(string key)
    {
        if (System.Array.IndexOf(SupportedLanguages, key) < 0)
        {
            // An unsupported key leaves both the loaded strings and the saved setting as they
            // were.
            Debug.LogWarning("[LocaManager] Unsupported language: " + key);
            return;
        }
        PlayerPrefs.SetString(LANGUAGE_KEY, key);
        Load(key);
    }

    public string Get(string key, params string[] args)
    {
        JSONNode text = theStrings != null && key != null ? theStrings[key] : null;
        // A missing key, a non-string entry or no loaded strings yields the key itself, so gaps
        // show up as raw keys instead of failing.
        if (text == null || !text.IsString)
            return key;

        if (args != null && args.Length > 0)
            return string.Format(text.Value, args);
        return text.Value;
    }

    public SystemLanguage KeyToEnum(string key)
    {
        SystemLanguage language;
        if (key != null && theLanguages.TryGetValue(key, out language))
            return language;
        // Unknown or null keys map to English.
        return SystemLanguage.English;
    }

    public string EnumToKey(SystemLanguage language)
    {
        // Returns the first key whose value matches; a language not in the table gives the default
        // key.
        foreach (var pair in theLanguages)
        {
            if (pair.Value == language)
                return pair.Key;
        }
        return DEFAULT_LANGUAGE;
    }

    private void Load(string key)
    {
        theLanguageKey = key;
        TextAsset asset = Resources.Load<TextAsset>("Loca/" + key);
        // When the asset is missing or parses to null, theStrings stays null and Get returns keys.
        theStrings = asset != null ? JSON.Parse(asset.text) : null;
        if (theStrings == null)
            Debug.LogError("[LocaManager] No strings for language: " + key);
    }
}
