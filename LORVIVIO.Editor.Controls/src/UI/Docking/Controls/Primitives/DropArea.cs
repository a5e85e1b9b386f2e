using System.Windows;
using LORVIVIO.Editor.UI.Native;

namespace LORVIVIO.Editor.UI.Docking.Controls.Primitives
{
    /// <summary>
    /// Represents a region within the docking system that contains drop targets for where a item.
    /// </summary>
    internal class DropArea
    {
        #region Fields
        /// <summary>
        /// Screen bounds are kept separately from Bounds so that screen points can be hit-tested
        /// and translated into the parent's coordinates.
        /// </summary>
        private readonly Rect _screenBounds;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="DropArea"/> class.
        /// </summary>
        public DropArea(Rect screenBounds, Rect bounds, DropTargetCollection targets)
        {
            _screenBounds = screenBounds;
            Bounds = bounds;
            DropTargets = targets;
        }
        #endregion Constructors

        #region Properties
        /// <summary>
        /// Gets the bounds of this instance (retative to the views parent).
        /// </summary>
        public Rect Bounds { get; }

        /// <summary>
        /// Gets the collection of drop targets that are children of this instance.
        /// </summary>
        public DropTargetCollection DropTargets { get; }
        #endregion Properties

        #region Methods
        /// <summary>
        /// Determines whether the given point with in this drop area.
        /// </summary>
        /// <param name="point">
        /// The point to test (in screen coordinates).
        /// </param>
        /// <returns>
        /// True if this area contains the given point; otherwise, false.
        /// </returns>
        public bool ContainsScreenPoint(in POINT point)
        {
            // The test is done in screen coordinates against the screen bounds, not against
            // Bounds.
            return _screenBounds.Contains(point.X, point.Y);
        }

        /// <summary>
        /// Translates the specified point in the screen into a corresponding point within this
        /// target area.
        /// </summary>
        /// <param name="point">
        /// The point to translate.
        /// </param>
        /// <returns>
        /// A point that is the translation of the given point.
        /// </returns>
        public Point TranslateScreenPoint(Point point)
        {
            // This shifts the point from screen space into the parent's space. For example, with
            // screen bounds at (500, 300) and Bounds at (20, 10), the screen point (530, 340) maps
            // to (50, 50).
            return
                new Point()
                {
                    X = point.X - _screenBounds.X + this.Bounds.X,
                    Y = point.Y - _screenBounds.Y + this.Bounds.Y
                };
        }
        #endregion Methods
    } // LORVIVIO.Editor.UI.Docking.Controls.Primitives.DropArea {Class}
} // LORVIVIO.Editor.UI.Docking.Controls.Primitives {Namespace}
