using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using LORVIVIO.Base.ConfigParser;
using LORVIVIO.UniversalLog.Controls;
using LORVIVIO.UniversalLog.ViewModel;
using LORVIVIO.UniversalLog.Util;

namespace LORVIVIO.UniversalLog.DefaultViewer
{
    /// <summary>
    /// View model for the default viewer: loads the files, keeps every entry merged by time, and
    /// fills Components with the entries that pass the current filters.
    /// </summary>
    public class DefaultViewerViewModel : INotifyPropertyChanged
    {

        #region Commands and Command Related Object

        /// <summary>
        /// Command for refreshing the current Universal Log
        /// </summary>
        private SimpleCommand refreshCommand;

        /// <summary>
        /// Command for using the EmailLog tool to email the current Universal Log files
        /// </summary>
        private SimpleCommand emailCommand;

        /// <summary>
        /// Command for opening the profile graph
        /// </summary>
        private SimpleCommand showProfileCommand;

        /// <summary>
        /// Raises the find box
        /// </summary>
        private SimpleCommand findCommand;

        /// <summary>
        /// Copies the selected text to the users clipboard
        /// </summary>
        private SimpleCommand copyCommand;

        /// <summary>
        /// Sync lock, only one can access this class at a given time
        /// used whenever a command property is accessed.
        /// </summary>
        private static object sync = new object();

        #region Refresh Command

        /// <summary>
        /// Accessor property for the refresh command
        /// </summary>
        public SimpleCommand RefreshCommand
        {
            get
            {
                // The lock is static, so it is shared by every viewer instance. It only guards the
                // lazy creation of each command.
                lock (sync)
                {
                    if (refreshCommand == null)
                    {
                        this.refreshCommand = new SimpleCommand(this.Refresh, this.CanRefresh);
                    }
                }
                return this.refreshCommand;
            }
        }


        /// <summary>
        /// Determines if the refresh command can be executed
        /// </summary>
        private bool CanRefresh(object parameter)
        {
            if (Filenames == null || Filenames.Count == 0)
            {
                return false;
            }
            return true;
        }


        /// <summary>
        /// Execute the refresh command, reloads the components from the current files
        /// </summary>
        private void Refresh()
        {
            if (this.Filenames == null || this.Filenames.Count == 0)
            {
                return;
            }

            UniversalLogListener listener;
            listener = new UniversalLogListener(this.Filenames);
            // Replaces the current entries with a fresh read of the same files. Listener errors
            // are added afterwards, so they are not wiped by that clear.
            CreateComponents(listener.Logs, true);
            if (listener.HasErrors)
            {
                CreateComponents(listener.LoggedErrors, false);
            }
        }

        #endregion // Refresh Command

        #region Email Command

        /// <summary>
        /// Accessor property for the email command.
        /// </summary>
        public SimpleCommand EmailCommand
        {
            get
            {
                lock (sync)
                {
                    if (emailCommand == null)
                    {
                        this.emailCommand = new SimpleCommand(this.Email, this.CanEmail);
                    }
                }
                return this.emailCommand;
            }
        }

        private bool CanEmail(object parameter)
        {
            if (Filenames == null || Filenames.Count == 0)
            {
                return false;
            }
            return true;
        }

        private void Email()
        {
            if (Filenames == null || Filenames.Count == 0)
            {
                return;
            }

            // Re-sending needs confirmation. The flag is reset only when files are opened through
            // OpenFiles.
            if (emailSent)
            {
                String message = "You have already sent this universal log in an email to the designated recipients. Are you sure you wish to send it again?";
                MessageBoxResult result = MessageBox.Show(message, "Sanity Check", MessageBoxButton.OKCancel, MessageBoxImage.Hand);
                if (result == MessageBoxResult.Cancel)
                {
                    return;
                }
            }

            AdditionalInformationWindow window = new AdditionalInformationWindow();
            window.Topmost = true;
            if (ownerWindow != null)
            {
                window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                window.Owner = ownerWindow;
            }
            else
            {
                window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            bool? dialogResult = window.ShowDialog();

            // Only false returns here. A null dialog result would go on and send.
            if (dialogResult == false)
            {
                return;
            }
            String additionalInformation = window.AdditionalInformationText.Text;
            // The flag is set before the recipient checks, so a send that finds no recipients
            // still counts as sent.
            emailSent = true;
            ConfigGameView branch;
            branch = new ConfigGameView();
            try
            {
                List<string> to = new List<string>();

                if (branch.ConfigCoreView.GetLogMailAddresses() != null)
                {
                    to.AddRange(branch.ConfigCoreView.GetLogMailAddresses());
                }

                String userMailAddress = branch.UserEmailAddress;

                // The user's own address is added once, unless the configured list already has it.
                if (userMailAddress != null && !to.Contains(userMailAddress))
                {
                    to.Add(branch.UserEmailAddress);
                }
                // With no recipients nothing is sent, and the finally block still disposes the
                // config.
                if (to == null || to.Count == 0)
                {
                    return;
                }
                String[] filenames = Filenames.ToArray();
                String subject = "Universal Log Report from " + Environment.UserName;
                String body = "Additional Information:\n\n" + additionalInformation;
                LORVIVIO.UniversalLog.Util.Email.SendEmail(branch, to.ToArray(), subject, body, filenames);
            }
            finally
            {
                if (branch != null)
                {
                    branch.Dispose();
                }
            }
        }

        #endregion // Email Command

        #region ShowProfile Command

        /// <summary>
        /// Accessor property for the showprofile command.
        /// </summary>
        public SimpleCommand ShowProfileCommand
        {
            get
            {
                lock (sync)
                {
                    if (showProfileCommand == null)
                    {
                        this.showProfileCommand = new SimpleCommand(this.ShowProfile);
                    }
                }
                return this.showProfileCommand;
            }
        }

        private void ShowProfile()
        {
            // Only one graph window exists at a time; asking again focuses the open one.
            if (graphWindow == null)
            {
                // The window gets the live filename list and the full, unfiltered entry list.
                graphWindow = new DefaultProfileViewer(filenames, allViewModels);
                graphWindow.Closed += new EventHandler(OnProfileGraphClosed);
                graphWindow.Show();
            }
            else
            {
                graphWindow.Focus();
            }
        }

        /// <summary>
        /// Called when the graph window is closing, free the memory up.
        /// </summary>
        private void OnProfileGraphClosed(object sender, EventArgs e)
        {
            // Clearing the field lets the next ShowProfile open a new window.
            graphWindow = null;
        }

        #endregion // ShowProfile Command

        #region Find Command

        /// <summary>
        /// Accessor property for the find command.
        /// </summary>
        public SimpleCommand FindCommand
        {
            get
            {
                lock (sync)
                {
                    if (findCommand == null)
                    {
                        this.findCommand = new SimpleCommand(this.Find);
                    }
                }
                return this.findCommand;
            }
        }

        private void Find()
        {
            FindBoxHasFocus = true;
        }

        #endregion // Find Command

        #region Copy Command

        public SimpleCommand CopyCommand
        {
            get
            {
                lock (sync)
                {
                    if (copyCommand == null)
                    {
                        this.copyCommand = new SimpleCommand(this.Copy);
                    }
                }
                return this.copyCommand;
            }
        }

        private void Copy()
        {
            // Clipboard.SetText throws ArgumentNullException on null, so nothing is copied with no
            // selection.
            if (SelectedText != null)
            {
                Clipboard.SetText(SelectedText);
            }
        }

        #endregion // Copy Command

        #endregion // Commands and Command Related Object

        #region Properties

        /// <summary>
        /// The list of recent files
        /// </summary>
        public ObservableCollection<string> RecentFiles
        {
            get;
            set;
        }

        /// <summary>
        /// Property that relays the observable collection given in.
        /// </summary>
        public ObservableCollection<UniversalLogComponentViewModel> Components
        {
            get;
            set;
        }

        /// <summary>
        /// Property that returns the file name to be displayed in the title bar.
        /// </summary>
        public string Filename
        {
            get
            {
                // Null is returned so the title bar shows no suffix when no file is loaded.
                if (Filenames == null || Filenames.Count() == 0)
                {
                    return null;
                }
                if (Filenames.Count == 1)
                {
                    // The result is " - name", which follows the application name in the title.
                    return ' ' + "-" + ' ' + Filenames.Single();
                }
                return String.Format(" - {0} files loaded.", Filenames.Count);
            }
        }

        /// <summary>
        /// Collection of filenames that make up the current Universal Log.
        /// </summary>
        public List<string> Filenames
        {
            get { return this.filenames; }
            // Filename and StatusText are both derived from this list, so both are notified.
            set { this.SetProperty(ref this.filenames, value, "Filename", "StatusText"); }
        }

        /// <summary>
        /// Indiciting whether or not the text formatting in the text box has been set to word 
        /// wrapping
        /// </summary>
        public bool WordWrap
        {
            get { return this.wordWrap; }
            set { this.SetProperty(ref this.wordWrap, value, "WordWrap"); }
        }

        /// <summary>
        /// Indicates whether or not to present errors
        /// </summary>
        public bool ShowErrors
        {
            get
            {
                return this.showErrors;
            }

            set
            {
                this.SetProperty(ref this.showErrors, value, "ShowErrors");
                // Every filter flag refilters the list at once, even when the value is unchanged.
                SortAndFilterComponents();
            }
        }

        /// <summary>
        /// Indicates whether or not to present warnings
        /// </summary>
        public bool ShowWarnings
        {
            get
            {
                return this.showWarnings;
            }

            set
            {
                this.SetProperty(ref this.showWarnings, value, "ShowWarnings");
                SortAndFilterComponents();
            }
        }

        /// <summary>
        /// Indicates whether or not to present messages
        /// </summary>
        public bool ShowMessages
        {
            get
            {
                return this.showMessages;
            }

            set
            {
                this.SetProperty(ref this.showMessages, value, "ShowMessages");
                SortAndFilterComponents();
            }
        }

        /// <summary>
        /// Indicates whether or not to present debug messages
        /// </summary>
        public bool ShowDebugMessages
        {
            get
            {
                return this.showDebugMessages;
            }

            set
            {
                this.SetProperty(ref this.showDebugMessages, value, "ShowDebugMessages");
                SortAndFilterComponents();
            }
        }

        /// <summary>
        /// Indicates whether or not the find box has the focus or not
        /// </summary>
        public bool FindBoxHasFocus
        {
            get
            {
                return this.findBoxHasFocus;
            }

            set
            {
                this.SetProperty(ref this.findBoxHasFocus, value, "FindBoxHasFocus");
            }
        }

        /// <summary>
        /// Gets or sets the text that is used to filter by
        /// </summary>
        public string SearchText
        {
            get
            {
                return this.searchText;
            }

            set
            {
                this.SetProperty(ref this.searchText, value, "SearchText");
                // Each keystroke restarts a 500 ms timer, so filtering runs only once typing
                // pauses. The old timer is unhooked so that it cannot fire a second time.
                if (timer != null)
                {
                    timer.Stop();
                    timer.Tick -= OnTimerElapsed;
                    timer = null;
                }
                // This needs OwnerControl to be set first, or the Dispatcher lookup throws
                // NullReferenceException.
                timer = new DispatcherTimer(DispatcherPriority.Normal, ownerControl.Dispatcher);
                timer.Interval = TimeSpan.FromMilliseconds(500);
                timer.IsEnabled = true;
                timer.Tick += OnTimerElapsed;
                timer.Start();
            }
        }

        public bool NoSearchResults
        {
            get
            {
                return this.noSearchResults;
            }
            set
            {
                this.SetProperty(ref this.noSearchResults, value, "NoSearchResults");
            }
        }

        /// <summary>
        /// Indicates whether or not to search across the whole components by using
        /// a regular expression
        /// </summary>
        public bool UseRegularExpression
        {
            get
            {
                return this.useRegularExpression;
            }
            set
            {
                this.SetProperty(ref this.useRegularExpression, value, "UseRegularExpression");
                SortAndFilterComponents();
            }
        }

        /// <summary>
        /// Indicates whether or not to match on whole words or not
        /// </summary>
        public bool MatchWholeWords
        {
            get
            {
                return this.matchWholeWords;
            }
            set
            {
                this.SetProperty(ref this.matchWholeWords, value, "MatchWholeWords");
                SortAndFilterComponents();
            }
        }

        /// <summary>
        /// Indicates whether or not to match on case or not
        /// </summary>
        public bool MatchCase
        {
            get
            {
                return this.matchCase;
            }
            set
            {
                this.SetProperty(ref this.matchCase, value, "MatchCase");
                SortAndFilterComponents();
            }
        }

        /// <summary>
        /// The currently selected text that we are copying to the clipboard.
        /// </summary>
        public string SelectedText
        {
            get { return this.selectedText; }
            set { this.selectedText = value; }
        }

        /// <summary>
        /// The user control that is hosting this view model
        /// </summary>
        internal UserControl OwnerControl
        {
            get
            {
                return this.ownerControl;
            }
            set
            {
                this.ownerControl = value;
                // The visual tree is walked up to the first Window. It may be null when the
                // control is not yet in a window.
                DependencyObject parent = System.Windows.Media.VisualTreeHelper.GetParent(this.ownerControl);
                Window parentWindow = parent as Window;
                // The loop stops at the root, and ownerWindow then stays null.
                while (parent != null && parentWindow == null)
                {
                    parent = System.Windows.Media.VisualTreeHelper.GetParent(parent);
                    parentWindow = parent as Window;
                }
                this.ownerWindow = parentWindow;
            }
        }

        /// <summary>
        /// The parent window that owns this view
        /// </summary>
        private Window OwnerWindow
        {
            get
            {
                return this.ownerWindow;
            }
            set
            {
                this.ownerWindow = value;
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Event that is raised when the text in the search box changes.
        /// </summary>
        public event EventHandler SearchTextChanged;

        #endregion

        #region Methods

        /// <summary>
        /// Opens the specified universal log files, optionally replacing the current ones.
        /// </summary>
        /// <param name="filenames">The files to open.</param>
        /// <param name="clearCurrent">Whether the currently loaded files are replaced.</param>
        public void OpenFiles(IEnumerable<String> filenames, bool clearCurrent)
        {
            // Missing files are dropped without a message.
            List<string> existingFiles = new List<string>();
            foreach (String file in filenames)
            {
                if (File.Exists(file))
                {
                    existingFiles.Add(file);
                }
            }

            // Each file moves to the front of the recent list without duplicates, so the last file
            // opened ends up first.
            foreach (string file in existingFiles)
            {
                RecentFiles.Remove(file);
                RecentFiles.Insert(0, file);
            }

            // The recent list is limited to the 5 newest entries.
            while (RecentFiles.Count > 5)
            {
                RecentFiles.RemoveAt(RecentFiles.Count - 1);
            }

            UniversalLogListener logListener;
            logListener = new UniversalLogListener(existingFiles);

            if (clearCurrent)
            {
                Filenames = existingFiles.ToList();
            }
            else
            {
                // Appending with AddRange changes the list in place, so no Filename notification
                // is raised.
                Filenames.AddRange(existingFiles);
            }
            emailSent = false;
            // Entries are replaced or merged to match how Filenames was updated. Listener errors
            // are merged afterwards either way.
            CreateComponents(logListener.Logs, clearCurrent);
            if (logListener.HasErrors)
            {
                CreateComponents(logListener.LoggedErrors, false);
            }
        }

        /// <summary>
        /// Resort the collection of components
        /// </summary>
        private void OnTimerElapsed(object sender, EventArgs e)
        {
            // Stopping the timer makes it fire only once for each pause in typing.
            this.timer.Stop();
            this.SortAndFilterComponents();
            if (this.SearchTextChanged != null)
            {
                this.SearchTextChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Setter for this classes data members. This also takes care of firing the correct
        /// property changed events.
        /// </summary>
        /// <typeparam name="T">
        /// The instance type.
        /// </typeparam>
        /// <param name="field">
        /// The field that needs to be updated.
        /// </param>
        /// <param name="value">
        /// The new value for the data member.
        /// </param>
        /// <param name="names">
        /// The property names which also need to be updated when the field property changes.
        /// </param>
        private void SetProperty<T>(ref T field, T value, params string[] names)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return;
            }

            field = value;
            PropertyChangedEventHandler handlers = this.PropertyChanged;
            if (handlers == null || names == null)
            {
                return;
            }

            foreach (string name in names)
            {
                handlers(this, new PropertyChangedEventArgs(name));
            }
        }

        #endregion

        #region Contents

        /// <summary>
        /// Private data member for the <see cref="Filenames"/> property.
        /// </summary>
        private List<string> filenames;

        /// <summary>
        /// Indicates whether or not the view is in word wrap mode
        /// </summary>
        private bool wordWrap;

        /// <summary>
        /// Private data member for the <see cref="ShowErrors"/> property.
        /// </summary>
        private bool showErrors;

        /// <summary>
        /// Private data member for the <see cref="ShowWarnings"/> property.
        /// </summary>
        private bool showWarnings;

        /// <summary>
        /// Private data member for the <see cref="ShowMessages"/> property.
        /// </summary>
        private bool showMessages;

        /// <summary>
        /// Private data member for the <see cref="ShowDebugMessages"/> property.
        /// </summary>
        private bool showDebugMessages;

        /// <summary>
        /// Private data member for the <see cref="FindBoxHasFocus"/> property.
        /// </summary>
        private bool findBoxHasFocus;

        /// <summary>
        /// Private data member for the <see cref="SearchText"/> property.
        /// </summary>
        private string searchText;

        /// <summary>
        /// Private data member for the <see cref="NoSearchResults"/> property.
        /// </summary>
        private bool noSearchResults;

        /// <summary>
        /// Using a regular expression?
        /// </summary>
        private bool useRegularExpression;

        /// <summary>
        /// Match whole words?
        /// </summary>
        private bool matchWholeWords;

        /// <summary>
        /// Match case?
        /// </summary>
        private bool matchCase;

        /// <summary>
        /// All component view models loaded from the current files, sorted by time.
        /// </summary>
        private List<UniversalLogComponentViewModel> allViewModels;

        /// <summary>
        /// Indicates whether the current set of files has already been emailed
        /// </summary>
        private bool emailSent;

        /// <summary>
        /// Timer that delays filtering while the search text is being typed.
        /// </summary>
        private DispatcherTimer timer;

        /// <summary>
        /// Private field for the <see cref="SelectedText"/> property.
        /// </summary>
        private string selectedText;

        /// <summary>
        /// Private field for the <see cref="OwnerWindow"/> property.
        /// </summary>
        private Window ownerWindow;

        /// <summary>
        /// Private field for the <see cref="OwnerControl"/> property.
        /// </summary>
        private UserControl ownerControl;

        /// <summary>
        /// The graph window.
        /// </summary>
        private DefaultProfileViewer graphWindow;
        #endregion

        #region Constructor(s)

        /// <summary>
        /// Initialises a new instance of the <see cref="DefaultViewerViewModel"/> class.
        /// </summary>
        public DefaultViewerViewModel()
        {
            this.Filenames = new List<string>();
            RecentFiles = new ObservableCollection<string>();
            Components = new ObservableCollection<UniversalLogComponentViewModel>();
            this.allViewModels = new List<UniversalLogComponentViewModel>();

            // By default, the errors and warnings are the things we probably want to show.
            // The INotifyPropertyChanged code will call out at the appropriate time.
            ShowErrors = true;
            // Messages and debug messages start hidden because their flags keep the default false.
            ShowWarnings = true;
        }

        #endregion // Constructor(s)

        #region INotifyPropertyChanged Interface Methods

        /// <summary>
        /// Event raised when a property for this object has been changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion // INotifyPropertyChanged Interface Methods

        #region Component Generation

        /// <summary>
        /// Merges the rows in the table with the entries already loaded and keeps allViewModels in
        /// time order. If clearCurrent is set, the old entries are dropped first.
        /// </summary>
        private void CreateComponents(System.Data.DataTable table, bool clearCurrent)
        {
            try
            {
                if (clearCurrent)
                {
                    this.Components.Clear();
                    this.allViewModels.Clear();
                }
                List<UniversalLogComponentViewModel> localViewModels = new List<UniversalLogComponentViewModel>();
                UniversalLogComponentViewModel component;

                foreach (System.Data.DataRow row in table.Rows)
                {
                    component = UniversalLogComponentViewModel.Create(row);
                    if (component != null)
                    {
                        localViewModels.Add(component);
                    }
                }

                // Entries with the same timestamp share one bucket in arrival order: older entries
                // first, then new ones in row order. This keeps the sort stable.
                SortedList<DateTime, List<UniversalLogComponentViewModel>> tempSort =
                    new SortedList<DateTime, List<UniversalLogComponentViewModel>>();
                DateTime tempTime;

                foreach (UniversalLogComponentViewModel oldViewModel in this.allViewModels)
                {
                    tempTime = oldViewModel.DateTime;
                    if (!tempSort.ContainsKey(tempTime))
                    {
                        tempSort.Add(tempTime, new List<UniversalLogComponentViewModel>());
                    }
                    tempSort[tempTime].Add(oldViewModel);
                }

                foreach (UniversalLogComponentViewModel newViewModel in localViewModels)
                {
                    tempTime = newViewModel.DateTime;
                    if (!tempSort.ContainsKey(tempTime))
                    {
                        tempSort.Add(tempTime, new List<UniversalLogComponentViewModel>());
                    }
                    tempSort[tempTime].Add(newViewModel);
                }

                // allViewModels is rebuilt from the buckets in ascending time order.
                this.allViewModels.Clear();
                foreach (KeyValuePair<DateTime, List<UniversalLogComponentViewModel>> entry in tempSort)
                {
                    foreach (UniversalLogComponentViewModel viewModel in entry.Value)
                    {
                        this.allViewModels.Add(viewModel);
                    }
                }

                // Any exception, such as a DBNull timestamp, is swallowed, and the view keeps
                // whatever state it had reached.
                SortAndFilterComponents();
            }
            catch
            {
            }
        }

        #endregion // Component Generation

        #region Methods

        private void SortAndFilterComponents()
        {
            try
            {
                this.NoSearchResults = false;
                // Components is cleared and rebuilt in time order. The Contains checks below are
                // linear searches, so a full pass is quadratic in the number of entries.
                this.Components.Clear();
                for (int i = 0; i < this.allViewModels.Count; ++i)
                {
                    UniversalLogComponentViewModel viewModel = this.allViewModels[i];
                    bool visible = true;
                    // Only the four severity types can be hidden. Profiling entries always pass
                    // the type filter.
                    if (viewModel.ComponentType == UniversalLogComponentTypes.Error && !ShowErrors)
                    {
                        visible = false;
                    }
                    if (viewModel.ComponentType == UniversalLogComponentTypes.Warning && !ShowWarnings)
                    {
                        visible = false;
                    }
                    if (viewModel.ComponentType == UniversalLogComponentTypes.Message && !ShowMessages)
                    {
                        visible = false;
                    }
                    if (viewModel.ComponentType == UniversalLogComponentTypes.DebugMessage && !ShowDebugMessages)
                    {
                        visible = false;
                    }
                    if (visible)
                    {
                        string term = SearchText;
                        if (!String.IsNullOrEmpty(SearchText))
                        {
                            // The search runs over the same "time[type]:context - message" form
                            // that is shown, so a term can match the timestamp or type as well as
                            // the message.
                            String message = String.Format("{0}[{1}]:{2} - {3}\n", 
                                viewModel.TimeStamp, viewModel.Type, viewModel.Context, viewModel.Message);

                            if (UseRegularExpression)
                            {
                                if (!MatchCase)
                                {
                                    // A new Regex is built for every entry. An invalid pattern
                                    // throws out of the loop, and Components is then left empty.
                                    Regex reg = new Regex(term, RegexOptions.IgnoreCase);
                                    if (!reg.IsMatch(message))
                                    {
                                        visible = false;
                                    }
                                }
                                else
                                {
                                    Regex reg = new Regex(term);
                                    if (!reg.IsMatch(message))
                                    {
                                        visible = false;
                                    }
                                }
                            }
                            else
                            {
                                // Whole-word and case options only apply to plain-text search. The
                                // regex branch ignores MatchWholeWords.
                                if (!MatchCase)
                                {
                                    term = term.ToLower();
                                    message = message.ToLower();
                                }
                                if (!MatchWholeWords)
                                {
                                    if (!message.Contains(term))
                                    {
                                        visible = false;
                                    }
                                }
                                else
                                {
                                    // Whole-word match strips everything except letters, digits
                                    // and spaces from the message, then pads both sides with a
                                    // space. For example, "Load failed: foo.txt" becomes " Load
                                    // failed footxt ", which matches " failed " but not " fail ".
                                    Regex reg = new Regex("[^a-zA-Z0-9 ]");
                                    message = reg.Replace(message, "");
                                    if (!message.EndsWith(" "))
                                    {
                                        message += " ";
                                    }
                                    if (!message.StartsWith(" "))
                                    {
                                        message = " " + message;
                                    }
                                    if (!term.EndsWith(" "))
                                    {
                                        term += " ";
                                    }
                                    if (!term.StartsWith(" "))
                                    {
                                        term = " " + term;
                                    }
                                    if (!message.Contains(term))
                                    {
                                        visible = false;
                                    }
                                }
                            }
                        }
                    }
                    if (visible && !this.Components.Contains(viewModel))
                    {
                        this.Components.Add(viewModel);
                    }
                    if (!visible && this.Components.Contains(viewModel))
                    {
                        this.Components.Remove(viewModel);
                    }
                }
            }
            catch (ArgumentException)
            {
                this.Components.Clear();
            }
            finally
            {
                // NoSearchResults is only set to true when Components is empty, but this check
                // needs Components.Count > 0 first, so it always stays false.
                if (Components.Count > 0 && (ShowErrors || ShowWarnings || ShowMessages || ShowDebugMessages))
                {
                    NoSearchResults = (Components.Count == 0);
                }
            }
        }

        #endregion // Methods

    } // DefaultViewerViewModel
} // LORVIVIO.UniversalLog.DefaultViewer
