using System.Windows;

namespace LORVIVIO.Editor.Controls.MapViewport.Commands
{
    /// <summary>
    /// Arguments for AddAnnotationAction. PositionSet tells whether Position came from the caller
    /// or must still be asked for.
    /// </summary>
    public class AddAnnotationCommandArgs
    {
        /// <summary>
        /// Field for the <see cref="MapViewport"/> property.
        /// </summary>
        public readonly MapViewport _mapViewport;

        /// <summary>
        /// Private field for the <see cref="Position"/> property.
        /// </summary>
        private readonly Point _position;

        /// <summary>
        /// Private field for the <see cref="PositionSet"/> property.
        /// </summary>
        private readonly bool _positionSet;

        /// <summary>
        /// No position given: Position stays at (0, 0) and PositionSet is false.
        /// </summary>
        public AddAnnotationCommandArgs(MapViewport mapViewport)
        {
            this._mapViewport = mapViewport;
            this._positionSet = false;
        }

        /// <summary>
        /// Supplies a position, so no coordinates dialog is shown.
        /// </summary>
        public AddAnnotationCommandArgs(MapViewport mapViewport, Point position)
        {
            this._mapViewport = mapViewport;
            this._position = position;
            this._positionSet = true;
        }

        public MapViewport MapViewport
        {
            get { return this._mapViewport; }
        }

        /// <summary>
        /// Gets the position specified by the user to create a new annotation for.
        /// </summary>
        public Point Position
        {
            get { return this._position; }
        }

        public bool PositionSet
        {
            get { return this._positionSet; }
        }
    } // LORVIVIO.Editor.Controls.MapViewport.Commands.AddAnnotationCommandArgs {Class}
} // LORVIVIO.Editor.Controls.MapViewport.Commands {Namespace}
