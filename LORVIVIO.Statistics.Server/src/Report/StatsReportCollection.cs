using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using LORVIVIO.Statistics.Common.Config;
using LORVIVIO.Statistics.Common.Report;

namespace LORVIVIO.Statistics.Server.Report
{
    /// <summary>
    /// The reports of the server, gathered through MEF from the parts exported as
    /// <see cref="IStatsReport"/> in this assembly.
    /// </summary>
    internal class StatsReportCollection
    {
        #region Static Members
        /// <summary>
        /// Guards the creation of the single instance.
        /// </summary>
        private static readonly Object s_syncRoot = new Object();
        #endregion // Static Members

        #region Properties
        /// <summary>
        /// The collection made by <see cref="Initialise"/>.
        /// </summary>
        public static StatsReportCollection Instance { get; private set; }

        /// <summary>
        /// Every exported report.
        /// </summary>
        [ImportMany(typeof(IStatsReport))]
        public IEnumerable<IStatsReport> AllReports { get; private set; }

        /// <summary>
        /// Server the reports run on.
        /// </summary>
        public IServer Server { get; private set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Composes the reports exported in this assembly.
        /// </summary>
        private StatsReportCollection(IServer server)
        {
            this.Server = server;
            using (AssemblyCatalog catalog = new AssemblyCatalog(typeof(StatsReportCollection).Assembly))
            using (CompositionContainer container = new CompositionContainer(catalog))
            {
                container.ComposeParts(this);
            }
        }
        #endregion // Constructor(s)

        #region Static Methods
        /// <summary>
        /// Gathers the reports once per process; later calls keep the first collection.
        /// </summary>
        public static void Initialise(IServer server)
        {
            lock (s_syncRoot)
            {
                if (Instance == null)
                {
                    Instance = new StatsReportCollection(server);
                }
            }
        }
        #endregion // Static Methods
    } // StatsReportCollection
} // LORVIVIO.Statistics.Server.Report
