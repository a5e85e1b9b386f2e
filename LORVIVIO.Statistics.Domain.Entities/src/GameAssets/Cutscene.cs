using LORVIVIO.Statistics.Common.Dto.GameAssets;

namespace LORVIVIO.Statistics.Domain.Entities.GameAssets
{
    /// <summary>
    /// A cutscene of the game.
    /// </summary>
    public class Cutscene : GameAssetBase<CutsceneDto>
    {
        #region Constructor(s)
        /// <summary>
        /// Initialises a new instance of the <see cref="Cutscene"/> class.
        /// </summary>
        public Cutscene()
            : base()
        {
        }
        #endregion // Constructor(s)

        #region Properties
        /// <summary>
        /// Length of the cutscene in seconds.
        /// </summary>
        public virtual float Duration
        {
            get;
            set;
        }

        /// <summary>
        /// The display name of the cutscene.
        /// </summary>
        public virtual string FriendlyName { get; set; }

        /// <summary>
        /// The mission the cutscene plays in, if any.
        /// </summary>
        public virtual Mission Mission { get; set; }

        /// <summary>
        /// Whether the cutscene has branches.
        /// </summary>
        public virtual bool HasBranch { get; set; }
        #endregion // Properties

        #region Member Methods
        public override void Update(CutsceneDto dto)
        {
            base.Update(dto);
            this.Duration = dto.Duration;
        }
        #endregion // Member Methods
    } // Cutscene
} // LORVIVIO.Statistics.Domain.Entities.GameAssets namespace
