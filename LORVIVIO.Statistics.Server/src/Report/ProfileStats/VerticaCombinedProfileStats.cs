 using System;
 using System.Collections.Generic;
 using System.ComponentModel.Composition;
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
 using Nh = NHibernate.Mapping;

 namespace LORVIVIO.Statistics.Server.Report.ProfileStats
 {

     /// <summary>
     /// Exported through MEF as an IStatsReport and looked up by the name passed to the base
     /// constructor.
     /// </summary>
     [Export(typeof(IStatsReport))]
     internal class VerticaCombinedProfileStats : VerticaProfileStatReportBase<List<ProfileStatDto>>
     {
         #region Constants

         /// <summary>
         /// The name of this report.
         /// </summary>
         private const String c_name = "VerticaCombinedProfileStats";

         #endregion // Constants

         #region Properties

         /// <summary>
         /// The names of the stats we 
         /// are getting the date for.
         /// </summary>
         [ReportParameter(Required = true)]
         public List<String> StatNames { get; set; }

         /// <summary>
         /// When set to true the results can contain stats that
         /// are equal to the default value.
         /// </summary>
         [ReportParameter]
         public Boolean? IgnoreDefaultValues { get; set; }

         #endregion // Properties

         #region Constructor(s)

         /// <summary>
         /// The name given here is the key callers use to request this report.
         /// </summary>
         public VerticaCombinedProfileStats()
             : base(c_name)
         {
         }

         #endregion // Constructor(s)

         #region Overridden Report Methods

         /// <summary>
         /// Stat names are swapped for name/default-value pairs before the query, so the Vertica
         /// side can compare values against each stat's default.
         /// </summary>
         protected override List<ProfileStatDto> Generate(IRepositoryLocator locator, ILog log, IServer server)
         {
             // Build param list
             CombinedProfileStatParams parameters = new CombinedProfileStatParams()
             {
                 StatNames = GetDefaultStatValues(locator, StatNames),
                 IgnoreDefaultValues = ((IgnoreDefaultValues.HasValue) && IgnoreDefaultValues.Value)
             };

             // Populate the base query object with base params.
             SetDefaultParams(locator, parameters);

             // Query Vertica
             using (ReportClient client = new ReportClient(server.VerticaServer))
             {
                 // The report name and parameter type must agree with the Vertica-side report.
                 object result = client.RunReport(ReportNames.CombinedProfileStatReport, parameters);
                 // The cast throws if the remote result is not a list of ProfileStatDto.
                 return (List<ProfileStatDto>)result;
             }
         }

         #endregion // Overridden Report Methods
     }

 } // LORVIVIO.Statistics.Server.Report.ProfileStats
