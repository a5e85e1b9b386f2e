namespace LORVIVIO.Configuration
{
    using LORVIVIO.Platform;
    
    /// <summary>
    /// 
    /// </summary>
    public interface IPlatformConversionTool
    {
        /// <summary>
        /// Associated platform that this tool can convert to from Win32 (PC)
        ///  is always Durango or Orbis.
        /// </summary>
        LORVIVIO.Platform.Platform Platform { get; }

        /// <summary>
        /// Target this converter is attached too.
        /// </summary>
        IBranch Branch { get; }

        /// <summary>
        /// Absolute path to the platform conversion tool executable to use.
        /// </summary>
        string ExecutablePath { get; }

        /// <summary>
        /// Commandline arguments to be sent to the tool, with replace tokens inclusive.
        /// </summary>
        string Arguments { get; }
    } // IPlatformConversionTool
} // LORVIVIO.Configuration
