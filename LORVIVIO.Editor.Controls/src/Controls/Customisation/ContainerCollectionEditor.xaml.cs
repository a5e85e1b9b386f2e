/*
 * Hosts the container collection editor. When a bound tree view receives a new root items source,
 * it selects that view's first item, so an item is selected again after the root items change.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace LORVIVIO.Editor.Controls.Customisation
{
    /// <summary>
    /// Interaction logic for ContainerCollectionEditor.xaml
    /// </summary>
    internal partial class ContainerCollectionEditor : UserControl
    {
        #region Constructor
        /// <summary>
        /// Initialiases a new instance of the <see cref="ContainerCollectionEditor"/> class.
        /// </summary>
        public ContainerCollectionEditor()
        {
            InitializeComponent();
        }
        #endregion

        #region Event Handlers
        private void TreeViewTargetUpdated(object sender, DataTransferEventArgs e)
        {
            // This handler runs for every binding transfer to a target. Only a change to the tree
            // view's root items source triggers selecting the first item; other properties are
            // ignored.
            if (e.Property != RsVirtualisedTreeView.RootItemsSourceProperty)
            {
                return;
            }

            RsVirtualisedTreeView view = sender as RsVirtualisedTreeView;
            if (view == null)
            {
                return;
            }
            view.SelectFirstItem();
        }
        #endregion
    } // LORVIVIO.Editor.Controls.Customisation.ContainerCollectionEditor {Class}
} // LORVIVIO.Editor.Controls.Customisation {Namespace}
