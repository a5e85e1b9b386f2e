namespace LORVIVIO.TechArt.Launcher
{
    using System.Security.Cryptography;

    /// <summary>
    /// The Launcher build validation type.
    /// </summary>
    public enum BuildValidationMode
    {
        /// <summary>
        /// No build validation should be undertaken.
        /// </summary>
        None = 0,

        /// <summary>
        /// Checks the Launcher executable with both file size and hash comparisons.
        /// </summary>
        Quick = 1,

        /// <summary>
        /// A full build validation should be undertaken, performing a Perforce query
        /// per-file to retrieve the md5 digest as would be stored on the server.
        /// </summary>
        Full = 2,
    }
}
