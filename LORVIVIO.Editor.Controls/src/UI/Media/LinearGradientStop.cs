using System.Windows.Media;

namespace LORVIVIO.Editor.UI.Media
{
    /// <summary>
    /// Represents a stop that will use fixed colour or a colour defined in the theme.
    /// </summary>
    public class LinearGradientStop : LinearGradientStopBase
    {
        /// <summary>
        /// Initialises a new instance of the <see cref="LinearGradientStop"/> class.
        /// </summary>
        public LinearGradientStop()
        {
            this.ColourId = ThemeResourceId.NotSet;
            this.Offset = 0;
        }

        /// <summary>
        /// Gets or sets an optional alpha value that should be applied to theme resource.
        /// </summary>
        public byte? Alpha { get; set; }

        /// <summary>
        /// Gets or sets the colour that this stop should be. If the id is set then the id value
        /// takes priority.
        /// </summary>
        public Color Colour { get; set; }

        /// <summary>
        /// Gets or sets the id of the colour that should be used.
        /// </summary>
        public ThemeResourceId ColourId { get; set; }

        /// <summary>
        /// Retrieves the colour that represents this stop using the specified resource lookup.
        /// </summary>
        /// <param name="lookup">
        /// The lookup that can be used to retrieve resources like text or background brushes.
        /// </param>
        /// <returns>
        /// The colour that represents this stop.
        /// </returns>
        public override Color GetColour(IColourResourceLookup lookup)
        {
            Color temp = this.Colour;
            // A set ColourId overrides Colour.
            if (this.ColourId != ThemeResourceId.NotSet)
            {
                temp = lookup[this.ColourId].Colour;
            }

            // Alpha replaces the colour's own alpha, whether the colour came from the theme or
            // from Colour.
            if (this.Alpha.HasValue)
            {
                return Color.FromArgb(this.Alpha.Value, temp.R, temp.G, temp.B);
            }

            return temp;
        }
    }
} // LORVIVIO.Editor.UI.Media
