/*
 * Field-only attribute holding one boolean, set in the constructor and read-only afterward.
 */
using System;

namespace LORVIVIO.Platform.Attributes
{
    [AttributeUsage(AttributeTargets.Field)]
    internal class AllowAdditionalPeriodAttribute : Attribute
    {
        /// <summary>
        /// Compile-time constant false, usable as a fallback value.
        /// </summary>
        public const bool DefaultValue = false;

        public AllowAdditionalPeriodAttribute(bool allowAdditionalPeriod)
        {
            this.AllowAdditionalPeriod = allowAdditionalPeriod;
        }

        public bool AllowAdditionalPeriod { get; private set; }
    }
}
