using System;
using UnityEngine;

/// <summary>
/// Enum Action Attribute
/// 
/// Attach this attribute to an int to have it shown as a dropdown of actions
/// </summary>
[AttributeUsage(AttributeTargets.Method)]
public class EnumActionAttribute : PropertyAttribute
{
    /// <summary>
    /// The enum whose values fill the dropdown. The chosen value reaches the method as its integer.
    /// </summary>
    public System.Type enumType;

    public EnumActionAttribute(System.Type enumType)
    {
        this.enumType = enumType;
    }
}
