/*
 * Holds a vehicle asset and refreshes it from a VehicleDto: Update runs the base class's update
 * first, then copies the category, friendly name and game name.
 */
using LORVIVIO.Statistics.Common.Dto.GameAssets;

namespace LORVIVIO.Statistics.Domain.Entities.GameAssets
{
    /// <summary>
    /// Domain entity representing a vehicle.
    /// </summary>
    public class Vehicle : GameAssetBase<VehicleDto>
    {
        #region Constructor(s)
        public Vehicle()
            : base()
        {
        }
        #endregion // Constructor(s)

        #region Properties
        public virtual string Category { get; set; }

        public virtual string FriendlyName { get; set; }

        public virtual string GameName { get; set; }
        #endregion // Properties

        /// <summary>
        /// The three vehicle fields are replaced on every call, so a null value in the dto
        /// overwrites what was stored.
        /// </summary>
        public override void Update(VehicleDto dto)
        {
            base.Update(dto);
            this.Category = dto.Category;
            this.FriendlyName = dto.FriendlyName;
            this.GameName = dto.GameName;
        } // Update
    } // Vehicle
} // LORVIVIO.Statistics.Domain.Entities.GameAssets namespace
