using System;
using System.ComponentModel;
using System.Globalization;

namespace LORVIVIO.Editor.Controls
{
    /// <summary>
    /// The length of one pane of a splitter: a number of stretch units, or a share of the
    /// space left over (fill).
    /// </summary>
    [TypeConverter(typeof(SplitterLengthConverter))]
    public struct SplitterLength : IEquatable<SplitterLength>
    {
        #region Constructors
        /// <summary>
        /// Initialises a new instance of the <see cref="SplitterLength"/> structure.
        /// </summary>
        /// <param name="value">
        /// The number of units.
        /// </param>
        /// <param name="type">
        /// The kind of unit.
        /// </param>
        public SplitterLength(double value, SplitterUnitType type)
        {
            this.Value = value;
            this.SplitterUnitType = type;
        }
        #endregion // Constructors

        #region Properties
        /// <summary>
        /// Gets the number of units.
        /// </summary>
        public double Value { get; }

        /// <summary>
        /// Gets the kind of unit.
        /// </summary>
        public SplitterUnitType SplitterUnitType { get; }
        #endregion // Properties

        #region Methods
        /// <summary>
        /// Determines whether two lengths have the same value and unit.
        /// </summary>
        public static bool operator ==(SplitterLength left, SplitterLength right)
        {
            return left.Equals(right);
        }

        /// <summary>
        /// Determines whether two lengths differ in value or unit.
        /// </summary>
        public static bool operator !=(SplitterLength left, SplitterLength right)
        {
            return !left.Equals(right);
        }

        /// <summary>
        /// Determines whether this length has the same value and unit as another.
        /// </summary>
        public bool Equals(SplitterLength other)
        {
            return this.Value == other.Value && this.SplitterUnitType == other.SplitterUnitType;
        }

        /// <summary>
        /// Determines whether this length equals the specified object.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is SplitterLength && this.Equals((SplitterLength)obj);
        }

        /// <summary>
        /// Gets a hash code from the value and unit.
        /// </summary>
        public override int GetHashCode()
        {
            return this.Value.GetHashCode() ^ (int)this.SplitterUnitType;
        }

        /// <summary>
        /// Writes the length in the form the converter reads, for example "2*" or "1.5".
        /// </summary>
        public override string ToString()
        {
            return new SplitterLengthConverter().ToString(this, CultureInfo.InvariantCulture);
        }
        #endregion // Methods
    } // LORVIVIO.Editor.Controls.SplitterLength {Struct}
} // LORVIVIO.Editor.Controls {Namespace}
