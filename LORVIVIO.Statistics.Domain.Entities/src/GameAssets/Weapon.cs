/*
 * Describes a weapon asset and refreshes its fields from a WeaponDto.
 */
using LORVIVIO.Statistics.Common.Dto.GameAssets;

namespace LORVIVIO.Statistics.Domain.Entities.GameAssets
{
    /// <summary>
    /// Domain entity representing a weapon.
    /// </summary>
    public class Weapon : GameAssetBase<WeaponDto>
    {
        #region Constructor(s)
        public Weapon()
            : base()
        {
        }
        #endregion // Constructor(s)

        #region Properties
        public virtual string Category { get; set; }

        public virtual string FriendlyName { get; set; }

        public virtual string ModelName { get; set; }

        public virtual string StatName { get; set; }
        #endregion // Properties

        /// <summary>
        /// Runs the base update first, then copies the four weapon fields straight from the DTO and
        /// overwrites them even with null values; dto itself must not be null.
        /// </summary>
        public override void Update(WeaponDto dto)
        {
            base.Update(dto);
            this.Category = dto.Category;
            this.FriendlyName = dto.FriendlyName;
            this.ModelName = dto.ModelName;
            this.StatName = dto.StatName;
        } // Update
    } // Weapon
} // LORVIVIO.Statistics.Domain.Entities.GameAssets namespace
