using System.Windows.Media;

namespace LORVIVIO.Editor.UI.Media
{
    /// <summary>
    /// Represents a structure containing a colour value and a brush that uses the specified colour.
    /// This colour and brush structure is immutable so it can be stored away and shared between
    /// consumers if deemed appropriate.
    /// </summary>
    public readonly struct ColourAndBrush
    {
        /// <summary>
        /// Initialises a new instance of the <see cref="ColourAndBrush"/> struct.
        /// </summary>
        /// <param name="colour">
        /// The colour this instance represents.
        /// </param>
        public ColourAndBrush(Color colour)
        {
            Colour = colour;
            Brush = new SolidColorBrush(colour);
            // Freezing makes the brush read-only, so this struct can be shared between consumers
            // and across threads.
            if (Brush.CanFreeze)
            {
                Brush.Freeze();
            }
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="ColourAndBrush"/> struct.
        /// </summary>
        /// <param name="colour">
        /// The colour this instance represents.
        /// </param>
        /// <param name="alpha">
        /// The alpha value to use when creating the brush.
        /// </param>
        public ColourAndBrush(Color colour, byte alpha)
        {
            // The colour's own alpha is replaced by the alpha argument, and the stored Colour
            // reflects that.
            Colour = Color.FromArgb(alpha, colour.R, colour.G, colour.B);
            Brush = new SolidColorBrush(Colour);
            if (Brush.CanFreeze)
            {
                Brush.Freeze();
            }
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="ColourAndBrush"/> struct.
        /// </summary>
        /// <param name="colour">
        /// The colour to store.
        /// </param>
        /// <param name="brush">
        /// The brush to store.
        /// </param>
        public ColourAndBrush(Color colour, Brush brush)
        {
            Colour = colour;
            Brush = brush;
            // The caller's brush is frozen in place, so later changes to it throw. A null brush
            // fails here.
            if (Brush.CanFreeze)
            {
                Brush.Freeze();
            }
        }

        /// <summary>
        /// Gets the brush that uses the <see cref="Colour"/> to define its color.
        /// </summary>
        public Brush Brush { get; }

        /// <summary>
        /// Gets the colour this instance represents.
        /// </summary>
        public Color Colour { get; }
    }
} // LORVIVIO.Editor.UI.Media
