/*
 * Describes an ellipse overlay for the map viewport: a centre point and a fixed width and height.
 * Its position and anchor can change later through SetProperty.
 */
using System.Windows;

namespace LORVIVIO.Editor.Controls.MapViewport.OverlayComponents
{
    /// <summary>
    /// An ellipse of the given size around a map position.
    /// </summary>
    public class Ellipse : ShapeComponent
    {
        #region Private Fields
        private Point _position;

        private PositionOrigin _positionOrigin;

        /// <summary>
        /// Width and height are readonly, so resizing means creating a new Ellipse.
        /// </summary>
        private readonly double _width;

        private readonly double _height;
        #endregion // Private Fields

        #region Constructor
        /// <summary>
        /// The given centre becomes Position, and PositionOrigin starts as Center to match it.
        /// </summary>
        public Ellipse(Point center, double width, double height)
        {
            _position = center;
            _positionOrigin = PositionOrigin.Center;
            _width = width;
            _height = height;
        }
        #endregion // Constructor

        #region Properties
        public double Height
        {
            get { return _height; }
        }

        public override Point Position
        {
            get { return _position; }
            // The string given to SetProperty must be kept equal to the property name when either
            // is renamed.
            set { SetProperty(ref _position, value, "Position"); }
        }

        public override PositionOrigin PositionOrigin
        {
            get { return _positionOrigin; }
            set { SetProperty(ref _positionOrigin, value, "PositionOrigin"); }
        }

        public double Width
        {
            get { return _width; }
        }
        #endregion // Properties
    } // LORVIVIO.Editor.Controls.MapViewport.OverlayComponents.Ellipse {Class}
} // LORVIVIO.Editor.Controls.MapViewport.OverlayComponents {Namespace}
