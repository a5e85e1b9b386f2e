using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace LORVIVIO.Statistics.VerticaServices.Report
{
    using LORVIVIO.Configuration;
    using LORVIVIO.Model.Common.Report;
    using LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams;
    using LORVIVIO.TELLAVO;
    using Vertica.Data.VerticaClient;

    /// <summary>
    /// Base class that all vertica report can derive from.
    /// 
    /// Makes implementing the IVerticaReport class easier and hides some of
    /// the more grotty low-level stuff.
    /// </summary>
    /// <typeparam name="TResult">Result type that the deriving report produces.</typeparam>
    /// <typeparam name="TParam">Parameters type the report expects.</typeparam>
    internal abstract class VerticaReportBase<TResult, TParam> : Common.Vertica.Report.IVerticaReport, IReport
        where TParam : class
    {
        #region Events
        /// <summary>
        /// Event raised when the progress of the report changes.
        /// </summary>
        public event ReportProgressEventHandler ProgressChanged;
        #endregion // Events

        #region Properties
        /// <summary>
        /// Name of the report.  Can be used by the client to show the nmae of 
        /// the report that is currently running.  
        /// </summary>
        public String Name
        {
            get;
            private set;
        }
        #endregion // Properties

        #region Constructor
        /// <summary>
        /// Initialises a new instance of the <see cref="VerticaReportBase{TResult, TParam}"/> class.
        /// </summary>
        /// <param name="name">Name of the report to initialsie</param>
        protected VerticaReportBase(String name)
        {
            this.Name = name;
        }
        #endregion // Constructor

        #region IVerticaReport Implementation
        /// <summary>
        /// Generates this report using the supplied report context.
        /// </summary>
        /// <param name="context">Context holding the vertica session and the parameters for the report.</param>
        /// <returns>Output object that can be easily serialiased.</returns>
        public Object Generate(IReportContext context)
        {
            // Only contexts built for Vertica can be generated. Any other IReportContext is
            // rejected rather than ignored.
            VerticaReportContext vertContext = (context as VerticaReportContext);
            if (vertContext == null)
            {
                throw new ArgumentException("Context isn't a VerticaReportContext object.");
            }

            // All reports should have parameters, we just need to guard against
            // mismatches in the report argument and its expected parameters.
            TParam parameters = (vertContext.Parameters as TParam);
            if (null == parameters)
            {
                throw new ArgumentException("Invalid parameter type supplied.");
            }

            TResult result = Generate(vertContext.Session, parameters);
            // For value-type results, a result equal to the default (for example 0) also triggers
            // the legacy path, not only a null one.
            if ((result == null) || (result.Equals(default(TResult))))
            {
                // Try the legacy method, which may still return a result that's not null.
                result = Generate(((DataAccess.VerticaSession)vertContext.Session).Connection, parameters);
            }

            return (result);
        }
        #endregion // IVerticaReport Implementation

        #region Protected Methods

        /// <summary>
        /// Legacy generation method that works directly on a vertica connection.
        /// </summary>
        /// <param name="conn">Connection to execute queries against.</param>
        /// <param name="parameters">Parameters for the report.</param>
        /// <returns>The report result, or the default value if not implemented.</returns>
        protected virtual TResult Generate(VerticaConnection conn, TParam parameters)
        {
            // A report must override at least one of the two Generate methods. If neither is
            // overridden, the result is default(TResult).
            return default(TResult);
        }

        /// <summary>
        /// Generates the report using a database session.
        /// </summary>
        /// <param name="session">Session to execute queries with.</param>
        /// <param name="parameters">Parameters for the report.</param>
        /// <returns>The report result, or the default value if not implemented.</returns>
        protected virtual TResult Generate(DataAccess.ISession session, TParam parameters)
        {
            return default(TResult);
        }

        /// <summary>
        /// Determines whether a query should be run for a specific platform.
        /// </summary>
        /// <param name="platform">Platform the query would be run against.</param>
        /// <param name="gamerHandlePlatformPairs">Gamer handles and their platforms the user searched for.</param>
        /// <returns>The query is run in one of two cases, either the user searches for that specific platform or the
        /// user doesn't have a $platform modifier and we can guarentee that they are searching for some platform the tables we are querying support.</returns>
        protected bool ShouldQueryPlatform(TELLAVOPlatform platform, List<Tuple<String, TELLAVOPlatform>> gamerHandlePlatformPairs)
        {
            // An empty list means no platform filter was given, so every platform is queried.
            // Otherwise only the listed platforms are.
            return !gamerHandlePlatformPairs.Any() || // Run the query if we don't have the platform modifier at all.
                                                      // The user doesn't hava a platform modifier.
                                                      // There is a platform modifier present so we should only run the query if we actually
                                                      // have a user with that platform.
                                                      gamerHandlePlatformPairs.Any(item => item.Item2 == platform);

        }

        /// <summary>
        /// Adds an inner join which can be used to select only the most up to date player account when selecting combining our current and legacy tables
        /// </summary>
        /// <param name="sb">String builder to append the join to.</param>
        /// <param name="platform">Platform the player accounts are restricted to.</param>
        /// <param name="playerAccountColumn">Column holding the player account id to join on.</param>
        protected void AddPlayerAccountJoin(StringBuilder sb, TELLAVOPlatform platform, String playerAccountColumn)
        {
            sb.AppendFormat("INNER JOIN ");
            sb.AppendFormat("( ");
            // ROW_NUMBER ranks each account/platform's rows newest first, with LastUpdatedDate
            // falling back to CreatedDate. HistoryIndex=1 then keeps exactly one row per account.
            sb.AppendFormat("SELECT *, ROW_NUMBER() OVER(PARTITION BY AccountId, PlatformId ORDER BY ISNULL(LastUpdatedDate, CreatedDate) DESC) AS HistoryIndex ");
            sb.AppendFormat("FROM {0}.PlayerAccount ", Util.Conversion.SocialClubSchema());
            sb.AppendFormat("WHERE PlatformId={0} ", TELLAVOPlatformUtils.PlatformToTellavoId(platform));
            // The column name is inserted verbatim into the SQL, so it must be a trusted
            // identifier expression.
            sb.AppendFormat(") pa ON pa.HistoryIndex=1 AND pa.AccountId={0} ", playerAccountColumn);
        }

        /// <summary>
        /// Adds an inner join which can be used to select only the most up to date solvitra account when selecting combining our current and legacy tables
        /// </summary>
        /// <param name="sb">String builder to append the join to.</param>
        protected void AddSolvitraAccountJoin(StringBuilder sb)
        {
            sb.AppendFormat("INNER JOIN ");
            sb.AppendFormat("( ");
            sb.AppendFormat("SELECT *, ROW_NUMBER() OVER(PARTITION BY SolvitraId ORDER BY ISNULL(LastUpdatedDate, CreatedDate) DESC) AS HistoryIndex ");
            sb.AppendFormat("FROM {0}.SolvitraAccount ra ", Util.Conversion.SocialClubSchema());
            // The join refers to the alias pa, so AddPlayerAccountJoin must already have been
            // appended to the same query.
            sb.AppendFormat(") ra ON ra.HistoryIndex=1 AND ra.SolvitraId=pa.SolvitraId ");
        }

        /// <summary>
        /// Adds an inner join which can be used to select only the most up to date ugc mission when combining our current and legacy tables
        /// </summary>
        /// <param name="sb">String builder to append the join to.</param>
        /// <param name="ugcIdColumn">Column holding the content id to join on.</param>
        /// <param name="selectColumns">Columns to select from the mission table.</param>
        protected void AddUGCMissionJoin(StringBuilder sb, String ugcIdColumn, String selectColumns="*")
        {
            sb.AppendFormat("INNER JOIN ");
            sb.AppendFormat("( ");
            sb.AppendFormat("SELECT {0}, ", selectColumns);
            sb.AppendFormat("ROW_NUMBER() OVER(PARTITION BY PublicContentId ORDER BY ISNULL(UpdatedDate, CreatedDate) DESC) AS HistoryIndex ");
            sb.AppendFormat("FROM {0}.gta5mission_metadata ", Util.Conversion.UGCSchema());
            // The "ugcm" alias and HistoryIndex are always part of the output, so selectColumns
            // must include PublicContentId for the ON clause to resolve.
            sb.AppendFormat(") ugcm ON ugcm.HistoryIndex=1 AND ugcm.PublicContentId={0} ", ugcIdColumn);
        }

        /// <summary>
        /// Creates a SQL compliant group column
        /// </summary>
        /// <param name="groupMode">Mode the date times are grouped by.</param>
        /// <param name="dateColumn">Column holding the date time to group.</param>
        protected string CreateDateTimeGroupQuery(Statistics.Common.DateTimeGroupMode groupMode, String dateColumn)
        {
            // Sub-hour modes round down to a multiple of N units counted from DATE(1). For
            // example, with 15-minute buckets, 07:44 goes to 07:30.
            if (groupMode == Statistics.Common.DateTimeGroupMode.Minutes5 ||
                groupMode == Statistics.Common.DateTimeGroupMode.Minutes15 || 
                groupMode == Statistics.Common.DateTimeGroupMode.Minutes30)
            {
                // 30 is the default and covers Minutes30; only the 5 and 15 cases override it.
                uint timeAmount = 30;
                if (groupMode == Statistics.Common.DateTimeGroupMode.Minutes5)
                {
                    timeAmount = 5;
                }
                else if (groupMode == Statistics.Common.DateTimeGroupMode.Minutes15)
                {
                    timeAmount = 15;
                }

                return String.Format("TIMESTAMPADD({0}, CAST(FLOOR(DATEDIFF({0}, DATE(1), {1}) / {2}) AS INTEGER) * {2}, DATE(1))",
                    Util.Conversion.GetGroupModeFunction(groupMode), dateColumn, timeAmount);
            }
            else
            {
                // Other modes truncate to whole units of the mode's function, by taking the number
                // of units since DATE(1) and adding them back.
                return String.Format("TIMESTAMPADD({0}, DATEDIFF({0}, DATE(1), {1}), DATE(1))",
                    Util.Conversion.GetGroupModeFunction(groupMode), dateColumn);
            }
        }

        /// <summary>
        /// Adds the account joins that the parameters' gamer restrictions need, the player account
        /// join also where the query reads it.
        /// </summary>
        /// <param name="sb">String builder to append the joins to.</param>
        /// <param name="parameters">Parameters whose restrictions need the joins.</param>
        /// <param name="platform">Platform the player accounts are restricted to.</param>
        /// <param name="playerAccountColumn">Column holding the player account id to join on.</param>
        /// <param name="readsPlayerAccount">Whether the query reads the player account (pa).</param>
        protected void AddAccountJoins(StringBuilder sb, PerUserParams parameters,
            TELLAVOPlatform platform, String playerAccountColumn, bool readsPlayerAccount)
        {
            TelemetryParams telemetry =
                parameters as TelemetryParams;
            bool solvitra = telemetry != null && (telemetry.AgeMin != null || telemetry.AgeMax != null ||
                telemetry.CountryCodes.Any() || telemetry.SocialClubUsernames.Any());
            if (readsPlayerAccount || solvitra || parameters.GamerHandlePlatformPairs.Any())
            {
                AddPlayerAccountJoin(sb, platform, playerAccountColumn);
                if (solvitra)
                {
                    AddSolvitraAccountJoin(sb);
                }
            }
        }

        /// <summary>
        /// The restrictions of the parameters on a platform's rows, with their values added to the
        /// command as parameters: the date range on each date column, the builds (h.ver), and the
        /// countries, nicknames and gamer handles of the joins that AddAccountJoins adds.
        /// </summary>
        /// <param name="command">Command to add the values to.</param>
        /// <param name="parameters">Parameters to derive the restrictions from.</param>
        /// <param name="platform">Platform the gamer handle restriction is for.</param>
        /// <param name="dateColumns">Columns holding the date times to restrict.</param>
        /// <returns>SQL restrictions to combine with AND.</returns>
        protected static List<String> GetParameterRestrictions(VerticaCommand command,
            PerUserParams parameters, TELLAVOPlatform platform, params String[] dateColumns)
        {
            List<String> restrictions = new List<String>();
            if (parameters.StartDate != null)
            {
                SetParameter(command, "startDate", parameters.StartDate.Value);
                restrictions.AddRange(dateColumns.Select(column => column + " >= @startDate"));
            }
            if (parameters.EndDate != null)
            {
                SetParameter(command, "endDate", parameters.EndDate.Value);
                restrictions.AddRange(dateColumns.Select(column => column + " <= @endDate"));
            }

            PerUserTelemetryParams perUser =
                parameters as PerUserTelemetryParams;
            if (perUser != null && perUser.Builds.Any())
            {
                restrictions.Add(String.Format("h.ver IN ({0})", AddParameterList(command, "build", perUser.Builds)));
            }

            TelemetryParams telemetry =
                parameters as TelemetryParams;
            if (telemetry != null && telemetry.CountryCodes.Any())
            {
                restrictions.Add(String.Format("ra.CountryCode IN ({0})", AddParameterList(command, "country", telemetry.CountryCodes)));
            }
            if (telemetry != null && telemetry.SocialClubUsernames.Any())
            {
                restrictions.Add(String.Format("ra.Nickname IN ({0})", AddParameterList(command, "nickname", telemetry.SocialClubUsernames)));
            }

            IEnumerable<String> gamerHandles = parameters.GamerHandlePlatformPairs
                .Where(item => item.Item2 == platform).Select(item => item.Item1).ToList();
            if (gamerHandles.Any())
            {
                restrictions.Add(String.Format("pa.UserName IN ({0})", AddParameterList(command, "gamer" + platform, gamerHandles)));
            }
            return restrictions;
        }

        /// <summary>
        /// Adds the values to the command as parameters named by the prefix and their index, and
        /// returns their list for an IN clause; no values give NULL, which matches nothing.
        /// </summary>
        /// <param name="command">Command to add the values to.</param>
        /// <param name="prefix">Prefix of the parameter names.</param>
        /// <param name="values">Values to add.</param>
        /// <returns>The parameters' names, separated by commas.</returns>
        protected static String AddParameterList<T>(VerticaCommand command, String prefix, IEnumerable<T> values)
        {
            List<String> names = new List<String>();
            foreach (T value in values)
            {
                String name = prefix + names.Count;
                SetParameter(command, name, value);
                names.Add("@" + name);
            }
            return (names.Any() ? String.Join(", ", names) : "NULL");
        }

        /// <summary>
        /// Adds a value to the command as the named parameter, unless the command has it already.
        /// </summary>
        /// <param name="command">Command to add the value to.</param>
        /// <param name="name">Name of the parameter.</param>
        /// <param name="value">Value of the parameter.</param>
        protected static void SetParameter(VerticaCommand command, String name, Object value)
        {
            if (!command.Parameters.Any(item => item.ParameterName == name))
            {
                command.Parameters.Add(new VerticaParameter(name, value));
            }
        }
        #endregion // Protected Methods
    } // VerticaReportBase
} // LORVIVIO.Statistics.VerticaServices.Report
