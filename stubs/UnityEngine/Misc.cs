// Stand-in for Unity's Debug, Application, LayerMask, Gizmos, ScriptableObject and script attributes (engine not available here).
using System;

namespace UnityEngine;

public static class Debug
{
    public static void Log(object message) { Write("", message); }
    /// <summary>
    /// Prints to standard error with a kind prefix and ignores the context object; Unity writes to
    /// its console and log and highlights that object when the entry is selected.
    /// </summary>
    public static void Log(object message, Object context) { Write("", message); }
    public static void LogWarning(object message) { Write("Warning: ", message); }
    public static void LogWarning(object message, Object context) { Write("Warning: ", message); }
    public static void LogError(object message) { Write("Error: ", message); }
    public static void LogError(object message, Object context) { Write("Error: ", message); }
    public static void LogException(Exception exception) { Write("Exception: ", exception); }
    public static void LogFormat(string format, params object[] args) { Write("", string.Format(format, args)); }
    static void Write(string kind, object message) { Console.Error.WriteLine(kind + (message ?? "Null")); }
}

public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16 }

public enum SystemLanguage
{
    Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese,
    Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian,
    Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish,
    Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown
}

public static class Application
{
    // the last address given to OpenURL
    public static string lastOpenedURL;
    /// <summary>
    /// These are fixed values here, whereas Unity reports the actual platform, the project's
    /// identifier and version, and whether it runs in the editor.
    /// </summary>
    public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
    public static string identifier => "com.standin.puzzle";
    public static string version => "1.0";
    public static bool isEditor => false;
    public static bool isPlaying => true;
    /// <summary>
    /// Settable here, whereas in Unity it is read-only and gives the device's language.
    /// </summary>
    public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
    public static void OpenURL(string url) { lastOpenedURL = url; Debug.Log("OpenURL: " + url); }
}

public struct LayerMask
{
    /// <summary>
    /// Only built-in layer names are known, so a project's own layers give -1 here.
    /// </summary>
    static readonly string[] theNames = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };
    public int value;
    public static implicit operator int(LayerMask m) { return m.value; }
    public static implicit operator LayerMask(int v) { return new LayerMask { value = v }; }
    public static int NameToLayer(string layerName) { return Array.IndexOf(theNames, layerName); }
}

public static class Gizmos
{
    public static Color color { get; set; }
    public static void DrawSphere(Vector3 center, float radius) { }
    public static void DrawCube(Vector3 center, Vector3 size) { }
}

public class ScriptableObject : Object
{
    public static ScriptableObject CreateInstance(Type type) { ScriptableObject o = (ScriptableObject)Activator.CreateInstance(type, true); o.name = type.Name; return o; }
    public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
}

// --- attributes the scripts carry (no effect here)
[AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
public abstract class PropertyAttribute : Attribute { }
public class TooltipAttribute : PropertyAttribute { public TooltipAttribute(string tooltip) { } }
public class RangeAttribute : PropertyAttribute { public RangeAttribute(float min, float max) { } }
public class HeaderAttribute : PropertyAttribute { public HeaderAttribute(string header) { } }
public class SpaceAttribute : PropertyAttribute { public SpaceAttribute() { } public SpaceAttribute(float height) { } }
public class TextAreaAttribute : PropertyAttribute { public TextAreaAttribute() { } public TextAreaAttribute(int minLines, int maxLines) { } }
[AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
[AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
[AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
[AttributeUsage(AttributeTargets.Class)] public sealed class DisallowMultipleComponent : Attribute { }
[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)] public sealed class ContextMenu : Attribute { public ContextMenu(string itemName) { } }

[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public sealed class RequireComponent : Attribute
{
    public Type m_Type0, m_Type1, m_Type2;
    public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    public RequireComponent(Type requiredComponent, Type requiredComponent2) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; }
    public RequireComponent(Type requiredComponent, Type requiredComponent2, Type requiredComponent3) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; m_Type2 = requiredComponent3; }
}
