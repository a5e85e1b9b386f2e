/*
 * Keeps two column lists for a GridView: AllColumns, which XAML content fills, holds every
 * RsGridViewColumn, while the inherited Columns holds only the columns currently shown. Changes to
 * AllColumns set or clear each column's Owner and keep Columns in step with it. A column's
 * Visibility change calls back through that Owner into UpdateColumnVisibility, so a column appears
 * in the view only while it is in AllColumns and Visible.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace LORVIVIO.Editor.Controls
{
    /// <summary>
    /// GridView control that is wrapping a Microsoft List controls column header with a more extendable
    /// column set.
    /// </summary>
    [ContentProperty("AllColumns")]
    public class RsGridView : GridView
    {
        #region Fields
        /// <summary>
        /// Full column set; it is created once and never replaced, so the single CollectionChanged
        /// subscription made in the constructor stays valid.
        /// </summary>
        private readonly ObservableCollection<RsGridViewColumn> _allColumns;
        #endregion

        #region Constructor
        public RsGridView()
        {
            _allColumns = new ObservableCollection<RsGridViewColumn>();
            _allColumns.CollectionChanged += new NotifyCollectionChangedEventHandler(AllColumns_CollectionChanged);
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the list of columns that is available for this gridview
        /// </summary>
        public ObservableCollection<RsGridViewColumn> AllColumns
        {
            get { return _allColumns; }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Shows or hides a column by adding it to or removing it from Columns. Add appends, so a
        /// column made visible again moves to the right end rather than back to its position in
        /// AllColumns.
        /// </summary>
        public void UpdateColumnVisibility(RsGridViewColumn column)
        {
            if (column.Visibility == Visibility.Visible)
            {
                this.Columns.Add(column);
            }
            else
            {
                this.Columns.Remove(column);
            }
        }
        #endregion

        #region Collection Changed Callbacks
        void AllColumns_CollectionChanged(Object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (RsGridViewColumn oldItem in e.OldItems)
                {
                    oldItem.Owner = null;
                    this.Columns.Remove(oldItem);
                }
            }

            // A Reset carries no OldItems, so the columns currently shown are detached here before
            // Columns is emptied.
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                foreach (GridViewColumn shownColumn in this.Columns)
                {
                    RsGridViewColumn rsColumn = shownColumn as RsGridViewColumn;
                    if (rsColumn != null)
                    {
                        rsColumn.Owner = null;
                    }
                }
                this.Columns.Clear();
            }

            if (e.NewItems != null)
            {
                foreach (RsGridViewColumn newItem in e.NewItems)
                {
                    // Owner lets the column's Visibility callback reach this view later. An item
                    // that is added already hidden stays out of Columns until it turns Visible.
                    newItem.Owner = this;
                    UpdateColumnVisibility(newItem);
                }
            }
        }
        #endregion // Collection Changed Callbacks

        #region Private Methods
        private int GetInsertIndex(RsGridViewColumn column)
        {
            return -1;
        }
        #endregion // Private Methods
    } // LORVIVIO.Editor.Controls.RsGridView {Class}
} // LORVIVIO.Editor.Controls {Namespace}
