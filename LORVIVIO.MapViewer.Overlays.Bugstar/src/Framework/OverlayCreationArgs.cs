using System;
using System.Xml.Linq;
using LORVIVIO.Base.Logging;

namespace LORVIVIO.MapViewer.Overlays
{
    /// <summary>
    /// What an overlay is created with: its description, the application's services, the
    /// background images to choose from and, for an overlay opened from a template, the
    /// template's settings element and file.
    /// </summary>
    public class OverlayCreationArgs
    {
        #region Constructor
        public OverlayCreationArgs(IOverlayDescription description, IServiceProvider services,
            MapBackgroundImageCollection backgroundImages, ILog log, XElement settings = null, string filePath = null)
        {
            this.Description = description;
            this.Services = services;
            this.BackgroundImages = backgroundImages;
            this.Log = log;
            this.Settings = settings;
            this.FilePath = filePath;
        }
        #endregion // Constructor

        #region Properties
        public MapBackgroundImageCollection BackgroundImages { get; private set; }

        public IOverlayDescription Description { get; private set; }

        public string FilePath { get; private set; }

        public ILog Log { get; private set; }

        public IServiceProvider Services { get; private set; }

        public XElement Settings { get; private set; }
        #endregion // Properties
    } // LORVIVIO.MapViewer.Overlays.OverlayCreationArgs {Class}
} // LORVIVIO.MapViewer.Overlays {Namespace}
