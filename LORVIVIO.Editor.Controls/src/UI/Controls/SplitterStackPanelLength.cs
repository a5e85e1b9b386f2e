using System;
using System.ComponentModel;

namespace LORVIVIO.Editor.UI.Controls
{
    /// <summary>
    /// The length of a child of a <see cref="RsSplitterStackPanel"/>: a stretch length is a size
    /// in device-independent units, a fill length is a share of the space the stretch children
    /// leave ("*", "2*").
    /// </summary>
    [TypeConverter(typeof(SplitterStackPanelLengthConverter))]
    public struct SplitterStackPanelLength : IEquatable<SplitterStackPanelLength>
    {
        #region Constructors
        /// <summary>
        /// Initialises a new instance of the <see cref="SplitterStackPanelLength"/> structure as
        /// a stretch length.
        /// </summary>
        /// <param name="value">The size.</param>
        public SplitterStackPanelLength(double value)
            : this(value, SplitterStackPanelLengthUnitType.Stretch)
        {
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="SplitterStackPanelLength"/> structure.
        /// </summary>
        /// <param name="value">The size or share.</param>
        /// <param name="unitType">The unit of the value.</param>
        public SplitterStackPanelLength(double value, SplitterStackPanelLengthUnitType unitType)
        {
            if (Double.IsNaN(value) || Double.IsInfinity(value) || value < 0.0)
            {
                throw new ArgumentOutOfRangeException(nameof(value));
            }

            this.Value = value;
            this.UnitType = unitType;
        }
        #endregion // Constructors

        #region Properties
        /// <summary>
        /// Gets a fill length of one share ("*").
        /// </summary>
        public static SplitterStackPanelLength UnitFill => new SplitterStackPanelLength(1.0, SplitterStackPanelLengthUnitType.Fill);

        /// <summary>
        /// Gets a value indicating whether this is a fill length.
        /// </summary>
        public bool IsFill => this.UnitType == SplitterStackPanelLengthUnitType.Fill;

        /// <summary>
        /// Gets a value indicating whether this is a stretch length.
        /// </summary>
        public bool IsStretch => this.UnitType == SplitterStackPanelLengthUnitType.Stretch;

        /// <summary>
        /// Gets the unit of the value.
        /// </summary>
        public SplitterStackPanelLengthUnitType UnitType { get; }

        /// <summary>
        /// Gets the size or share.
        /// </summary>
        public double Value { get; }
        #endregion // Properties

        #region Operators
        /// <summary>
        /// Determines whether two lengths are equal.
        /// </summary>
        public static bool operator ==(SplitterStackPanelLength left, SplitterStackPanelLength right)
        {
            return left.Equals(right);
        }

        /// <summary>
        /// Determines whether two lengths differ.
        /// </summary>
        public static bool operator !=(SplitterStackPanelLength left, SplitterStackPanelLength right)
        {
            return !left.Equals(right);
        }
        #endregion // Operators

        #region Methods
        /// <inheritdoc />
        public bool Equals(SplitterStackPanelLength other)
        {
            return this.UnitType == other.UnitType && this.Value == other.Value;
        }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            return obj is SplitterStackPanelLength other && this.Equals(other);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            return this.Value.GetHashCode() ^ (int)this.UnitType;
        }

        /// <inheritdoc />
        public override string ToString()
        {
            return SplitterStackPanelLengthConverter.ToString(this);
        }
        #endregion // Methods
    } // LORVIVIO.Editor.UI.Controls.SplitterStackPanelLength {Struct}
} // LORVIVIO.Editor.UI.Controls {Namespace}
