using System;

namespace LORVIVIO.Editor.Controls.Converters
{
    /// <summary>
    /// Converts from a numeric value to a boolean value depending on the comparison operator.
    /// </summary>
    public class CompareNumericConverter : ValueConverter<object, bool>
    {
        /// <summary>
        /// Gets or sets the value that defines how the comparison operation is to behave.
        /// </summary>
        public CompareNumericOperator Comparison { get; set; }

        /// <summary>
        /// Gets or sets the value to be used to perform the comparison against.
        /// </summary>
        public double CompareAgainstValue { get; set; } = 1;

        /// <summary>
        /// Converts the specified numeric value from source type to the destination type.
        /// </summary>
        /// <param name="value">
        /// The value produced by the binding source.
        /// </param>
        /// <returns>
        /// A converted value that is the result of performing the correct comparison operation
        /// between the specified values.
        /// </returns>
        protected override bool ConvertOverride(object value)
        {
            // Only these seven boxed numeric types are accepted; any other type, including null,
            // reaches the default branch and throws.
            switch (value)
            {
                case byte valueCasted:
                    return PerformComparison(valueCasted);
                case short valueCasted:
                    return PerformComparison(valueCasted);
                case int valueCasted:
                    return PerformComparison(valueCasted);
                case long valueCasted:
                    return PerformComparison(valueCasted);
                case float valueCasted:
                    return PerformComparison(valueCasted);
                case double valueCasted:
                    return PerformComparison(valueCasted);
                case decimal valueCasted:
                    return PerformComparison(valueCasted);
                default:
                    throw new Exception($"Unrecognized numeric type '{value?.GetType().Name ?? "<null>"}'.");
            }
        }

        /// <summary>
        /// Performs the configured comparison operation between the specified value and the
        /// compare against value.
        /// </summary>
        /// <param name="valueCasted">
        /// The source value that will be used in the comparison operation.
        /// </param>
        /// <returns>
        /// The result of performing the configured comparison operation between the specified
        /// value and the compare against value.
        /// </returns>
        private bool PerformComparison<T>(T valueCasted)
        {
            // Convert the base value and compare the value against it.
            dynamic a = valueCasted;
            // The threshold is converted into the value's own type, so the comparison runs in that
            // type. With an int value and a threshold of 2.5, the threshold becomes 2, so 2
            // EqualTo gives true. A threshold outside the type's range, such as 300 for a byte,
            // throws during the conversion.
            dynamic b = (T)System.Convert.ChangeType(CompareAgainstValue, typeof(T));

            // The operands are dynamic, so the operator is resolved at run time for the type T.
            switch (Comparison)
            {
                case CompareNumericOperator.EqualTo:
                    return (bool)(a == b);
                case CompareNumericOperator.LessThan:
                    return (bool)(a < b);
                case CompareNumericOperator.LessThanOrEqualTo:
                    return (bool)(a <= b);
                case CompareNumericOperator.GreaterThan:
                    return (bool)(a > b);
                case CompareNumericOperator.GreaterThanOrEqualTo:
                    return (bool)(a >= b);
                default:
                    // An enum value not listed here, such as one cast from an integer, ends here
                    // and throws.
                    throw new Exception("Unrecognized comparison operator.");
            }
        }
    }
}
