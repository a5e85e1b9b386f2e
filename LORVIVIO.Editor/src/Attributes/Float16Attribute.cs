using System;

namespace LORVIVIO.Editor.Attributes
{
    /// <summary>
    /// Specifies that the Float type should only accept standard 32 bit floats rounded to the
    /// nearest 16 bit half float.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class Float16Attribute : Attribute
    {
    } // LORVIVIO.Editor.Attributes.Float16Attribute
} // LORVIVIO.Editor.Attributes
