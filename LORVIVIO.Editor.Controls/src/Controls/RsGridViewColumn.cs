using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;

namespace LORVIVIO.Editor.Controls
{
    /// <summary>
    /// A grid view column that carries its own sort state and a Visibility that an owning
    /// RsGridView turns into membership of its Columns collection. Visibility binds two-way by
    /// default, so a binding writes changes back to its source.
    /// </summary>
    public class RsGridViewColumn : GridViewColumn
    {
        #region Fields
        /// <summary>
        /// The dependency property backing the <see cref="SortDirection"/> property.
        /// </summary>
        public static readonly DependencyProperty SortDirectionProperty =
            DependencyProperty.Register("SortDirection", typeof(ListSortDirection?), typeof(RsGridViewColumn),
            new FrameworkPropertyMetadata(null));

        /// <summary>
        /// The dependency property backing the <see cref="SortMemberPath"/> property.
        /// </summary>
        public static readonly DependencyProperty SortMemberPathProperty =
            DependencyProperty.Register("SortMemberPath", typeof(string), typeof(RsGridViewColumn),
            new FrameworkPropertyMetadata(String.Empty));

        /// <summary>
        /// The dependency property backing the <see cref="Visibility"/> property.
        /// </summary>
        public static readonly DependencyProperty VisibilityProperty =
            DependencyProperty.Register("Visibility", typeof(Visibility), typeof(RsGridViewColumn),
            new FrameworkPropertyMetadata(
                Visibility.Visible, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                new PropertyChangedCallback(OnVisibilityPropertyChanged)));
        /// <summary>
        /// Set by RsGridView when the column is added to AllColumns and cleared when it is removed.
        /// Null while the column belongs to no grid.
        /// </summary>
        private RsGridView _owner;
        #endregion
        #region Properties
        public RsGridView Owner
        {
            get { return _owner; }
            set { _owner = value; }
        }
        /// <summary>
        /// Gets or sets the direction to sort these column in. This is a dependency
        /// property.
        /// </summary>
        /// <value>
        /// Null if this column isn't sorted; otherwise the direction by which this column is
        /// sorted by.
        /// </value>
        public ListSortDirection? SortDirection
        {
            get { return (ListSortDirection?)GetValue(SortDirectionProperty); }
            set { SetValue(SortDirectionProperty, value); }
        }

        /// <summary>
        /// Gets or sets the path of the property that this column uses to sort. This is a dependency
        /// property.
        /// </summary>
        public string SortMemberPath
        {
            get { return (string)GetValue(SortMemberPathProperty); }
            set { SetValue(SortMemberPathProperty, value); }
        }

        /// <summary>
        /// Gets or sets the visibility of this column within the associated RsGridView control. This
        /// is a dependency property.
        /// </summary>
        public Visibility Visibility
        {
            get { return (Visibility)GetValue(VisibilityProperty); }
            set { SetValue(VisibilityProperty, value); }
        }
        #endregion

        #region Dependency Property Callbacks
        /// <summary>
        /// Dependency property changed callback for the <see cref="Visibility"/> property.
        /// Updates the state of this column in its containing gridview.
        /// </summary>
        private static void OnVisibilityPropertyChanged(Object s, DependencyPropertyChangedEventArgs e)
        {
            // The callback is registered only for RsGridViewColumn, so this cast fails only for an
            // unexpected sender, and then nothing happens.
            RsGridViewColumn col = s as RsGridViewColumn;
            if (col == null)
            {
                return;
            }

            // A column with no owner only stores the new visibility. It is applied when the column
            // is later added to AllColumns.
            if (col.Owner != null)
            {
                col.Owner.UpdateColumnVisibility(col);
            }
        }
        #endregion
    } // LORVIVIO.Editor.Controls.RsGridViewColumn {Class}
} // LORVIVIO.Editor.Controls {Namespace}
