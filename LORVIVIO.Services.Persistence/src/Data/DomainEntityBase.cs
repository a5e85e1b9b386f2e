using System.Linq.Expressions;

namespace LORVIVIO.Services.Persistence.Data
{
    /// <summary>
    /// Base class for domain entity objects (those that are mapped to and from
    /// data tables).
    /// </summary>
    public abstract class DomainEntityBase : IDomainEntity
    {
        #region Properties
        /// <summary>
        /// An internal identification number for the domain entity.
        /// </summary>
        public virtual long Id { get; set; }
        #endregion // Properties
    }

} // LORVIVIO.Services.Persistence.Data namespace
