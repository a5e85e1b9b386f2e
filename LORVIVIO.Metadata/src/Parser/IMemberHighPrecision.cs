namespace LORVIVIO.Metadata.Parser
{
    /// <summary>
    /// Interface definition for members that can hold a high precision flag.
    /// </summary>
    public interface IMemberHighPrecision : IMember, System.Xml.IXmlLineInfo
    {
        /// <summary>
        /// Metadata member's optional high precision flag.
        /// </summary>
        bool HighPrecision { get; set; }

    }

} // End namespace
