using System.Windows;
using System.Windows.Controls;

namespace LORVIVIO.Editor.Controls
{
    /// <summary>
    /// The row container of a <see cref="RsVirtualisedTreeView"/>; its content is a
    /// <see cref="VirtualisedTreeNode"/>.
    /// </summary>
    public class RsVirtualisedTreeViewItem : ListBoxItem
    {
        #region Fields
        /// <summary>
        /// Identifies the <see cref="IsExpandable"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsExpandableProperty =
            DependencyProperty.Register(
                "IsExpandable",
                typeof(bool),
                typeof(RsVirtualisedTreeViewItem),
                new FrameworkPropertyMetadata(false));
        #endregion // Fields

        #region Constructors
        /// <summary>
        /// Initialises static members of the <see cref="RsVirtualisedTreeViewItem"/> class.
        /// </summary>
        static RsVirtualisedTreeViewItem()
        {
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(RsVirtualisedTreeViewItem),
                new FrameworkPropertyMetadata(typeof(RsVirtualisedTreeViewItem)));
        }
        #endregion // Constructors

        #region Properties
        /// <summary>
        /// Gets or sets a value indicating whether the row's node can have children.
        /// </summary>
        public bool IsExpandable
        {
            get { return (bool)this.GetValue(IsExpandableProperty); }
            set { this.SetValue(IsExpandableProperty, value); }
        }
        #endregion // Properties

        #region Methods
        /// <summary>
        /// Takes the expandable flag from the row's node.
        /// </summary>
        /// <param name="oldContent">
        /// The previous content.
        /// </param>
        /// <param name="newContent">
        /// The node of the row.
        /// </param>
        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);
            VirtualisedTreeNode node = newContent as VirtualisedTreeNode;
            this.IsExpandable = node != null && node.IsExpandable;
        }
        #endregion // Methods
    } // LORVIVIO.Editor.Controls.RsVirtualisedTreeViewItem {Class}
} // LORVIVIO.Editor.Controls {Namespace}
