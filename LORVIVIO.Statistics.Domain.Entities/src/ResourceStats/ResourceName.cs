namespace LORVIVIO.Statistics.Domain.Entities.ResourceStats
{
    /// <summary>
    /// The name of a resource that resource stats are kept for.
    /// </summary>
    public class ResourceName : GameAssets.GameAssetBase
    {
        #region Constructor(s)
        /// <summary>
        /// Initialises a new instance of the <see cref="ResourceName"/> class.
        /// </summary>
        public ResourceName()
            : base()
        {
        }
        #endregion // Constructor(s)
    } // ResourceName
} // LORVIVIO.Statistics.Domain.Entities.ResourceStats namespace
