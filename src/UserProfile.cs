/*
 * Holds a player profile, either the local user's or an opponent's, with id, name, icon, language
 * and server token. The name and language getters treat the instance held by the User component
 * specially: they return a "your name" default and the app's active language for it.
 * RegisterAtServer fills the fields from the server response and saves them, and UpdateAtServer
 * sends name, icon and language using the token. Storage in PlayerPrefs happens only once a token
 * exists.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using SimpleJSON;

public class UserProfile
{   
    /// <summary>
    /// Empty means no custom name; the name getter then falls back to a localized default.
    /// </summary>
    private string theName = string.Empty;
    private SystemLanguage theLanguage;

    public UserProfile()
    {
        Init(string.Empty, string.Empty, 0, "en", string.Empty);
    }

    public UserProfile(string anId, string aName, int anIcon, string aLanguage, string aToken = "")
    {
        Init(anId, aName, anIcon, aLanguage, aToken);
    }

    public string id { get; private set; }   
    public string name
    {
        get
        {
            // Custom name
            if (!string.IsNullOrEmpty(theName))
                return theName;

            // A reference comparison with the User component's profile chooses between the self
            // and opponent defaults.
            if (this == Toolbox.Shared.User.Profile)
                return Extensions.Localized("default_your_name");

            // Opponent's default name
            return Extensions.Localized("default_opponent_name");
        }
    }
    public int iconId { get; private set; }
    public Sprite iconSprite
    {
        get
        {
            return Util.GetAvatarSpriteForId(iconId);
        }
    }
    public SystemLanguage language
    {
        get
        {
            // Override the app's active language when this is the user's self profile
            return (this == Toolbox.Shared.User.Profile) ? Toolbox.Shared.LocaManager.activeLanguage : theLanguage;
        } 
    }
    public string token { get; private set; }

    public bool hasCustomName
    {
        get
        {
            return !string.IsNullOrEmpty(theName);
        }
    }

    private void Init(string anId, string aName, int anIcon, string aLanguage, string aToken)
    {
        id = anId;
        theName = aName;
        iconId = anIcon;
        // The language key is turned into a SystemLanguage through LocaManager.
        theLanguage = Toolbox.Shared.LocaManager.KeyToEnum(aLanguage);
        token = aToken;
    }

    public void SetName(string aName)
    {
        theName = aName;
        Store();
    }

    public void SetIcon(int anIcon)
    {
        iconId = anIcon;
        Store();
    }

    /// <summary>
    /// Having a token already counts as registered and reports success without a request. Otherwise
    /// the active language is signed and posted; on success the response's p object fills every
    /// field through Init, and the profile is stored.
    /// </summary>
    public void RegisterAtServer(UnityAction<bool> onComplete = null)
    {
        if (!string.IsNullOrEmpty(token))
        {
            if (onComplete != null)
                onComplete(true);
            return;
        }

        string lang = Toolbox.Shared.LocaManager.EnumToKey(Toolbox.Shared.LocaManager.activeLanguage);

        string sig = Toolbox.Shared.CommManager.SignData(lang);

        var parameters = new Dictionary<string, string>();
        parameters.Add("lang", lang);
                
        Toolbox.Shared.CommManager.PostRequest("https://game.example", "/profile/create", parameters, null, sig,
            (JSONNode json) => 
            {
                var profile = json["p"];

                Init(profile["id"].Value, 
                     profile["n"].Value,
                     profile["i"].AsInt,
                     profile["l"].Value,
                     profile["t"].Value);

                Store();

                if (onComplete != null)
                    onComplete(true);
            },
            (JSONNode json) =>
            {
                if (onComplete != null)
                    onComplete(false);
            });
    }

    public void UpdateAtServer(UnityAction<bool> onComplete)
    {
        // Needs a token from registration. onComplete is called without a null check, so a
        // callback must be given.
        if (string.IsNullOrEmpty(token))
        {
            onComplete(false);
            return;
        }

        string lang = Toolbox.Shared.LocaManager.EnumToKey(Toolbox.Shared.LocaManager.activeLanguage);
            
        // The signature covers the same name, icon and language sent as parameters. The name may
        // be the localized default when no custom name is set.
        string sig = Toolbox.Shared.CommManager.SignData(name, iconId.ToString(), lang);
           
        var headers = new Dictionary<string, string>();
        headers.Add("X-PluszleAuth", token);

        var parameters = new Dictionary<string, string>();
        parameters.Add("name", name);
        parameters.Add("icon", iconId.ToString());
        parameters.Add("lang", lang);

        Toolbox.Shared.CommManager.PostRequest("https://game.example", "/profile/update", parameters, headers, sig,
            (JSONNode json) => onComplete(true),
            (JSONNode json) => onComplete(false));
    }

    /// <summary>
    /// No stored language is read: the app's active language key is used instead, and missing data
    /// resets to empty defaults.
    /// </summary>
    public void Restore()
    {
        var profile = Util.StringToJSON(PlayerPrefs.GetString("STORED_PROFILE"));
        if (!profile.IsNull)
        {
            Init(profile["id"].Value,
                 profile["name"].Value,
                 profile["icon"].AsInt,
                 Toolbox.Shared.LocaManager.activeLanguageKey,
                 profile["token"].Value);
        } else
        {
            Init(string.Empty, string.Empty, 0, "en", string.Empty);
        }
    }
        
    public void Store()
    {
        // Nothing is saved before registration, so SetName or SetIcon before then change only the
        // in-memory profile.
        if (string.IsNullOrEmpty(token))
            return;

        var profile = new JSONObject();
        profile.Add("id", new JSONString(id));
        profile.Add("name", new JSONString(theName));
        profile.Add("icon", new JSONNumber(iconId));
        profile.Add("token", new JSONString(token));

        PlayerPrefs.SetString("STORED_PROFILE", Util.JSONToString(profile) ?? string.Empty);
    }
}
