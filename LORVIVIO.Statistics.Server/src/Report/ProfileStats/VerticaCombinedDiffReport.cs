 /*
  * Runs the combined-diff profile stat report on the Vertica server. Generate copies StartDate
  * into a CombinedProfileStatParams object, passes StatNames through GetDefaultStatValues, and
  * lets SetDefaultParams add the shared base values to that same object. It then sends the object
  * through a ReportClient under ReportNames.CombinedDiffProfileStatReport and casts the reply to a
  * list of ProfileStatDto.
  */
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
     /// The MEF Export attribute publishes the class under the IStatsReport contract, so a
     /// composition container can supply it wherever IStatsReport instances are imported.
     /// </summary>
     [Export(typeof(IStatsReport))]
     internal class VerticaCombinedDiffReport : VerticaProfileStatReportBase<List<ProfileStatDto>>
     {
         #region Constants

         /// <summary>
         /// The name of this report.
         /// </summary>
         private const String c_name = "VerticaCombinedDiffProfileStats";

         #endregion // Constants

         #region Properties

         /// <summary>
         /// The date we are starting the query from.
         /// </summary>
         [ReportParameter(Required = true)]
         public DateTime StartDate { get; set; }

         /// <summary>
         /// The names of the stats we 
         /// are running the calculation on.
         /// </summary>
         [ReportParameter(Required = true)]
         public List<String> StatNames { get; set; }

         #endregion // Properties

         #region Constructor(s)

         /// <summary>
         /// Passes the name constant, not the class name, to the base; the two differ, since the
         /// constant ends in ProfileStats rather than Report.
         /// </summary>
         public VerticaCombinedDiffReport()
             : base(c_name)
         {
         }

         #endregion // Constructor(s)

         #region StatsReportBase Implementation

         /// <summary>
         /// StartDate is a non-nullable DateTime, so if it is never assigned it reaches the
         /// parameters as DateTime.MinValue rather than as null.
         /// </summary>
         protected override List<ProfileStatDto> Generate(IRepositoryLocator locator, ILog log, IServer server)
         {
             // Build param list
             CombinedProfileStatParams parameters = new CombinedProfileStatParams()
             {
                 StartDate = StartDate,
                 StatNames = GetDefaultStatValues(locator, StatNames)
             };

             // Populate the base query object with base params.
             SetDefaultParams(locator, parameters);

             // Query Vertica
             using (ReportClient client = new ReportClient(server.VerticaServer))
             {
                 // The using block disposes the client even when RunReport throws.
                 object result = client.RunReport(ReportNames.CombinedDiffProfileStatReport, parameters);
                 // This is an explicit cast: a reply of any other type throws
                 // InvalidCastException, while a null reply is returned as null.
                 return (List<ProfileStatDto>)result;
             }
         }

         #endregion // StatsReportBase Implementation
     }

 } // LORVIVIO.Statistics.Server.Report.ProfileStats
