using System.Linq.Expressions;
using NHibernate.Mapping.ByCode;
using NHibernate.Mapping.ByCode.Conformist;
using LORVIVIO.Services.Persistence.Data;

namespace LORVIVIO.Services.Persistence.Mappings
{
    /// <summary>
    /// Automapper mappings class used to setup a mapping for the domain entity
    /// base class.  This should be inherited by objects.
    /// </summary>
    public abstract class DomainEntityBaseMap<T> : ClassMapping<T> 
        where T : class, IDomainEntity
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DomainEntityBaseMap{T}"/> class.
        /// </summary>
        protected DomainEntityBaseMap()
        {
            // Ids come from a database identity column, so an entity's Id is only known after its
            // insert.
            this.Id<long>(x => x.Id, m => m.Generator(Generators.Identity));
        }
    }
} // LORVIVIO.Services.Persistence.Mappings namespace
