/*
 * Hosts a DataGrid filled by a MaterialComparatorModel, optionally inside a window of its own.
 * Clicking or selecting in the grid leads to a DataGridRow, and every row is then compared against
 * that row. Cells whose values equal the chosen row's values are selected, and each row's match
 * count is written to its "Analogies" entry. m_window tracks the single open window: ShowWindow
 * reuses it, and the Closed handler detaches this control and clears the reference so a later call
 * builds a new window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using LORVIVIO.Base.Collections;
using System.IO;

namespace LORVIVIO.MaxUtils
{
    /// <summary>
    /// Interaction logic for MaterialComparatorView.xaml
    /// </summary>
    public partial class MaterialComparatorView : UserControl
    {
        #region properties
        public MaterialComparatorModel Model
        {
            get { return m_model;}
        }
        #endregion
        #region member Data
        private MaterialComparatorModel m_model;
        private Window m_window = null;
        #endregion
        #region Constructor(s)
        public MaterialComparatorView()
        {
            InitializeComponent();
            HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
            VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
            // The model adds its columns straight to this grid, so the grid must already exist
            // from InitializeComponent.
            m_model = new MaterialComparatorModel(ref MtlComparatorGrid);
            MtlComparatorGrid.DataContext = m_model;
            MtlComparatorGrid.SelectionUnit = DataGridSelectionUnit.CellOrRowHeader;

            // The handler runs on MouseUp despite its name, so the comparison happens when the
            // button is released.
            MtlComparatorGrid.MouseUp += new MouseButtonEventHandler(MtlComparatorGrid_MouseDown);
        }
        #endregion
        
        /// <summary>
        /// Create a Window for the View to live inside.
        /// </summary>
        /// <returns></returns>
        public Window CreateWindow()
        {
            m_window = new Window();
            m_window.Title = "Material Comparator";
            // The icon is set only when the expanded path points to an existing file; otherwise
            // the window keeps its default icon.
            string iconpath = Environment.ExpandEnvironmentVariables("%RS_TOOLSROOT%/dcc/current/max2012/ui/usericons/WW_banner_rsLogo.png");
            if(File.Exists(iconpath))
            {
                Uri myIconURI = new Uri(Environment.ExpandEnvironmentVariables(iconpath));
                m_window.Icon = BitmapFrame.Create(myIconURI); 
            }

            // Owner is set only when a WPF Application exists and its main window is not this
            // window itself.
            if (null != Application.Current && m_window != Application.Current.MainWindow)
            {
                m_window.Owner = Application.Current.MainWindow;
            }

            m_window.Closed += new EventHandler(MyWindow_Closed);

            m_window.Content = this;
            return m_window;
        }//createwindow

        public void ShowWindow()
        {
            if (null != m_window)
            {
                // BringToFront assumes m_window is not null, which this check guarantees here.
                BringToFront();
                return;
            }

            CreateWindow().Show();
        }//showwindow

        /// <summary>
        /// Bring this window to the front.
        /// </summary>
        public void BringToFront()
        {
            m_window.Activate();
        }

        /// <summary>
        /// A Callback given to the newly created window so it an be notified when it is closed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void MyWindow_Closed(object sender, EventArgs e)
        {
            (sender as Window).Content = null;//This is the WPF "Detach" from a parent.
            // Detaching Content lets this control be placed in a new window, because a WPF element
            // can have only one visual parent.
            m_window = null; //Clear our reference to it since it doesnt exist anymore.
        }

        /// <summary>
        /// Walks every grid item and counts, for each row, the columns other than "Title" and
        /// "Analogies" whose value equals the chosen row's value. The chosen row itself gets the
        /// highest such count plus one.
        /// </summary>
        void CompareAllWithRow(Record selectedViewRow)
        {
            int maxAnalogies = 0;
            #region Setup
            List<DataGridColumn> columnsList = new List<DataGridColumn>(MtlComparatorGrid.Columns);
            columnsList.FindIndex(col => (col.Header as string) == "Analogies");

            #endregion
            for (int i = 0; i < MtlComparatorGrid.Items.Count; i++)
            {
                int OtherRowanalogiesCntr = 0;
                Object current = MtlComparatorGrid.Items[i];
                Record record = current as Record;
                
                {
                    IEnumerator<string> k = selectedViewRow.Properties.Keys.GetEnumerator();
                    int x = 1;
                    // Columns named "Title" and "Analogies" are skipped and are not counted in x;
                    // a matching cell is taken in the column being compared.
                    foreach (DataGridColumn col in MtlComparatorGrid.Columns)
                    {
                        string colName = col.Header as string;

                        if (record == selectedViewRow)
                        {
                            DataGridCellInfo cInfo = new DataGridCellInfo(current, MtlComparatorGrid.Columns[x]);
                            if (!MtlComparatorGrid.SelectedCells.Contains(cInfo))
                            {
                                MtlComparatorGrid.SelectedCells.Add(cInfo);
                            }
                        }
                        else if (colName == "Title" || colName == "Analogies") //we don't need to compare these.
                        {
                            continue;
                        }
                        else
                        {
                            object selViewVal = null;
                            object OtherRowval = null;
                            // A key missing from either row counts as no match, and no cell is
                            // selected for it.
                            if (selectedViewRow.Properties.TryGetValue(colName, out selViewVal) && record.Properties.TryGetValue(colName, out OtherRowval))
                            {
                                // A null value in the chosen row never matches. Equals uses the
                                // value's own type, so an int 5 matches 5 but not the string "5".
                                if (selViewVal != null)
                                {
                                    DataGridCellInfo cInfo = new DataGridCellInfo(current, col);
                                    if (selViewVal.Equals(OtherRowval))
                                    {
                                        if (!MtlComparatorGrid.SelectedCells.Contains(cInfo))
                                        {
                                            MtlComparatorGrid.SelectedCells.Add(cInfo);
                                        }
                                        ++OtherRowanalogiesCntr;
                                    }
                                }
                            }
                            ++x;
                        }
                    }
                    // Example with the sample rows: choosing "one" (diffuse "a texture", fresnel
                    // 5) gives "two" a count of 1 for fresnel and "three" a count of 1 for
                    // diffuse.
                    record.Properties["Analogies"] = OtherRowanalogiesCntr;
                    if (OtherRowanalogiesCntr > maxAnalogies)
                    {
                        maxAnalogies = OtherRowanalogiesCntr;
                    }
                }
            }
            // In that example the highest count is 1, so "one" shows 2. This also overwrites the
            // value the loop stored for the chosen row.
            selectedViewRow.Set("Analogies", maxAnalogies + 1);
        }//CompareAllWithRow

        /// <summary>
        /// Climbs visual parents from the clicked element. When the climb ends, dep is either null
        /// (nothing found) or the enclosing DataGridRow, whose item then drives the comparison.
        /// </summary>
        void SearchVisualTree(DependencyObject dep)
        {
            // Search for a DataGridRow
            while ((dep != null) && !(dep is DataGridRow))
            {
                dep = VisualTreeHelper.GetParent(dep);
            }

            if (dep == null)
            {
                return;
            }

            if (dep is DataGridRow)
            {
                DataGridRow row = dep as DataGridRow;
                row.IsSelected = true;
                // row.Item is passed as a Record. Any other item type arrives as null.
                CompareAllWithRow(row.Item as Record);
            }

            if (dep is DataGridCell)
            {
                while ((dep != null) && !(dep is DataGridRow))
                {
                    dep = VisualTreeHelper.GetParent(dep);
                }

                DataGridRow row = dep as DataGridRow;
                if (row != null)
                {
                    row.IsSelected = true;
                    CompareAllWithRow(row.Item as Record);
                }
            }
            return;
        }//SearchVisualTree

        void DatGridRowHeader_Click(Object sender, RoutedEventArgs e)
        {
            // OriginalSource is the innermost element under the click, which is why the
            // visual-tree climb is needed.
            DependencyObject src = (DependencyObject)e.OriginalSource;
            SearchVisualTree(src);
        }
        //On clicking anywhere in the grid, we will attempt to
        //bubble up until we find the gridrow - and call CompareAllWithRow
        void MtlComparatorGrid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            DependencyObject src = (DependencyObject)e.OriginalSource;

            SearchVisualTree(src);
        }

        void MtlComparatorGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            DataGrid dg = (DataGrid)(sender);
            if(dg.SelectedCells.Count > 0)
            {
                // The row of the first selected cell becomes the row compared against all others.
                Record selectedViewRow = dg.SelectedCells[0].Item as Record;
                CompareAllWithRow(selectedViewRow);
            }
            /*Remove the highlight due to cell selection being set */
            if (dg.Items.Count > 0)
            {
                Object original = dg.Items[0];
                dg.SelectedItem = original;
            }
        }

    }
}
