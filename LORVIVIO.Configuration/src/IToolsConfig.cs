namespace LORVIVIO.Configuration
{

    /// <summary>
    /// 
    /// </summary>
    public interface IToolsConfig
    {
        /// <summary>
        /// 
        /// </summary>
        string ToolsRootDirectory { get; }

        /// <summary>
        /// 
        /// </summary>
        string ToolsAutomationDirectory { get; }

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
        string ToolsTempDirectory { get; }

        /// <summary>
        /// Gets the tools lib path.
        /// </summary>
        string ToolsLibDirectory { get; }
    } // IToolsConfig
} // LORVIVIO.Configuration
