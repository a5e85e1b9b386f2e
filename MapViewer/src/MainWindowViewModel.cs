using System.Linq;
using LORVIVIO.Editor;
using LORVIVIO.Editor.Controls.MapViewport;
using LORVIVIO.Editor.Controls;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml.Linq;
using System;
using LORVIVIO.MapViewer.Overlays;

namespace MapViewer
{
    /// <summary>
    /// The view model for the <see cref="MainWindow"/> class.
    /// </summary>
    public class MainWindowViewModel : NotifyPropertyChangedBase
    {
        /// <summary>
        /// The private field used for the <see cref="ActiveOverlay"/> property.
        /// </summary>
        private OverlayDocumentViewModel _activeOverlay;
        public MapBackgroundImageCollection _defaultBackgroundImages;
        public readonly IEnumerable<IOverlayDescription> _overlayDescriptions;
        /// <summary>
        /// The private field used for the <see cref="OverlayDocuments"/> property.
        /// </summary>
        private readonly ObservableCollection<OverlayDocumentViewModel> _overlayDocuments;

        /// <summary>
        /// Initializes a new instance of the <see cref="MainWindowViewModel"/> class.
        /// </summary>
        public MainWindowViewModel(IEnumerable<IOverlayDescription> overlayDescriptions)
        {
            // Runs before the other fields are set. It writes the backing field directly, so no
            // change notification is raised. If the config cannot be loaded,
            // DefaultBackgroundImages stays null.
            CreateMapImagesFromConfig();
            _overlayDescriptions = overlayDescriptions;            
            _overlayDocuments = new ObservableCollection<OverlayDocumentViewModel>();
        }
        #region Properties
        /// <summary>
        /// Gets or sets the currently active overlay document.
        /// </summary>
        public OverlayDocumentViewModel ActiveOverlay
        {
            get { return _activeOverlay; }
            set { SetProperty(ref _activeOverlay, value, "ActiveOverlay"); }
        }

        public MapBackgroundImageCollection DefaultBackgroundImages
        {
            get { return _defaultBackgroundImages; }
            private set { SetProperty(ref _defaultBackgroundImages, value, "DefaultBackgroundImages"); }
        }

        public IEnumerable<IOverlayDescription> OverlayDescriptions
        {
            get { return _overlayDescriptions; }
        }
        
        /// <summary>
        /// Gets the overlay documents that are currently open.
        /// </summary>
        public IEnumerable<OverlayDocumentViewModel> OverlayDocuments
        {
            get { return _overlayDocuments; }
        }
        #endregion
        /// <summary>
        /// Gets a value indicating that we should show the help text or not (if there is not
        /// at least one document this will return true).
        /// </summary>
        public bool ShowHelpText
        {
            // This is computed from the collection, so every method that adds or removes documents
            // must raise a change notification for ShowHelpText itself.
            get { return !_overlayDocuments.Any(); }
        }

        public void AddOverlayDocument(OverlayDocumentViewModel document)
        {
            _overlayDocuments.Add(document);
            // The document just added always becomes the active one.
            ActiveOverlay = document;
            NotifyPropertyChanged("ShowHelpText");

            // Add the template file to the most recently used file list.
            if (String.IsNullOrEmpty(document.Overlay.FilePath) != true)
            {
                // This is null when the current application is not an RsApplication, and the
                // recently used list is then skipped.
                RsApplication app = System.Windows.Application.Current as RsApplication;
                if (app != null)
                {
                    app.AddToMruList("Overlay Templates", document.Overlay.FilePath, new string[0]);
                }
            }
        }

        private void CreateMapImagesFromConfig()
        {
            try
            {
                // The relative path resolves against the process working directory, not the
                // executable's folder.
                XDocument doc = XDocument.Load(@".\Data\maps.xml");
                _defaultBackgroundImages = new MapBackgroundImageCollection(doc.Element("maps"));
            }
            catch (Exception)
            {
                // Any load or parse failure is swallowed and leaves the background images unset.
                return;
            }
        }

        public void RemoveAllOverlayDocuments()
        {
            // This does not reset ActiveOverlay, which can still refer to a removed document.
            _overlayDocuments.Clear();
            NotifyPropertyChanged("ShowHelpText");
        }

        public void RemoveOverlayDocument(OverlayDocumentViewModel document)
        {
            _overlayDocuments.Remove(document);
            NotifyPropertyChanged("ShowHelpText");
        }
    } // MainWindowViewModel
} // MapViewer
