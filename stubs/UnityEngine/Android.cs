// Stand-in for Unity's AndroidJavaObject/AndroidJavaClass, backed by a small stand-in of the game's vibration plugin (engine not available here).
using System;
using System.Collections.Generic;

namespace UnityEngine;

public class AndroidJavaObject : IDisposable
{
    public class VibrationCall
    {
        public float time;
        public string method;
        public object[] args;
    }

    // Every vibration the plugin was asked for, in order.
    public static readonly List<VibrationCall> Vibrations = new List<VibrationCall>();

    readonly string theClassName;
    AndroidJavaObject theContext;

    public AndroidJavaObject(string className, params object[] args) { theClassName = className; }

    bool IsVibrationPlugin => theClassName.EndsWith(".vibration.Vibration");

    public void Call(string methodName, params object[] args) { Invoke(methodName, args); }
    public T Call<T>(string methodName, params object[] args) { return Invoke(methodName, args) is T t ? t : default(T); }
    public T CallStatic<T>(string methodName, params object[] args) { return Invoke(methodName, args) is T t ? t : default(T); }
    public void CallStatic(string methodName, params object[] args) { Invoke(methodName, args); }
    /// <summary>
    /// Every field gives its default here, unlike Unity, which reads the Java field.
    /// </summary>
    public T Get<T>(string fieldName) { return default(T); }
    public T GetStatic<T>(string fieldName)
    {
        if (theClassName == "com.unity3d.player.UnityPlayer" && fieldName == "currentActivity" && typeof(T) == typeof(AndroidJavaObject))
            return (T)(object)new AndroidJavaObject("android.app.Activity");
        Debug.LogWarning("AndroidJavaObject: no static field " + theClassName + "." + fieldName);
        return default(T);
    }

    object Invoke(string method, object[] args)
    {
        if (IsVibrationPlugin)
        {
            switch (method)
            {
                case "setContext":
                    theContext = args.Length > 0 ? args[0] as AndroidJavaObject : null;
                    return null;
                case "isSupported":
                    return theContext != null;
                case "vibrate":
                case "cancel":
                    Vibrations.Add(new VibrationCall { time = Time.unscaledTime, method = method, args = args });
                    return null;
            }
        }
        // An unknown method only logs and returns null here, where Unity throws an
        // AndroidJavaException.
        Debug.LogWarning("AndroidJavaObject: no method " + theClassName + "." + method);
        return null;
    }

    /// <summary>
    /// Nothing is released here; in Unity, Dispose frees the Java reference.
    /// </summary>
    public void Dispose() { }
}

public class AndroidJavaClass : AndroidJavaObject
{
    public AndroidJavaClass(string className) : base(className) { }
}
