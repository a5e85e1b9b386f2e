namespace LORVIVIO.Configuration
{
    /// <summary>
    /// 
    /// </summary>
    public interface IFileExtension
    {
        /// <summary>
        /// 
        /// </summary>
        string ContentType { get; }

        /// <summary>
        /// 
        /// </summary>
        string Extension { get; }

        /// <summary>
        /// 
        /// </summary>
        IFileHandler Handler { get; }

        /// <summary>
        /// 
        /// </summary>
        string PerceivedType { get; }
    } // IFileExtension
} // LORVIVIO.Configuration
