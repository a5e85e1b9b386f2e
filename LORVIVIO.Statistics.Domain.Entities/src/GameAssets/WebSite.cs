namespace LORVIVIO.Statistics.Domain.Entities.GameAssets
{
    /// <summary>
    /// A web site of the in-game internet.
    /// </summary>
    public class WebSite : GameAssetBase
    {
        #region Constructor(s)
        /// <summary>
        /// Initialises a new instance of the <see cref="WebSite"/> class.
        /// </summary>
        public WebSite()
            : base()
        {
        }
        #endregion // Constructor(s)
    } // WebSite
} // LORVIVIO.Statistics.Domain.Entities.GameAssets namespace
