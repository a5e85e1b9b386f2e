namespace LORVIVIO.Configuration
{
    /// <summary>
    /// 
    /// </summary>
    public interface IToolsBranch : ICanImportEnvironment
    {
        /// <summary>
        /// 
        /// </summary>
        IConfig Config { get; }

        /// <summary>
        /// 
        /// </summary>
        string Name { get; }

        /// <summary>
        /// 
        /// </summary>
        string FriendlyName { get; }

        /// <summary>
        /// 
        /// </summary>
        string Description { get; }

        /// <summary>
        /// 
        /// </summary>
        string ToolsRootDirectory { get; }

        /// <summary>
        /// 
        /// </summary>
        string ToolsBinDirectory { get; }

        /// <summary>
        /// 
        /// </summary>
        string ToolsConfigDirectory { get; }

        /// <summary>
        /// 
        /// </summary>
        string ToolsLogsDirectory { get; }

        /// <summary>
        /// 
        /// </summary>
        string ToolsInstaller { get; }

        /// <summary>
        /// 
        /// </summary>
        string ToolsQuickInstaller { get; }
    } // IToolsBranch 
} // LORVIVIO.Configuration
