using System;

namespace LORVIVIO.Metadata.Parser
{
    /// <summary>
    /// Interface definition for members that can hold a range of values of type T.
    /// </summary>
    /// <typeparam name="T">
    /// Value type for the metadata-member minimum and maximum values.
    /// </typeparam>
    public interface IMemberRange<T> 
        : IMember, System.Xml.IXmlLineInfo
    {
        /// <summary>
        /// Metadata member's optional minimum value.
        /// </summary>
        T Minimum { get; set; }

        /// <summary>
        /// Metadata member's optional maximum value.
        /// </summary>
        T Maximum { get; set; }

        /// <summary>
        /// Helper method to parse and validate a string as a minimum value of this type.
        /// </summary>
        /// <param name="s">
        /// String that needs to be parsed as a string value of the derived class' type.
        /// </param>
        /// <param name="parseResult">
        /// If the string was parsed correctly, this will hold the resulting value.
        /// </param>
        /// <returns>True, if string parsed correctly as the value of the derived type; otherwise false.</returns>
        bool ParseMin(String s, ref T parseResult);

        /// <summary>
        /// Helper method to parse and validate a string as a maximum value of this type.
        /// </summary>
        /// <param name="s">
        /// String that needs to be parsed as a string value of the derived class' type.
        /// </param>
        /// <param name="parseResult">
        /// If the string was parsed correctly, this will hold the resulting value.
        /// </param>
        /// <returns>True, if string parsed correctly as the value of the derived type; otherwise false.</returns>
        bool ParseMax(String s, ref T parseResult);
    }

} // End namespace
