// Stands in for iTween: each tween is an iTween component on its target, run over the frames
// (time, delay, ease, ignoretimescale) and calling its onstart/onupdate/oncomplete methods by name;
// a ValueTo whose from and to differ in type is refused, as iTween does.
using System;
using System.Collections;
using UnityEngine;
using DG.Tweening.Core;

public class iTween : MonoBehaviour
{
    public enum EaseType
    {
        easeInQuad, easeOutQuad, easeInOutQuad, easeInCubic, easeOutCubic, easeInOutCubic,
        easeInQuart, easeOutQuart, easeInOutQuart, easeInQuint, easeOutQuint, easeInOutQuint,
        easeInSine, easeOutSine, easeInOutSine, easeInExpo, easeOutExpo, easeInOutExpo,
        easeInCirc, easeOutCirc, easeInOutCirc, linear, spring, easeInBounce, easeOutBounce,
        easeInOutBounce, easeInBack, easeOutBack, easeInOutBack, easeInElastic, easeOutElastic,
        easeInOutElastic, punch
    }

    private Hashtable theArgs;
    private string theKind;
    private float theDelay;
    private float theTime;
    private float theElapsed;
    private bool theBegun;
    private bool theStopped;
    private object theFrom;
    private object theTo;

    public static Hashtable Hash(params object[] args)
    {
        Hashtable table = new Hashtable();
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            table[args[i]] = args[i + 1];
        }
        return table;
    }

    public static void MoveTo(GameObject target, Hashtable args)
    {
        Launch(target, args, "move");
    }

    public static void ScaleTo(GameObject target, Vector3 scale, float time)
    {
        Launch(target, Hash("scale", scale, "time", time), "scale");
    }

    public static void ValueTo(GameObject target, Hashtable args)
    {
        if (args["from"]?.GetType() != args["to"]?.GetType())
        {
            Debug.LogError("iTween: ValueTo() 'from' and 'to' values must be of the same type.");
            return;
        }
        Launch(target, args, "value");
    }

    public static void Stop(GameObject target)
    {
        foreach (iTween tween in target.GetComponents<iTween>())
        {
            tween.theStopped = true;
            Destroy(tween);
        }
    }

    private static void Launch(GameObject target, Hashtable args, string kind)
    {
        iTween tween = target.AddComponent<iTween>();
        tween.theArgs = new Hashtable();
        foreach (DictionaryEntry e in args)
        {
            tween.theArgs[e.Key.ToString().ToLowerInvariant()] = e.Value;
        }
        tween.theKind = kind;
        // "speed" and "looptype" arguments are ignored here, so the time falls back to 1 second
        // and each tween runs once, unlike iTween, which gets the time from speed and distance and
        // can loop or ping-pong.
        tween.theTime = tween.Float("time", 1f);
        tween.theDelay = tween.Float("delay", 0f);
    }

    private float Float(string key, float fallback)
    {
        return theArgs.Contains(key) ? Convert.ToSingle(theArgs[key]) : fallback;
    }

    private bool IsLocal
    {
        get { return theArgs.Contains("islocal") && (bool)theArgs["islocal"]; }
    }

    void Update()
    {
        if (theStopped || theArgs == null)
        {
            return;
        }
        bool unscaled = theArgs.Contains("ignoretimescale") && (bool)theArgs["ignoretimescale"];
        float dt = unscaled ? Time.unscaledDeltaTime : Time.deltaTime;
        if (theDelay > 0f)
        {
            theDelay -= dt;
            if (theDelay > 0f)
            {
                return;
            }
        }
        if (!theBegun)
        {
            theBegun = true;
            Begin();
            Call("onstart", null);
        }
        else
        {
            theElapsed += dt;
        }
        float p = theTime > 0f ? Mathf.Clamp01(theElapsed / theTime) : 1f;
        // "spring", "punch" and the bounce, back and elastic ease types all come out linear here,
        // unlike iTween, which has its own curves for them.
        string ease = theArgs.Contains("easetype") ? theArgs["easetype"].ToString() : "easeOutExpo";
        Apply(Easing.Evaluate(ease, p));
        if (p >= 1f)
        {
            theStopped = true;
            Call("oncomplete", theArgs["oncompleteparams"]);
            Destroy(this);
        }
    }

    // Takes the start and end values when the tween starts (after its delay), as iTween does.
    private void Begin()
    {
        if (theKind == "scale")
        {
            theFrom = transform.localScale;
            theTo = theArgs["scale"];
        }
        else if (theKind == "move")
        {
            Vector3 from = IsLocal ? transform.localPosition : transform.position;
            Vector3 to = from;
            if (theArgs.Contains("position"))
            {
                to = theArgs["position"] is Transform ? ((Transform)theArgs["position"]).position : (Vector3)theArgs["position"];
            }
            to.x = Float("x", to.x);
            to.y = Float("y", to.y);
            to.z = Float("z", to.z);
            theFrom = from;
            theTo = to;
        }
        else
        {
            theFrom = theArgs["from"];
            theTo = theArgs["to"];
            if (!(theFrom is Vector2 || theFrom is Vector3 || theFrom is Color))
            {
                // A Rect from/to reaches Convert.ToSingle here and throws InvalidCastException,
                // unlike iTween, which tweens Rect values.
                theFrom = Convert.ToSingle(theFrom);
                theTo = Convert.ToSingle(theTo);
            }
        }
    }

    private void Apply(float e)
    {
        object value;
        if (theFrom is Vector3)
        {
            Vector3 a = (Vector3)theFrom;
            value = a + ((Vector3)theTo - a) * e;
        }
        else if (theFrom is Vector2)
        {
            Vector2 a = (Vector2)theFrom;
            value = a + ((Vector2)theTo - a) * e;
        }
        else if (theFrom is Color)
        {
            Color a = (Color)theFrom;
            Color b = (Color)theTo;
            value = new Color(a.r + (b.r - a.r) * e, a.g + (b.g - a.g) * e, a.b + (b.b - a.b) * e, a.a + (b.a - a.a) * e);
        }
        else
        {
            float a = (float)theFrom;
            value = a + ((float)theTo - a) * e;
        }

        if (theKind == "scale")
        {
            transform.localScale = (Vector3)value;
        }
        else if (theKind == "move" && IsLocal)
        {
            transform.localPosition = (Vector3)value;
        }
        else if (theKind == "move")
        {
            transform.position = (Vector3)value;
        }
        Call("onupdate", theKind == "value" ? value : theArgs["onupdateparams"]);
    }

    private void Call(string callback, object param)
    {
        if (!theArgs.Contains(callback))
        {
            return;
        }
        GameObject target = theArgs[callback + "target"] as GameObject ?? gameObject;
        string method = theArgs[callback].ToString();
        if (param != null)
        {
            target.SendMessage(method, param, SendMessageOptions.DontRequireReceiver);
        }
        else
        {
            target.SendMessage(method, SendMessageOptions.DontRequireReceiver);
        }
    }
}
