/*
 * Sets up the WCF service host for the statistics server on a MySQL-backed base factory. It points
 * NHibernate mappings and database migrations at the statistics entity assembly. A static
 * constructor sends logging to its own directory before any instance is built.
 */
using System.ServiceModel;
using LORVIVIO.Base.Logging;
using LORVIVIO.Configuration;
using LORVIVIO.Services.Configuration.ServiceModel;
using LORVIVIO.Services.Configuration.Statistics;
using LORVIVIO.Services.Persistence;
using StatisticsSchema = LORVIVIO.Services.Statistics.Data.Entities;

namespace LORVIVIO.Services.Statistics.Implementations
{
    public class StatisticsServiceHostFactory :
        MySQLServiceHostFactory<IStatisticsServer>
    {
        #region Static Constructor

        /// <summary>
        /// Runs once, before the first instance is created or a static member is used, so logging
        /// is ready before the base factory does any work.
        /// </summary>
        static StatisticsServiceHostFactory()
        {
            LogFactory.Initialize(
                System.IO.Path.Combine(LogFactory.GetLogDirectory(), "StatisticsService"),
                false);
        }

        #endregion // Static Constructor

        #region Constructor(s)

        /// <summary>
        /// The parameterless form builds the server from application settings and never wipes the
        /// database. Wiping is only possible through the two-argument constructor.
        /// </summary>
        public StatisticsServiceHostFactory()
            : this(GetServerFromAppSettings(new StatisticsConfig(new ToolsConfig())), false)
        {
        }

        public StatisticsServiceHostFactory(
            IStatisticsServer server,
            bool wipeDatabase)
            : base(server, wipeDatabase)
        {
        }

        #endregion // Constructor(s)

        #region Overrides

        protected override System.Reflection.Assembly MappingsAssembly
        {
            get
            {
                return typeof(StatisticsSchema.ApplicationSession).Assembly;
            }
        }

        /// <summary>
        /// Migrations come from the same assembly as the mappings; MigrationsNamespace narrows
        /// which types in it count as migrations.
        /// </summary>
        protected override System.Reflection.Assembly MigrationsAssembly
        {
            get
            {
                return typeof(StatisticsSchema.ApplicationSession).Assembly;
            }
        }

        protected override string MigrationsNamespace
        {
            get
            {
                return "LORVIVIO.Services.Statistics.Data.Migrations";
            }
        }

        #endregion // Overrides
    }
}
