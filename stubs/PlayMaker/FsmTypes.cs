// Stands in for PlayMaker's variable, event and attribute types used by the FSM actions.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace HutongGames.PlayMaker
{
    public class NamedVariable
    {
        public NamedVariable() { }
        public NamedVariable(string name) { Name = name; }
        public string Name { get; set; }
        public bool UseVariable { get; set; }
    }

    public class FsmFloat : NamedVariable
    {
        public float Value { get; set; }
        public static implicit operator FsmFloat(float value) { return new FsmFloat { Value = value }; }
    }

    public class FsmInt : NamedVariable
    {
        public int Value { get; set; }
        public static implicit operator FsmInt(int value) { return new FsmInt { Value = value }; }
    }

    public class FsmBool : NamedVariable
    {
        public bool Value { get; set; }
        public static implicit operator FsmBool(bool value) { return new FsmBool { Value = value }; }
    }

    public class FsmString : NamedVariable
    {
        public string Value { get; set; }
        public static implicit operator FsmString(string value) { return new FsmString { Value = value }; }
    }

    public class FsmGameObject : NamedVariable
    {
        public GameObject Value { get; set; }
        public static implicit operator FsmGameObject(GameObject value) { return new FsmGameObject { Value = value }; }
    }

    public class FsmVector3 : NamedVariable
    {
        public Vector3 Value { get; set; }
        public static implicit operator FsmVector3(Vector3 value) { return new FsmVector3 { Value = value }; }
    }

    public class FsmColor : NamedVariable
    {
        public Color Value { get; set; }
        public static implicit operator FsmColor(Color value) { return new FsmColor { Value = value }; }
    }

    public class FsmEnum : NamedVariable
    {
        public Enum Value { get; set; }
        public static implicit operator FsmEnum(Enum value) { return new FsmEnum { Value = value }; }
    }

    public class FsmObject : NamedVariable
    {
        public UnityEngine.Object Value { get; set; }
        public static implicit operator FsmObject(UnityEngine.Object value) { return new FsmObject { Value = value }; }
    }

    public enum OwnerDefaultOption { UseOwner, SpecifyGameObject }

    public class FsmOwnerDefault
    {
        public OwnerDefaultOption OwnerOption { get; set; }
        public FsmGameObject GameObject { get; set; } = new FsmGameObject();
    }

    public class FsmEvent
    {
        private static Dictionary<string, FsmEvent> theEvents = new Dictionary<string, FsmEvent>();

        public FsmEvent(string name) { Name = name; }
        public string Name { get; private set; }

        public static FsmEvent Finished { get { return GetFsmEvent("FINISHED"); } }

        public static FsmEvent GetFsmEvent(string eventName)
        {
            FsmEvent e;
            if (!theEvents.TryGetValue(eventName, out e))
            {
                e = new FsmEvent(eventName);
                theEvents[eventName] = e;
            }
            return e;
        }
    }

    public static class FsmTime
    {
        public static float RealtimeSinceStartup { get { return Time.realtimeSinceStartup; } }
    }

    /// <summary>
    /// Only six of PlayMaker's action categories; its ActionCategory enum has many more, so a
    /// category name not listed here will not compile against this stub.
    /// </summary>
    public enum ActionCategory { Animation, GameObject, Physics, StateMachine, UI, Vector3 }

    /// <summary>
    /// Three hints only; PlayMaker's UIHint has many more values, such as hints for tags, layers
    /// and scripts.
    /// </summary>
    public enum UIHint { None, TextArea, Variable }

    public class ActionCategoryAttribute : Attribute
    {
        public ActionCategoryAttribute(string category) { Category = category; }
        public ActionCategoryAttribute(ActionCategory category) { Category = category.ToString(); }
        public string Category { get; private set; }
    }

    public class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string text) { Text = text; }
        public string Text { get; private set; }
    }

    public class RequiredFieldAttribute : Attribute { }

    public class UIHintAttribute : Attribute
    {
        public UIHintAttribute(UIHint hint) { Hint = hint; }
        public UIHint Hint { get; private set; }
    }

    public class CheckForComponentAttribute : Attribute
    {
        /// <summary>
        /// Takes one component type; PlayMaker's attribute also takes two or three types, kept as
        /// Type1 and Type2, which this stub lacks.
        /// </summary>
        public CheckForComponentAttribute(Type type) { Type0 = type; }
        public Type Type0 { get; private set; }
    }

    public class ObjectTypeAttribute : Attribute
    {
        public ObjectTypeAttribute(Type objectType) { ObjectType = objectType; }
        public Type ObjectType { get; private set; }
    }

    public class TitleAttribute : Attribute
    {
        public TitleAttribute(string text) { Text = text; }
        public string Text { get; private set; }
    }

    public class ActionSectionAttribute : Attribute
    {
        public ActionSectionAttribute(string text) { Text = text; }
        public string Text { get; private set; }
    }
}
