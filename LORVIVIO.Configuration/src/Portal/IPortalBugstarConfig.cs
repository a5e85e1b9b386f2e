namespace LORVIVIO.Configuration.Portal
{

    /// <summary>
    /// 
    /// </summary>
    public interface IPortalBugstarConfig
    {
        /// <summary>
        /// 
        /// </summary>
        string BugstarID { get; }
    } // IPortalBugstarConfig 
} // LORVIVIO.Configuration
