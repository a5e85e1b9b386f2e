using NHibernate.Mapping.ByCode;
using NHibernate.Mapping.ByCode.Conformist;
using LORVIVIO.Statistics.Domain.Entities;

namespace LORVIVIO.Statistics.Domain.NHibernate
{
    /// <summary>
    /// Mapping of the domain entity base class; every entity mapping derives from it.
    /// </summary>
    public abstract class DomainEntityBaseMap<T> : ClassMapping<T>
        where T : DomainEntityBase
    {
        #region Constructor(s)
        /// <summary>
        /// Maps the id, which the database sets on insert, and names the table after the class.
        /// Table names are quoted, as some class names (Character) are SQL keywords.
        /// </summary>
        protected DomainEntityBaseMap()
        {
            this.Table("`" + typeof(T).Name + "`");
            this.Id(x => x.Id, m => m.Generator(Generators.Identity));
        }
        #endregion // Constructor(s)
    } // DomainEntityBaseMap<T>
} // LORVIVIO.Statistics.Domain.NHibernate namespace
