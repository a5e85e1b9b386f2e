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
 using Nh = NHibernate.Mapping;

 namespace LORVIVIO.Statistics.Server.Report.ProfileStats
 {

     /// <summary>
     /// Derives from the per-user base rather than the profile stat base, so it declares its own
     /// default-value lookup.
     /// </summary>
     [Export(typeof(IStatsReport))]
     internal class VerticaPerUserProfileStatReport : VerticaPerUserReportBase<List<PerUserProfileStatValues>>
     {
         #region Constants

         /// <summary>
         /// The name of this report.
         /// </summary>
         private const String c_name = "VerticaPerUserProfileStats";

         #endregion // Constants

         #region Properties

         /// <summary>
         /// The names of the stats we 
         /// are getting the date for.
         /// </summary>
         [ReportParameter(Required = true)]
         public List<String> StatNames { get; set; }

         #endregion // Properties

         #region Constructor(s)

         /// <summary>
         /// The name given here is the key callers use to request this report.
         /// </summary>
         public VerticaPerUserProfileStatReport()
             : base(c_name)
         {
         }

         #endregion // Constructor(s)

         #region Overridden Report Methods

         /// <summary>
         /// The per-user view runs the latest-value report with names resolved to their defaults.
         /// </summary>
         protected override List<PerUserProfileStatValues> Generate(IRepositoryLocator locator, ILog log, IServer server)
         {
             // Build param list
             PerUserProfileStatParams parameters = new PerUserProfileStatParams()
             {
                 StatNames = GetDefaultStatValues(locator, StatNames)
             };

             // Populate the base query object with base params.
             SetDefaultParams(locator, parameters);

             // Query Vertica
             using (ReportClient client = new ReportClient(server.VerticaServer))
             {
                 // This uses LatestProfileStatReport, not a per-user-named report, so renaming
                 // either side must keep them in step.
                 object result = client.RunReport(ReportNames.LatestProfileStatReport, parameters);
                 return (List<PerUserProfileStatValues>)result;
             }
         }

         /// <summary>
         /// Returns the default values for the stats with the provided names.
         /// </summary>
         /// <returns>
         /// A collection of tuples where the item1 is the stat name and the item2
         /// is the default value from the database.
         /// </returns>
         protected IList<Tuple<String, String>> GetDefaultStatValues(IRepositoryLocator locator, IList<String> statNames)
         {
             // The lookup reads the relational database through NHibernate, not Vertica.
             ICriteria criteria = locator.CreateCriteria<ProfileStatDefinition>();
             // A null statNames throws here; an empty list yields an empty IN restriction.
             String[] names = statNames.ToArray();

             // Names with no matching definition are silently dropped, and the order of the
             // results follows the database, not the input.
             criteria = criteria.Add(Nhc.Restrictions.In("Name", names));

             // Produce the result.
             IList<ProfileStatDefinition> result = criteria.List<ProfileStatDefinition>();
             // For example, the input ["a","b"] with only "a" defined gives [("a", defaultOfA)].
             return result.Select(item => Tuple.Create(item.Name, item.DefaultValue)).ToList();
         }

         #endregion // Overridden Report Methods
     }

 } // LORVIVIO.Statistics.Server.Report.ProfileStats
