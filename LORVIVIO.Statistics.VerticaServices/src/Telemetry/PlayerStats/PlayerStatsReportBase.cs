using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams;
using LORVIVIO.TELLAVO;

namespace LORVIVIO.Statistics.VerticaServices.Report.Telemetry.PlayerStats
{
    /// <summary>
    /// Base class of the player stats reports: reports over the telemetry of a set of platforms
    /// that can be narrowed to players by handle, country or social club name and to a date range.
    /// </summary>
    /// <typeparam name="TResult">Result type that the deriving report produces.</typeparam>
    /// <typeparam name="TParams">Parameters type the report expects.</typeparam>
    internal abstract class PlayerStatsReportBase<TResult, TParams> : VerticaReportBase<TResult, TParams>
        where TParams : TelemetryParams
    {
        #region Constructor(s)
        /// <summary>
        /// Initialises a new instance of the <see cref="PlayerStatsReportBase{TResult, TParams}"/> class.
        /// </summary>
        /// <param name="name">Name of the report.</param>
        protected PlayerStatsReportBase(String name)
            : base(name)
        {
        }
        #endregion // Constructor(s)

        #region Protected Methods
        /// <summary>
        /// Adds the player account joins the player restrictions need and the WHERE clause with
        /// the restrictions of the parameters and any extra ones. The query must name the telemetry
        /// header table "h".
        /// </summary>
        /// <param name="sb">String builder holding the query.</param>
        /// <param name="platform">Platform the query is for.</param>
        /// <param name="parameters">Parameters to derive the restrictions from.</param>
        /// <param name="tableAlias">Alias of the table whose DateTime column the date range also
        /// applies to; null for the header's alone.</param>
        /// <param name="extraRestrictions">Further restrictions of the report; may be null.</param>
        protected void AddRestrictions(StringBuilder sb, TELLAVOPlatform platform, TelemetryParams parameters,
            String tableAlias = null, params String[] extraRestrictions)
        {
            AddRestrictions(sb, platform, parameters, tableAlias, (IEnumerable<String>)extraRestrictions);
        }

        /// <summary>
        /// Adds the player account joins the player restrictions need and the WHERE clause with
        /// the restrictions of the parameters and any extra ones.
        /// </summary>
        /// <param name="sb">String builder holding the query.</param>
        /// <param name="platform">Platform the query is for.</param>
        /// <param name="parameters">Parameters to derive the restrictions from.</param>
        /// <param name="tableAlias">Alias of the table whose DateTime column the date range also
        /// applies to; null for the header's alone.</param>
        /// <param name="extraRestrictions">Further restrictions of the report; may be null.</param>
        protected void AddRestrictions(StringBuilder sb, TELLAVOPlatform platform, TelemetryParams parameters,
            String tableAlias, IEnumerable<String> extraRestrictions)
        {
            if (parameters.AgeMin != null || parameters.AgeMax != null ||
                parameters.CountryCodes.Any() || parameters.SocialClubUsernames.Any() ||
                parameters.GamerHandlePlatformPairs.Any())
            {
                AddPlayerAccountJoin(sb, platform, "h.AccountId");
                if (parameters.AgeMin != null || parameters.AgeMax != null ||
                    parameters.CountryCodes.Any() || parameters.SocialClubUsernames.Any())
                {
                    AddSolvitraAccountJoin(sb);
                }
            }

            List<String> restrictions = GetRestrictions(parameters, tableAlias, platform).ToList();
            if (extraRestrictions != null)
            {
                restrictions.AddRange(extraRestrictions);
            }

            if (restrictions.Any())
            {
                sb.Append("WHERE ");
                sb.Append(String.Join(" AND ", restrictions));
                sb.Append(" ");
            }
        }

        /// <summary>
        /// Returns the restrictions of the parameters: the date range on the header (and on the
        /// given table), the countries, social club names and gamer handles on this platform.
        /// </summary>
        /// <param name="parameters">Parameters to derive the restrictions from.</param>
        /// <param name="tableAlias">Alias of the table whose DateTime column the date range also
        /// applies to; null for the header's alone.</param>
        /// <param name="platform">Platform the restrictions are for.</param>
        /// <returns>SQL restrictions to combine with AND.</returns>
        protected IEnumerable<String> GetRestrictions(TelemetryParams parameters, String tableAlias, TELLAVOPlatform platform)
        {
            List<String> dateAliases = new List<String> { "h" };
            if (tableAlias != null && tableAlias != "h")
            {
                dateAliases.Add(tableAlias);
            }

            foreach (String alias in dateAliases)
            {
                if (parameters.StartDate != null && parameters.EndDate != null)
                {
                    yield return String.Format("{0}.DateTime BETWEEN '{1}' AND '{2}'",
                        alias, parameters.StartDate.Value.ToString("u"), parameters.EndDate.Value.ToString("u"));
                }
                else if (parameters.StartDate != null)
                {
                    yield return String.Format("{0}.DateTime >= '{1}'", alias, parameters.StartDate.Value.ToString("u"));
                }
                else if (parameters.EndDate != null)
                {
                    yield return String.Format("{0}.DateTime <= '{1}'", alias, parameters.EndDate.Value.ToString("u"));
                }
            }

            if (parameters.CountryCodes.Any())
            {
                yield return String.Format("ra.CountryCode IN ('{0}')", JoinSqlLiterals(parameters.CountryCodes));
            }

            if (parameters.SocialClubUsernames.Any())
            {
                yield return String.Format("ra.Nickname IN ('{0}')", JoinSqlLiterals(parameters.SocialClubUsernames));
            }

            IEnumerable<String> gamerHandles =
                parameters.GamerHandlePlatformPairs.Where(item => item.Item2 == platform).Select(item => item.Item1);
            if (gamerHandles.Any())
            {
                yield return String.Format("pa.UserName IN ('{0}')", JoinSqlLiterals(gamerHandles));
            }
        }
        #endregion // Protected Methods

        #region Private Methods
        /// <summary>
        /// Joins values into the inside of a quoted SQL list, doubling the quotes within each
        /// value; the caller supplies the outer quotes.
        /// </summary>
        private static String JoinSqlLiterals(IEnumerable<String> values)
        {
            return String.Join("', '", values.Select(value => (value ?? String.Empty).Replace("'", "''")));
        }
        #endregion // Private Methods
    } // PlayerStatsReportBase
} // LORVIVIO.Statistics.VerticaServices.Report.Telemetry.PlayerStats namespace
