namespace LORVIVIO.Model.Common.Mission
{

    #region IMission Interface
    /// <summary>
    /// A mission asset with projected attempt figures and an ordered list of checkpoints.
    /// </summary>
    public interface IMission
        : IAsset
    {
        #region Properties
        /// <summary>
        /// Mission short description.
        /// </summary>
        string Description { get; set; }

        /// <summary>
        /// Convenience property for getting the mission Id as a string.
        /// </summary>
        string MissionId { get; set; }

        /// <summary>
        /// The name of the mission script for creating the name to
        /// locate the actual script.
        /// </summary>
        string ScriptName { get; set; }

        /// <summary>
        /// Mission projected attempts.
        /// </summary>
        float ProjectedAttempts { get; set; }

        /// <summary>
        /// Mission projected attempts minimum.
        /// </summary>
        float ProjectedAttemptsMin { get; set; }

        /// <summary>
        /// Mission projected attempts maximum.
        /// </summary>
        float ProjectedAttemptsMax { get; set; }

        /// <summary>
        /// Mission sets this to Other when it is built by name.
        /// </summary>
        MissionCategory Category { get; }

        bool Singleplayer { get; set; }

        bool Active { get; set; }

        bool InBugstar { get; set; }

        /// <summary>
        /// Mission's named constructor gives this an empty list. The private constructor leaves it
        /// unset.
        /// </summary>
        System.Collections.Generic.IList<IMissionCheckpoint> Checkpoints { get; }
        #endregion // Properties
    } // IMission Interface
    #endregion // IMission Interface

} // LORVIVIO.Model.Common.Mission namespace
