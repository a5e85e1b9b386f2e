namespace LORVIVIO.Configuration
{
    /// <summary>
    /// Enumeration specifically defining the size of the studio images that are specified
    /// in the studio.xml file.
    /// </summary>
    public enum StudioImageSize
    {
        /// <summary>
        /// Each value is the image's pixel edge length, so casting a member to int gives the size
        /// directly (Medium gives 32).
        /// </summary>
        Smallest = 16,
        Small = 24,
        Medium = 32,
        Large = 64,
    } // StudioImageSize
} // LORVIVIO.Configuration
