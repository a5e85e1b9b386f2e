/*
 * Abstract game asset base that adds a FriendlyName string alongside Name; XPCategory and XPType
 * derive from it.
 */
namespace LORVIVIO.Statistics.Domain.Entities.GameAssets
{
    /// <summary>
    /// 
    /// </summary>
    public abstract class FriendlyGameAssetBase : GameAssetBase
    {
        #region Properties
        /// <summary>
        /// 
        /// </summary>
        public virtual string FriendlyName
        {
            get;
            set;
        }
        #endregion Properties
    }
}
