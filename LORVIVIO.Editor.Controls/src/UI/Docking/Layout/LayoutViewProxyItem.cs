#pragma warning disable 0618 // Type or member is obsolete

using System;

namespace LORVIVIO.Editor.UI.Docking.Layout
{
    /// <summary>
    /// Represents a proxy item for a view model object whose view needs to be added to the layout
    /// tree.
    /// </summary>
    public abstract class LayoutViewProxyItem : LayoutProxyItem, ILayoutGroupChild
    {
        #region Constructors
        /// <summary>
        /// Initialises a new instance of the <see cref="LayoutViewProxyItem"/> class.
        /// </summary>
        protected LayoutViewProxyItem() { }
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets a value determining whether the tab item should be hidden.
        /// </summary>
        public bool HideTab { get; set; }

        /// <summary>
        /// Saved selection state of the tab that shows this view.
        /// </summary>
        public bool IsSelected { get; set; }
        #endregion
    } // LORVIVIO.Editor.UI.Docking.Layout.LayoutViewProxyItem {Class}
} // LORVIVIO.Editor.UI.Docking.Layout {Namespace}
