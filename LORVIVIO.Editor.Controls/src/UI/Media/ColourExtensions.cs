using System.Windows.Media;

namespace LORVIVIO.Editor.UI.Media
{
    /// <summary>
    /// Provides extensions methods for the Color struct and related structs.
    /// </summary>
    public static class ColourExtensions
    {
        #region Methods

        /// <summary>
        /// Determines whether this colour has any transparency or not.
        /// </summary>
        /// <param name="rgbaColour">
        /// The RGB colour to check for transparency.
        /// </param>
        /// <returns>
        /// True if this colour object has alpha channel that isn't fully on; otherwise false.
        /// </returns>
        public static bool HasTransparency(this Color rgbaColour)
        {
            // Any alpha below 255 counts, including fully transparent 0.
            return rgbaColour.A != 255;
        }

        /// <summary>
        /// Converts this RGB colour to a HSV colour object.
        /// </summary>
        /// <param name="rgbaColour">
        /// The RGB colour whose value we want to convert.
        /// </param>
        /// <returns>
        /// The HSV version of the RGB colour.
        /// </returns>
        public static HsvColour ToHsvColour(this Color rgbaColour)
        {
            // Only R, G and B are passed on, so the colour's alpha is lost in the HSV result.
            return ColourUtilities.HsvFromRgb(rgbaColour.R, rgbaColour.G, rgbaColour.B);
        }

        /// <summary>
        /// Converts this RGB colour to a HSV colour object.
        /// </summary>
        /// <param name="rgbaColour">
        /// The RGB colour whose value we want to convert.
        /// </param>
        /// <param name="hsvColour">
        /// The hsv colour object whose value we want to populate.
        /// </param>
        public static void ToHsvColour(this Color rgbaColour, ref HsvColour hsvColour)
        {
            ColourUtilities.HsvFromRgb(rgbaColour.R, rgbaColour.G, rgbaColour.B, ref hsvColour);
        }

        /// <summary>
        /// Converts the HSV colour object to a RGB colour.
        /// </summary>
        /// <param name="hsvColour">
        /// The HSV colour object whose value we want to convert.
        /// </param>
        /// <param name="alpha">
        /// The alpha channel value to add to the colour.
        /// </param>
        /// <returns>
        /// The RGB version of the HSV colour.
        /// </returns>
        public static Color ToRgbaColour(this HsvColour hsvColour, byte alpha)
        {
            // The alpha is supplied separately because the HSV components carry none.
            return ColourUtilities.RgbaFromHsv(hsvColour.H, hsvColour.S, hsvColour.V, alpha);
        }

        /// <summary>
        /// Converts the HSV colour object to a RGB colour.
        /// </summary>
        /// <param name="hsvColour">
        /// The HSV colour object whose value we want to convert.
        /// </param>
        /// <param name="rgbaColour">
        /// The RGB colour to populate. The alpha channel value passed in is preserved and not
        /// changed.
        /// </param>
        public static void ToRgbaColour(this HsvColour hsvColour, ref Color rgbaColour)
        {
            // Only R, G and B are written. The colour's existing alpha is kept, and a hue outside
            // 0 to 360 leaves the colour black.
            ColourUtilities.RgbaFromHsv(hsvColour.H, hsvColour.S, hsvColour.V, ref rgbaColour);
        }
        #endregion
    }
} // LORVIVIO.Editor.UI.Media
