/*
 * Builds a grid of frame-rate statistics for one level. FPS samples are bucketed by x and y into
 * square cells of Resolution units, and the outer query returns, per cell, the sample count and
 * the minimum, average and maximum FPS. There is one inner SELECT per platform that passes
 * ShouldQueryPlatform, combined with UNION ALL. Optional conditions narrow the samples to free
 * roam or to chosen match types, and these conditions are handed to AddRestrictions together with
 * the level filter.
 */
using System.Collections.Generic;
using LORVIVIO.Statistics.Common;
using LORVIVIO.Statistics.Common.Model.Telemetry.Performance;
using LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams;
using LORVIVIO.Statistics.Common.Vertica.Report;
using LORVIVIO.Statistics.VerticaServices.DataAccess;
using LORVIVIO.Statistics.VerticaServices.Report.Telemetry.PlayerStats;
using System.ComponentModel.Composition;
using System.Linq;
using System.Text;
using LORVIVIO.Statistics.VerticaServices.Util;

namespace LORVIVIO.Statistics.VerticaServices.Report.Telemetry.Performance
{
    [Export(typeof(IVerticaReport))]
    internal class BasicFpsPerformanceReport : PlayerStatsReportBase<List<BasicFpsPerformanceStat>, BasicFpsPerformanceParams>
    {
        public BasicFpsPerformanceReport()
            : base(ReportNames.BasicFpsPerformanceReport)
        {

        }

        protected override List<BasicFpsPerformanceStat> Generate(ISession session, BasicFpsPerformanceParams parameters)
        {
            return session.RetrieveAll<BasicFpsPerformanceStat>(new StringQuery(CreateQuery(parameters))).ToList();
        }

        private string CreateQuery(BasicFpsPerformanceParams parameters)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("SELECT ");
            sb.AppendFormat("X, ");
            sb.AppendFormat("Y, ");
            sb.AppendFormat("COUNT(*) AS SampleSize, ");
            sb.AppendFormat("MIN(Fps) AS MinFps, ");
            sb.AppendFormat("AVG(Fps) AS AvgFps, ");
            sb.AppendFormat("MAX(Fps) AS MaxFps ");
            sb.AppendFormat("FROM (");

            bool first = true;
            foreach (LORVIVIO.TELLAVO.TELLAVOPlatform platform in parameters.Platforms.Where(item => ShouldQueryPlatform(item, parameters.GamerHandlePlatformPairs)))
            {
                if (!first)
                {
                    sb.Append("UNION ALL ");
                }
                else
                {
                    first = false;
                }

                string schema = Conversion.PlatformToSchema(platform);

                // FLOOR(v / r) * r snaps a coordinate to the lower edge of its cell. With
                // Resolution 50, x = 137 gives FLOOR(2.74) = 2, so the sample lands in cell X =
                // 100.
                sb.AppendFormat("SELECT FLOOR(fps.x / {0})*{0} AS X, FLOOR(fps.y / {0})*{0} AS Y, fps.fps ", parameters.Resolution);
                sb.AppendFormat("FROM {0}.Telemetry_Gta5Debug_GAMEPLAY_FPS fps ", schema);
                sb.AppendFormat("INNER JOIN {0}.Telemetry_Gta5_header h on h.SubmissionId=fps.SubmissionId ", schema);
                
                // The conditions are gathered here and passed to AddRestrictions so they go into
                // that call's output. The level condition is always included.
                IList<string> restrictions = new List<string>();
                restrictions.Add(string.Format("h.lvl={0}", parameters.Level));

                // Free roam keeps only headers with mid 0. In that case MatchTypeRestrictions is
                // ignored.
                if (parameters.FreeroamOnly)
                {
                    restrictions.Add("h.mid = 0");
                }
                else
                {
                    // With match types given, each sample is linked through a second header that
                    // has the same mid and AccountId to that match's JOB event. Only samples whose
                    // match type is listed are kept. The joins are appended before AddRestrictions
                    // writes its output. With no match types and no free-roam flag, the level is
                    // the only extra condition.
                    if (parameters.MatchTypeRestrictions.Any())
                    {
                        sb.AppendFormat("INNER JOIN {0}.Telemetry_Gta5_header h2 ON h2.mid=h.mid AND h2.AccountId=h.AccountId ", schema);
                        sb.AppendFormat("INNER JOIN {0}.Telemetry_Gta5_JOB je ON h2.SubmissionId=je.SubmissionId ", schema);
                        restrictions.Add("h.mid != 0");
                        restrictions.Add("h2.mid != 0");
                        // Enum values are cast to int. For example, two types with values 1 and 3
                        // give "je.MatchType IN (1, 3)".
                        restrictions.Add(string.Format("je.MatchType IN ({0})", string.Join(", ", parameters.MatchTypeRestrictions.Select(item => (int)item))));
                    }
                }

                AddRestrictions(sb, platform, parameters, "fps", restrictions);
            }

            sb.Append(") AS AllStats ");
            // Grouping by X and Y merges the same cell across platforms.
            sb.Append("GROUP BY X, Y;");

            return sb.ToString();
        }
    }
}
