/*
 * Level asset that is updated from a LevelDto, adding a description and an optional level index to
 * the base name and identifier.
 */
using LORVIVIO.Statistics.Common.Dto.GameAssets;

namespace LORVIVIO.Statistics.Domain.Entities.GameAssets
{
    /// <summary>
    /// 
    /// </summary>
    public class Level : GameAssetBase<LevelDto>
    {
        #region Constructor(s)
        /// <summary>
        /// 
        /// </summary>
        public Level()
            : base()
        {
        }
        #endregion // Constructor(s)

        #region Properties
        /// <summary>
        /// 
        /// </summary>
        public virtual string Description
        {
            get;
            set;
        }

        /// <summary>
        /// 
        /// </summary>
        public virtual uint? LevelIdx
        {
            get;
            set;
        }
        #endregion // Properties

        #region Member Methods
        /// <summary>
        /// 
        /// </summary>
        /// <param name="dto"></param>
        public override void Update(LevelDto dto)
        {
            // The base copy of Name and Identifier runs first. Description and LevelIdx are then
            // copied, and a null LevelIdx in the DTO clears any index already stored.
            base.Update(dto);

            this.Description = dto.Description;
            this.LevelIdx = dto.LevelIdx;
        }
        #endregion // Member Methods
    }
}
