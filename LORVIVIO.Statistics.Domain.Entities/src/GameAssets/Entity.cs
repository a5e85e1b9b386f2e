using LORVIVIO.Statistics.Common.Dto.GameAssets;

namespace LORVIVIO.Statistics.Domain.Entities.GameAssets
{
    /// <summary>
    /// 
    /// </summary>
    public class Entity : GameAssetBase<EntityDto>
    {
        #region Constructor(s)
        /// <summary>
        /// 
        /// </summary>
        public Entity()
            : base()
        {
        }
        #endregion // Constructor(s)
    }
}
