using System.Windows;
using System.Windows.Media;

namespace LORVIVIO.Editor.UI.Media
{
    /// <summary>
    /// Represents a colour resource that is determined by a linear gradient of colour stops.
    /// </summary>
    public sealed class LinearGradientColourResource : ColourResource
    {
        /// <summary>
        /// Initialises a new instance of the <see cref="LinearGradientColourResource"/> class.
        /// </summary>
        public LinearGradientColourResource()
        {
            // With no id set, CreateColour falls back to Colour and then to black.
            this.ColourId = ThemeResourceId.NotSet;
            this.GradientStops = new LinearGradientStopCollection();
        }

        /// <summary>
        /// Gets the colour property that is being targeted by this resource.
        /// </summary>
        public Color? Colour { get; set; }

        /// <summary>
        /// Gets or sets the id of the colour that should be used.
        /// </summary>
        public ThemeResourceId ColourId { get; set; }

        /// <summary>
        /// Gets or sets the end point value for the gradient brush.
        /// </summary>
        public Point EndPoint { get; set; }

        /// <summary>
        /// Gets the gradient stops that were defined.
        /// </summary>
        public LinearGradientStopCollection GradientStops { get; set; }

        /// <summary>
        /// Gets or sets the start point value for the gradient brush.
        /// </summary>
        public Point StartPoint { get; set; }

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
            // The single Colour and the gradient brush are resolved separately, and ColourAndBrush
            // freezes the brush.
            return new ColourAndBrush(
                this.CreateColour(lookup), this.CreateBrush(lookup));
        }

        /// <summary>
        /// Creates the gradient brush to use for this resource by resolving the colour resources
        /// into the respective values to use.
        /// </summary>
        /// <param name="lookup">
        /// The lookup collection containing all resources for the current theme.
        /// </param>
        /// <returns>
        /// The fully constructed brush to use with this resource.
        /// </returns>
        private LinearGradientBrush CreateBrush(IColourResourceLookup lookup)
        {
            GradientStopCollection stops = new GradientStopCollection();
            foreach (LinearGradientStopBase stop in this.GradientStops)
            {
                // Each stop resolves through the same lookup, so stops that reference ids take
                // part in its caching and cycle check.
                stops.Add(new GradientStop(stop.GetColour(lookup), stop.Offset));
            }

            LinearGradientBrush brush = new LinearGradientBrush();
            brush.EndPoint = this.EndPoint;
            brush.StartPoint = this.StartPoint;
            brush.GradientStops = stops;
            return brush;
        }

        /// <summary>
        /// Creates the colour for this resource by checking which options have been set.
        /// </summary>
        /// <param name="lookup">
        /// The lookup collection containing all resources for the current theme.
        /// </param>
        /// <returns>
        /// The colour that represents this resource.
        /// </returns>
        private Color CreateColour(IColourResourceLookup lookup)
        {
            // Here a set ColourId takes priority over a fixed Colour, the opposite of the order
            // used by AlphaBlendColourResource.
            if (this.ColourId != ThemeResourceId.NotSet)
            {
                return lookup[this.ColourId].Colour;
            }
            else if (this.Colour.HasValue)
            {
                return this.Colour.Value;
            }
            else
            {
                return Colors.Black;
            }
        }
    }
} // LORVIVIO.Editor.UI.Media
