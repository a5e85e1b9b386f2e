using System.Linq;
using NHibernate.Cfg.MappingSchema;
using NHibernate.Mapping.ByCode;

namespace LORVIVIO.Statistics.Domain.NHibernate
{
    /// <summary>
    /// The NHibernate mappings of the statistics domain entities.
    /// </summary>
    public static class StatisticsMappings
    {
        #region Static Methods
        /// <summary>
        /// Compiles every mapping class of this assembly into one mapping document, ready for
        /// NHibernate.Cfg.Configuration.AddMapping.
        /// </summary>
        public static HbmMapping Compile()
        {
            ModelMapper mapper = new ModelMapper();
            mapper.AddMappings(typeof(StatisticsMappings).Assembly.GetExportedTypes()
                .Where(type => !type.IsAbstract));
            return mapper.CompileMappingForAllExplicitlyAddedEntities();
        }
        #endregion // Static Methods
    } // StatisticsMappings
} // LORVIVIO.Statistics.Domain.NHibernate namespace
