using System;
using System.ComponentModel;

namespace LORVIVIO.Base.Attributes
{

    /// <summary>
    /// Display name for an enum field or a property. It derives from
    /// <see cref="DisplayNameAttribute"/>, which cannot be placed on fields, so readers that ask
    /// for either type get the same name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class FieldDisplayNameAttribute : DisplayNameAttribute
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="displayName">Name shown to the user.</param>
        public FieldDisplayNameAttribute(String displayName)
            : base(displayName)
        {
        }
    }

} // LORVIVIO.Base.Attributes namespace
