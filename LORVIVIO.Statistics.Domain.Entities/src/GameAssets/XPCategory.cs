namespace LORVIVIO.Statistics.Domain.Entities.GameAssets
{
    /// <summary>
    /// 
    /// </summary>
    public class XPCategory : FriendlyGameAssetBase
    {
        #region Constructor(s)
        /// <summary>
        /// 
        /// </summary>
        public XPCategory()
            : base()
        {

        } // Constructor()
        #endregion // Constructor(s)
    } // XPCategory
}
