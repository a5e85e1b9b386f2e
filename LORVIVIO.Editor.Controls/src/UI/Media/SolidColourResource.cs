/*
 * Resolves a colour resource to a single colour, taken either from its own Colour or from another
 * themed resource, with an optional alpha override.
 */
using System.Windows.Markup;
using System.Windows.Media;

namespace LORVIVIO.Editor.UI.Media
{
    /// <summary>
    /// Element content written inside this resource in XAML sets Colour.
    /// </summary>
    [ContentProperty("Colour")]
    public sealed class SolidColourResource : ColourResource
    {
        #region Constructors
        /// <summary>
        /// Initialises a new instance of the <see cref="SolidColourResource"/> class.
        /// </summary>
        public SolidColourResource()
        {
            this.ColourId = ThemeResourceId.NotSet;
        }
        #endregion Constructors

        #region Properties
        public byte? Alpha { get; set; }

        public Color Colour { get; set; }

        public ThemeResourceId ColourId { get; set; }
        #endregion Properties

        #region Methods
        internal override ColourAndBrush GetColourAndBrush(IColourResourceLookup lookup)
        {
            Color colour = this.Colour;
            // When ColourId is set, Colour is ignored entirely; a looked-up 0xFF336699 with Alpha
            // 128 gives 0x80336699, keeping red, green and blue.
            if (this.ColourId != ThemeResourceId.NotSet)
            {
                colour = lookup[this.ColourId].Colour;
            }

            if (this.Alpha != null)
            {
                colour = Color.FromArgb(this.Alpha.Value, colour.R, colour.G, colour.B);
            }

            return new ColourAndBrush(colour);
        }
        #endregion Methods
    } // LORVIVIO.Editor.UI.Media.SolidColourResource {Class}
} // LORVIVIO.Editor.UI.Media {Namespace}
