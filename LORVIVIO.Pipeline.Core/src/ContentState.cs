namespace LORVIVIO.Pipeline.Core
{

    /// <summary>
    /// Whether a content node's file or directory was found on disk (Constants.Content_State).
    /// </summary>
    public enum ContentState
    {
        /// <summary>Found.</summary>
        Success,
        /// <summary>Missing.</summary>
        Fail,
    }

} // LORVIVIO.Pipeline.Core namespace
