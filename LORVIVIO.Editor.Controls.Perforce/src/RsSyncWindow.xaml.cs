using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Perforce.P4;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Configuration;
using LORVIVIO.Editor.Controls.Perforce.Resources;
using LORVIVIO.Interop.Perforce;

namespace LORVIVIO.Editor.Controls.Perforce
{
    /// <summary>
    /// Represents a window that will be shown when files need to be synced in perforce.
    /// </summary>
    public partial class RsSyncWindow : RsWindow
    {
        #region Constants
        /// <summary>
        /// Relative to HubConfig.MessageCodeRoot; the two are combined in HandleContextHelp.
        /// </summary>
        const string HelpUrl = @"Tools+Perforce+Sync+Dialog";
        #endregion

        #region Fields
        private LORVIVIO.Configuration.IConfigProvider _configProvider;
        private IPerforceService2 _perforceService;
        private IPerforceServiceSyncOptions _syncOptions;
        private IEnumerable<FileSpec> _fileSpecs;
        private PerforceResult _syncResult;

        /// <summary>
        /// Keeps track of the window's height before the perforce paths expander is expanded.
        /// </summary>
        private double _expandedWindowHeight;
        private double _expandedWindowMinHeight;
        #endregion // Fields

        #region Constructors

        public RsSyncWindow(IProductInfoService appInfoProvider,
            LORVIVIO.Configuration.IConfigProvider configProvider,
            IPerforceService2 perforceService,
            SyncWindowButtons windowButtons,
            IPerforceServiceSyncOptions syncOptions,
            IEnumerable<FileSpec> fileSpecs)
        {
            if (appInfoProvider == null)
            {
                throw new ArgumentNullException("appInfoProvider");
            }

            if (configProvider == null)
            {
                throw new ArgumentNullException("configProvider");
            }
            
            if (perforceService == null)
            {
                throw new ArgumentNullException("perforceService");
            }

            if (syncOptions == null)
            {
                throw new ArgumentNullException("syncOptions");
            }

            _configProvider = configProvider;
            _perforceService = perforceService;
            _syncOptions = syncOptions;
            _fileSpecs = fileSpecs;

            // The context takes its own copy of fileSpecs for the list, while _fileSpecs keeps the
            // original for the sync call.
            base.DataContext = new SyncWindowContext(appInfoProvider, windowButtons, fileSpecs);
            // The data context is set before InitializeComponent so bindings resolve when the XAML
            // loads.
            InitializeComponent();

            // Sync and Preview are routed commands bound to the buttons in XAML; Exit has no
            // command and is wired by Click below.
            CommandBindings.Add(new CommandBinding(PerforceCommands.SyncWindowSync, OnSync));
            CommandBindings.Add(new CommandBinding(PerforceCommands.SyncWindowPreview, OnSyncPreview));

            // Exit does not return anything, so it does not get connected to the input binding, like Sync
            ExitButton.Click += OnExit;
        }
        #endregion

        #region Properties

        public PerforceResult Result
        {
            get { return this._syncResult; }
            private set { this._syncResult = value; }
        }

        #endregion // Properties

        #region Overrides
        protected override void HandleContextHelp()
        {
            Uri helpUri;
            // If the root and relative path cannot form a URI, the help request is ignored
            // silently.
            if (Uri.TryCreate(_configProvider.HubConfig.MessageCodeRoot, HelpUrl, out helpUri))
            {
                System.Diagnostics.Process.Start(helpUri.ToString());
            }
        }
        #endregion // Overrides

        #region Event Handlers
        private async void OnSync(object sender, ExecutedRoutedEventArgs e)
        {
            bool synced = false;
            try
            {
                ProgressBar.Visibility = Visibility.Visible;
                ProgressBar.IsIndeterminate = true;
                btnSync.IsEnabled = false;

                // The sync runs off the UI thread so the indeterminate progress bar keeps
                // animating. ToArray snapshots the specs before the call.
                Task<PerforceResult> syncTask = Task.Run(() => { return _perforceService.Sync(_syncOptions, _fileSpecs.ToArray()); });
                await syncTask;
                // The task has already completed here, so Result does not block. A fault rethrows
                // at the await and skips this line, leaving Result unchanged.
                _syncResult = syncTask.Result;
                synced = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message);
            }
            finally
            {
                ProgressBar.Visibility = Visibility.Collapsed;
                ProgressBar.IsIndeterminate = false;
                btnSync.IsEnabled = true;

                // Close the window
                DialogResult = synced;
                // The window closes in finally; DialogResult is true only when the sync completed.
                Close();
            }
        }

        /// <summary>
        /// Invokes the p4 preview which syncs files but doesn't modify the current client (disk state).
        /// </summary>
        private async void OnSyncPreview(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                ProgressBar.Visibility = Visibility.Visible;
                ProgressBar.IsIndeterminate = true;
                btnSync.IsEnabled = false;

                // Use the same file specs and specify the preview filesyncoption
                IEnumerable<FileSpec> fileSpecs = _fileSpecs;
                // Preview options are built fresh so the stored _syncOptions used by Sync stay
                // unchanged.
                IPerforceServiceSyncOptions syncOptions =
                    new PerforceServiceSyncOptions(new SyncFilesCmdOptions(SyncFilesCmdFlags.Preview),
                        true, true);

                // This uses the same worker-thread pattern as OnSync, so the UI stays responsive
                // during the preview.
                Task<PerforceResult> syncTask = Task.Run(() => { return _perforceService.Sync(syncOptions, fileSpecs.ToArray()); });
                await syncTask;
                PerforceResult results = syncTask.Result;
                ((SyncWindowContext)DataContext).Paths = new List<FileSpec>(results.Files);
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message);
            }
            finally
            {
                // Unlike Sync, a preview leaves the window open so the user can still sync or
                // exit.
                ProgressBar.Visibility = Visibility.Collapsed;
                ProgressBar.IsIndeterminate = false;
                btnSync.IsEnabled = true;
            }
        }

        /// <summary>
        /// Event handler for when the user clicks the "Exit" button
        /// </summary>
        private void OnExit(object sender, RoutedEventArgs e)
        {
            // Close runs before Shutdown so the dialog is gone before the application ends.
            this.Close();

            // This is required, as this instance of RS Sync has spawned a new Main Window, which needs to be shut down too
            Application.Current?.Shutdown();
        }

        #region Window UI Event Handlers

        /// <summary>
        /// Adds a default height for the paths listview to be created when the expander on the bottom of
        /// the dialog is expanded.
        /// </summary>
        private void DetailsToggle_OnExpanded(object sender, RoutedEventArgs e)
        {
            ResizeMode = ResizeMode.CanResize;
            PathsListView.Visibility = Visibility.Visible;
            SizeToContent = SizeToContent.Manual;
            // A height of zero means the list has never been expanded, so a default size is
            // computed once.
            if (Math.Abs(_expandedWindowHeight) < Double.Epsilon)
            {
                // Add a default height for the paths listview to be created.
                Height += (PathsListView.MinHeight + PathsListView.Margin.Top + PathsListView.Margin.Bottom);
                // The first expanded height becomes the floor, so the list can never shrink below
                // its minimum size.
                _expandedWindowMinHeight = Height;
            }
            else
            {
                // Set the height back to the stored height from the first expand
                Height = _expandedWindowHeight;
            }

            // Restore the min height
            MinHeight = _expandedWindowMinHeight;
        }

        /// <summary>
        /// Collapses the perforce paths listview and stores the current height of the dialog.
        /// </summary>
        private void DetailsToggle_OnCollapsed(object sender, RoutedEventArgs e)
        {
            // The expanded height is saved so the next expand restores the size the user left it
            // at.
            _expandedWindowHeight = Height;
            // MinHeight is reset before auto-sizing, or the stored floor would stop the window
            // from shrinking back to its content.
            MinHeight = 0;
            ResizeMode = ResizeMode.NoResize;
            PathsListView.Visibility = Visibility.Collapsed;
            SizeToContent = SizeToContent.Height;
        }
        #endregion

        #endregion
    } // LORVIVIO.Editor.Controls.Perforce.RsSyncWindow {Class}
} // LORVIVIO.Editor.Controls.Perforce {Namespace}
