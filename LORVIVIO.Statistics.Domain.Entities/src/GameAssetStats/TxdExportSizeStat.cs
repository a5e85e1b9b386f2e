namespace LORVIVIO.Statistics.Domain.Entities.GameAssetStats
{
    /// <summary>
    /// Export size of a texture dictionary, of the stat that owns it.
    /// </summary>
    public class TxdExportSizeStat<T> : DomainEntityBase
        where T : DomainEntityBase
    {
        #region Constructor(s)
        /// <summary>
        /// Default constructor
        /// </summary>
        public TxdExportSizeStat()
        {
        }

        public TxdExportSizeStat(T referencedStat, string txdName, uint size)
        {
            this.ReferencedStat = referencedStat;
            this.TxdName = txdName;
            this.Size = size;
        }
        #endregion // Constructor(s)

        #region Properties
        /// <summary>
        /// The stat the size belongs to.
        /// </summary>
        public virtual T ReferencedStat
        {
            get;
            set;
        }

        public virtual string TxdName
        {
            get;
            set;
        }

        /// <summary>
        /// Export size in bytes.
        /// </summary>
        public virtual uint Size
        {
            get;
            set;
        }
        #endregion // Properties
    } // TxdExportSizeStat<T>
} // LORVIVIO.Statistics.Domain.Entities.GameAssetStats namespace
