using System;
using LORVIVIO.Model.Common.Map;

namespace LORVIVIO.Model.Common.Report
{
    /// <summary>
    /// A fault found in a lod hierarchy: the entity at fault, the section it lies in and what is wrong.
    /// </summary>
    public interface ILodHierarchyFailure
    {
        #region Properties
        /// <summary>
        /// Text telling what is wrong.
        /// </summary>
        String ErrorMessage { get; }

        /// <summary>
        /// Section that holds the entity (null when the entity lies outside a map section).
        /// </summary>
        IMapSection Section { get; }

        /// <summary>
        /// The entity at fault.
        /// </summary>
        IEntity Entity { get; }
        #endregion // Properties
    } // ILodHierarchyFailure
} // LORVIVIO.Model.Common.Report namespace
