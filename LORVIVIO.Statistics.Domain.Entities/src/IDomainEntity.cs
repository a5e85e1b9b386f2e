namespace LORVIVIO.Statistics.Domain.Entities
{
    /// <summary>
    /// An entity that the statistics database stores, known by its identifier.
    /// </summary>
    public interface IDomainEntity
    {
        #region Properties
        /// <summary>
        /// The database identifier.
        /// </summary>
        long Id { get; set; }
        #endregion // Properties
    } // IDomainEntity
} // LORVIVIO.Statistics.Domain.Entities namespace
