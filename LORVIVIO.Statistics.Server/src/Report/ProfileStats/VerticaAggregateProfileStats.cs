 using System;
 using System.Collections.Generic;
 using System.ComponentModel.Composition;
 using System.Linq;
 using LORVIVIO.Base.Logging;
 using LORVIVIO.Statistics.Common.Config;
 using LORVIVIO.Statistics.Common.Report;
 using LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams;
 using LORVIVIO.Statistics.Common.Vertica.Report;
 using LORVIVIO.Statistics.Client.Vertica.Client;
 using LORVIVIO.Statistics.Common.Dto.ProfileStats;
 using LORVIVIO.Statistics.Domain.Entities;
 using LORVIVIO.Statistics.Domain.Entities.Profile;
 using LORVIVIO.Statistics.Server.Repository;
 using Nhc = NHibernate.Criterion;
 using LORVIVIO.Model.Common.Extensions;
 using NHibernate;

 namespace LORVIVIO.Statistics.Server.Report.ProfileStats
 {

     /// <summary>
     /// Exported through MEF as an IStatsReport, so the report service discovers it by the name
     /// passed to the base constructor rather than by type.
     /// </summary>
     [Export(typeof(IStatsReport))]
     internal class VerticaAggregateProfileStats : VerticaProfileStatReportBase<List<AggregatedProfileStatValue>>
     {
         #region Constants

         /// <summary>
         /// The name of this report.
         /// </summary>
         private const String c_name = "VerticaAggregateProfileStats";

         #endregion // Constants

         #region Properties

         /// <summary>
         /// The date we are starting the query from.
         /// </summary>
         [ReportParameter]
         public DateTime? StartDate { get; set; }

         /// <summary>
         /// The names of the stats we 
         /// are running the calculation on.
         /// </summary>
         [ReportParameter(Required = true)]
         public List<String> StatNames { get; set; }

         /// <summary>
         /// The calculation that we are performing
         /// (i.e sum, avg).
         /// </summary>
         [ReportParameter(Required = true)]
         public String AggregateFunction { get; set; }

         #endregion // Properties

         #region Constructor(s)

         /// <summary>
         /// The name given here is the key callers use to request this report, so changing the
         /// constant breaks existing clients.
         /// </summary>
         public VerticaAggregateProfileStats()
             : base(c_name)
         {
         }

         #endregion // Constructor(s)

         #region StatsReportBase Implementation

         /// <summary>
         /// Unlike the combined and divided reports, the stat names are passed through as given,
         /// without a default-value lookup.
         /// </summary>
         protected override List<AggregatedProfileStatValue> Generate(IRepositoryLocator locator, ILog log, IServer server)
         {
             // Build param list
             AggregateProfileStatParams parameters = new AggregateProfileStatParams()
             {
                 StartDate = StartDate,
                 StatNames = StatNames,
                 AggregateFunction = AggregateFunction
             };

             // Populate the base query object with base params.
             SetDefaultParams(locator, parameters);

             // Query Vertica
             using (ReportClient client = new ReportClient(server.VerticaServer))
             {
                 // The report runs on the Vertica server, and the parameter object must match what
                 // the named report on that side expects.
                 object result = client.RunReport(ReportNames.AggregateProfileStatReport, parameters);
                 // The cast throws InvalidCastException if the remote report returns a different
                 // type, so the generic argument must match the server-side report's output.
                 return (List<AggregatedProfileStatValue>)result;
             }
         }

         #endregion // StatsReportBase Implementation
     }

 } // LORVIVIO.Statistics.Server.Report.ProfileStats
