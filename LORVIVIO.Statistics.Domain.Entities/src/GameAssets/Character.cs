/*
 * Character asset that is updated from a CharacterDto; it adds a Category string to the name and
 * identifier kept by GameAssetBase.
 */
using LORVIVIO.Statistics.Common.Dto.GameAssets;

namespace LORVIVIO.Statistics.Domain.Entities.GameAssets
{
    /// <summary>
    /// Domain entity representing a character.
    /// </summary>
    public class Character : GameAssetBase<CharacterDto>
    {
        #region Constructor(s)
        /// <summary>
        /// 
        /// </summary>
        public Character()
            : base()
        {
            
        }
        #endregion // Constructor(s)

        #region Properties
        /// <summary>
        /// 
        /// </summary>
        public virtual string Category
        {
            get;
            set;
        }
        #endregion // Properties

        /// <summary>
        /// 
        /// </summary>
        /// <param name="dto"></param>
        public override void Update(CharacterDto dto)
        {
            // Runs first, so Name and Identifier are copied before Category; a null dto throws
            // here before anything changes. ModifiedOn is not touched by either step.
            base.Update(dto);
            this.Category = dto.Category;
        } // Update
    }
}
