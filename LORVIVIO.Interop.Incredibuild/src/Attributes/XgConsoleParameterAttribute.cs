using System;

namespace LORVIVIO.Interop.Incredibuild.Attributes
{
    /// <summary>
    /// XGConsole Parameter attribute class.
    /// </summary>
    /// <remarks>
    /// This class value be placed on enumerated typed which require string representations for XGConsole parameter.
    /// </remarks>
    public class XgConsoleParameterAttribute : Attribute
    {
        /// <summary>
        /// Value - used for XGConsole parameters.
        /// </summary>
        public string Value { get; private set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="value">String parameter.</param>
        public XgConsoleParameterAttribute(string value)
        {
            // Kept exactly as given; GetEnumValue returns it unchanged in place of the member
            // name.
            Value = value;
        }
    }

} // LORVIVIO.Interop.Incredibuild.Attributes namespace
