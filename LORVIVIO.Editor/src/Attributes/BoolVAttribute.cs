using System;

namespace LORVIVIO.Editor.Attributes
{
    /// <summary>
    /// Specifies that the property is to be rendered as a bool value.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class BoolVAttribute : Attribute
    {
    } // LORVIVIO.Editor.Attributes.BoolVAttribute
} // LORVIVIO.Editor.Attributes
