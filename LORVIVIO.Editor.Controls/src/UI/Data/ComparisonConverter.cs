using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace LORVIVIO.Editor.UI.Data
{
    /// <summary>
    /// Provides a base for all comparison converters to use that takes the source type and trigger
    /// type as separate generics.
    /// </summary>
    /// <typeparam name="TSource">
    /// The value that represents the type that will be originating from the binding.
    /// </typeparam>
    /// <typeparam name="TTrigger">
    /// The value that represents the value that will be used in the comparison.
    /// </typeparam>
    /// <typeparam name="TTarget">
    /// The value that represents the type that will be returned from the converted.
    /// </typeparam>
    public abstract class ComparisonConverter<TSource, TTrigger, TTarget> : BindingConverter<TSource, TTarget>
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="ComparisonConverter{TSource, TTrigger, TTarget}"/>
        /// class.
        /// </summary>
        protected ComparisonConverter()
        {
        }
        #endregion Constructors

        #region Properties
        /// <summary>
        /// Gets or sets the value that is returned from the converter when the comparison fails
        /// to pass.
        /// </summary>
        /// <value>
        /// The value type that is returned from the converter when the comparison fails to pass.
        /// </value>
        public TTarget ComparisonFailedValue { get; set; }

        /// <summary>
        /// Gets or sets the value that is returned from the converter when the comparison passes.
        /// </summary>
        /// <value>
        /// The value type that is returned from the converter when the comparison passes.
        /// </value>
        public TTarget ComparisonPastValue { get; set; }

        /// <summary>
        /// Gets or sets the operation that is to be used when performing the comparison.
        /// </summary>
        /// <value>
        /// The operation that is to be used when performing the comparison.
        /// </value>
        public ComparisonOperation Operation { get; set; }

        /// <summary>
        /// Gets or sets the trigger value that is to be used to trigger a true or false value to be
        /// returned by this converter.
        /// </summary>
        /// <value>
        /// The value type representing the trigger value of this converter.
        /// </value>
        public TTrigger TriggerValue { get; set; }
        #endregion Properties

        #region Methods
        /// <summary>
        /// Converts the supplied value to the <see cref="TTarget"/> representation.
        /// </summary>
        /// <param name="value">
        /// The value that is to be converted.
        /// </param>
        /// <returns>
        /// The value converted from the supplied top a <see cref="TSource"/> value.
        /// </returns>
        protected override TTarget ConvertOverride(TSource value)
        {
            // An invalid trigger value, such as an empty string in the length converters, always
            // gives ComparisonFailedValue and never reaches the comparison.
            SourceTriggerValue converted = this.GetTriggerTypeValueFromSource(value);
            if (converted.IsValid && this.ComparisonPasses(converted.Value))
            {
                return this.ComparisonPastValue;
            }

            return this.ComparisonFailedValue;
        }

        /// <summary>
        /// Converts the specified value from the <see cref="TSource"/> into a
        /// <see cref="SourceTriggerValue"/>.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <returns>The converted value.</returns>
        protected abstract SourceTriggerValue GetTriggerTypeValueFromSource(TSource value);

        /// <summary>
        /// When overridden in a derived class, returns the comparer that should be used to perform
        /// the comparison based on the trigger value type.
        /// </summary>
        /// <returns>
        /// The comparer that should be used to perform the comparison.
        /// </returns>
        protected virtual IComparer<TTrigger> GetComparerForTriggerType()
        {
            // Comparer.Default needs TTrigger to implement IComparable or IComparable<T>, or else
            // Compare throws at runtime.
            return Comparer<TTrigger>.Default;
        }

        /// <summary>
        /// Performs the comparison using this converters <see cref="TriggerValue"/> and the
        /// <see cref="Operation"/> to get the required result.
        /// </summary>
        /// <param name="value">
        /// The value that was converted from the <see cref="TSource"/> to a
        /// <see cref="TTarget"/>.
        /// </param>
        /// <returns>
        /// True if the comparison passes; otherwise, false.
        /// </returns>
        private Boolean ComparisonPasses(TTrigger value)
        {
            IComparer<TTrigger> comparer = this.GetComparerForTriggerType();
            // Returning a null comparer makes every comparison fail, so ComparisonFailedValue is
            // returned.
            if (comparer == null)
            {
                return false;
            }

            // The order is (value, TriggerValue), so GreaterThan means value > TriggerValue. For
            // example, with a trigger of 0, the value 3 passes and 0 fails.
            int comparison = comparer.Compare(value, this.TriggerValue);
            switch (Operation)
            {
                case ComparisonOperation.GreaterThan:
                    return comparison > 0;
                case ComparisonOperation.GreaterThanOrEqualTo:
                    return comparison >= 0;
                case ComparisonOperation.LessThan:
                    return comparison < 0;
                case ComparisonOperation.LessThanOrEqualTo:
                    return comparison <= 0;
                case ComparisonOperation.Equals:
                    return comparison == 0;
                case ComparisonOperation.NotEquals:
                    return comparison != 0;
                default:
                    // An Operation outside the six defined members throws here instead of silently
                    // picking a result.
                    throw new InvalidEnumArgumentException();
            }
        }
        #endregion Methods

        /// <summary>
        /// Defines the possible operations that may be performed by the converter when attempting
        /// to compare the two values.
        /// </summary>
        public enum ComparisonOperation
        {
            /// <summary>
            /// Represents a greater than operation is to be performed when comparing the two values.
            /// </summary>
            GreaterThan,

            /// <summary>
            /// Represents a greater than or equal to operation is to be performed when comparing the two values.
            /// </summary>
            GreaterThanOrEqualTo,

            /// <summary>
            /// Represents a less than operation is to be performed when comparing the two values.
            /// </summary>
            LessThan,

            /// <summary>
            /// Represents a less than or equal to operation is to be performed when comparing the two values.
            /// </summary>
            LessThanOrEqualTo,

            /// <summary>
            /// Represents a equal to operation is to be performed when comparing the two values.
            /// </summary>
            Equals,

            /// <summary>
            /// Represents a not equals operation is to be performed when comparing the two values.
            /// </summary>
            NotEquals,
        }

        /// <summary>
        /// Represents a value wrapper for all sources that will be sent in the convert override that
        /// may return as failed.
        /// </summary>
        protected readonly struct SourceTriggerValue
        {
            /// <summary>
            /// Represents a failed result when attempting to convert a source to a trigger value.
            /// </summary>
            public static readonly SourceTriggerValue Failed = new SourceTriggerValue(false);
            /// <summary>
            /// default(SourceTriggerValue) has _isValid false, so an uninitialised struct behaves
            /// like Failed.
            /// </summary>
            private readonly bool _isValid;
            private readonly TTrigger _value;

            /// <summary>
            /// Initializes a new instance of the <see cref="SourceTriggerValue"/> struct.
            /// </summary>
            /// <param name="triggerValue">
            /// The value that represents the trigger value.
            /// </param>
            public SourceTriggerValue(TTrigger triggerValue)
            {
                _value = triggerValue;
                _isValid = true;
            }

            /// <summary>
            /// Kept private so that the only invalid instance comes from Failed, and every public
            /// constructor yields a valid value.
            /// </summary>
            private SourceTriggerValue(bool valid)
            {
                _value = default(TTrigger);
                _isValid = valid;
            }

            /// <summary>
            /// Gets a value indicating whether this trigger value is valid or not.
            /// </summary>
            public bool IsValid => _isValid;

            /// <summary>
            /// Gets the actual value value within this wrapper.
            /// </summary>
            public TTrigger Value => _value;
        }
    } // LORVIVIO.Editor.UI.Data.ComparisonConverter{TSource, TTrigger, TTarget} {Class}
} // LORVIVIO.Editor.UI.Data {Namespace}
