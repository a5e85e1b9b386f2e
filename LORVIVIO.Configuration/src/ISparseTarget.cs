namespace LORVIVIO.Configuration
{
    /// <summary>
    /// 
    /// </summary>
    public interface ISparseTarget
    {
        /// <summary>
        /// 
        /// </summary>
        ITarget BaseTarget { get; }

        /// <summary>
        /// 
        /// </summary>
        bool ResourceCompilersUseBaseTarget { get; }
    } // ISparseTarget
} // LORVIVIO.Configuration
