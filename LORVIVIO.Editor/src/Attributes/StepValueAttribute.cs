using System;

namespace LORVIVIO.Editor.Attributes
{
    /// <summary>
    /// Specifies the moderation array for the property value.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class StepValueAttribute : Attribute
    {
        public StepValueAttribute(object stepValue)
        {
            // The step is stored untyped, so readers must convert it to the property's type.
            this.SteppingValue = stepValue;
        }

        /// <summary>
        /// Gets the value for each value increment step.
        /// </summary>
        public object SteppingValue { get; private set; }
    } // LORVIVIO.Editor.Attributes.StepValueAttribute
} // LORVIVIO.Editor.Attributes
