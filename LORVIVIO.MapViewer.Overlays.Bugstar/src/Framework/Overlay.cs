using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using LORVIVIO.Base.Logging;
using LORVIVIO.Editor.Controls.MapViewport.OverlayComponents;
using LORVIVIO.Editor.Model;

namespace LORVIVIO.MapViewer.Overlays
{
    /// <summary>
    /// An overlay drawn over the map: layers of components over a chosen background image, with
    /// settings that are saved to and opened from an overlay template file.
    /// </summary>
    public abstract class Overlay : UndoablePropertyChangedBase
    {
        #region Fields
        private readonly ObservableCollection<Layer> _layers = new ObservableCollection<Layer>();

        private MapBackgroundImage _selectedBackgroundImage;
        #endregion // Fields

        #region Constructor
        /// <summary>
        /// Initialises the overlay; with a settings element in the arguments (an overlay opened
        /// from a template) its settings are read through <see cref="InitialiseSettings"/>.
        /// </summary>
        protected Overlay(OverlayCreationArgs creationArgs)
            : base(null)
        {
            this.Description = creationArgs.Description;
            this.Services = creationArgs.Services;
            this.FilePath = creationArgs.FilePath;
            this.BackgroundImages = new MapBackgroundImageCollection();
            foreach (MapBackgroundImage image in creationArgs.BackgroundImages ?? Enumerable.Empty<MapBackgroundImage>())
            {
                this.BackgroundImages.Add(image);
            }

            _selectedBackgroundImage = this.BackgroundImages.FirstOrDefault();
            if (creationArgs.Settings != null)
            {
                this.InitialiseSettings(creationArgs.Settings, creationArgs.Log);
            }
        }
        #endregion // Constructor

        #region Properties
        public MapBackgroundImageCollection BackgroundImages { get; private set; }

        public IOverlayDescription Description { get; private set; }

        /// <summary>
        /// Gets the template file the overlay was opened from or last saved to.
        /// </summary>
        public string FilePath { get; private set; }

        public ObservableCollection<Layer> Layers
        {
            get { return _layers; }
        }

        public string Name
        {
            get { return this.Description.Name; }
        }

        /// <summary>
        /// Gets the control that shows and edits the overlay's details.
        /// </summary>
        public abstract FrameworkElement OverlayDetailsControl { get; }

        public MapBackgroundImage SelectedBackgroundImage
        {
            get { return _selectedBackgroundImage; }
            set
            {
                if (this.SetUndoableProperty(ref _selectedBackgroundImage, value, "SelectedBackgroundImage"))
                {
                    this.OnSelectedBackgroundImageChanged(this.UndoEngine != null && this.UndoEngine.PerformingEvent);
                }
            }
        }

        /// <summary>
        /// Gets the application's services.
        /// </summary>
        protected IServiceProvider Services { get; private set; }
        #endregion // Properties

        #region Methods
        /// <summary>
        /// Opens an overlay template: the description its root names creates the overlay with the
        /// template's settings.
        /// </summary>
        public static Overlay OpenTemplate(string filePath, IEnumerable<IOverlayDescription> descriptions,
            IServiceProvider services, MapBackgroundImageCollection backgroundImages, ILog log)
        {
            XElement root = XDocument.Load(filePath).Root;
            Guid id;
            IOverlayDescription description = null;
            if (Guid.TryParse((string)root.Attribute("Description"), out id))
            {
                description = descriptions.FirstOrDefault(item => item.Id == id);
            }

            if (description == null)
            {
                throw new OverlayTemplateFormatException("Description");
            }

            return description.CreateOverlay(new OverlayCreationArgs(description, services, backgroundImages, log, root, filePath));
        }

        /// <summary>
        /// Called once when a new overlay is first created.
        /// </summary>
        public virtual void Initialise(ILog log)
        {
        }

        /// <summary>
        /// Saves the overlay's settings as a template file.
        /// </summary>
        public void SaveTemplate(string filePath)
        {
            new XDocument(this.SettingsToXElement("OverlayTemplate")).Save(filePath);
            this.FilePath = filePath;
        }

        /// <summary>
        /// Reads the settings of a template; the background image is chosen by name.
        /// </summary>
        protected virtual void InitialiseSettings(XElement settingsElement, ILog log)
        {
            string imageName = (string)settingsElement.Element("BackgroundImage");
            if (!String.IsNullOrEmpty(imageName))
            {
                MapBackgroundImage image = this.BackgroundImages.FirstOrDefault(item => item.Name == imageName);
                if (image == null)
                {
                    log.Warning("The '{0}' background image can't be found.  Continuing with the default image.", imageName);
                }
                else
                {
                    _selectedBackgroundImage = image;
                }
            }
        }

        /// <summary>
        /// Called when another background image has been chosen.
        /// </summary>
        protected virtual void OnSelectedBackgroundImageChanged(bool performingUndoEvent)
        {
        }

        /// <summary>
        /// The overlay's settings as an element of the given name, naming its description.
        /// </summary>
        protected virtual XElement SettingsToXElement(string name)
        {
            string imageName = (_selectedBackgroundImage != null) ? _selectedBackgroundImage.Name : null;
            return new XElement(name, new XAttribute("Description", this.Description.Id), new XElement("BackgroundImage", imageName));
        }
        #endregion // Methods
    } // LORVIVIO.MapViewer.Overlays.Overlay {Class}
} // LORVIVIO.MapViewer.Overlays {Namespace}
