#region Imports
using System;
#endregion Imports

namespace LORVIVIO.Base.Metadata.Attributes
{
    /// <summary>
    /// Attribute that enables hints at a property to say whether its a pointer-pointer
    /// For instance string* or MyStruct*
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class PointerPropertyAttribute : Attribute
    {
        /// <summary>
        /// The parameter is ignored; the attribute carries no data and only its presence on a
        /// property matters.
        /// </summary>
        public PointerPropertyAttribute(bool dummy = false)
        {
        }
    }
}
