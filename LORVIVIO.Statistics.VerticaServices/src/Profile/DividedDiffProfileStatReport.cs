using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Text;
using LORVIVIO.TELLAVO;
using LORVIVIO.Statistics.Common.Dto.ProfileStats;
using LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams;
using LORVIVIO.Statistics.Common.Vertica.Report;
using LORVIVIO.Statistics.VerticaServices.Util;
using Vertica.Data.VerticaClient;

namespace LORVIVIO.Statistics.VerticaServices.Report.Profile
{
    /// <summary>
    /// Report that divides, for each gamer, the growth of the numerator stats by the growth of the
    /// denominator stats over the range: what DividedProfileStatReport divides, taken over the
    /// differences that CombinedDiffProfileStatReport takes (the value at the range's end less the
    /// value at its start).
    /// </summary>
    [Export(typeof(IVerticaReport))]
    internal class DividedDiffProfileStatReport : ProfileStatReportBase<DividedProfileStatParams>
    {
        #region Constructor
        public DividedDiffProfileStatReport()
            : base(ReportNames.DividedDiffProfileStatReport)
        {
        }
        #endregion

        #region Private Methods
        protected override List<ProfileStatDto> Generate(VerticaConnection conn, DividedProfileStatParams parameters)
        {
            // One ratio per gamer and platform whose denominator grew or shrank; a gamer is kept
            // apart on each platform, as the divided report keeps him.
            List<double> ratios = new List<double>();
            foreach (TELLAVOPlatform platform in parameters.Platforms.Where(item => this.ShouldQueryPlatform(item, parameters.GamerHandlePlatformPairs)))
            {
                VerticaCommand command = conn.CreateCommand();
                command.Connection = conn;
                command.CommandText = this.CreatePerGamerQuery(command, platform, parameters);
                using (VerticaDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        double denominator = reader.GetDouble(2);
                        if (denominator != 0.0)
                        {
                            ratios.Add(reader.GetDouble(1) / denominator);
                        }
                    }
                }
            }

            // Buckets of BucketSize, as the divided report floors them; without a bucket size one
            // row at 0 sums every ratio.
            List<ProfileStatDto> stats = new List<ProfileStatDto>();
            double bucketSize = (parameters.BucketSize != null ? parameters.BucketSize.Value : 0.0);
            if (parameters.BucketSize == null)
            {
                stats.Add(new ProfileStatDto(0.0, 0.0));
            }
            foreach (double ratio in ratios)
            {
                double bucketMin = (parameters.BucketSize != null ? Math.Floor(ratio / bucketSize) * bucketSize : 0.0);
                ProfileStatDto stat = stats.FirstOrDefault(item => item.BucketMin == bucketMin);
                if (stat == null)
                {
                    stat = new ProfileStatDto(bucketMin, bucketSize);
                    stats.Add(stat);
                }
                stat.AddDoubleValue(ratio);
            }
            return stats.OrderBy(item => item.BucketMin).ToList();
        }

        /// <summary>
        /// Builds the SQL of a platform's gamers: the growth of their numerator stats and of their
        /// denominator stats, each stat's latest value in the range less its latest value at the
        /// range's start (none counts as 0).
        /// </summary>
        private String CreatePerGamerQuery(VerticaCommand command, TELLAVOPlatform platform, DividedProfileStatParams parameters)
        {
            String numerators = AddParameterList(command, "numerator", parameters.NumeratorStatNames.Select(item => item.Item1));
            String denominators = AddParameterList(command, "denominator", parameters.DenominatorStatNames.Select(item => item.Item1));
            SetParameter(command, "startDate", parameters.StartDate.Value);
            String current = "p.LastUpdated >= @startDate";
            if (parameters.EndDate != null)
            {
                SetParameter(command, "endDate", parameters.EndDate.Value);
                current = "p.LastUpdated BETWEEN @startDate AND @endDate";
            }

            StringBuilder query = new StringBuilder();
            query.Append("SELECT cur.GamerHandle, ");
            query.AppendFormat("SUM(CASE WHEN cur.StatName IN ({0}) THEN cur.Value - IFNULL(prev.Value, 0) ELSE 0 END) AS Numerator, ", numerators);
            query.AppendFormat("SUM(CASE WHEN cur.StatName IN ({0}) THEN cur.Value - IFNULL(prev.Value, 0) ELSE 0 END) AS Denominator ", denominators);
            query.Append("FROM (");
            this.AppendLatestValues(query, command, platform, parameters, numerators, denominators, current);
            query.Append(") cur LEFT JOIN (");
            this.AppendLatestValues(query, command, platform, parameters, numerators, denominators, "p.LastUpdated <= @startDate");
            query.Append(") prev ON prev.HistoryIndex = 1 AND prev.GamerHandle = cur.GamerHandle AND prev.StatId = cur.StatId ");
            query.Append("WHERE cur.HistoryIndex = 1 ");
            query.Append("GROUP BY cur.GamerHandle;");
            return query.ToString();
        }

        /// <summary>
        /// Appends the values of the numerator and denominator stats of a platform's gamers that
        /// the date restriction leaves, ranked newest first per gamer and stat (HistoryIndex).
        /// </summary>
        private void AppendLatestValues(StringBuilder query, VerticaCommand command, TELLAVOPlatform platform,
            DividedProfileStatParams parameters, String numerators, String denominators, String dateRestriction)
        {
            query.Append("SELECT p.GamerHandle, p.StatId, p.StatName, ");
            query.Append("CASE WHEN p.IntegerValue IS NOT NULL THEN p.IntegerValue WHEN p.FloatValue IS NOT NULL THEN p.FloatValue ELSE 0.0 END AS Value, ");
            query.Append("ROW_NUMBER() OVER(PARTITION BY p.GamerHandle, p.StatId ORDER BY p.LastUpdated DESC) AS HistoryIndex ");
            query.AppendFormat("FROM {0}.ProfileStats p ", Conversion.PlatformToSchema(platform));
            this.AddAccountJoins(query, parameters, platform, "p.PlayerAccountId", false);
            List<String> restrictions = GetParameterRestrictions(command, parameters, platform);
            restrictions.Add(String.Format("p.StatName IN ({0}, {1})", numerators, denominators));
            restrictions.Add(dateRestriction);
            query.AppendFormat("WHERE {0} ", String.Join(" AND ", restrictions));
        }
        #endregion
    } // LORVIVIO.Statistics.VerticaServices.Report.Profile.DividedDiffProfileStatReport {Class}
} // LORVIVIO.Statistics.VerticaServices.Report.Profile {Namespace}
