using System;

namespace LORVIVIO.Editor.Attributes
{
    /// <summary>
    /// Specifies the minimum and maximum values of the property.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class MinMaxValueAttribute : Attribute
    {
        public MinMaxValueAttribute(object minValue, object maxValue)
        {
            // Bounds are stored as objects with no check that min is no greater than max or that
            // they match the property type.
            MininumValue = minValue;
            MaximumValue = maxValue;
        }

        /// <summary>
        /// Gets the mininum value of the property.
        /// </summary>
        public object MininumValue { get; private set; }

        /// <summary>
        /// Gets the maximum value of the property.
        /// </summary>
        public object MaximumValue { get; private set; }
    } // LORVIVIO.Editor.Attributes.MinMaxValueAttribute
} // LORVIVIO.Editor.Attributes
