// Stand-in for WPF's System.Windows.Media.Color and ColorConverter (PresentationCore): an ARGB colour and
// the conversion from "#RGB", "#ARGB", "#RRGGBB" and "#AARRGGBB" text, as the tracker client uses them.
using System;
using System.Globalization;

namespace System.Windows.Media
{
    /// <summary>
    /// A colour with alpha, red, green and blue channels.
    /// </summary>
    public struct Color : IEquatable<Color>
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }

        public static Color FromArgb(byte a, byte r, byte g, byte b)
        {
            return new Color { A = a, R = r, G = g, B = b };
        }

        public static Color FromRgb(byte r, byte g, byte b)
        {
            return FromArgb(255, r, g, b);
        }

        public bool Equals(Color other)
        {
            return A == other.A && R == other.R && G == other.G && B == other.B;
        }

        public override bool Equals(object obj)
        {
            return obj is Color && Equals((Color)obj);
        }

        public override int GetHashCode()
        {
            return (A << 24) | (R << 16) | (G << 8) | B;
        }

        public static bool operator ==(Color left, Color right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(Color left, Color right)
        {
            return !left.Equals(right);
        }

        public override string ToString()
        {
            return String.Format(CultureInfo.InvariantCulture, "#{0:X2}{1:X2}{2:X2}{3:X2}", A, R, G, B);
        }
    }

    /// <summary>
    /// Converts colour text to a <see cref="Color"/>.
    /// </summary>
    public class ColorConverter
    {
        /// <summary>
        /// Reads "#RGB", "#ARGB", "#RRGGBB" or "#AARRGGBB" (missing alpha is opaque); other text throws
        /// FormatException.
        /// </summary>
        public static object ConvertFromString(string value)
        {
            if (value == null)
                throw new ArgumentNullException("value");
            string hex = value.Trim();
            uint argb;
            if (!hex.StartsWith("#") || !UInt32.TryParse(hex.Substring(1), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out argb))
                throw new FormatException(String.Format("Token is not valid: '{0}'.", value));
            switch (hex.Length - 1)
            {
                case 3:
                case 4:
                    uint a = hex.Length == 4 ? 0xF : (argb >> 12) & 0xF;
                    return Color.FromArgb((byte)(a * 17), (byte)(((argb >> 8) & 0xF) * 17), (byte)(((argb >> 4) & 0xF) * 17), (byte)((argb & 0xF) * 17));
                case 6:
                    return Color.FromArgb(255, (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);
                case 8:
                    return Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);
                default:
                    throw new FormatException(String.Format("Token is not valid: '{0}'.", value));
            }
        }
    }
}
