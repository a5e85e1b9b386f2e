namespace LORVIVIO.Statistics.Domain.Entities.GameAssets
{
    /// <summary>
    /// A checkpoint of a mission.
    /// </summary>
    public class MissionCheckpoint : DomainEntityBase
    {
        #region Constructor(s)
        /// <summary>
        /// Initialises a new instance of the <see cref="MissionCheckpoint"/> class.
        /// </summary>
        public MissionCheckpoint()
            : base()
        {
        }
        #endregion // Constructor(s)

        #region Properties
        public virtual string Name { get; set; }
        public virtual float ProjectedAttempts { get; set; }
        public virtual float ProjectedAttemptsMin { get; set; }
        public virtual float ProjectedAttemptsMax { get; set; }

        /// <summary>
        /// Whether the checkpoint is still listed in the bug tracker's mission data.
        /// </summary>
        public virtual bool InBugstar { get; set; }

        /// <summary>
        /// The position of the checkpoint within its mission; checkpoints are matched by it.
        /// </summary>
        public virtual uint? Index { get; set; }

        /// <summary>
        /// The mission the checkpoint belongs to.
        /// </summary>
        public virtual Mission Mission { get; set; }
        #endregion // Properties
    } // MissionCheckpoint
} // LORVIVIO.Statistics.Domain.Entities.GameAssets namespace
