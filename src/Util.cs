/*
 * Static helpers used across the game. They show notification prefabs through UIManager and fill
 * their popup components. They format times for display and build date-based content ids. JSON
 * helpers log and absorb parse errors instead of throwing. Signed payloads are unpacked by
 * verifying an RSA SHA-256 signature over the ciphertext before decrypting it with AES-CBC. The
 * helpers read shared state such as Toolbox.Shared, scene objects found by name or tag, and the
 * local clock.
 */
using System;
using System.IO;
using DoozyUI;
using UnityEngine;
using UnityEngine.Events;
using SimpleJSON;
using System.Security.Cryptography;

public static class Util
{

    public static Sprite GetAvatarSpriteForId(int iconId)
    {
        // Ids 0..11 map to sprites avatar_1..avatar_12, so id 3 gives avatar_4. Any other id,
        // including a negative one, falls back to avatar_1.
        if (iconId >= 0 && iconId < 12)
        {
            return Toolbox.Shared.spriteAtlas.GetSprite("avatar_" + (iconId + 1));
        }

        return Toolbox.Shared.spriteAtlas.GetSprite("avatar_1");
    }

    public static long GetNowTicksInSeconds()
    {
        // Whole seconds of local time counted from DateTime's year-1 origin, with the fraction
        // truncated.
        return DateTime.Now.Ticks / System.TimeSpan.TicksPerSecond;
    }

    public static void ShowAlert(string aTitle, string aBody, string[] aButtonNames = null, UnityAction[] aButtonCallbacks = null, UnityAction aCloseCallback = null)
    {
        UINotification notif = UIManager.ShowNotification("UINotification/AlertPrefab");
        // The close callback is wrapped so that a null aCloseCallback is never invoked.
        notif.gameObject.GetComponent<AlertPopup>().Set(aTitle, aBody, aButtonNames, aButtonCallbacks, () =>
        {
            if (aCloseCallback != null)
            {
                aCloseCallback();            
            }
        });
    }

    public static string GetFormattedTime(int timeInMs, bool includeMilliseconds)
    {
        // Only the Minutes and Seconds components are shown, so whole hours are dropped: 65,500 ms
        // with milliseconds gives "01:05.500", and 3,723,000 ms gives "02:03".
        TimeSpan timeSpan = TimeSpan.FromSeconds(timeInMs / 1000f);

        if (includeMilliseconds)
        {
            return string.Format("{0:D2}:{1:D2}.{2:D3}", timeSpan.Minutes, timeSpan.Seconds, timeSpan.Milliseconds);
        }

        return string.Format("{0:D2}:{1:D2}", timeSpan.Minutes, timeSpan.Seconds);
    }

    public static string GetFormattedTimeShort(int timeInMs)
    {
        TimeSpan timeSpan = TimeSpan.FromSeconds(timeInMs / 1000f);

        // Under a minute, the result is seconds and hundredths: 5,250 ms gives "5.25". Under an
        // hour it is mm:ss. Otherwise it is hh:mm:ss, using the Hours component only, so whole
        // days are not shown.
        if (timeInMs < 60000) // less than a minute
            return string.Format("{0:D}.{1:D2}", timeSpan.Seconds, timeSpan.Milliseconds / 10);
        
        if (timeInMs < 3600000) // less than an hour
            return string.Format("{0:D2}:{1:D2}", timeSpan.Minutes, timeSpan.Seconds);

        return string.Format("{0:D2}:{1:D2}:{2:D2}", timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds);
    }

    public static void ShowNote(string label, bool blinkSymbol, float lifetime = 2f)
    {
        // lifetime is passed to UIManager and defaults to 2 seconds.
        UINotification notif = UIManager.ShowNotification("UINotification/QuickNotePrefab", lifetime);
        notif.gameObject.GetComponent<NotePopup>().Set(label, blinkSymbol);
    }

    /// <summary>
    /// The body is empty, so calling this has no effect.
    /// </summary>
    public static void ShowStartupNote()
    {
    }

    public static float GetScreenWidthInUnits()
    {
        GameObject canvasObj = GameObject.Find("DoozyUI");
        if (canvasObj != null)
        {
            Canvas canvas = canvasObj.GetComponent<Canvas>();
            RectTransform rectTransform = canvasObj.GetComponent<RectTransform>();

            if (canvas != null && rectTransform != null)
            {
                // Divides the canvas rect width by twice its reference pixels per unit: a width of
                // 1080 with 100 pixels per unit gives 5.4. The method returns 0 when the object or
                // either component is missing.
                return rectTransform.rect.width / (canvas.referencePixelsPerUnit * 2);
            }
        }

        return 0f;
    }

    public static bool IsShowingNotification()
    {
        // FindWithTag only sees active objects, so only an active "Notif" object counts.
        return GameObject.FindWithTag("Notif") != null;
    }

    public static Transform GetTopNotification()
    {
        Transform topNotif = null;
        int topSortOrder = 0;

        GameObject[] notifs = GameObject.FindGameObjectsWithTag("Notif");
        foreach(GameObject notif in notifs)
        {
            // Only tagged objects that carry a PlayMakerFSM are considered, and only their direct
            // children are checked for a Canvas.
            PlayMakerFSM fsm = notif.GetComponent<PlayMakerFSM>();
            if (fsm != null)
            {
                foreach(Transform child in notif.transform)
                {
                    Canvas c = child.GetComponent<Canvas>();
                    if (c != null)
                    {
                        // The first canvas found is always taken, even with a negative order.
                        // After that a canvas replaces it only with a strictly higher
                        // sortingOrder, so ties keep the earlier one. Null is returned when
                        // nothing qualifies.
                        if (topNotif == null || c.sortingOrder > topSortOrder)
                        {
                            topSortOrder = c.sortingOrder;
                            topNotif = notif.transform;
                        }
                    }
                }
            }
        }

        return topNotif;
    }

    public static string JSONToString(JSONNode json)
    {
        try
        {
            return json.ToString();
        }
        catch(Exception e)
        {
            // A failure is logged and null is returned instead of throwing.
            Debug.Log("[JSON] " + e.Message);
            return null;
        }
    }

    public static JSONNode StringToJSON(string str)
    {
        try
        {
            // Never returns null: both a null parse result and an exception become a JSONNull, so
            // callers can index the result directly.
            return JSON.Parse(str) ?? new JSONNull();
        }
        catch(Exception e)
        {
            Debug.Log("[JSON] " + e.Message);
            return new JSONNull();
        }
    }

    public static string GenerateRandomString(int length)
    {
        // A negative length throws from the array constructor, and zero gives an empty string.
        // Range with int arguments excludes the upper bound, so indices 0..35 cover all 36
        // characters.
        var result = new char[length];
        for (int i = 0; i < result.Length; i++)
        {
            result[i] = "abcdefghijklmnopqrstuvwxyz0123456789".ToCharArray()[UnityEngine.Random.Range(0, "abcdefghijklmnopqrstuvwxyz0123456789".Length)];
        }

        return new string(result);
    }

    /// <summary>
    /// use if just for more security if you can,
    /// match the backend and make sure to hide the arguments down the call hierarchy
    /// by: encrypting, obfuscating, in data chunks, etc
    /// </summary>
    /// <param name="encryptedBytes">bytes that contain our data, in this case been encrypted with AES</param>
    /// <param name="key">the decryption key in bytes</param>
    /// <param name="iv">initialization vector</param>
    public static string Decrypt(byte[] encryptedBytes, byte[] key, byte[] iv)
    {
        string plaintext = null;

        using (AesManaged aesAlg = new AesManaged())
        {
            aesAlg.Key = key;
            aesAlg.IV = iv;
            // CBC with the default padding. The key and IV lengths must match what AES accepts, or
            // the assignments above throw.
            aesAlg.Mode = CipherMode.CBC;

            ICryptoTransform decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);

            using (MemoryStream msDecrypt = new MemoryStream(encryptedBytes))
            {
                using(CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                {
                    using(StreamReader srDecrypt = new StreamReader(csDecrypt))
                    {
                        // The decrypted bytes are read as text by StreamReader with its default
                        // encoding detection.
                        plaintext = srDecrypt.ReadToEnd();    
                    }
                }
            }
        }

        return plaintext;
    }



    /// <summary>
    /// 1st simple mode: we decrypt our data and convert the bytes to a string just to visualize
    /// </summary>
    public static string Decrypt(string input)
    {
        // Expects "signature:iv:data", with each part Base64-encoded. Fewer than three parts throw
        // IndexOutOfRangeException, and invalid Base64 throws FormatException.
        var split = input.Split(':');
        byte[] _KEY = Convert.FromBase64String("AAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAA=");
        //split[0] = signature
        //split[1] = IV
        //split[2] = data
        byte[] _SIG = Convert.FromBase64String(split[0]);
        byte[] _IV = Convert.FromBase64String(split[1]);
        byte[] _DATA = Convert.FromBase64String(split[2]);

        // The signature covers the ciphertext, not the plaintext, so tampered data is rejected
        // before decryption and null is returned.
        if (IsValidSign(_DATA, _SIG))
        {
            string decry = Decrypt(_DATA, _KEY, _IV);
            if (decry != null)
            {
                return decry;
            }
        }
        return null;
    }

    public static bool IsValidSign(byte[] data, byte[] signature)
    {
        // Builds a public key from the XML modulus and exponent. VerifyData hashes data with
        // SHA-256 and checks it against the PKCS#1 v1.5 signature.
        RSACryptoServiceProvider rsaCryptoServiceProvider = new RSACryptoServiceProvider();
        rsaCryptoServiceProvider.FromXmlString("<RSAKeyValue><Modulus>yYpWYqi4P0Yeh2/1lqgplbt0XDGWH4/sr//66pwrHsjNXP2J0oDBQCse5v0Y/Fat4LAT7fctTcntjpKXo1KsWBVW5N4dmFFi6mw1A/xtAUkD8pIgH71Y0B9fKdNL603jWFQrJ3qCMTe1II/7F+Pox/JylM4kZarJkd5z5c4Z3x7+Sm0kk8pHJSRGPtCZi1fNCTKfUNKxCr9LFzrU9SwGkMc1C4qDrDYD4Q+TIfAlryinxvtUh6fpEFI9ksS2dzvJ3jU9j84kwp9KOMD6VE8l0dYxo7P/FG4/UIKZq8/ddekqYBP0w8nLOaLHOZsxRhQ1MVK+TTMfq6nHSCCWPFYsrQ==</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>");
        bool senderComputedThisSignatureString = rsaCryptoServiceProvider.VerifyData(data, "SHA256", signature);
        return senderComputedThisSignatureString;
    }

    public static string GetContentIdFromDate(int monthOffsetFromNow = 0)
    {
        DateTime nowTime = DateTime.Now.AddMonths(monthOffsetFromNow);
        // Year as four digits followed by month as two digits. A month of 3 ends the id in "03",
        // and AddMonths carries across year boundaries.
        return nowTime.Year.ToString("D4") + string.Empty + nowTime.Month.ToString("D2");
    }

    public static int GetDaysLeftInCurrentMonth()
    {
        DateTime dt = DateTime.Now;
        // Counts the days after today, clamped to at least 1, so the last day of the month gives 1
        // rather than 0. Day 28 of a 30-day month gives 2.
        return Mathf.Max(DateTime.DaysInMonth(dt.Year, dt.Month) - dt.Day, 1);
    }

    public static long VersionStringToLong(string input)
    {
        long longVal = 0;
        long incrementMultipler = 1;

        string[] parts = input.Split('.');
        // Parts are weighted by powers of 1000 from the right, so "1.2.3" gives 1,002,003. A
        // non-numeric part adds 0 but still takes a place. The part count matters: "1.2" gives
        // 1,002, while "1.2.0" gives 1,002,000.
        for (int i = parts.Length - 1; i >= 0; i--)
        {
            int value;
            if (int.TryParse(parts[i], out value))
            {
                longVal += incrementMultipler * value;
            }

            incrementMultipler *= 1000;
        }

        return longVal;
    }

    public static string Base64Encode(string plainText) 
    {
        // Null gives an empty string. Anything else is encoded as Base64 of its UTF-8 bytes.
        if (plainText != null)
        {
            var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);
            return Convert.ToBase64String(plainTextBytes);
        }
        return string.Empty;
    }

}
