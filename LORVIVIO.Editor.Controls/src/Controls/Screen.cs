/*
 * Works out where a window rectangle should be placed so that it lands on a monitor. The rectangle
 * is first tested in device units against each monitor to find the one it overlaps most. If it
 * does not intersect that monitor, the monitor under the given point is used instead, and the
 * rectangle is shrunk to fit that monitor and moved onto it. OnScreenPosition returns the result
 * in the caller's logical units, or the input unchanged when no move was needed.
 */
using System;
using System.Windows;
using LORVIVIO.Editor.Controls.Helpers;
using LORVIVIO.Interop.Microsoft.Windows;

namespace LORVIVIO.Editor.Controls
{
    internal sealed class Screen
    {
        #region Fields
        private Rect _screenPosition;
        #endregion // Fields

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="Screen"/> class.
        /// </summary>
        public Screen(Rect windowRect, Point point)
        {
            // This logical-unit copy is the one that gets adjusted and returned; the converted
            // windowRect is used only to choose a monitor.
            this._screenPosition = windowRect;

            // Translate the rectangle into DPI-dependant co-ordinates
            windowRect = DpiHelper.LogicalToDeviceUnits(windowRect);

            Rect endScreenRect = FindMaximumSingleMonitorRectangle(windowRect);
            if (!windowRect.IntersectsWith(endScreenRect))
            {
                endScreenRect = FindMonitorRectsFromPoint(point);

                if (this._screenPosition.Width > endScreenRect.Width)
                {
                    this._screenPosition.Width = endScreenRect.Width;
                }

                if (this._screenPosition.Height > endScreenRect.Height)
                {
                    this._screenPosition.Height = endScreenRect.Height;
                }

                // Magic formulae for making the form visible on at least one monitor
                if (endScreenRect.Right <= this._screenPosition.X)
                {
                    // Example: with a monitor spanning X 0 to 1920 and a window at X 2500 with
                    // width 800, Right 1920 <= 2500, so X becomes 1920 - 800 = 1120. A window at X
                    // -1000 fails this test and passes the next one instead (0 > -200), so it
                    // moves to X 0.
                    this._screenPosition.X = endScreenRect.Right - this._screenPosition.Width;
                }
                if (endScreenRect.Left > this._screenPosition.X + this._screenPosition.Width)
                {
                    this._screenPosition.X = endScreenRect.Left;
                }

                if (endScreenRect.Bottom <= this._screenPosition.Y)
                {
                    this._screenPosition.Y = endScreenRect.Bottom - this._screenPosition.Height;
                }
                if (endScreenRect.Top > this._screenPosition.Y + this._screenPosition.Height)
                {
                    this._screenPosition.Y = endScreenRect.Top;
                }
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the on screen position.
        /// </summary>
        public Rect OnScreenPosition
        {
            get { return this._screenPosition; }
        }
        #endregion // Properties

        #region Private Methods
        private static Rect FindMaximumSingleMonitorRectangle(Rect windowRect)
        {
            Rect[] rects = User32.GetDisplayMonitorAreas();

            long maxArea = 0;
            Rect rcMaxScreen;
            rcMaxScreen = new Rect();
            foreach (Rect rect in rects)
            {
                Rect rcInter = User32.IntersectRect(rect, windowRect);

                long area = (long)(rcInter.Width * rcInter.Height);
                // The comparison is strictly greater, so when two monitors overlap equally the
                // first one listed wins. With no overlap at all, the zero-size Rect at the origin
                // is returned.
                if (area > maxArea)
                {
                    rcMaxScreen = rect;
                    maxArea = area;
                }
            }
            return (rcMaxScreen);
        }

        private static Rect FindMonitorRectsFromPoint(Point point)
        {
            IntPtr hMonitor = User32.GetMonitorFromPoint(new POINT(point));
            Rect screen = new Rect(0, 0, 0, 0);

            // With no monitor handle, a zero rectangle is returned, and the constructor then
            // clamps width and height to zero.
            if (hMonitor != IntPtr.Zero)
            {
                MONITORINFO monitorInfo = User32.GetMonitorInfo(hMonitor);
                screen = new Rect(monitorInfo.Monitor.Position, monitorInfo.Monitor.Size);
            }

            // Translate the co-ordinates back to be DPI-dependant
            return DpiHelper.DeviceToLogicalUnits(screen);
        }
        #endregion // Private Methods
    } // LORVIVIO.Editor.Controls.Screen {Class}
} // LORVIVIO.Editor.Controls {Namespace}
