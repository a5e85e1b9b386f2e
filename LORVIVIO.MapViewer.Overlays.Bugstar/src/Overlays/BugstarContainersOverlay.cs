using System.Linq;
using System.Windows;
using System.Xml.Linq;
using LORVIVIO.Base.Logging;
using LORVIVIO.Editor.Controls.MapViewport;
using LORVIVIO.Editor.Controls.MapViewport.OverlayComponents;
using LORVIVIO.Interop.Bugstar.Game;
using Point = System.Windows.Point;
using Polygon = LORVIVIO.Editor.Controls.MapViewport.OverlayComponents.Polygon;

namespace LORVIVIO.MapViewer.Overlays.Bugstar.Overlays
{
    /// <summary>
    /// Shows the containers available for the selected project.
    /// </summary>
    public class BugstarContainersOverlay : BugstarOverlayBase
    {
        #region Constructor(s)
        /// <summary>
        /// Initializes a new instance of the <see cref="BugstarContainersOverlay" /> class.
        /// </summary>
        /// <param name="creationArgs"></param>
        public BugstarContainersOverlay(OverlayCreationArgs creationArgs)
            : base(creationArgs)
        {
        }
        #endregion // Constructor(s)

        #region Properties
        /// <summary>
        /// Gets the overlay specific options to display in the options window.
        /// </summary>
        public override FrameworkElement OverlayDetailsControl
        {
            get { return new OverlayDetails.BugstarContainersDetails(); }
        }
        #endregion // Properties

        #region Methods
        /// <summary>
        /// Is called one time only when the overlay is first created. This is
        /// different from the constructor as the constructor can be called
        /// multiple times and due to the design of the argument passed into
        /// the constructor there is a limit to what can be initialised in
        /// the constructor.
        /// </summary>
        /// <param name="log">
        /// An initialised ILog object to use if this overlay need to log out
        /// any error, warning or message at this stage.
        /// </param>
        public override void Initialise(ILog log)
        {
            base.Initialise(log);
            // Draws the grids of the background that is already selected.
            this.OnSelectedBackgroundImageChanged(false);
        }

        /// <summary>
        /// This is called from the constructor when a xml element has been
        /// passed into the overlay arguments object. This can be overriden
        /// to provide saveable settings for a custom overlay. This method is
        /// only intended to set it's reference properties and not to register
        /// for settings changed events as this is later on intialised in the
        /// constructor.
        /// </summary>
        /// <param name="settingsElement">
        /// The xml element that was provided to the constructor for this object.
        /// </param>
        /// <param name="log">
        /// An initialised log object that the implementing object should log
        /// any errors to should they occur during the initialisation.
        /// </param>
        protected override void InitialiseSettings(XElement settingsElement, ILog log)
        {
            base.InitialiseSettings(settingsElement, log);
            // This overlay reads no settings of its own. It only draws the grids again from the
            // loaded background.
            this.OnSelectedBackgroundImageChanged(false);
        }

        /// <summary>
        /// Gets called after the selected background image property has been changed through
        /// the overlays undoalbe property setter. A different method is used because we want
        /// to make sure the reset of the undoable property happens first.
        /// </summary>
        /// <param name="performingUndoEvent">
        /// A value indicating whether this method is been called from an undo event.
        /// </param>
        protected override void OnSelectedBackgroundImageChanged(bool performingUndoEvent)
        {
            // Cleared before the type check so that switching to a non-Bugstar background removes
            // the old outlines. Undo and ordinary changes redraw the same way.
            Layers.Clear();
            BugstarMapBackgroundImage backgroundImage = this.SelectedBackgroundImage as BugstarMapBackgroundImage;
            if (backgroundImage == null)
            {
                return;
            }

            Map map = backgroundImage.Map;
            Layer containerLayer = new Layer("Container outlines", true, true);
            Layer labelsLayer = new Layer("Container labels", false, true);
            // Only active grids are drawn, as outlines with labels and no fill, unlike the tinted
            // grids of the group overlay.
            foreach (MapGrid container in map.Grids.Where(item => item.Active))
            {
                Point center = this.CalculateGridCenter(container);
                var text = new Text(container.Name, center, PositionOrigin.Center);
                text.ScaleFactor = 1.0 / 3.0;
                labelsLayer.Components.Add(text);

                // Construct the overlay polygon.
                var overlayPolygon = new Polygon(container.Points.Select(item => new Point(item.X, item.Y)));
                containerLayer.Components.Add(overlayPolygon);
            }

            this.Layers.Add(containerLayer);
            this.Layers.Add(labelsLayer);
        }
        #endregion // Methods
    } // LORVIVIO.MapViewer.Overlays.Bugstar.Overlays.BugstarContainersOverlay {Class}
} // LORVIVIO.MapViewer.Overlays.Bugstar.Overlays {Namespace}
