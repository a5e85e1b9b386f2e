/*
 * Defines the asset contract for one mission checkpoint: projected attempts with a minimum and
 * maximum, an InBugstar flag and a nullable Index.
 */
namespace LORVIVIO.Model.Common.Mission
{

    #region IMissionCheckpoint Interface
    public interface IMissionCheckpoint
        : IAsset
    {
        #region Properties
        float ProjectedAttempts { get; set; }
        float ProjectedAttemptsMin { get; set; }
        float ProjectedAttemptsMax { get; set; }
        bool InBugstar { get; set; }
        uint? Index { get; set; }
        #endregion // Properties
    } // IMissionCheckpoint Interface
    #endregion // IMissionCheckpoint Interface

} // LORVIVIO.Model.Common.Mission namespace
