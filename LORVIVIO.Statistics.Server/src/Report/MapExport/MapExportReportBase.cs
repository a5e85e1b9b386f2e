/*
 * Holds the query helpers that the map export reports share. GetExportDetails reads one row per
 * export in a time window, indexes those rows by export Id, then runs further criteria queries for
 * section names, platforms, map check, section export, section sub-task and image build timings,
 * attaching each result row to its parent export. Section export steps are also indexed by their
 * own Id, so their sub-task rows can be nested one level deeper. GetSectionSummaryInfo runs two
 * native SQL queries grouped by section name and merges the second into the first. Subclasses call
 * these helpers from Generate with their own date range and optional username.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NHibernate.Criterion;
using NHibernate.Transform;
using NHibernate;
using NHibernate.Type;

namespace LORVIVIO.Statistics.Server.Report.MapExport
{
    using Domain = LORVIVIO.Statistics.Domain.Entities;
    using Model = LORVIVIO.Statistics.Common.Model;
    using MapExport = LORVIVIO.Statistics.Common.Model.MapExport;

    internal abstract class MapExportReportBase<TResult>
        : StatsReportBase<TResult> where TResult : class
    {
        #region Constructor(s)
        public MapExportReportBase(string name)
            : base(name) { }
        #endregion
        
        #region Private Classes

        /// <summary>
        /// Row shape for two of the queries. The section list query fills only ExportId and
        /// SectionName, while the section export query fills every property.
        /// </summary>
        private class ExportSectionResult
        {
            public Int64 Id { get; set; }
            public Int64 ExportId { get; set; }
            public String SectionName { get; set; }
            public Int32 SectionExportTime { get; set; }
            public Boolean Success { get; set; }
            public DateTime Start { get; set; }
            public DateTime? End { get; set; }
        }

        /// <summary>
        /// Platform is nullable so that rows with no platform value can be recognised and skipped.
        /// </summary>
        private class ExportPlatformResult
        {
            public Int64 ExportId { get; set; }
            public LORVIVIO.Platform.Platform? Platform { get; set; }
        }
        #endregion

        #region Protected Methods
        protected IList<MapExport.ExportDetails> GetExportDetails(Repository.IRepositoryLocator locator,
            DateTime startDate, DateTime endDate, String username = null)
        {
            // The elapsed time between a row's Start and End, computed by the database. Every
            // query below reuses it against whichever entity that query is rooted on.
            IProjection totalDiff = Projections.SqlFunction("TIMESTAMPDIFF", NHibernateUtil.Int32,
                                                            Projections.Property("Start"),
                                                            Projections.Property("End"));

            DetachedCriteria criteria = DetachedCriteria.For<Domain.ExportStats.MapExportStat>();
            criteria.SetProjection(Projections.ProjectionList()
                .Add(Projections.Property("Id"), "Id")
                .Add(Projections.Property("Start"), "Start")
                .Add(Projections.Property("End"), "End")
                .Add(Projections.Alias(totalDiff, "TotalTime"))
                .Add(Projections.Property("Username"), "Username")
                .Add(Projections.Property("MachineName"), "MachineName")
                .Add(Projections.Property("ExportType"), "ExportType")
                .Add(Projections.Property("ToolsVersion"), "ToolsVersion")
                .Add(Projections.Property("XGEEnabled"), "XGEEnabled")
                .Add(Projections.Property("XGEStandalone"), "XGEStandalone")
                .Add(Projections.Property("XGEForceCPUCount"), "XGEForceCPUCount")
                .Add(Projections.Property("Success"), "Success")
                .Add(Projections.Property("ExportNumber"), "ExportNumber")
                .Add(Projections.Property("ProcessorName"), "ProcessorName")
                .Add(Projections.Property("ProcessorCores"), "ProcessorCores")
                .Add(Projections.Property("InstalledMemory"), "InstalledMemory")
                .Add(Projections.Property("PrivateBytesStart"), "PrivateBytesStart")
                .Add(Projections.Property("PrivateBytesEnd"), "PrivateBytesEnd")
            );

            // Filters on the export's own Start, and every later query uses the same window on the
            // parent export. This is what makes their rows line up with the exports found here.
            criteria.Add(Restrictions.Between("Start", startDate, endDate));
            criteria.SetResultTransformer(Transformers.AliasToBean(typeof(MapExport.ExportDetails)));
            if (username != null)
            {
                criteria.Add(Restrictions.Eq("Username", username));
            }

            // Get all the export details.
            IList<MapExport.ExportDetails> results = locator.FindAll<Domain.ExportStats.MapExportStat, MapExport.ExportDetails>(criteria);
            // ToDictionary throws if two rows share an Id. The dictionary lets each later result
            // row be matched to its export in constant time.
            IDictionary<Int64, MapExport.ExportDetails> details
                = results.ToDictionary(item => item.Id);

            // Joins each export to its MapSections collection, giving one row per export and
            // section pair.
            DetachedCriteria sectionCriteria = DetachedCriteria.For<Domain.ExportStats.MapExportStat>("mes");
            sectionCriteria.CreateCriteria("MapSections", "ms");
            sectionCriteria.SetProjection(Projections.ProjectionList()
                .Add(Projections.Property("mes.Id"), "ExportId")
                .Add(Projections.Property("ms.Name"), "SectionName")
            );
            sectionCriteria.Add(Restrictions.Between("mes.Start", startDate, endDate));
            sectionCriteria.SetResultTransformer(Transformers.AliasToBean(typeof(ExportSectionResult)));
            if (username != null)
            {
                criteria.Add(Restrictions.Eq("mes.Username", username));
            }

            // Get all the sections exported for the each of the stats.
            IList<ExportSectionResult> sectionResults = locator.FindAll<Domain.ExportStats.MapExportStat, ExportSectionResult>(sectionCriteria);
            foreach (ExportSectionResult result in sectionResults)
            {
                // Rows whose export is not in details are ignored, so only exports from the first
                // query ever receive sections, platforms or sub-steps.
                if (details.ContainsKey(result.ExportId))
                {
                    details[result.ExportId].SectionsExported.Add(result.SectionName);
                }
            }

            DetachedCriteria platformCriteria = DetachedCriteria.For<Domain.ExportStats.MapExportStat>("mes");
            platformCriteria.CreateCriteria("Platforms", "p");
            platformCriteria.SetProjection(Projections.ProjectionList()
                .Add(Projections.Property("mes.Id"), "ExportId")
                .Add(Projections.Property("p.Value"), "Platform")
            );
            platformCriteria.Add(Restrictions.Between("mes.Start", startDate, endDate));
            platformCriteria.SetResultTransformer(Transformers.AliasToBean(typeof(ExportPlatformResult)));
            if (username != null)
            {
                criteria.Add(Restrictions.Eq("mes.Username", username));
            }

            // Get all the platforms enabled for the each of the stats.
            IList<ExportPlatformResult> platformResults = locator.FindAll<Domain.ExportStats.MapExportStat, ExportPlatformResult>(platformCriteria);
            foreach (ExportPlatformResult result in platformResults)
            {
                // A platform row is added only when its value is present and its export was found
                // earlier.
                if (result.Platform != null && details.ContainsKey(result.ExportId))
                {
                    details[result.ExportId].PlatformsEnabled.Add(result.Platform.Value);
                }
            }

            // Map check time
            DetachedCriteria mapCheckCriteria = DetachedCriteria.For<Domain.ExportStats.MapExportMapCheckStat>();
            // Each map check row is tied to its parent export through this alias. The constant
            // "Map Check" becomes the step name, because these rows carry no name of their own.
            mapCheckCriteria.CreateAlias("MapExportStat", "mes");
            mapCheckCriteria.SetProjection(Projections.ProjectionList()
                .Add(Projections.Property("mes.Id"), "ParentId")
                .Add(Projections.Constant("Map Check"), "Name")
                .Add(Projections.Alias(totalDiff, "Time"))
                .Add(Projections.Property("Start"), "Start")
                .Add(Projections.Property("End"), "End")
                .Add(Projections.Property("Success"), "Success")
            );
            mapCheckCriteria.Add(Restrictions.Between("mes.Start", startDate, endDate));
            if (username != null)
            {
                criteria.Add(Restrictions.Eq("mes.Username", username));
            }
            mapCheckCriteria.SetResultTransformer(Transformers.AliasToBean(typeof(MapExport.ExportDetailsSubStep)));
            IList<MapExport.ExportDetailsSubStep> mapCheckResults = locator.FindAll<Domain.ExportStats.MapExportSectionExportStat, MapExport.ExportDetailsSubStep>(mapCheckCriteria);
            foreach (MapExport.ExportDetailsSubStep result in mapCheckResults)
            {
                if (details.ContainsKey(result.ParentId))
                {
                    details[result.ParentId].SubSteps.Add(result);
                }
            }

            // Section export time.
            DetachedCriteria sectionExportCriteria = DetachedCriteria.For<Domain.ExportStats.MapExportSectionExportStat>();
            // The left outer join on MapSection keeps section export rows that have no section.
            // Their SectionName comes back null.
            sectionExportCriteria.CreateAlias("MapExportStat", "mes");
            sectionExportCriteria.CreateAlias("MapSection", "ms", NHibernate.SqlCommand.JoinType.LeftOuterJoin);
            sectionExportCriteria.SetProjection(Projections.ProjectionList()
                .Add(Projections.Property("Id"), "Id")
                .Add(Projections.Property("mes.Id"), "ExportId")
                .Add(Projections.Property("ms.Name"), "SectionName")
                .Add(Projections.Alias(totalDiff, "SectionExportTime"))
                .Add(Projections.Property("Start"), "Start")
                .Add(Projections.Property("End"), "End")
                .Add(Projections.Property("Success"), "Success")
            );
            sectionExportCriteria.Add(Restrictions.Between("mes.Start", startDate, endDate));
            if (username != null)
            {
                criteria.Add(Restrictions.Eq("mes.Username", username));
            }
            sectionExportCriteria.SetResultTransformer(Transformers.AliasToBean(typeof(ExportSectionResult)));
            
            // Get the sub steps.
            IList<ExportSectionResult> results2 = locator.FindAll<Domain.ExportStats.MapExportSectionExportStat, ExportSectionResult>(sectionExportCriteria);
            // Indexes the section export steps by their own stat Id rather than by export Id. The
            // sub-task query below reports that stat Id as its ParentId.
            IDictionary<Int64, MapExport.ExportDetailsSubStep> sectionSubStepDictionary 
                = new Dictionary<Int64, MapExport.ExportDetailsSubStep>();
            foreach (ExportSectionResult result in results2)
            {
                if (details.ContainsKey(result.ExportId))
                {
                    MapExport.ExportDetailsSubStep step = new MapExport.ExportDetailsSubStep();
                    step.Id = result.Id;
                    // A null section name gives the step name "Unknown section export".
                    step.Name = String.Format("{0} section export", result.SectionName == null ? "Unknown" : result.SectionName);
                    step.Time = result.SectionExportTime;
                    step.Start = result.Start;
                    step.End = result.End;
                    step.Success = result.Success;
                    details[result.ExportId].SubSteps.Add(step);
                    // Only steps that were attached to a known export are recorded here, so
                    // sub-tasks of any other steps are dropped below.
                    sectionSubStepDictionary[result.Id] = step;
                }
            }

            // Walks from each sub-stat to its section export stat and on to the export, so it can
            // filter on the export's Start. It also joins ExportSubTask to take the step name.
            DetachedCriteria sectionExportDetailsCriteria = DetachedCriteria.For<Domain.ExportStats.MapExportSectionExportSubStat>();
            sectionExportDetailsCriteria.CreateAlias("SectionExportStat", "meses");
            sectionExportDetailsCriteria.CreateAlias("meses.MapExportStat", "mes");
            sectionExportDetailsCriteria.CreateAlias("ExportSubTask", "est");
            sectionExportDetailsCriteria.SetProjection(Projections.ProjectionList()
                .Add(Projections.Property("meses.Id"), "ParentId")
                .Add(Projections.Property("est.Name"), "Name")
                .Add(Projections.Alias(totalDiff, "Time"))
                .Add(Projections.Property("Start"), "Start")
                .Add(Projections.Property("End"), "End")
                .Add(Projections.Property("Success"), "Success")
            );
            sectionExportDetailsCriteria.Add(Restrictions.Between("mes.Start", startDate, endDate));
            if (username != null)
            {
                criteria.Add(Restrictions.Eq("mes.Username", username));
            }
            sectionExportDetailsCriteria.SetResultTransformer(Transformers.AliasToBean(typeof(MapExport.ExportDetailsSubStep)));
            IList<MapExport.ExportDetailsSubStep> sectionExportResults = locator.FindAll<Domain.ExportStats.MapExportSectionExportStat, MapExport.ExportDetailsSubStep>(sectionExportDetailsCriteria);
            foreach (MapExport.ExportDetailsSubStep result in sectionExportResults)
            {
                // Nests each sub-task under its section export step, giving a three-level tree of
                // export, section export and sub-task.
                if (sectionSubStepDictionary.ContainsKey(result.ParentId))
                {
                    sectionSubStepDictionary[result.ParentId].SubSteps.Add(result);
                }
            }

            // Image build time
            DetachedCriteria imageBuildCriteria = DetachedCriteria.For<Domain.ExportStats.MapExportImageBuildStat>();
            // Image build steps attach directly to the export, like the map check steps, and are
            // named with the constant "Image Build".
            imageBuildCriteria.CreateAlias("MapExportStat", "mes");
            imageBuildCriteria.SetProjection(Projections.ProjectionList()
                .Add(Projections.Property("mes.Id"), "ParentId")
                .Add(Projections.Constant("Image Build"), "Name")
                .Add(Projections.Alias(totalDiff, "Time"))
                .Add(Projections.Property("Start"), "Start")
                .Add(Projections.Property("End"), "End")
                .Add(Projections.Property("Success"), "Success")
            );
            imageBuildCriteria.Add(Restrictions.Between("mes.Start", startDate, endDate));
            if (username != null)
            {
                criteria.Add(Restrictions.Eq("mes.Username", username));
            }
            imageBuildCriteria.SetResultTransformer(Transformers.AliasToBean(typeof(MapExport.ExportDetailsSubStep)));
            IList<MapExport.ExportDetailsSubStep> imageBuildResults = locator.FindAll<Domain.ExportStats.MapExportSectionExportStat, MapExport.ExportDetailsSubStep>(imageBuildCriteria);
            foreach (MapExport.ExportDetailsSubStep result in imageBuildResults)
            {
                if (details.ContainsKey(result.ParentId))
                {
                    details[result.ParentId].SubSteps.Add(result);
                }
            }

            // Returns the list from the first query. The details dictionary indexes the same
            // entries, so the sections, platforms and sub-steps added above are reached through
            // this list.
            return results;
        }

        /// <summary>
        /// Returns one SectionSummary per section name. The overall and image build figures come
        /// from the first query, and the section export figures are copied in from the second.
        /// </summary>
        protected IList<MapExport.SectionSummary> GetSectionSummaryInfo(Repository.IRepositoryLocator locator, DateTime startDate,
            DateTime endDate, String username = null)
        {
            // CountTable holds the number of sections in each export. Export and image build times
            // are divided by that count, so an export covering 3 sections that took 600 seconds
            // adds 200 to each section's figures. COUNT(mebs.Id) counts only exports that have an
            // image build row, because the LEFT JOIN gives NULL for the rest. The username clause
            // is added only when a username is given.
            String query = "SELECT\r\n" +
                    "ms.Name AS SectionName,\r\n" +
	                "COUNT(mes.Id) AS TotalCount,\r\n" +
	                "SUM(mes.Success) AS SuccessCount,\r\n" +
	                "AVG(TIMESTAMPDIFF(SECOND, mes.Start, mes.End) / CountTable.Count) AS AvgTotalTime,\r\n" +
	                "MAX(TIMESTAMPDIFF(SECOND, mes.Start, mes.End) / CountTable.Count) AS MaxTotalTime,\r\n" +
	                "AVG(TIMESTAMPDIFF(SECOND, mebs.Start, mebs.End) / CountTable.Count) AS AvgBuildTime,\r\n" +
	                "MAX(TIMESTAMPDIFF(SECOND, mebs.Start, mebs.End) / CountTable.Count) AS MaxBuildTime,\r\n" +
                    "COUNT(mebs.Id) AS BuildCount,\r\n" +
                    "SUM(mebs.Success) AS BuildSuccessCount\r\n" +
                "FROM MapExportStat mes\r\n" +
                "INNER JOIN MapExportStat_MapSection mm ON mm.MapExportStatId=mes.Id\r\n" +
                "INNER JOIN MapSection ms ON ms.Id=mm.MapSectionId\r\n" +
                "INNER JOIN\r\n" +
                "(\r\n" +
	                "SELECT mes.Id, COUNT(mm.MapExportStatId) AS Count\r\n" +
	                "FROM MapExportStat mes\r\n" +
	                "INNER JOIN MapExportStat_MapSection mm ON mm.MapExportStatId=mes.Id\r\n" +
	                "GROUP BY mes.Id\r\n" +
                ") AS CountTable ON CountTable.Id=mes.Id\r\n" +
                "LEFT JOIN MapExportImageBuildStat mebs on mebs.MapExportStatId=mes.Id\r\n" +
                "WHERE mes.Start BETWEEN :start AND :end " +
                (username != null ? "AND mes.Username=:username " : "") +
                "GROUP BY SectionName";
            // The query text uses named parameters, and each one is bound here. The username
            // parameter is bound only when its clause was added to the text above.
            ISQLQuery sqlQuery = locator.CreateUnmanagedSQLQuery(query);
            sqlQuery.SetParameter("start", startDate);
            sqlQuery.SetParameter("end", endDate);
            if (username != null)
            {
                sqlQuery.SetParameter("username", username);
            }
            sqlQuery.SetResultTransformer(Transformers.AliasToBean(typeof(MapExport.SectionSummary)));
            IList<MapExport.SectionSummary> results = sqlQuery.List<MapExport.SectionSummary>();
            // Keys the summaries by section name so that the second query's rows can be merged
            // into them. GROUP BY keeps the names distinct.
            Dictionary<String, MapExport.SectionSummary> sectionDictionary
                = results.ToDictionary(item => item.SectionName);
            
            // Section export times come from MapExportSectionExportStat rows linked straight to a
            // section, so they are not divided by a section count. The same time window and
            // username condition as the first query are applied.
            String sectionExportQuery = "SELECT\r\n" +
                    "ms.Name AS SectionName,\r\n" +
	                "AVG(TIMESTAMPDIFF(SECOND, meses.Start, meses.End)) AS AvgSectionExportTime,\r\n" +
	                "MAX(TIMESTAMPDIFF(SECOND, meses.Start, meses.End)) AS MaxSectionExportTime,\r\n" +
                    "COUNT(meses.Id) AS SectionExportCount,\r\n" +
                    "SUM(meses.Success) AS SectionExportSuccessCount\r\n" +
                "FROM MapExportSectionExportStat meses\r\n" +
                "INNER JOIN MapExportStat mes on mes.Id=meses.MapExportStatId\r\n" +
                "INNER JOIN MapSection ms ON ms.Id=meses.MapSectionId\r\n" +
                "WHERE mes.Start BETWEEN :start AND :end " +
                (username != null ? "AND mes.Username=:username " : "") +
                "GROUP BY SectionName";
            ISQLQuery sqlQuery2 = locator.CreateUnmanagedSQLQuery(sectionExportQuery);
            sqlQuery2.SetParameter("start", startDate);
            sqlQuery2.SetParameter("end", endDate);
            if (username != null)
            {
                sqlQuery2.SetParameter("username", username);
            }
            // These rows map onto SectionSummary too, but only the four section export properties
            // are read from them.
            sqlQuery2.SetResultTransformer(Transformers.AliasToBean(typeof(MapExport.SectionSummary)));
            IList<MapExport.SectionSummary> sectionResults = sqlQuery2.List<MapExport.SectionSummary>();
            foreach (MapExport.SectionSummary section in sectionResults)
            {
                String name = section.SectionName;
                // A section that appears only in this second query, or that has a null name, is
                // not added to the result.
                if (name != null && sectionDictionary.ContainsKey(name))
                {
                    sectionDictionary[name].AvgSectionExportTime = section.AvgSectionExportTime;
                    sectionDictionary[name].MaxSectionExportTime = section.MaxSectionExportTime;
                    sectionDictionary[name].SectionExportCount = section.SectionExportCount;
                    sectionDictionary[name].SectionExportSuccessCount = section.SectionExportSuccessCount;
                }
            }

            // Returns the first query's list. Its entries now also hold the section export figures
            // merged in above.
            return results;
        }
        #endregion
    } // MapExportReportBase
} // LORVIVIO.Statistics.Server.Report.MapExport
