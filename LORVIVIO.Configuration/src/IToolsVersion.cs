using LORVIVIO.Base.Logging;

namespace LORVIVIO.Configuration
{
    /// <summary>
    /// 
    /// </summary>
    public interface IToolsVersion : IConfigFile
    {
        /// <summary>
        /// 
        /// </summary>
        IVersion ExpectedToolsVersion { get; }

        /// <summary>
        /// 
        /// </summary>
        IVersion ExpectedGameVersion { get; }

        /// <summary>
        /// Reload this config from source.
        /// </summary>
        void Reload(ILog log);
    } // IToolsVersion
} // LORVIVIO.Configuration
