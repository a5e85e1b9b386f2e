using System;

namespace LORVIVIO.Statistics.Common.Attributes
{
    /// <summary>
    /// Names the key that a property's value is read from in the telemetry JSON that the game
    /// sends (e.g. "mt" for a match type).
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public class JsonValuePropertyAttribute : Attribute
    {
        #region Properties
        /// <summary>
        /// Key of the value in the JSON object.
        /// </summary>
        public String Name { get; private set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Constructor.
        /// </summary>
        public JsonValuePropertyAttribute(String name)
        {
            this.Name = name;
        }
        #endregion // Constructor(s)
    } // JsonValuePropertyAttribute
} // LORVIVIO.Statistics.Common.Attributes namespace
