using LORVIVIO.Base.Logging;

namespace LORVIVIO.Configuration.Installer
{

    /// <summary>
    /// 
    /// </summary>
    public interface IWriteableToolsVersion : IToolsVersion, IConfigFile
    {
        /// <summary>
        /// 
        /// </summary>
        new IVersion ExpectedToolsVersion { get; set; }

        /// <summary>
        /// 
        /// </summary>
        new IVersion ExpectedGameVersion { get; set; }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="label"></param>
        void SetExpectedGameVersion(string label);

        /// <summary>
        /// 
        /// </summary>
        /// <param name="label"></param>
        void SetExpectedToolsVersion(string label);

        /// <summary>
        /// 
        /// </summary>
        void Save(ILog log);
    } // IWriteableToolsVersion 
} // LORVIVIO.Configuration
