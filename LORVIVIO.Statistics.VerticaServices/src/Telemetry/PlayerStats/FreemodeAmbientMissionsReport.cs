/*
 * Builds the freemode ambient mission summary as five rows, each from its own aggregate query. Two
 * rows read a mission-specific table, and three read the shared earn table filtered by its Action
 * value. Every query unions per-platform counts for the platforms that pass ShouldQueryPlatform,
 * joins each mission row to its header row so AddRestrictions can filter on it, and adds the
 * per-platform counts in an outer SELECT. Generate then labels each row with a display name.
 */
using System;
using System.ComponentModel.Composition;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using LORVIVIO.TELLAVO;
using LORVIVIO.Statistics.Common.Model.Telemetry;
using LORVIVIO.Statistics.Common.Vertica.Report;
using LORVIVIO.Statistics.VerticaServices.DataAccess;
using LORVIVIO.Statistics.VerticaServices.Util;
using LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams;

namespace LORVIVIO.Statistics.VerticaServices.Report.Telemetry.PlayerStats
{
    [Export(typeof(IVerticaReport))]
    internal class FreemodeAmbientMissionsReport : PlayerStatsReportBase<List<FreemodeAmbientMissionSummary>, TelemetryParams>
    {
        public FreemodeAmbientMissionsReport() 
            : base(ReportNames.FreemodeAmbientMissionsReport)
        {
        }

        protected override List<FreemodeAmbientMissionSummary> Generate(ISession session, TelemetryParams parameters)
        {
            // The initializer order fixes the result order: the two table-based missions first,
            // then the three earn types, each costing one round trip.
            List<FreemodeAmbientMissionSummary> data = new List<FreemodeAmbientMissionSummary>()
            {
                this.RetrieveDataForTable(session, parameters, "Telemetry_Gta5_HOLD_UP", "Hold Up"),
                this.RetrieveDataForTable(session, parameters, "Telemetry_Gta5_RACE_TO_POINT", "Impromptu Race"),
                this.RetrieveEarnDataType(session, parameters, "CRATEDROP", "Crate Drop"),
                this.RetrieveEarnDataType(session, parameters, "IMP_EXP", "Import Export"),
                this.RetrieveEarnDataType(session, parameters, "ARM_ROB", "Security Van")
            };

            return data;
        }

        /// <summary>
        /// tableName must name a table present in every queried platform schema with a SubmissionId
        /// column, since it is joined to that schema's header table.
        /// </summary>
        private FreemodeAmbientMissionSummary RetrieveDataForTable(ISession session, TelemetryParams parameters, string tableName, string dataName)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("SELECT ");
            sb.AppendFormat("SUM(TimesPerformed) AS TimesPerformed, ");
            sb.AppendFormat("SUM(NumGamers) AS NumUniqueGamersPerformed ");
            sb.AppendFormat("FROM (");

            // isFirst makes UNION ALL appear only between platform selects, so two platforms give
            // "SELECT … UNION ALL SELECT …" with no leading union.
            bool isFirst = true;
            // Loop over all the platforms adding them into the results
            foreach (TELLAVOPlatform platform in parameters.Platforms.Where(item => this.ShouldQueryPlatform(item, parameters.GamerHandlePlatformPairs)))
            {
                if (!isFirst)
                {
                    sb.Append("UNION ALL ");
                }
                else
                {
                    isFirst = false;
                }

                string schema = Conversion.PlatformToSchema(platform);

                sb.Append("SELECT ");
                // COUNT(*) counts every mission row while COUNT(DISTINCT) counts accounts, so one
                // account doing the mission three times on a platform adds 3 to TimesPerformed and
                // 1 to NumGamers.
                sb.Append("COUNT(*) AS TimesPerformed, ");
                sb.Append("COUNT(DISTINCT h.AccountId) AS NumGamers ");
                sb.AppendFormat("FROM {0}.{1} fam ", schema, tableName);
                // The inner join drops mission rows without a matching header, which lets
                // restrictions on header columns limit the mission rows.
                sb.AppendFormat("INNER JOIN {0}.Telemetry_Gta5_header h on h.SubmissionId=fam.SubmissionId ", schema);

                this.AddRestrictions(sb, platform, parameters, "fam", null);
            }

            // Distinct accounts are counted per platform, and the outer SUM adds those counts
            // together.
            sb.Append(") AS AllStats;");

            // The outer aliases TimesPerformed and NumUniqueGamersPerformed map onto the summary,
            // while Name comes from no column and is set afterwards.
            FreemodeAmbientMissionSummary item = session.RetrieveSingleRow<FreemodeAmbientMissionSummary>(new StringQuery(sb.ToString()));
            item.Name = dataName;
            return item;
        }

        /// <summary>
        /// Retrieves the Freemode Ambient Mission stats for a given earn type for the given set of parameters
        /// </summary>
        private FreemodeAmbientMissionSummary RetrieveEarnDataType(ISession session, TelemetryParams parameters, string earnType, string friendlyName)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("SELECT ");
            sb.AppendFormat("SUM(TimesPerformed) AS TimesPerformed, ");
            sb.AppendFormat("SUM(NumGamers) AS NumUniqueGamersPerformed ");
            sb.AppendFormat("FROM (");

            bool isFirst = true;
            // Loop over all the platforms adding them into the results
            foreach (TELLAVOPlatform platform in parameters.Platforms.Where(item => this.ShouldQueryPlatform(item, parameters.GamerHandlePlatformPairs)))
            {
                if (!isFirst)
                {
                    sb.Append("UNION ALL ");
                }
                else
                {
                    isFirst = false;
                }

                string schema = Conversion.PlatformToSchema(platform);

                sb.Append("SELECT ");
                sb.Append("COUNT(*) AS TimesPerformed, ");
                sb.Append("COUNT(DISTINCT h.AccountId) AS NumGamers ");
                sb.Append(String.Format("FROM {0}.Telemetry_Gta5Online_EARN e ", schema));
                sb.Append(String.Format("INNER JOIN {0}.Telemetry_Gta5_header h on h.SubmissionId=e.SubmissionId ", schema));
                // The earn type is matched as a literal: a null becomes an empty string and single
                // quotes are doubled, so "ARM_ROB" yields e.Action = 'ARM_ROB' alongside the usual
                // restrictions.
                this.AddRestrictions(sb, platform, parameters, "e", new string[] { String.Format("e.Action = '{0}'", (earnType ?? String.Empty).Replace("'", "''")) });
            }

            sb.Append(") AS AllStats;");

            FreemodeAmbientMissionSummary item = session.RetrieveSingleRow<FreemodeAmbientMissionSummary>(new StringQuery(sb.ToString()));
            item.Name = friendlyName;
            return item;
        }
    }
}
