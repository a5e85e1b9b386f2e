using System.Collections.Generic;
using LORVIVIO.Editor.UI.Controls;

namespace LORVIVIO.Editor.UI.Docking.Layout
{
    /// <summary>
    /// Base node of the layout tree. Parent is set only by the owning child collection. Length
    /// stays UnitFill until a measured length is copied in.
    /// </summary>
    public abstract class LayoutItem
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="LayoutItem"/> class.
        /// </summary>
        protected LayoutItem()
        {
            Length = SplitterStackPanelLength.UnitFill;
        }
        #endregion

        public SplitterStackPanelLength Length { get; set; }

        public LayoutItemParent Parent { get; internal set; }

        /// <param name="parent">
        /// The potential parent element of the current layout item.
        /// </param>
        /// <param name="identifiers">
        /// A hash set that stores the document and tool window ids that have
        /// been added to the view model already. If one of these ids has already
        /// been added we don't add the additional occurrence.
        /// </param>
        /// <returns>
        /// The view model item to use to represent the current layout item.
        /// </returns>
        internal abstract LayoutItem Resolve(LayoutItemParent parent, HashSet<string> identifiers);
    } // LORVIVIO.Editor.UI.Docking.Layout.LayoutItem {Class}
} // LORVIVIO.Editor.UI.Docking.Layout {Namespace}
