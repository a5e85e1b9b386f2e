namespace LORVIVIO.Statistics.Domain.Entities
{
    /// <summary>
    /// Base class for the statistics domain entities (objects mapped to and from database
    /// tables).
    /// </summary>
    public abstract class DomainEntityBase : IDomainEntity
    {
        #region Properties
        /// <summary>
        /// Database id of the entity; the database sets it on insert.
        /// </summary>
        public virtual long Id
        {
            get;
            set;
        }
        #endregion // Properties
    } // DomainEntityBase
} // LORVIVIO.Statistics.Domain.Entities namespace
