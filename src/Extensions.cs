/*
 * Static extension helpers for Unity code that work on lists, behaviours, canvases, strings, game
 * objects, transforms, the Difficulty enum and 2D vectors. Each method stands alone and keeps no
 * state of its own, except that the shuffle reuses one shared random generator. Several methods
 * depend on scene objects found by name or on TextMeshPro components.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public static class Extensions
{
    /// <summary>
    /// Created once and reused by every Shuffle call.
    /// </summary>
    private static readonly System.Random rng = new System.Random();

    /// <summary>
    /// Fisher–Yates shuffle in place: n walks down from the last index, and each slot is swapped
    /// with a random index in [0, n]. For 3 items, k is drawn from 0..2 and then from 0..1. Lists
    /// with 0 or 1 items are left unchanged.
    /// </summary>
    public static void Shuffle<T>(this IList<T> list)
    {
        int n = list.Count;
        while (n > 1) {
            n--;
            int k = rng.Next(n + 1);
            T value = list[k];
            list[k] = list[n];
            list[n] = value;
        }
    }

    public static void DelayedCall(this MonoBehaviour o, float seconds, Action callback, bool unscaled = true)
    {
        // The coroutine runs on the target behaviour, so Unity stops it if that behaviour's object
        // is destroyed or deactivated before the callback fires.
        o.StartCoroutine(Singleton<Toolbox>.Shared.WaitUnscaled (seconds, unscaled, callback));
    }


/// <summary>
/// Canvas conversion helper
/// </summary>
    public static Vector2 WorldToCanvas(this Canvas canvas, GameObject anchor, Camera camera = null)
    {
        // Anchors on the UI layer are projected with the camera named "UI Camera". Other anchors
        // use Camera.main, or the "Game Camera" object when Camera.main is null.
        Camera anchorCamera = (anchor.layer == LayerMask.NameToLayer("UI")) ?
            GameObject.Find("UI Camera").GetComponent<Camera>() :
            Camera.main ?? GameObject.Find("Game Camera").GetComponent<Camera>();

        // The camera that maps the screen point into canvas space defaults to the UI camera,
        // whatever layer the anchor is on.
        if (camera == null)
        {
            camera = GameObject.Find("UI Camera").GetComponent<Camera>();
        }

        var canvasRect = canvas.GetComponent<RectTransform>();
        var viewportPosition = anchorCamera.WorldToScreenPoint(anchor.transform.position);
        Vector2 result = Vector3.zero;
        // The result is a point local to the canvas RectTransform, measured from its pivot. The
        // success flag returned by this call is ignored.
        RectTransformUtility.ScreenPointToLocalPointInRectangle(canvasRect, viewportPosition, camera, out result);
        return result;
    }


    public static string Localized(this string str, params string[] args)
    {
        return Toolbox.Shared.LocaManager.Get(str, args);
    }


    public static void SetTMPComponentText(this GameObject o, string label)
    {
        // A UI text component is tried first, then a world-space TextMeshPro. An error is logged
        // only when the object has neither.
        TMPro.TextMeshProUGUI uiText = o.GetComponent<TMPro.TextMeshProUGUI>();
        if (uiText != null)
        {
            uiText.SetText(label);
        }
        else
        {
            TMPro.TextMeshPro worldText = o.GetComponent<TMPro.TextMeshPro>();
            if (worldText != null)
            {
                worldText.SetText(label);
            }
            else
            {
                Debug.LogError("[Util] Could not find a TextMeshPro field to assign value: " + label);
            }
        }
    }


    public static void SetTMPComponentColor(this GameObject o, Color color)
    {
        // Same lookup order as SetTMPComponentText, but nothing happens when neither component
        // exists.
        TMPro.TextMeshProUGUI uiText = o.GetComponent<TMPro.TextMeshProUGUI>();
        if (uiText != null)
        {
            uiText.color = color;
        }
        else
        {
            TMPro.TextMeshPro worldText = o.GetComponent<TMPro.TextMeshPro>();
            if (worldText != null)
            {
                worldText.color = color;
            }
        }
    }



    /// <summary>
    /// Depth-first search that excludes o itself. Once a child matches, its own descendants are not
    /// searched, so a same-named object nested under a match is not returned.
    /// </summary>
    public static List<Transform> FindChildren(this Transform o, string name)
    {
        List<Transform> found = new List<Transform>();
        for(int i=0; i<o.childCount; i++)
        {
            Transform child = o.GetChild(i);
            if (child.name == name)
            {
                found.Add(child);
            }
            else
            {
                found.AddRange(FindChildren(child, name));
            }
        }
        return found;
    }



    public static string GetNameForEvent(this Difficulty d)
    {
        // Gives the enum member's name in lower case.
        return d.ToString().ToLower();
    }

    /// <summary>
    /// Counter-clockwise rotation using the standard 2D rotation matrix. For example, (1,0) rotated
    /// by 90 gives about (0,1). v is a struct copy, so the caller's vector changes only if the
    /// result is assigned back.
    /// </summary>
    public static Vector2 Rotate(this Vector2 v, float degrees) {
         float sin = Mathf.Sin(degrees * Mathf.Deg2Rad);
         float cos = Mathf.Cos(degrees * Mathf.Deg2Rad);
         
         float tx = v.x;
         float ty = v.y;
         v.x = (cos * tx) - (sin * ty);
         v.y = (sin * tx) + (cos * ty);
         return v;
    }
}
