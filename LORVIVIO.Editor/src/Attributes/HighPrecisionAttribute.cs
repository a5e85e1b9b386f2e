using System;

namespace LORVIVIO.Editor.Attributes
{
    /// <summary>
    /// Specifies that the float property generated from the par file should be rendered in high
    /// precision.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class HighPrecisionAttribute : Attribute
    {
    } // LORVIVIO.Editor.Attributes.HighPrecisionAttribute
} // LORVIVIO.Editor.Attributes
