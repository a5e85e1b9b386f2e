namespace LORVIVIO.Configuration
{

    /// <summary>
    /// 
    /// </summary>
    public interface IVersionControlSettings
    {
        /// <summary>
        /// 
        /// </summary>
        string Server { get; }

        /// <summary>
        /// 
        /// </summary>
        string Username { get; }

        /// <summary>
        /// 
        /// </summary>
        string Workspace { get; }
    } // IVersionControlSettings
} // LORVIVIO.Configuration
