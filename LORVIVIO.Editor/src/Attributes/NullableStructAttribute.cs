using System;

namespace LORVIVIO.Editor.Attributes
{
    /// <summary>
    /// Specifies whether a property (that has a struct type) should be nullable.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class NullableStructAttribute : Attribute
    {
    } // LORVIVIO.Editor.Attributes.NullableStructAttribute
} // LORVIVIO.Editor.Attributes
