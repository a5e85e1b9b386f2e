using System.Windows.Media;

namespace LORVIVIO.Editor.UI.Media
{
    /// <summary>
    /// Represents a solid colour resource that is determine by an alpha blend of two other colours.
    /// </summary>
    public sealed class AlphaBlendColourResource : ColourResource
    {
        /// <summary>
        /// Initialises a new instance of the <see cref="AlphaBlendColourResource"/> class.
        /// </summary>
        public AlphaBlendColourResource()
        {
        }

        /// <summary>
        /// Gets or sets the value determining how much the foreground colour has an effect
        /// on the background colour.
        /// </summary>
        public byte Alpha
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the background colour to use for this instance. This has priority over
        /// the one set on the background id property.
        /// </summary>
        public Color? Background
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the resource id for the background colour to use.
        /// </summary>
        public ThemeResourceId BackgroundId
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the foreground colour to use for this instance. This has priority over
        /// the one set on the foreground id property.
        /// </summary>
        public Color? Foreground
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the resource id for the foreground colour to use.
        /// </summary>
        public ThemeResourceId ForegroundId
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the colour and brush represented by this instance using the specified lookup
        /// collection to retrieve all resources that are required.
        /// </summary>
        /// <param name="lookup">
        /// The lookup collection containing all resources for the current theme.
        /// </param>
        /// <returns>
        /// The colour and brush to use when using this resource.
        /// </returns>
        internal override ColourAndBrush GetColourAndBrush(IColourResourceLookup lookup)
        {
            // A fixed colour takes priority over its resource id; the id is looked up only when
            // the matching colour property is null.
            Color background = this.GetBackground(lookup);
            Color foreground = this.GetForeground(lookup);

            // Alpha 0 gives the background and 255 gives the foreground. For example, Alpha 51
            // gives a weight of about 0.2, and foreground R 200 over background R 100 gives about
            // 0.2*200 + 0.8*100 = 120. The byte casts truncate rather than round.
            float weight = this.Alpha / 255f;
            byte red = (byte)((weight * foreground.R) + ((1 - weight) * background.R));
            byte green = (byte)((weight * foreground.G) + ((1 - weight) * background.G));
            byte blue = (byte)((weight * foreground.B) + ((1 - weight) * background.B));
            // The result keeps the foreground's alpha; the background's alpha plays no part.
            return new ColourAndBrush(Color.FromArgb(foreground.A, red, green, blue));
        }

        /// <summary>
        /// Gets the background colour that should be used when alpha blending.
        /// </summary>
        /// <param name="lookup">
        /// The resource lookup collection to use to find the colour.
        /// </param>
        /// <returns>
        /// The background colour that should be used when alpha blending.
        /// </returns>
        private Color GetBackground(IColourResourceLookup lookup)
        {
            Color? defined = this.Background;
            if (!defined.HasValue)
            {
                return lookup[this.BackgroundId].Colour;
            }

            return defined.GetValueOrDefault();
        }

        /// <summary>
        /// Gets the foreground colour that should be used when alpha blending.
        /// </summary>
        /// <param name="lookup">
        /// The resource lookup collection to use to find the colour.
        /// </param>
        /// <returns>
        /// The foreground colour that should be used when alpha blending.
        /// </returns>
        private Color GetForeground(IColourResourceLookup lookup)
        {
            Color? defined = this.Foreground;
            if (!defined.HasValue)
            {
                return lookup[this.ForegroundId].Colour;
            }

            return defined.GetValueOrDefault();
        }
    }
} // LORVIVIO.Editor.UI.Media
