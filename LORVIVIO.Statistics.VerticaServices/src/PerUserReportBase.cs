using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace LORVIVIO.Statistics.VerticaServices.Report
{
    using LORVIVIO.Configuration;
    using LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams;
    using LORVIVIO.TELLAVO;

    /// <summary>
    /// Vertica report that is done for a particular user (e.g. we're searching for
    /// specific user(s).
    /// </summary>
    /// <typeparam name="TResult">
    /// Result type for the report to produce a result for.  This is used
    /// for the ultimate return type.
    /// </typeparam>
    /// <typeparam name="TParams">
    /// Parameters type that can be specific for the report.  This is
    /// used to fast-track setting things like the per-user restriction
    /// (and there are low-level virtual methods to allow extensions from
    /// deriving report classes).  This will generally include a set of
    /// gamer handles to select from.
    /// </typeparam>
    internal abstract class PerUserReportBase<TResult, TParams> :
        VerticaReportBase<TResult, TParams>
        where TResult : class
        where TParams : PerUserParams
    {
        #region Constructor
        /// <summary>
        /// Initialises a new instance of the <see cref="PerUserReportBase{TResult, TParams}"/> class.
        /// </summary>
        /// <param name="name">Name of the report.</param>
        protected PerUserReportBase(String name)
            : base(name)
        {
            // Nothing to do in addition to base class.
        }
        #endregion // Constructor

        #region Protected Methods

        /// <summary>
        /// Adds restrictions for the report based on a set of parameters.
        /// </summary>
        /// <param name="sb">Reference to the string builder to add the
        /// restrictions to.</param>
        /// <param name="parameters">Original set of parameters that can be
        /// used to derive the restrictions.</param>
        /// <param name="tableAlias">Alias of the table holding the date time column.</param>
        /// <param name="platform">Platform the restrictions are for.</param>
        protected void AddRestrictions(StringBuilder sb, TParams parameters, String tableAlias, TELLAVOPlatform platform)
        {
            IEnumerable<String> restrictions = GetRestrictions(parameters, tableAlias, platform);
            // If there are no restrictions, nothing is appended, not even WHERE. Callers must not
            // expect a WHERE clause to exist afterwards.
            if (restrictions.Any())
            {
                sb.Append(String.Format("WHERE "));
                sb.Append(String.Join(" AND ", restrictions));
            }
        }

        /// <summary>
        /// Returns a restriction collection for the report.
        /// </summary>
        /// <param name="parameters">Parameters to derive the restrictions from.</param>
        /// <param name="tableAlias">Alias of the table holding the date time column.</param>
        /// <param name="platform">Platform the user restriction is for.</param>
        /// <returns>SQL restrictions to combine with AND.</returns>
        protected virtual IEnumerable<String> GetRestrictions(TParams parameters, String tableAlias, TELLAVOPlatform platform)
        {
            // The "u" format gives "yyyy-MM-dd HH:mm:ssZ" with no timezone conversion, so the
            // DateTime values must already be in the intended zone.
            if (parameters.StartDate != null && parameters.EndDate != null)
            {
                // BETWEEN includes both ends, but the single-bound branches below use strict > and
                // <, so the edges are treated differently.
                yield return tableAlias + ".DateTime BETWEEN '" + parameters.StartDate.Value.ToString("u") + "' AND '" + parameters.EndDate.Value.ToString("u") + "'";
            }
            else if (parameters.StartDate != null)
            {
                yield return tableAlias + ".DateTime > '" + parameters.StartDate.Value.ToString("u") + "'";
            }
            else if (parameters.EndDate != null)
            {
                yield return tableAlias + ".DateTime < '" + parameters.EndDate.Value.ToString("u") + "'";
            }

            // This query is lazy and runs again on each enumeration; it is evaluated twice here,
            // once by Any and once by Join.
            IEnumerable<String> userNameWithPlatform = from item in parameters.GamerHandlePlatformPairs
                                                       where item.Item2 == platform
                                                       select item.Item1;
            if (userNameWithPlatform.Any())
            {
                // Restriction on one or more users.
                yield return String.Format("pa.UserName IN ({0})",
                    String.Join(", ", userNameWithPlatform.Select(name => ToEscapedStringLiteral(name))));
            }
        }
        #endregion // Protected Methods

        #region Private Methods

        /// <summary>
        /// Converts a value into an escaped string literal whose meaning does not
        /// depend on the server's standard_conforming_strings setting.
        /// </summary>
        /// <param name="value">Value to convert; null is treated as an empty string.</param>
        /// <returns>The value as an E'...' string literal.</returns>
        private static String ToEscapedStringLiteral(String value)
        {
            String text = value ?? String.Empty;
            // Backslashes are doubled first, and then quotes are doubled. Doing it in that order
            // means a quote's added characters are never re-escaped. For example, O'a\b becomes
            // E'O''a\\b'.
            return "E'" + text.Replace("\\", "\\\\").Replace("'", "''") + "'";
        }
        #endregion // Private Methods
    } // PerUserReportBase
} // LORVIVIO.Statistics.VerticaServices.Report
