namespace LORVIVIO.Configuration
{
    using System.Collections.Generic;

    /// <summary>
    /// 
    /// </summary>
    public interface IFileHandler
    {
        /// <summary>
        /// 
        /// </summary>
        IApplication Application { get; }

        /// <summary>
        /// 
        /// </summary>
        IReadOnlyCollection<IFileHandlerCommand> Commands { get; }

        /// <summary>
        /// 
        /// </summary>
        string Description { get; }

        /// <summary>
        /// 
        /// </summary>
        string HandlerId { get; }

        /// <summary>
        /// 
        /// </summary>
        string IconPath { get; }
    } // IFileHandler
} // LORVIVIO.Configuration
