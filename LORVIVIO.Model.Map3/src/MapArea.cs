using System;
using LORVIVIO.Base.Collections;
using LORVIVIO.Model.Common.Map;

namespace LORVIVIO.Model.Map3
{
    /// <summary>
    /// A map area: a node holding further areas and sections.
    /// </summary>
    public class MapArea : MapNode, IMapArea
    {
        #region Properties
        /// <summary>
        /// The areas and sections in this area.
        /// </summary>
        public ObservableCollection<IMapNode> ChildNodes { get; private set; }
        #endregion // Properties

        #region Constructor(s)
        public MapArea(String name, IMapHierarchy hierarchy)
            : base(name, hierarchy)
        {
            this.ChildNodes = new ObservableCollection<IMapNode>();
        }

        public MapArea(String name, IMapArea parent)
            : base(name, parent)
        {
            this.ChildNodes = new ObservableCollection<IMapNode>();
        }
        #endregion // Constructor(s)

        #region Object Overrides
        public override string ToString()
        {
            return String.Format("Map Area: {0}", this.Name);
        }
        #endregion // Object Overrides
    } // MapArea
} // LORVIVIO.Model.Map3 namespace
