/*
 * Builds the view model from the given overlay descriptions and binds the add, open, save,
 * show-details and hide-details commands to handlers here. New overlays come from a description
 * passed as the command parameter, and opened ones from an XML template. Both get the app, the
 * default background images and the log, and are added to the view model as documents. Save and
 * the details commands act on the active overlay and are enabled only while one is set.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using LORVIVIO.Base.Logging;
using LORVIVIO.Editor;
using LORVIVIO.Editor.SharedCommands;
using LORVIVIO.MapViewer.Overlays;
using Microsoft.Win32;

namespace MapViewer
{
    /// <summary>
    /// The map viewer's main window: the open overlays as tabs, each over the map with its details
    /// beside it, and the commands that add, open and save overlays.
    /// </summary>
    public partial class MainWindow
    {
        #region Fields
        private const string TemplateFilter = "Overlay templates (*.xml)|*.xml";

        private readonly MapViewerApp _app;

        private readonly ILog _log;
        #endregion // Fields

        #region Constructor
        public MainWindow(MapViewerApp app, ILog log, IList<IOverlayDescription> overlayDescriptions)
        {
            this.InitializeComponent();
            _app = app;
            _log = log;
            // A null description list becomes an empty one, so the view model and template loading
            // always get a list.
            this.DataContext = new MainWindowViewModel(overlayDescriptions ?? new List<IOverlayDescription>());
            this.CommandBindings.Add(new CommandBinding(MapViewerCommands.AddNewOverlay, this.AddNewOverlay));
            this.CommandBindings.Add(new CommandBinding(MapViewerCommands.OpenOverlayTemplate, this.OpenOverlayTemplate));
            // CanUseActiveOverlay gates this and the two details commands, whose handlers read
            // ActiveOverlay without checking it for null.
            this.CommandBindings.Add(new CommandBinding(SolvitraCommands.Save, this.SaveOverlayTemplate, this.CanUseActiveOverlay));
            this.CommandBindings.Add(new CommandBinding(MapViewerCommands.ShowOverlayDetails, (s, e) => this.ViewModel.ActiveOverlay.ShowDetails = true, this.CanUseActiveOverlay));
            this.CommandBindings.Add(new CommandBinding(MapViewerCommands.HideOverlayDetails, (s, e) => this.ViewModel.ActiveOverlay.ShowDetails = false, this.CanUseActiveOverlay));
        }
        #endregion // Constructor

        #region Properties
        private MainWindowViewModel ViewModel
        {
            get { return (MainWindowViewModel)this.DataContext; }
        }
        #endregion // Properties

        #region Methods
        /// <summary>
        /// Gives the window's view model to the commands that act on it.
        /// </summary>
        public MainWindowViewModel ResolveViewModel(CommandData data)
        {
            // The command data is not used; every caller gets this window's view model.
            return this.ViewModel;
        }

        private void AddNewOverlay(object sender, ExecutedRoutedEventArgs e)
        {
            // The command parameter must be an IOverlayDescription, or the cast throws.
            IOverlayDescription description = (IOverlayDescription)e.Parameter;
            Overlay overlay = description.CreateOverlay(
                new OverlayCreationArgs(description, _app, this.ViewModel.DefaultBackgroundImages, _log));
            // The overlay is initialised before its document is added to the view model.
            overlay.Initialise(_log);
            this.ViewModel.AddOverlayDocument(new OverlayDocumentViewModel(overlay));
        }

        private void CanUseActiveOverlay(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.ViewModel.ActiveOverlay != null;
        }

        private void OpenOverlayTemplate(object sender, ExecutedRoutedEventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog { Filter = TemplateFilter };
            // ShowDialog returns a nullable bool, so both false and null count as a cancel.
            if (dialog.ShowDialog(this) != true)
            {
                return;
            }

            try
            {
                Overlay overlay = Overlay.OpenTemplate(dialog.FileName, this.ViewModel.OverlayDescriptions, _app,
                    this.ViewModel.DefaultBackgroundImages, _log);
                this.ViewModel.AddOverlayDocument(new OverlayDocumentViewModel(overlay));
            }
            catch (Exception ex)
            {
                // A template that fails to load is only logged, and no document is added.
                _log.ToolException(ex, "Unable to open the overlay template '{0}'.", dialog.FileName);
            }
        }

        private void SaveOverlayTemplate(object sender, ExecutedRoutedEventArgs e)
        {
            Overlay overlay = this.ViewModel.ActiveOverlay.Overlay;
            // The dialog opens on the overlay's current file path.
            SaveFileDialog dialog = new SaveFileDialog { Filter = TemplateFilter, FileName = overlay.FilePath };
            if (dialog.ShowDialog(this) == true)
            {
                // Cancelling the dialog writes nothing.
                overlay.SaveTemplate(dialog.FileName);
            }
        }
        #endregion // Methods
    } // MapViewer.MainWindow {Class}
} // MapViewer {Namespace}
