namespace LORVIVIO.Statistics.Domain.Entities.GameAssets
{
    /// <summary>
    /// 
    /// </summary>
    public class Clip : GameAssetBase
    {
        #region Constructor(s)
        /// <summary>
        /// 
        /// </summary>
        public Clip()
        {
        }
        #endregion // Constructor(s)
    }
}
