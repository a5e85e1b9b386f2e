using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using LORVIVIO.Editor.UI.Native;

namespace LORVIVIO.Editor.UI.Docking.Controls.Primitives
{
    /// <summary>
    /// The transparent window laid over the window a view group is dragged across: it shows
    /// the drop indicators of the areas under the cursor and the preview of where the group
    /// would land, and never takes the mouse or the focus.
    /// </summary>
    internal class RsDockingOverlayWindow : Window
    {
        #region Fields
        /// <summary>
        /// The canvas the indicators and the preview are drawn on.
        /// </summary>
        private readonly Canvas _canvas = new Canvas();

        /// <summary>
        /// The shape that shows the preview geometry.
        /// </summary>
        private readonly Path _preview;

        /// <summary>
        /// The indicators shown for each shown area, with the targets they stand for.
        /// </summary>
        private readonly Dictionary<DropArea, List<KeyValuePair<IDropTarget, FrameworkElement>>> _shownAreas =
            new Dictionary<DropArea, List<KeyValuePair<IDropTarget, FrameworkElement>>>();
        #endregion // Fields

        #region Constructors
        /// <summary>
        /// Initialises a new instance of the <see cref="RsDockingOverlayWindow"/> class.
        /// </summary>
        public RsDockingOverlayWindow()
        {
            this.WindowStyle = WindowStyle.None;
            this.AllowsTransparency = true;
            this.Background = Brushes.Transparent;
            this.ShowInTaskbar = false;
            this.ShowActivated = false;
            this.Topmost = true;
            this.ResizeMode = ResizeMode.NoResize;
            this.IsHitTestVisible = false;
            this._preview = new Path
            {
                Fill = new SolidColorBrush(Color.FromArgb(0x60, 0x1E, 0x90, 0xFF)),
                Stroke = new SolidColorBrush(Color.FromArgb(0xC0, 0x1E, 0x90, 0xFF)),
                StrokeThickness = 1.0,
                Visibility = Visibility.Collapsed,
            };
            this._canvas.Children.Add(this._preview);
            this.Content = this._canvas;
        }
        #endregion // Constructors

        #region Methods
        /// <summary>
        /// Places the overlay over the window of the specified target.
        /// </summary>
        /// <param name="target">The window target.</param>
        public void Attach(WindowDropTarget target)
        {
            RECT bounds = target.ScreenBounds;
            double scale = target.Window.GetInverseDpiScale();
            this.Left = bounds.Left * scale;
            this.Top = bounds.Top * scale;
            this.Width = bounds.Width * scale;
            this.Height = bounds.Height * scale;
        }

        /// <summary>
        /// Gets the target whose indicator lies under the specified screen point.
        /// </summary>
        /// <param name="x">The x-coordinate of the point, in screen pixels.</param>
        /// <param name="y">The y-coordinate of the point, in screen pixels.</param>
        /// <returns>The target; null when no indicator lies under the point.</returns>
        public IDropTarget GetTargetFromScreenPoint(int x, int y)
        {
            foreach (List<KeyValuePair<IDropTarget, FrameworkElement>> indicators in this._shownAreas.Values)
            {
                foreach (KeyValuePair<IDropTarget, FrameworkElement> indicator in indicators)
                {
                    if (indicator.Key.ScreenBounds.Contains(x, y))
                    {
                        return indicator.Key;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Removes the indicators of every area.
        /// </summary>
        public void HideAllAreas()
        {
            foreach (DropArea area in new List<DropArea>(this._shownAreas.Keys))
            {
                this.HideArea(area);
            }
        }

        /// <summary>
        /// Removes the indicators of the specified area.
        /// </summary>
        /// <param name="area">The area.</param>
        public void HideArea(DropArea area)
        {
            List<KeyValuePair<IDropTarget, FrameworkElement>> indicators;
            if (this._shownAreas.TryGetValue(area, out indicators))
            {
                foreach (KeyValuePair<IDropTarget, FrameworkElement> indicator in indicators)
                {
                    this._canvas.Children.Remove(indicator.Value);
                }

                this._shownAreas.Remove(area);
            }
        }

        /// <summary>
        /// Hides the preview.
        /// </summary>
        public void HidePreviewGeometry()
        {
            this._preview.Data = null;
            this._preview.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Shows an indicator for each target of the specified area.
        /// </summary>
        /// <param name="area">The area.</param>
        public void ShowArea(DropArea area)
        {
            if (this._shownAreas.ContainsKey(area))
            {
                return;
            }

            List<KeyValuePair<IDropTarget, FrameworkElement>> indicators = new List<KeyValuePair<IDropTarget, FrameworkElement>>();
            foreach (IDropTarget target in GetTargets(area.DropTargets))
            {
                Rect screen = target.ScreenBounds;
                Point topLeft = area.TranslateScreenPoint(screen.TopLeft);
                Point bottomRight = area.TranslateScreenPoint(screen.BottomRight);
                Border indicator = new Border
                {
                    Width = System.Math.Max(0.0, bottomRight.X - topLeft.X),
                    Height = System.Math.Max(0.0, bottomRight.Y - topLeft.Y),
                    Background = new SolidColorBrush(Color.FromArgb(0xA0, 0xF0, 0xF0, 0xF0)),
                    BorderBrush = new SolidColorBrush(Color.FromArgb(0xFF, 0x1E, 0x90, 0xFF)),
                    BorderThickness = new Thickness(1.0),
                };
                Canvas.SetLeft(indicator, topLeft.X);
                Canvas.SetTop(indicator, topLeft.Y);
                this._canvas.Children.Add(indicator);
                indicators.Add(new KeyValuePair<IDropTarget, FrameworkElement>(target, indicator));
            }

            this._shownAreas.Add(area, indicators);
        }

        /// <summary>
        /// Shows the preview of where the dragged group would land.
        /// </summary>
        /// <param name="geometry">The preview, in the coordinates of the attached window.</param>
        public void ShowPreviewGeometry(Geometry geometry)
        {
            this._preview.Data = geometry;
            this._preview.Visibility = Visibility.Visible;
        }

        private static IEnumerable<IDropTarget> GetTargets(DropTargetCollection targets)
        {
            IDropTarget[] edges = { targets.Center, targets.Left, targets.Right, targets.Top, targets.Bottom };
            foreach (IDropTarget target in edges)
            {
                if (target != null)
                {
                    yield return target;
                }
            }

            if (targets.TabTargets != null)
            {
                foreach (IDropTarget target in targets.TabTargets)
                {
                    yield return target;
                }
            }
        }
        #endregion // Methods
    } // LORVIVIO.Editor.UI.Docking.Controls.Primitives.RsDockingOverlayWindow {Class}
} // LORVIVIO.Editor.UI.Docking.Controls.Primitives {Namespace}
