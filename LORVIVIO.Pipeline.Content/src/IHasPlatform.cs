namespace LORVIVIO.Pipeline.Content
{

    /// <summary>
    /// A content node built for one platform.
    /// </summary>
    public interface IHasPlatform
    {
        /// <summary>
        /// Target platform.
        /// </summary>
        LORVIVIO.Platform.Platform Platform { get; }
    } // IHasPlatform interface

} // LORVIVIO.Pipeline.Content namespace
