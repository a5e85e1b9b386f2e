using System.Collections.Generic;
using LORVIVIO.Editor.UI.Data;

namespace LORVIVIO.Editor.UI.Docking.Layout
{
    /// <summary>
    /// Represents a layout item that specifies a window by its unique identifier.
    /// </summary>
    internal class LayoutBookmark :
        LayoutProxyItem,
        ILayoutGroupChild
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="LayoutBookmark"/> class.
        /// </summary>
        internal LayoutBookmark()
        {
        }
        #endregion Constructors

        #region Properties
        /// <summary>
        /// Gets or sets the priority of this child.
        /// </summary>
        public int Priority { get; set; }
        #endregion Properties

        #region Methods
        /// <summary>
        /// A bookmark must sit inside a tool window or document group. Anywhere else it is wrapped
        /// in a new tool window group so that it becomes valid.
        /// </summary>
        internal override LayoutItem Resolve(LayoutItemParent parent, HashSet<string> identifiers)
        {
            if (parent is LayoutToolWindowGroup || parent is LayoutDocumentGroup)
            {
                return this;
            }

            return LayoutToolWindowGroup.CreateAsParent(this);
        }
        #endregion
    }
}
