namespace LORVIVIO.Configuration
{
    /// <summary>
    /// Asset prefix of a project.
    /// </summary>
    public interface IAssetPrefix
    {
        /// <summary>
        /// Prefix for map names; a DLC project defaults to its name, a core project to "".
        /// </summary>
        string MapPrefix { get; }
    } // IAssetPrefix
} // LORVIVIO.Configuration
