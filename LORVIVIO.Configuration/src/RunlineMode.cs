namespace LORVIVIO.Configuration
{
    /// <summary>
    /// 
    /// </summary>
    public enum RunlineMode
    {
        /// <summary>
        /// Selects which installer pass runs the runline.
        /// </summary>
        Install,
        Uninstall,
    } // RunlineMode
} // LORVIVIO.Configuration
