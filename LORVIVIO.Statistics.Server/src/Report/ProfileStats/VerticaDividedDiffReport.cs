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
     /// Exported through MEF as an IStatsReport and looked up by the name passed to the base
     /// constructor.
     /// </summary>
     [Export(typeof(IStatsReport))]
     internal class VerticaDividedDiffReport : VerticaProfileStatReportBase<List<ProfileStatDto>>
     {
         #region Constants

         /// <summary>
         /// The name of this report.
         /// </summary>
         private const String c_name = "VerticaDividedDiffProfileStats";

         #endregion // Constants

         #region Properties

         /// <summary>
         /// The date we are starting the query from.
         /// </summary>
         [ReportParameter(Required = true)]
         public DateTime StartDate { get; set; }

         /// <summary>
         /// The names of the stats we use as the numerators
         /// of our division.
         /// </summary>
         [ReportParameter(Required = true)]
         public List<String> NumeratorStatNames { get; set; }

         /// <summary>
         /// The names of the stats we use as the denominators
         /// of our division.
         /// </summary>
         [ReportParameter(Required = true)]
         public List<String> DenominatorStatNames { get; set; }

         #endregion // Properties

         #region Constructor(s)

         /// <summary>
         /// The name given here is the key callers use to request this report.
         /// </summary>
         public VerticaDividedDiffReport()
             : base(c_name)
         {
         }

         #endregion // Constructor(s)

         #region StatsReportBase Implementation

         /// <summary>
         /// Numerator and denominator names are each resolved to name/default-value pairs, so a
         /// name with no definition in the database drops out of its list on its own.
         /// </summary>
         protected override List<ProfileStatDto> Generate(IRepositoryLocator locator, ILog log, IServer server)
         {
             // Build param list
             DividedProfileStatParams parameters = new DividedProfileStatParams()
             {
                 StartDate = StartDate,
                 NumeratorStatNames = GetDefaultStatValues(locator, NumeratorStatNames),
                 DenominatorStatNames = GetDefaultStatValues(locator, DenominatorStatNames)
             };

             // Populate the base query object with base params.
             SetDefaultParams(locator, parameters);

             // Query Vertica
             using (ReportClient client = new ReportClient(server.VerticaServer))
             {
                 // The report name and parameter type must agree with the Vertica-side report.
                 object result = client.RunReport(ReportNames.DividedDiffProfileStatReport, parameters);
                 // The cast throws if the remote result is not a list of ProfileStatDto.
                 return (List<ProfileStatDto>)result;
             }
         }

         #endregion // StatsReportBase Implementation
     }

 } // LORVIVIO.Statistics.Server.Report.ProfileStats
