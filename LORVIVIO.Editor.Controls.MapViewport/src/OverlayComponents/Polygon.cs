/*
 * Stores the outline's points in a frozen collection and takes the starting Position from the
 * smallest X and smallest Y among them, with a TopLeft origin. Position and PositionOrigin then
 * change only through their setters, which go through SetProperty; setting Position does not move
 * the stored points.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace LORVIVIO.Editor.Controls.MapViewport.OverlayComponents
{
    /// <summary>
    /// A closed outline through map points; its position is the top left of its bounds.
    /// </summary>
    public class Polygon : ShapeComponent
    {
        #region Private Fields
        private readonly IList<Point> _points;

        private Point _position;

        private PositionOrigin _positionOrigin;
        #endregion // Private Fields

        #region Constructor
        public Polygon(IEnumerable<Point> points)
        {
            // A frozen point collection, which the viewport's polygon template draws.
            PointCollection pointCollection = new PointCollection(points);
            // Once frozen, the collection can no longer be changed: adding or removing points
            // through Points throws.
            pointCollection.Freeze();
            _points = pointCollection;
            _positionOrigin = PositionOrigin.TopLeft;
            // Min throws on an empty sequence, so with no points Position stays at (0,0).
            if (_points.Any())
            {
                // For example, the points (4,7), (2,9) and (6,3) give (2,3), which need not be one
                // of the points.
                _position = new Point(_points.Min(p => p.X), _points.Min(p => p.Y));
            }
        }
        #endregion // Constructor

        #region Properties
        public IList<Point> Points
        {
            get { return _points; }
        }

        public override Point Position
        {
            get { return _position; }
            set { SetProperty(ref _position, value, "Position"); }
        }

        public override PositionOrigin PositionOrigin
        {
            get { return _positionOrigin; }
            set { SetProperty(ref _positionOrigin, value, "PositionOrigin"); }
        }
        #endregion // Properties
    } // LORVIVIO.Editor.Controls.MapViewport.OverlayComponents.Polygon {Class}
} // LORVIVIO.Editor.Controls.MapViewport.OverlayComponents {Namespace}
