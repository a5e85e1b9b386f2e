using System;

namespace LORVIVIO.Base.Attributes
{

    /// <summary>
    /// Marks an enum for export to TypeScript; applies only to enums, once each.
    /// </summary>
    [AttributeUsage(AttributeTargets.Enum)]
    public class TypeScriptEnumAttribute : Attribute
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public TypeScriptEnumAttribute()
            : base()
        {
        }
    }

} // LORVIVIO.Base.Attributes namespace
