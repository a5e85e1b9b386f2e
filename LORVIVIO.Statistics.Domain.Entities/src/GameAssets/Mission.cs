using LORVIVIO.Statistics.Common;
using LORVIVIO.Statistics.Common.Dto.GameAssets;

namespace LORVIVIO.Statistics.Domain.Entities.GameAssets
{
    /// <summary>
    /// A mission of the game.
    /// </summary>
    public class Mission : GameAssetBase<MissionDto>
    {
        #region Constructor(s)
        /// <summary>
        /// Initialises a new instance of the <see cref="Mission"/> class.
        /// </summary>
        public Mission()
            : base()
        {
            this.Checkpoints = new System.Collections.Generic.List<MissionCheckpoint>();
        }
        #endregion // Constructor(s)

        #region Properties
        public virtual string Description { get; set; }
        public virtual string ScriptName { get; set; }
        public virtual uint Variant { get; set; }
        public virtual string MissionId { get; set; }
        public virtual long BugstarId { get; set; }
        public virtual uint ProjectedAttempts { get; set; }
        public virtual uint ProjectedAttemptsMin { get; set; }
        public virtual uint ProjectedAttemptsMax { get; set; }

        /// <summary>
        /// The identifier the mission is known under in the game's other data.
        /// </summary>
        public virtual string AltIdentifier { get; set; }

        /// <summary>
        /// The game type the mission is played in; the service sets it from the dto's.
        /// </summary>
        public virtual EnumReference<GameType> GameType { get; set; }

        /// <summary>
        /// Whether the mission is active in the game.
        /// </summary>
        public virtual bool Active { get; set; }

        /// <summary>
        /// Whether the mission is still listed in the bug tracker's mission data.
        /// </summary>
        public virtual bool InBugstar { get; set; }

        /// <summary>
        /// The category of the mission.
        /// </summary>
        public virtual EnumReference<LORVIVIO.Model.Common.Mission.MissionCategory> Category { get; set; }

        /// <summary>
        /// The checkpoints of the mission.
        /// </summary>
        public virtual System.Collections.Generic.IList<MissionCheckpoint> Checkpoints { get; set; }
        #endregion // Properties

        public override void Update(MissionDto dto)
        {
            base.Update(dto);
            this.Description = dto.Description;
            this.ScriptName = dto.ScriptName;
            this.Variant = dto.Variant;
            this.MissionId = dto.MissionId;
            this.BugstarId = dto.BugstarId;
            this.ProjectedAttempts = dto.ProjectedAttempts;
            this.ProjectedAttemptsMin = dto.ProjectedAttemptsMin;
            this.ProjectedAttemptsMax = dto.ProjectedAttemptsMax;
            this.AltIdentifier = dto.AltIdentifier;
        } // Update
    } // Mission
} // LORVIVIO.Statistics.Domain.Entities.GameAssets namespace
