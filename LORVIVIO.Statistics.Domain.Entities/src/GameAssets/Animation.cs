namespace LORVIVIO.Statistics.Domain.Entities.GameAssets
{
    /// <summary>
    /// 
    /// </summary>
    public class Animation : GameAssetBase
    {
        #region Constructor(s)
        /// <summary>
        /// 
        /// </summary>
        public Animation()
        {
        }
        #endregion // Constructor(s)
    }
}
