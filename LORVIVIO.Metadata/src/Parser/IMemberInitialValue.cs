using System;

namespace LORVIVIO.Metadata.Parser
{
    /// <summary>
    /// Interface definition for members that can hold an initial value of type T.
    /// </summary>
    /// <typeparam name="T">
    /// Value type for the metadata-member initial value.
    /// </typeparam>
    public interface IMemberInitialValue<T> : IMember, System.Xml.IXmlLineInfo
    {
        /// <summary>
        /// Metadata member's optional initial value.
        /// </summary>
        T Init { get; set; }

        /// <summary>
        /// Helper method to parse and validate a string as a value of this type.
        /// </summary>
        /// <param name="s">
        /// String that needs to be parsed as a string value of the derived class' type.
        /// </param>
        /// <param name="parseResult">
        /// If the string was parsed correctly, this will hold the resulting value.
        /// </param>
        /// <returns>True, if string parsed correctly as the value of the derived type; otherwise false.</returns>
        bool Parse(String s, ref T parseResult);
    }

} // End namespace
