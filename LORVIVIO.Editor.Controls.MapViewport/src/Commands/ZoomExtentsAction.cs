using System.Linq;
using System.Windows;
using LORVIVIO.Editor;
using LORVIVIO.Editor.Controls.Helpers;

namespace LORVIVIO.Editor.Controls.MapViewport.Commands
{
    /// <summary>
    /// Fits the union of all visible map layer extents into the viewport, leaving a fixed margin on
    /// each side.
    /// </summary>
    public class ZoomExtentsAction : ButtonAction<MapViewport>
    {
        #region Fields
        /// <summary>
        /// Margin on every side; a 500-wide viewport leaves 480 for the map.
        /// </summary>
        private const double _zoomPadding = 10.0;
        #endregion // Fields

        #region Constructor
        public ZoomExtentsAction(ParameterResolverDelegate<MapViewport> resolver)
            : base(resolver)
        {
        }
        #endregion // Constructor

        #region Methods
        /// <summary>
        /// Handles the execution of the command and determines what happens when it does.
        /// </summary>
        public override void Execute(MapViewport control)
        {
            // Calculate the size of the map control after padding
            Size renderSize = control.RenderSize;
            Size controlSize = new Size(
                renderSize.Width - (_zoomPadding * 2.0),
                control.RenderSize.Height - (_zoomPadding * 2.0));

            // Find the extent of the maps displayed
            Rect extent = Rect.Empty;
            // Hidden or collapsed layers are skipped, and layers without a MapLayerPanel add
            // nothing.
            foreach (MapLayer layer in control.GetVisualDescendents<MapLayer>())
            {
                if (layer.Visibility != Visibility.Visible)
                {
                    continue;
                }

                MapLayerPanel panel = layer.GetVisualDescendent<MapLayerPanel>();
                if (panel != null)
                {
                    extent.Union(panel.Extents);
                }
            }

            // If the extent is empty then we return back, not being able to calculate
            // a zoom extents for the control
            if (extent == Rect.Empty)
            {
                return;
            }

            // Calculate the resize factor to fit the extent in the screen
            extent.Union(new Point(
                extent.TopLeft.X / control.ZoomCanvas.Scale.X,
                extent.TopLeft.Y / control.ZoomCanvas.Scale.Y));
            extent.Union(new Point(
                extent.BottomRight.X / control.ZoomCanvas.Scale.X,
                extent.BottomRight.Y / control.ZoomCanvas.Scale.Y));
            // One factor for both axes keeps the aspect ratio. The longer side of the extent picks
            // the viewport dimension it fits to. For example, a 200×100 extent in 480 of width
            // gives 2.4.
            Vector scale = control.ZoomCanvas.Scale;
            if (extent.Height > extent.Width)
            {
                scale.X = controlSize.Height / extent.Height;
                scale.Y = controlSize.Height / extent.Height;
            }
            else
            {
                scale.X = controlSize.Width / extent.Width;
                scale.Y = controlSize.Width / extent.Width;
            }

            // Calculate the new offset to use for the zoom
            Point offset = control.ZoomCanvas.Offset;
            // Puts the scaled extent centre at the padded viewport centre. For example, centre x
            // 100 at scale 2.4 in width 480 gives 240 - (240 + 10) = -10.
            offset.X = (extent.X + (extent.Width / 2.0)) * scale.X;
            offset.X -= (controlSize.Width / 2.0) + _zoomPadding;
            offset.Y = (extent.Y + (extent.Height / 2.0)) * scale.Y;
            offset.Y -= (controlSize.Height / 2.0) + _zoomPadding;
            control.ZoomCanvas.Scale = scale;
            control.ZoomCanvas.Offset = offset;
        }
        #endregion // Methods
    } // LORVIVIO.Editor.Controls.MapViewport.Commands.ZoomExtentsAction
} // LORVIVIO.Editor.Controls.MapViewport.Commands
