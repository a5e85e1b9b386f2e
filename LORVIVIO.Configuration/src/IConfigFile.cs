namespace LORVIVIO.Configuration
{

    /// <summary>
    /// 
    /// </summary>
    public interface IConfigFile
    {
        /// <summary>
        /// Full path of the file this configuration was read from; reload and save calls work
        /// against this file.
        /// </summary>
        string Filename { get; }
    } // IConfigFile
} // LORVIVIO.Configuration
