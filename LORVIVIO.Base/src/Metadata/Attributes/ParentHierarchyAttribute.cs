#region Imports
using System;
using System.Collections.Generic;
#endregion // Imports

namespace LORVIVIO.Base.Metadata.Attributes
{
    /// <summary>
    /// Parent hierarchy for a model object
    /// </summary>
    [AttributeUsage(
        AttributeTargets.Class | 
        AttributeTargets.Struct,
        AllowMultiple = false)]
    public class ParentHierarchyAttribute : Attribute 
    {
        #region Constructor(s)
        /// <summary>
        /// Constructor; stores the specified parent hierarchy
        /// </summary>
        public ParentHierarchyAttribute(params Type[] parentHierarchy)
        {
            // The params array is stored as given, in the order given; with no arguments it is an
            // empty sequence, not null.
            ParentHierarchy = parentHierarchy;
        }
        #endregion // Constructor(s)

        #region Properties
        /// <summary>
        /// Specified parent hierarchy
        /// </summary>
        public IEnumerable<Type> ParentHierarchy { get; private set; }
        #endregion // Properties
    }
}
