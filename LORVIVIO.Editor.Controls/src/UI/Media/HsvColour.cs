using System;

namespace LORVIVIO.Editor.UI.Media
{
    /// <summary>
    /// A colour as hue (0 to 360 degrees), saturation (0 to 1) and value (0 to 1).
    /// </summary>
    public struct HsvColour : IEquatable<HsvColour>
    {
        #region Constructors
        /// <summary>
        /// Initialises a new instance of the <see cref="HsvColour"/> structure.
        /// </summary>
        /// <param name="h">The hue, 0 to 360 degrees.</param>
        /// <param name="s">The saturation, 0 to 1.</param>
        /// <param name="v">The value, 0 to 1.</param>
        public HsvColour(double h, double s, double v)
        {
            this.H = h;
            this.S = s;
            this.V = v;
        }
        #endregion // Constructors

        #region Properties
        /// <summary>
        /// Gets or sets the hue, 0 to 360 degrees.
        /// </summary>
        public double H { get; set; }

        /// <summary>
        /// Gets or sets the saturation, 0 to 1.
        /// </summary>
        public double S { get; set; }

        /// <summary>
        /// Gets or sets the value, 0 to 1.
        /// </summary>
        public double V { get; set; }
        #endregion // Properties

        #region Operators
        /// <summary>
        /// Determines whether two colours have the same components.
        /// </summary>
        public static bool operator ==(HsvColour left, HsvColour right)
        {
            return left.Equals(right);
        }

        /// <summary>
        /// Determines whether two colours differ in any component.
        /// </summary>
        public static bool operator !=(HsvColour left, HsvColour right)
        {
            return !left.Equals(right);
        }
        #endregion // Operators

        #region Methods
        /// <inheritdoc />
        public bool Equals(HsvColour other)
        {
            return this.H == other.H && this.S == other.S && this.V == other.V;
        }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            return obj is HsvColour other && this.Equals(other);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            return this.H.GetHashCode() ^ (this.S.GetHashCode() << 7) ^ (this.V.GetHashCode() << 14);
        }

        /// <inheritdoc />
        public override string ToString()
        {
            return String.Format(System.Globalization.CultureInfo.InvariantCulture, "H:{0} S:{1} V:{2}", this.H, this.S, this.V);
        }
        #endregion // Methods
    } // LORVIVIO.Editor.UI.Media.HsvColour {Struct}
} // LORVIVIO.Editor.UI.Media {Namespace}
