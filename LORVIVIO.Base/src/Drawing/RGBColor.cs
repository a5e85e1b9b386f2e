using System;

namespace LORVIVIO.Base.Drawing
{
    /// <summary>
    /// A colour given by its red, green and blue channels, each from 0 to 255.
    /// </summary>
    public struct RGBColor
    {
        #region Constructors
        /// <summary>
        /// Initialises a new instance of the <see cref="RGBColor"/> structure.
        /// </summary>
        /// <param name="red">
        /// The red channel.
        /// </param>
        /// <param name="green">
        /// The green channel.
        /// </param>
        /// <param name="blue">
        /// The blue channel.
        /// </param>
        public RGBColor(byte red, byte green, byte blue)
        {
            this.Red = red;
            this.Green = green;
            this.Blue = blue;
        }
        #endregion // Constructors

        #region Properties
        /// <summary>
        /// Gets or sets the red channel.
        /// </summary>
        public byte Red { get; set; }

        /// <summary>
        /// Gets or sets the green channel.
        /// </summary>
        public byte Green { get; set; }

        /// <summary>
        /// Gets or sets the blue channel.
        /// </summary>
        public byte Blue { get; set; }
        #endregion // Properties

        #region Operators
        /// <summary>
        /// Converts a hue, saturation and lightness colour to red, green and blue.
        /// </summary>
        /// <param name="hsl">
        /// The colour to convert.
        /// </param>
        public static explicit operator RGBColor(HSLColor hsl)
        {
            double h = hsl.Hue / 360.0;
            double s = hsl.Saturation;
            double l = hsl.Lightness;
            if (s <= 0.0)
            {
                byte grey = ToByte(l);
                return new RGBColor(grey, grey, grey);
            }

            double q = l < 0.5 ? l * (1.0 + s) : l + s - (l * s);
            double p = (2.0 * l) - q;
            return new RGBColor(
                ToByte(HueToChannel(p, q, h + (1.0 / 3.0))),
                ToByte(HueToChannel(p, q, h)),
                ToByte(HueToChannel(p, q, h - (1.0 / 3.0))));
        }
        #endregion // Operators

        #region Private Methods
        /// <summary>
        /// Gives one channel, from 0 to 1, for a hue position from 0 to 1.
        /// </summary>
        private static double HueToChannel(double p, double q, double t)
        {
            if (t < 0.0)
            {
                t += 1.0;
            }

            if (t > 1.0)
            {
                t -= 1.0;
            }

            if (t < 1.0 / 6.0)
            {
                return p + ((q - p) * 6.0 * t);
            }

            if (t < 0.5)
            {
                return q;
            }

            if (t < 2.0 / 3.0)
            {
                return p + ((q - p) * ((2.0 / 3.0) - t) * 6.0);
            }

            return p;
        }

        /// <summary>
        /// Scales a channel from 0 to 1 up to a byte, clamping values outside the range.
        /// </summary>
        private static byte ToByte(double value)
        {
            return (byte)System.Math.Round(System.Math.Max(0.0, System.Math.Min(1.0, value)) * 255.0);
        }
        #endregion // Private Methods
    } // LORVIVIO.Base.Drawing.RGBColor {Struct}
} // LORVIVIO.Base.Drawing {Namespace}
