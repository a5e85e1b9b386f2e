/*
 * Describes a text label overlay for the map viewport: fixed content, plus a position and an
 * anchor that can change after creation through SetProperty.
 */
using System.Windows;

namespace LORVIVIO.Editor.Controls.MapViewport.OverlayComponents
{
    /// <summary>
    /// A text label placed at a map position.
    /// </summary>
    public class Text : Component
    {
        #region Private Fields
        private readonly string _content;

        private Point _position;

        private PositionOrigin _positionOrigin;
        #endregion // Private Fields

        #region Constructor
        /// <summary>
        /// Unlike Ellipse, the caller chooses the anchor. Content is stored as given, null
        /// included, and cannot change afterwards.
        /// </summary>
        public Text(string content, Point position, PositionOrigin positionOrigin)
        {
            _content = content;
            _position = position;
            _positionOrigin = positionOrigin;
        }
        #endregion // Constructor

        #region Properties
        public string Content
        {
            get { return _content; }
        }

        public override Point Position
        {
            get { return _position; }
            // As with PositionOrigin below, the literal name passed to SetProperty has to follow
            // the property name.
            set { SetProperty(ref _position, value, "Position"); }
        }

        public override PositionOrigin PositionOrigin
        {
            get { return _positionOrigin; }
            set { SetProperty(ref _positionOrigin, value, "PositionOrigin"); }
        }
        #endregion // Properties
    } // LORVIVIO.Editor.Controls.MapViewport.OverlayComponents.Text {Class}
} // LORVIVIO.Editor.Controls.MapViewport.OverlayComponents {Namespace}
