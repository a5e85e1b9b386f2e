using System.CodeDom;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using System.Windows;

namespace LORVIVIO.Editor.UI.Docking.Controls.Primitives
{
    /// <summary>
    /// Represents the arrow that can be used within the view group item drop targets.
    /// </summary>
    internal class RsViewGroupItemBookmark : FrameworkElement
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RsViewGroupItemBookmark"/> class.
        /// </summary>
        public RsViewGroupItemBookmark()
        {
            // The bookmark starts collapsed, so it takes no layout space and is never drawn unless
            // its visibility is changed elsewhere.
            Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Gets or sets the priority of this bookmark relative to the view the bookmark often
        /// points to.
        /// </summary>
        public int Priority { get; set; }

        /// <summary>
        /// Gets or sets the view object this bookmark is currently pointing to.
        /// </summary>
        public RsDockingView View { get; set; }
    }
}
