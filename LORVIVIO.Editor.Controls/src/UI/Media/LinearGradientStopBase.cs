using System.Windows.Media;

namespace LORVIVIO.Editor.UI.Media
{
    /// <summary>
    /// Represents a stop within a gradient colour that can then generate a brush.
    /// </summary>
    public abstract class LinearGradientStopBase
    {
        /// <summary>
        /// Gets or sets the offset of this stop.
        /// </summary>
        public double Offset { get; set; }

        /// <summary>
        /// Retrieves the colour that represents this stop using the specified resource lookup.
        /// </summary>
        /// <param name="lookup">
        /// The lookup that can be used to retrieve resources like text or background brushes.
        /// </param>
        /// <returns>
        /// The colour that represents this stop.
        /// </returns>
        public abstract Color GetColour(IColourResourceLookup lookup);
    }
} // LORVIVIO.Editor.UI.Media
