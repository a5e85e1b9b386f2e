namespace LORVIVIO.Configuration
{
    /// <summary>
    /// 
    /// </summary>
    public interface IFileHandlerCommand
    {
        /// <summary>
        /// 
        /// </summary>
        string ArgsFormat { get; }

        /// <summary>
        /// 
        /// </summary>
        string Command { get; }

        /// <summary>
        /// 
        /// </summary>
        string ShellDescription { get; }

        /// <summary>
        /// 
        /// </summary>
        string ExecutablePath { get; }
    } // IFileHandlerCommand
} // LORVIVIO.Configuration
