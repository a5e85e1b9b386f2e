/*
 * Declares a marker attribute with no data, so its presence on a type is all it conveys.
 */
using System;

namespace LORVIVIO.Base.Attributes
{

    /// <summary>
    /// Only classes and interfaces may carry it, and by default only once per type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface)]
    public class TypeScriptMutableAttribute : Attribute
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public TypeScriptMutableAttribute()
            : base()
        {
        }
    }

} // LORVIVIO.Base.Attributes namespace
