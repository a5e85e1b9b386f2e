namespace LORVIVIO.Model.Common.Mission
{

    #region IMissionCheckpoint Interface
    /// <summary>
    /// A checkpoint asset carrying the same attempt figures as its mission.
    /// </summary>
    public interface IMissionCheckpoint
        : IAsset
    {
        #region Properties
        float ProjectedAttempts { get; }
        float ProjectedAttemptsMin { get; }
        float ProjectedAttemptsMax { get; }
        bool InBugstar { get; }
        /// <summary>
        /// The index may be absent, so a null value has to be handled.
        /// </summary>
        uint? Index { get; }
        #endregion // Properties
    } // IMissionCheckpoint Interface
    #endregion // IMissionCheckpoint Interface

} // LORVIVIO.Model.Common.Mission namespace
