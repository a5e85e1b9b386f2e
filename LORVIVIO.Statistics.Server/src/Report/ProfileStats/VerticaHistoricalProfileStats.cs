 /*
  * Runs the historical profile stat report on the Vertica server for the named stats and a sample
  * interval in minutes. Generate copies both properties into a HistoricalProfileStatParams object
  * and lets SetDefaultParams add the shared base values. It then sends the object under
  * ReportNames.HistoricalProfileStatReport and casts the reply to a list of
  * ProfileStatHistoricalDto.
  */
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
 using NHibernate;

 namespace LORVIVIO.Statistics.Server.Report.ProfileStats
 {

     /// <summary>
     /// The MEF Export attribute publishes the class under the IStatsReport contract for discovery
     /// by a composition container.
     /// </summary>
     [Export(typeof(IStatsReport))]
     internal class VerticaHistoricalProfileStats : VerticaProfileStatReportBase<List<ProfileStatHistoricalDto>>
     {
         #region Constants

         /// <summary>
         /// The name of this report.
         /// </summary>
         private const String c_name = "VerticaHistoricalProfileStats";

         #endregion // Constants

         #region Properties

         /// <summary>
         /// The interval (in minutes) to sample the data over.
         /// </summary>
         [ReportParameter(Required = true)]
         public uint SampleIntervalMinutes { get; set; }

         /// <summary>
         /// The names of the stats we 
         /// are getting the date for.
         /// </summary>
         [ReportParameter(Required = true)]
         public List<String> StatNames { get; set; }

         #endregion // Properties

         #region Constructor(s)

         /// <summary>
         /// Passes the name constant to the base; its value "VerticaHistoricalProfileStats" is what
         /// identifies this report there, not the class name.
         /// </summary>
         public VerticaHistoricalProfileStats()
             : base(c_name)
         {
         }

         #endregion // Constructor(s)

         #region Overridden Report Methods

         /// <summary>
         /// StatNames are copied as given, not passed through GetDefaultStatValues as the combined
         /// and divided reports do. SampleIntervalMinutes is unsigned, so it cannot be negative,
         /// and this method does not reject a value of zero.
         /// </summary>
         protected override List<ProfileStatHistoricalDto> Generate(IRepositoryLocator locator, ILog log, IServer server)
         {
             // Build param list
             HistoricalProfileStatParams parameters = new HistoricalProfileStatParams()
             {
                 StatNames = StatNames,
                 SampleIntervalMinutes = SampleIntervalMinutes
             };

             // Populate the base query object with base params.
             SetDefaultParams(locator, parameters);

             // Query Vertica
             using (ReportClient client = new ReportClient(server.VerticaServer))
             {
                 // The client is disposed when the using block ends, whether RunReport returns or
                 // throws.
                 object result = client.RunReport(ReportNames.HistoricalProfileStatReport, parameters);
                 // This is an explicit cast: a reply of another type throws InvalidCastException,
                 // and a null reply is returned as null.
                 return (List<ProfileStatHistoricalDto>)result;
             }
         }

         #endregion // Overridden Report Methods
     }

 } // LORVIVIO.Statistics.Server.Report.ProfileStats
