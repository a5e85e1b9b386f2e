/*
 * Shows or hides an element by comparing a bound integer with a threshold using a chosen operator.
 * The constructor sets the threshold, the visibility used when the test fails, and the operator.
 * The properties let markup change each of these afterwards. Convert passes the value and
 * VisibilityCount to Compare and returns Visible when the test holds, otherwise FailedValue.
 */
using System;
using System.Windows;

namespace LORVIVIO.Editor.Controls.Converters
{
    /// <summary>
    /// Converts from an int to a Visibility
    /// </summary>
    public class IntegerToVisibilityConverter : ValueConverter<int, Visibility>
    {
        /// <summary>
        /// Must be one of the six operators Compare knows. Any other string is accepted here but
        /// makes every later conversion throw.
        /// </summary>
        private string _comparisonOperation;
        private Visibility _failedValue;
        private int _visibilityCount;

        #region Constructors
        /// <summary>
        /// default constructor
        /// </summary>
        public IntegerToVisibilityConverter() : this(1, true)
        {
        }

        /// <summary>
        /// Constructs an IntegerToVisibilityConverter
        /// </summary>
        /// <param name="visibilityCount"></param>
        /// <param name="collapse"></param>
        /// <param name="comparisonOperation"></param>
        public IntegerToVisibilityConverter(int visibilityCount, bool collapse, string comparisonOperation = ">=")
        {
            this._visibilityCount = visibilityCount;
            // Collapsed removes the element from layout, while Hidden keeps its space.
            if (collapse)
                this._failedValue = Visibility.Collapsed;
            else
                this._failedValue = Visibility.Hidden;
            this._comparisonOperation = comparisonOperation;
        }
        #endregion

        #region Properties

        public string ComparisonOperation
        {
            get { return this._comparisonOperation; }
            set { this._comparisonOperation = value; }
        }

        public Visibility FailedValue
        {
            get { return _failedValue; }
            set { _failedValue = value; }
        }

        public int VisibilityCount
        {
            get { return _visibilityCount; }
            set { _visibilityCount = value; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// When overridden in a derived class, converts from an integer to a Visibility
        /// </summary>
        /// <param name="value"></param>
        /// <param name="param"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        protected override Visibility Convert(int value, Object param, System.Globalization.CultureInfo culture)
        {
            // With the defaults (1, ">="), a value of 0 tests 0 >= 1, which is false, so it gives
            // Collapsed. A value of 3 gives Visible.
            return Compare(value, this.VisibilityCount) ? Visibility.Visible : this.FailedValue;
        }

        private bool Compare(int valueA, int valueB)
        {
            // The operator is matched as an exact string, so a variant such as "=>" or " >"
            // reaches the default branch.
            switch (_comparisonOperation)
            {
                case ">":
                    return (valueA > valueB);
                case ">=":
                    return (valueA >= valueB);
                case "<":
                    return (valueA < valueB);
                case "<=":
                    return (valueA <= valueB);
                case "==":
                    return (valueA == valueB);
                case "!=":
                    return !(valueA == valueB);
                default:
                    throw new ArgumentException("Unknown comparison operator: " + _comparisonOperation);
            }
        }
        #endregion // Methods

    } // LORVIVIO.Editor.Controls.Converters.IntegerToVisibilityConverter {Class}
} // LORVIVIO.Editor.Controls.Converters {Namespace}
