using System;

namespace LORVIVIO.Editor.Controls.Converters
{
    /// <summary>
    /// Represents the operatation used when converting the value.
    /// </summary>
    public enum CompareNumericOperator
    {
        /// <summary>
        /// The condition for the operation has to be equal to.
        /// </summary>
        EqualTo,

        /// <summary>
        /// The condition for the operation has to be less than.
        /// </summary>
        LessThan,

        /// <summary>
        /// The condition for the operation has to be less than or equal to.
        /// </summary>
        LessThanOrEqualTo,

        /// <summary>
        /// The condition for the operation has to be greater than.
        /// </summary>
        GreaterThan,

        /// <summary>
        /// The condition for the operation has to be greater than or equal to.
        /// </summary>
        GreaterThanOrEqualTo
    } // LORVIVIO.Editor.Controls.Converters.CompareNumericOperator {Enum}
} // LORVIVIO.Editor.Controls.Converters {Namespace}
