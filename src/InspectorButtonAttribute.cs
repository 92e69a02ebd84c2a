/*
 * Field attribute carrying a method name and a button width for the inspector. Each instance
 * copies kDefaultButtonWidth when it is created, so later changes to that static value affect only
 * attributes created afterwards.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;
 
[AttributeUsage(AttributeTargets.Field)]
public class InspectorButtonAttribute : PropertyAttribute
{
    public static float kDefaultButtonWidth = 120;
 
    public readonly string MethodName;
 
    private float _buttonWidth = kDefaultButtonWidth;
 
    public InspectorButtonAttribute(string MethodName)
    {
        this.MethodName = MethodName;
    }
 
    public float ButtonWidth
    {
        get { return _buttonWidth; }
        set { _buttonWidth = value; }
    }
}
