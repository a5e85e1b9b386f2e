/*
 * A log grid view that follows whichever LogViewModel becomes its DataContext. It keeps the newest
 * row in view while AutoScroll is on, shows a loading indicator when no such view model is
 * present, and binds the Context and Time column visibility to view-model flags. A scroll handler
 * turns AutoScroll on when the user reaches the bottom and off when they scroll away from it
 * without new rows arriving. The error and filter buttons let the view model change the selection,
 * then center that row and hand focus back to the grid.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using LORVIVIO.Base.Extensions;
using LORVIVIO.TechArt.UI.Extensions;
using LORVIVIO.TechArt.UI.ViewModels;

namespace LORVIVIO.TechArt.UI.Views
{
    public partial class LogView : INotifyPropertyChanged
    {
        #region Fields

        public event PropertyChangedEventHandler PropertyChanged;

        private Visibility _showLoading;
        #endregion

        #region Properties
        /// <summary>
        /// Raises PropertyChanged on every set, even when the value is unchanged; it is Hidden
        /// while a LogViewModel is present and Visible otherwise.
        /// </summary>
        public Visibility ShowLoading
        {
            get
            {
                return _showLoading;
            }
            private set
            {
                _showLoading = value;
                OnPropertyChanged();
            }
        }

        private LogViewModel LogViewModel { get; set; }
        /// <summary>
        /// Found on the first scroll event that has a LogViewModel and then reused.
        /// </summary>
        private ScrollViewer ScrollViewer { get; set; }
        #endregion

        #region Constructors
        public LogView()
        {
            InitializeComponent();

            // The Refreshed handler reads the LogViewModel property each time it runs, so it
            // checks the current view model's AutoScroll rather than a captured one.
            DataContextChanged += (sender, args) =>
            {
                LogViewModel = DataContext as LogViewModel;
                if (LogViewModel != null)
                {
                    LogViewModel.Refreshed += (o, lastLogMessageViewModel) =>
                    {
                        if (LogViewModel != null
                            && LogViewModel.AutoScroll
                            && lastLogMessageViewModel != null)
                        {
                            LogViewDataGrid.ScrollIntoView(lastLogMessageViewModel);
                        }
                    };
                    ShowLoading = Visibility.Hidden;
                }
                else
                {
                    ShowLoading = Visibility.Visible;
                }

                // Bind the DataGrids columns visibility bool to the settings
                // this is done here because, the wpf column visibility binding
                // is up weird.
                foreach (var dataGridColumn in LogViewDataGrid.Columns)
                {
                    // Columns without a string header, and headers other than "Context" and
                    // "Time", keep their XAML visibility.
                    var header = dataGridColumn.Header as string;
                    if (header == null)
                        continue;

                    string propertyName;
                    switch(header)
                    {
                    case "Context":
                        propertyName = "ShowContext";
                        break;
                    case "Time":
                        propertyName = "ShowTimestamp";
                        break;
                    default:
                        continue;
                    }

                    // The Path set in the initializer replaces the "Visibility" path given to the
                    // constructor, so the binding reads ShowContext or ShowTimestamp. The
                    // converter maps true to Visible and false to Collapsed, and because the
                    // binding is TwoWay, a changed column visibility is written back to the flag.
                    var binding = new Binding("Visibility")
                    {
                        Source = LogViewModel,
                        Path = new PropertyPath(propertyName),
                        Mode = BindingMode.TwoWay,
                        UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                        Converter = new BooleanToVisibilityConverter()
                    };
                    BindingOperations.SetBinding(dataGridColumn, DataGridColumn.VisibilityProperty, binding);
                }
            };
        }
        #endregion

        #region Methods
        /// <summary>
        /// CallerMemberName fills in the calling property's name, e.g. "ShowLoading".
        /// </summary>
        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        #region Event Handlers

        private void ButtonFilterOnClick(object sender, RoutedEventArgs e)
        {
            LogViewDataGrid.ScrollIntoViewCenter(LogViewDataGrid.SelectedItem);
            // Focus is queued on the dispatcher, so it runs after this click handler returns.
            Dispatcher.BeginInvoke(new Action(() => LogViewDataGrid.Focus()));
        }

        private void ButtonNextErrorOnClick(object sender, RoutedEventArgs e)
        {
            // With no view model, the selection is unchanged and the current row is only
            // re-centered.
            LogViewModel?.SelectNextError();
            LogViewDataGrid.ScrollIntoViewCenter(LogViewDataGrid.SelectedItem);
            Dispatcher.BeginInvoke(new Action(() => LogViewDataGrid.Focus()));
        }

        private void ButtonPreviousErrorOnClick(object sender, RoutedEventArgs e)
        {
            LogViewModel?.SelectPreviousError();
            LogViewDataGrid.ScrollIntoViewCenter(LogViewDataGrid.SelectedItem);
            Dispatcher.BeginInvoke(new Action(() => LogViewDataGrid.Focus()));
        }

        private void CopySelectedOnClick(object sender, RoutedEventArgs e)
        {
            var logMessages = LogViewDataGrid.SelectedItems.OfType<LogMessageViewModel>().ToArray();
            if (logMessages.None())
                return;

            // Rows are joined with "\n", one ToString per selected LogMessageViewModel.
            Clipboard.SetText(String.Join("\n", logMessages.Select(x => x.ToString())));
        }

        /// <summary>
        /// Checks in order: being within 5 px of the bottom turns AutoScroll on. Otherwise, when
        /// the viewport minus the change is at least 1 and the extent did not change (no row added
        /// or view cleared), AutoScroll turns off unless the ScrollViewer itself is within 1 px of
        /// its scrollable end.
        /// </summary>
        private void ScrollViewerOnScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (LogViewModel == null)
                return;

            if (ScrollViewer == null)
            {
                ScrollViewer = (sender as DependencyObject).GetFirstOrDefaultChildOfType<ScrollViewer>();
                if (ScrollViewer == null)
                    return;
            }

            // Ignores events with almost no vertical movement, such as horizontal scrolls.
            if (System.Math.Abs(e.VerticalChange) < 0.1)
                return;

            // E.g. offset 996 + viewport 200 − extent 1200 = −4, whose absolute value is under 5,
            // so this counts as the bottom.
            if (System.Math.Abs(e.VerticalOffset + e.ViewportHeight - e.ExtentHeight) < 5)
            {
                // Scrolled to bottom. Turn autoscroll ON
                LogViewModel.AutoScroll = true;
            }
            else if (ScrollViewer.ViewportHeight - e.VerticalChange >= 1)
            {
                // viewport seems to vanish when scrolled beyond top

                if (System.Math.Abs(e.ExtentHeightChange) < 1)
                {
                    // not added new message or cleared the view.
                    // check whether this scrollview has scrolled to bottom.
                    if (System.Math.Abs(ScrollViewer.VerticalOffset - ScrollViewer.ScrollableHeight) < 1)
                    {
                        // Scrolled to bottom.
                        return;
                    }

                    // Not scrolled to bottom manually. Disable autoscroll.
                    LogViewModel.AutoScroll = false;
                }
            }
        }
        #endregion
    }
}
