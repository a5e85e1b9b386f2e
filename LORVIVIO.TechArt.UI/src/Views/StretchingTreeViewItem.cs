/*
 * A TreeViewItem that makes its header content fill the row width. It sets stretch alignment, and
 * once loaded it removes the middle column of its root Grid. It also generates its children as the
 * same type, so the behavior applies at every depth.
 */
using System.Windows;
using System.Windows.Controls;

namespace LORVIVIO.TechArt.UI.Views
{
    public class StretchingTreeViewItem : TreeViewItem
    {
        #region Constructor(s)

        public StretchingTreeViewItem()
        {
            this.HorizontalContentAlignment = HorizontalAlignment.Stretch;
            this.Loaded += StretchingTreeViewItem_Loaded;
        }
        #endregion // Constructor(s)

        #region Methods
        public void StretchItem()
        {
            if (this.VisualChildrenCount <= 0)
                return;

            // Only a first visual child that is a Grid with exactly three columns is changed.
            // Removing index 1 moves content placed in column 1 into what was the third column;
            // other layouts are left as they are.
            if (this.GetVisualChild(0) is Grid grid && grid.ColumnDefinitions.Count == 3)
                grid.ColumnDefinitions.RemoveAt(1);
        }

        /// <summary>
        /// Child containers are built as this type, and items that already are this type are used
        /// directly as their own containers.
        /// </summary>
        protected override DependencyObject GetContainerForItemOverride() => new StretchingTreeViewItem();
        protected override bool IsItemItsOwnContainerOverride(object item) => item is StretchingTreeViewItem;
        #endregion // Methods

        #region Event Handlers
        private void StretchingTreeViewItem_Loaded(object sender, RoutedEventArgs e)
        {
            // Repeats the stretch set in the constructor before the Loaded event, then adjusts the
            // grid.
            if (sender is StretchingTreeViewItem stretchingTreeViewItem)
                stretchingTreeViewItem.HorizontalContentAlignment = HorizontalAlignment.Stretch;

            StretchItem();
        }
        #endregion
    }
}
