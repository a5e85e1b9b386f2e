using System.Globalization;
using System.Windows.Media;

namespace LORVIVIO.Editor.UI.Media
{
    /// <summary>
    /// Represents a colour with an alpha, red, green and blue channel.
    /// </summary>
    public readonly struct PixelColour
    {
        #region Fields
        /// <summary>
        /// The completely transparent colour.
        /// </summary>
        public static readonly PixelColour Transparent = new PixelColour(0, 0, 0, 0, 0, 0, 0);
        #endregion Fields

        #region Constructors
        /// <summary>
        /// Initialises a new instance of the <see cref="PixelColour"/> struct.
        /// </summary>
        /// <param name="hue"></param>
        /// <param name="saturation"></param>
        /// <param name="lightness"></param>
        /// <param name="alpha"></param>
        /// <param name="red"></param>
        /// <param name="green"></param>
        /// <param name="blue"></param>
        private PixelColour(double hue, double saturation, double lightness, byte alpha, byte red, byte green, byte blue)
        {
            this.Alpha = alpha;
            this.Red = red;
            this.Green = green;
            this.Blue = blue;

            this.Hue = hue;
            if (this.Hue < 0.0)
            {
                this.Hue += 1.0;
            }

            if (this.Hue > 1.0)
            {
                this.Hue -= 1.0;
            }

            this.Saturation = saturation;
            this.Lightness = lightness;
        }
        #endregion Constructors

        #region Properties
        /// <summary>
        /// Gets the alpha channel value.
        /// </summary>
        public byte Alpha { get; }

        /// <summary>
        /// Gets the blue channel value.
        /// </summary>
        public byte Blue { get; }

        /// <summary>
        /// Gets the green channel value.
        /// </summary>
        public byte Green { get; }

        /// <summary>
        /// Gets the hue of this colour in the range [0.0, 1.0]
        /// </summary>
        public double Hue { get; }

        /// <summary>
        /// Gets a value indicating whether this colour is completely transparent.
        /// </summary>
        public bool IsTransparent => this.Alpha == 0;

        /// <summary>
        /// Gets the lightness of this colour in the range [0.0, 1.0]
        /// </summary>
        public double Lightness { get; }

        /// <summary>
        /// Gets the red channel value.
        /// </summary>
        public byte Red { get; }

        /// <summary>
        /// Gets the saturation of this colour in the range [0.0, 1.0]
        /// </summary>
        public double Saturation { get; }
        #endregion Properties

        #region Operators
        /// <summary>
        /// Determines whether two colours are not equal.
        /// </summary>
        /// <param name="a">The colour to test.</param>
        /// <param name="b">The colour to test against.</param>
        /// <returns>
        /// True if the colours are not equal; otherwise, false.
        /// </returns>
        public static bool operator !=(in PixelColour a, in PixelColour b)
        {
            return !Equals(a, b);
        }

        /// <summary>
        /// Determines whether two colours are equal.
        /// </summary>
        /// <param name="a">The colour to test.</param>
        /// <param name="b">The colour to test against.</param>
        /// <returns>
        /// True if both colours are equal; otherwise, false.
        /// </returns>
        public static bool operator ==(in PixelColour a, in PixelColour b)
        {
            return Equals(a, b);
        }
        #endregion Operators

        #region Methods
        /// <summary>
        /// Alpha is not taken from the source colour; FromRGB always produces an opaque result, so
        /// the alpha of colour is dropped.
        /// </summary>
        public static PixelColour FromColour(in Color colour)
        {
            return FromRGB(colour.R, colour.G, colour.B);
        }

        /// <summary>
        /// Returns a new colour based on the colour model provided.
        /// </summary>
        /// <param name="hue">The hue in the range [0, 1].</param>
        /// <param name="saturation">The saturation in the range [0, 1].</param>
        /// <param name="lightness">The brightness in the range [0, 1].</param>
        /// <param name="alpha">The amount of alpha in the range [0, 255].</param>
        /// <returns>
        /// The <see cref="PixelColour"/>.
        /// </returns>
        public static PixelColour FromHSL(double hue, double saturation, double lightness, byte alpha)
        {
            // With no saturation every channel equals the lightness, e.g. lightness 0.5 gives 127
            // for red, green and blue, since the cast truncates 127.5.
            if (saturation == 0)
            {
                byte light = (byte)(lightness * 255);
                return new PixelColour(hue, saturation, lightness, alpha, light, light, light);
            }

            double temp1;
            double temp2;
            // The two branches are the usual HSL split at mid lightness; temp1 is the upper
            // channel bound and temp2 the lower one, mirrored around the lightness.
            if (lightness < 0.5)
            {
                temp1 = lightness * (1 + saturation);
                temp2 = (2 * lightness) - temp1;
            }
            else
            {
                temp1 = lightness + saturation - (lightness * saturation);
                temp2 = (2 * lightness) - temp1;
            }

            // Red, green and blue are sampled a third of the hue circle apart, and GetRGBComponent
            // wraps offsets outside [0, 1].
            byte r = (byte)(GetRGBComponent(temp1, temp2, hue + (1.0 / 3.0)) * 255);
            byte g = (byte)(GetRGBComponent(temp1, temp2, hue) * 255);
            byte b = (byte)(GetRGBComponent(temp1, temp2, hue - (1.0 / 3.0)) * 255);

            return new PixelColour(hue, saturation, lightness, alpha, r, g, b);
        }

        /// <summary>
        /// Returns a new colour using the provided red, green and blue values.
        /// </summary>
        /// <param name="red">The red in the range [0, 255].</param>
        /// <param name="green">The green in the range [0, 255].</param>
        /// <param name="blue">The blue in the range [0, 255].</param>
        /// <returns>
        /// The <see cref="PixelColour"/>.
        /// </returns>
        public static PixelColour FromRGB(byte red, byte green, byte blue)
        {
            byte min = System.Math.Min(System.Math.Min(red, green), blue);
            byte max = System.Math.Max(System.Math.Max(red, green), blue);
            int delta = max - min;
            // Lightness is the mean of the brightest and darkest channel, e.g. max 200 and min 50
            // give 250 / 255 * 0.5, about 0.49.
            double lightness = ((max + min) / 255.0) * 0.5;
            // Grey input has no hue and no saturation; returning early also avoids dividing by a
            // zero delta below.
            if (delta == 0)
            {
                return new PixelColour(0, 0, lightness, 255, red, green, blue);
            }

            // Below mid lightness the saturation divides by max + min, otherwise by 510 - max -
            // min, keeping it within [0, 1].
            double temp = lightness < 0.5 ? max + min : 510 - max - min;
            double saturation = delta / temp;
            double mulFactor = 1.0 / (6.0 * delta);
            if (red == max)
            {
                // Hue is in turns, not degrees; the constructor adds 1 when green is below blue
                // and the offset goes negative.
                return new PixelColour((green - blue) * mulFactor, saturation, lightness, 255, red, green, blue);
            }

            if (green == max)
            {
                return new PixelColour((1.0 / 3.0) + ((blue - red) * mulFactor), saturation, lightness, 255, red, green, blue);
            }

            return new PixelColour((2.0 / 3.0) + ((red - green) * mulFactor), saturation, lightness, 255, red, green, blue);
        }

        /// <summary>
        /// Determines whether the specified object is a colour equal to this one.
        /// </summary>
        /// <param name="obj">The object to test.</param>
        /// <returns>
        /// True if the specified object is a colour equal to it; otherwise,
        /// false.
        /// </returns>
        public override bool Equals(object obj)
        {
            // Boxed colours of any other type, and null, are never equal to this one.
            PixelColour? other = obj as PixelColour?;
            if (!other.HasValue)
            {
                return false;
            }

            return Equals(this, other.Value);
        }

        /// <summary>
        /// The hash uses the same packed ARGB value as equality, so equal colours always hash
        /// alike.
        /// </summary>
        public override int GetHashCode()
        {
            return this.ToInteger().GetHashCode();
        }

        /// <summary>
        /// Returns a hexadecimal representation of this colour.
        /// </summary>
        /// <returns>
        /// A string containing the hexadecimal value.
        /// </returns>
        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "0x{0:X8}", this.ToInteger());
        }

        /// <summary>
        /// Determines whether two colour instance are equal.
        /// </summary>
        /// <param name="a">The first <see cref="PixelColour"/>.</param>
        /// <param name="b">The second <see cref="PixelColour"/>.</param>
        /// <returns>
        /// True if both colours are equal; otherwise, false.
        /// </returns>
        private static bool Equals(PixelColour a, PixelColour b)
        {
            // Only the packed channels are compared; hue, saturation and lightness are ignored, so
            // two colours built from different HSL input that round to the same bytes are equal.
            uint aInt = a.ToInteger();
            uint bInt = b.ToInteger();
            return aInt == bInt;
        }

        private static double GetRGBComponent(double temp1, double temp2, double channelTemp)
        {
            // Offsets of up to one third beyond either end are folded back into [0, 1].
            if (channelTemp < 0.0)
            {
                channelTemp += 1.0;
            }

            if (channelTemp > 1.0)
            {
                channelTemp -= 1.0;
            }

            // The channel rises linearly over the first sixth, stays at temp1 until one half,
            // falls until two thirds and stays at temp2 after that.
            if (channelTemp < (1.0 / 6.0))
            {
                return temp2 + ((temp1 - temp2) * 6.0 * channelTemp);
            }

            if (channelTemp < 0.5)
            {
                return temp1;
            }

            double result = temp2;
            if (channelTemp < (2.0 / 3.0))
            {
                result = temp2 + ((temp1 - temp2) * ((2.0 / 3.0) - channelTemp) * 6.0);
            }

            return result;
        }

        /// <summary>
        /// Returns the current colour as a single integer.
        /// </summary>
        /// <returns>
        /// A <see cref="uint"/> as the colour.
        /// </returns>
        private uint ToInteger()
        {
            // Packs the channels as 0xAARRGGBB, which is also the form ToString prints.
            return (uint)(this.Alpha << 24) | (uint)(this.Red << 16) | (uint)(this.Green << 8) | (this.Blue);
        }
        #endregion Methods
    }
}
