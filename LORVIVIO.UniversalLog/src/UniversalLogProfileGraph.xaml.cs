/*
 * Profile panel that creates its own profile graph view model as DataContext and switches between
 * bar and pie chart views from a combo box. Each selection change passes the new index to the view
 * model. Once the control is loaded, it also sets which chart element is visible.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace LORVIVIO.UniversalLog
{
    using UniversalLogViewModel = LORVIVIO.UniversalLog.UniversalLogViewModel;

    /// <summary>
    /// Profile graph panel showing log timing data as a bar or pie chart.
    /// </summary>
    public partial class UniversalLogProfileGraph : UserControl
    {
        private LORVIVIO.UniversalLog.ViewModel.UniversalLogProfileGraphViewModel profileViewModel = null;

        #region Constructor(s)
        public UniversalLogProfileGraph()
        {
            this.profileViewModel = new LORVIVIO.UniversalLog.ViewModel.UniversalLogProfileGraphViewModel();
            // Assigned before InitializeComponent, so bindings created from the XAML see this view
            // model from the start.
            this.DataContext = this.profileViewModel;

            InitializeComponent();
        }
        #endregion // Constructor(s)

        #region Graph Setup

        private void ViewSelection_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox selection = (ComboBox)sender;

            // The view model gets the index even before load, including -1 if the selection is
            // cleared.
            this.profileViewModel.SetDataView(selection.SelectedIndex);

            // Visibility is changed only after the control has loaded.
            if (this.IsLoaded)
            {
                // Indexes 0 and 1 both show the bar chart, 2 shows the pie chart, and any other
                // index leaves visibility as it was.
                if (selection.SelectedIndex == 0)
                {
                    this.barchart.Visibility = Visibility.Visible;
                    this.piechart.Visibility = Visibility.Hidden;
                }
                else if (selection.SelectedIndex == 1)
                {
                    this.barchart.Visibility = Visibility.Visible;
                    this.piechart.Visibility = Visibility.Hidden;
                }
                else if (selection.SelectedIndex == 2)
                {
                    this.barchart.Visibility = Visibility.Hidden;
                    this.piechart.Visibility = Visibility.Visible;
                }
            }
        }
        #endregion
    }

} // LORVIVIO.UniversalLog namespace
