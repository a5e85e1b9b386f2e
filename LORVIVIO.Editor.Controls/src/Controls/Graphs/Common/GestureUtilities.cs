/*
 * Zooms a gesture target to a new uniform scale while keeping the world point under a given screen
 * point fixed, if the target can also pan. The argument classes carry the scale, pan displacement
 * and start options passed to the target. HandleZoomAndPanTo wraps the work in
 * StartZoomOperation/FinishZoomOperation. A nested pan is run between StartPanOperation and
 * FinishPanOperation.
 */
using System;
using System.Windows;

namespace LORVIVIO.Editor.Controls.Graphs.Common
{
    public static class GestureUtilities
    {
        public static void HandleZoomAndPanTo(IZoomGestureTarget target, Point screenSpacePanTarget, double scale, out Point? worldPointAtZoom)
        {
            worldPointAtZoom = null;
            // A scale equal to the current X scale, or zero, is treated as nothing to do.
            // worldPointAtZoom stays null, and no zoom operation is started.
            if (Math.Abs(scale - target.CurrentScaleX) < double.Epsilon || Math.Abs(scale) < double.Epsilon)
            {
                return;
            }

            target.StartZoomOperation(new ZoomStartedEventArgs());
            IPanGestureTarget panTarget = target as IPanGestureTarget;
            if (panTarget != null)
            {
                // Maps the screen point to world space with the old scale: world = screen /
                // oldScale + offset.
                double s = 1.0 / target.CurrentScaleX;
                worldPointAtZoom = new Point()
                {
                    X = screenSpacePanTarget.X * s + panTarget.CurrentOffset.X,
                    Y = screenSpacePanTarget.Y * s + panTarget.CurrentOffset.Y
                };

                target.Zoom(new ZoomEventArgs(scale, scale));
                // The offset is read after Zoom, so any offset change made by Zoom is included in
                // the correction.
                Point offset = panTarget.CurrentOffset;
                double x1 = (screenSpacePanTarget.X / scale + offset.X);
                // The pixel correction is how far the world point has moved from the screen point
                // at the new scale. Example: old scale 1, offset 0, screen X 100 gives world 100.
                // At scale 2, x1 = 50, so dx = (100 - 50) * 2 = 100.
                double dx = (worldPointAtZoom.Value.X - x1) * scale;

                double y1 = (screenSpacePanTarget.Y / scale + offset.Y);
                double dy = (worldPointAtZoom.Value.Y - y1) * scale;

                Vector correctionVector = new Vector(dx, dy);
                // The pan runs with no input device and without mouse capture, because it is a
                // programmatic correction.
                panTarget.StartPanOperation(new PanStartedEventArgs(null, false));
                panTarget.Pan(new PanEventArgs(correctionVector));
                panTarget.FinishPanOperation();
            }
            else
            {
                // A target that cannot pan just zooms, and worldPointAtZoom is left null.
                target.Zoom(new ZoomEventArgs(scale, scale));
            }

            target.FinishZoomOperation();
        }
    }

    public class PanEventArgs
    {
        private Vector _pixelDisplacement;

        public PanEventArgs(Vector pixelDisplacement)
        {
            this._pixelDisplacement = pixelDisplacement;
        }

        public Vector PixelDisplacement
        {
            get { return _pixelDisplacement; }
        }
    }

    public class PanStartedEventArgs
    {
        #region Fields
        private bool _captureMouse;

        private System.Windows.Input.InputDevice _device;
        #endregion

        #region Constructors
        public PanStartedEventArgs(System.Windows.Input.InputDevice device, bool captureMouse)
        {
            this._captureMouse = captureMouse;
            this._device = device;
        }
        #endregion

        #region Properties
        public bool CaptureMouse
        {
            get { return this._captureMouse; }
        }

        public System.Windows.Input.InputDevice Device
        {
            get { return this._device; }
        }
        #endregion
    }

    public class ZoomEventArgs
    {
        #region Fields
        private double _newScaleX;
        private double _newScaleY;
        private double _delta;
        private Point _zoomAboutPoint;
        #endregion

        #region Constructors
        /// <summary>
        /// Chains to the full constructor with the default Point (0,0) as the zoom centre and a
        /// delta of 0.
        /// </summary>
        public ZoomEventArgs(double newScaleX, double newScaleY)
            : this(newScaleX, newScaleY, default(Point))
        {
        }

        public ZoomEventArgs(double newScaleX, double newScaleY, Point zoomAboutPoint)
            : this(newScaleX, newScaleY, zoomAboutPoint, 0.0)
        {
        }

        public ZoomEventArgs(double newScaleX, double newScaleY, Point zoomAboutPoint, double delta)
        {
            this._newScaleX = newScaleX;
            this._newScaleY = newScaleY;
            this._zoomAboutPoint = zoomAboutPoint;
            this._delta = delta;
        }
        #endregion

        #region Properties
        public double NewScaleX
        {
            get { return this._newScaleX; }
        }

        public double NewScaleY
        {
            get { return this._newScaleY; }
        }

        public double Delta
        {
            get { return this._delta; }
        }

        public Point ZoomAboutPoint
        {
            get { return this._zoomAboutPoint; }
        }
        #endregion
    }

    public class ZoomStartedEventArgs
    {
        #region Fields
        private bool _captureMouse;

        private System.Windows.Input.InputDevice _device;
        #endregion

        #region Constructors
        public ZoomStartedEventArgs(System.Windows.Input.InputDevice device, bool captureMouse)
        {
            this._captureMouse = captureMouse;
            this._device = device;
        }

        /// <summary>
        /// No input device and no mouse capture, the same values HandleZoomAndPanTo uses for its
        /// zoom.
        /// </summary>
        public ZoomStartedEventArgs()
            : this(null, false)
        {
        }
        #endregion

        #region Properties
        public bool CaptureMouse
        {
            get { return this._captureMouse; }
        }

        public System.Windows.Input.InputDevice Device
        {
            get { return this._device; }
        }
        #endregion
    }
}
