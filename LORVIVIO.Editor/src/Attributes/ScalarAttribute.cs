using System;

namespace LORVIVIO.Editor.Attributes
{
    /// <summary>
    /// Specifies that the generated model float property should be rendered as a Scalar value.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ScalarAttribute : Attribute
    {
    } // LORVIVIO.Editor.Attributes.ScalarAttribute
} // LORVIVIO.Editor.Attributes
