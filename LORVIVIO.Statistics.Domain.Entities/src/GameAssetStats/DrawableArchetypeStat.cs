namespace LORVIVIO.Statistics.Domain.Entities.GameAssetStats
{
    #region Namespace Imports
    #endregion

    /// <summary>
    /// 
    /// </summary>
    public class DrawableArchetypeStat : SimpleMapArchetypeStat
    {
        #region Constructor(s)
        /// <summary>
        /// 
        /// </summary>
        public DrawableArchetypeStat() : base()
        {
        }
        #endregion Constructor(s)
    }

} // LORVIVIO.Statistics.Domain.Entities.GameAssetStats namespace
