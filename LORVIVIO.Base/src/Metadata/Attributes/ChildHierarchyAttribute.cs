using System;
using System.Collections.Generic;


namespace LORVIVIO.Base.Metadata.Attributes
{
    /// <summary>
    /// Specifies the child type hierarchy of a class or struct.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    public class ChildHierarchyAttribute : Attribute
    {
        #region Properties
        /// <summary>
        /// 
        /// </summary>
        public IEnumerable<Type> ChildHierarchy
        {
            get;
            private set;
        }
        #endregion // Properties
                 
        #region Constructor(s)

        /// <summary>
        /// 
        /// </summary>
        /// <param name="childHierarchy"></param>
        public ChildHierarchyAttribute(params Type[] childHierarchy)
        {
            // A call without arguments gives an empty sequence, not null.
            this.ChildHierarchy = childHierarchy;
        }

        #endregion // Constructor(s)
    }
}
