using System;
using System.ComponentModel;
using LORVIVIO.Model.Common;
using LORVIVIO.Model.Common.Map;

namespace LORVIVIO.Model.Map3
{
    /// <summary>
    /// Base class for the nodes of a map hierarchy: areas and sections.
    /// </summary>
    public abstract class MapNode : AssetBase, IMapNode
    {
        #region Properties
        /// <summary>
        /// The area holding this node, or null when it sits at the top of the hierarchy.
        /// </summary>
        [Browsable(false)]
        public IMapArea ParentArea { get; private set; }

        /// <summary>
        /// The hierarchy this node belongs to.
        /// </summary>
        [Browsable(false)]
        public IMapHierarchy MapHierarchy { get; private set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Constructor for a node at the top of the hierarchy.
        /// </summary>
        protected MapNode(String name, IMapHierarchy hierarchy)
            : base(name)
        {
            this.MapHierarchy = hierarchy;
        }

        /// <summary>
        /// Constructor for a node inside an area; the node belongs to the area's hierarchy.
        /// </summary>
        protected MapNode(String name, IMapArea parent)
            : base(name)
        {
            this.ParentArea = parent;
            this.MapHierarchy = parent.MapHierarchy;
        }
        #endregion // Constructor(s)
    } // MapNode
} // LORVIVIO.Model.Map3 namespace
