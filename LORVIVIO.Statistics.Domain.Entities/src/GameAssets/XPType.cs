namespace LORVIVIO.Statistics.Domain.Entities.GameAssets
{
    /// <summary>
    /// 
    /// </summary>
    public class XPType : FriendlyGameAssetBase
    {
        #region Constructor(s)
        /// <summary>
        /// 
        /// </summary>
        public XPType()
            : base()
        {
        }
        #endregion // Constructor(s)
    } // XPType
}
