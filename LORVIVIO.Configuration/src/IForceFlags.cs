namespace LORVIVIO.Configuration
{
    /// <summary>
    /// 
    /// </summary>
    public interface IForceFlags
    {
        /// <summary>
        /// This should be set to true to force all existing files to be exported/processed
        /// (ignoring the modified checks where possible).
        /// </summary>
        bool AllNewContent { get; }
    } // IForceFlags   
} // LORVIVIO.Configuration
