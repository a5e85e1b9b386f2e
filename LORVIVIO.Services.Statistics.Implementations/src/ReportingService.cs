/*
 * Answers three report queries over stored application sessions, each by passing a lambda to
 * ExecuteAsReadOnlyTransaction, which supplies an NHibernate ISession. Every query starts from
 * QuerySessions. It adds optional inclusive open-time bounds converted to UTC and LIKE filters on
 * application names, then eager-fetches the related rows. The results are materialised with ToList
 * before in-memory grouping or projection into the contract types. Because of that, only the
 * filtering, ordering and limiting run in the database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NHibernate;
using NHibernate.Linq;
using LORVIVIO.Services.Configuration;
using LORVIVIO.Services.Persistence;
using LORVIVIO.Services.Statistics.Contracts.DataContracts;
using LORVIVIO.Services.Statistics.Contracts.ServiceContracts.Server;
using Entities = LORVIVIO.Services.Statistics.Data.Entities;

namespace LORVIVIO.Services.Statistics.Implementations
{
    /// <summary>
    /// Reports on the application sessions that the application session service stores.
    /// Application names are filters in which * is a wildcard; a null parent filter is ignored.
    /// </summary>
    public class ReportingService : TransactionalService, IReportingService
    {
        #region Constructor(s)

        /// <summary>
        /// Initialises a new instance of the <see cref="ReportingService"/> class.
        /// </summary>
        public ReportingService(IServer server)
            : base(server)
        {
        }

        #endregion // Constructor(s)

        #region Interface Methods

        /// <summary>
        /// Launch counts per application (and the application that launched it) between the dates.
        /// </summary>
        public BasicApplicationLaunchData[] GetBasicApplicationLaunchData(DateTime? startDate, DateTime? endDate)
        {
            // Grouping runs in memory after ToList so that the C# method GetParentApplicationName
            // can be used as a key. For example, three sessions of A, two launched from B and one
            // with no parent, give two entries: (A, B, 2) and (A, null, 1).
            return ExecuteAsReadOnlyTransaction(session =>
                QuerySessions(session, null, null, startDate, endDate)
                    .ToList()
                    .GroupBy(s => new { s.Application.ApplicationName, ParentApplicationName = GetParentApplicationName(s) })
                    .Select(g => new BasicApplicationLaunchData
                    {
                        ApplicationName = g.Key.ApplicationName,
                        ParentApplicationName = g.Key.ParentApplicationName,
                        LaunchCount = g.Count()
                    })
                    .ToArray());
        }

        /// <summary>
        /// The most recent sessions (at most maxCount) of the matching applications opened between
        /// the dates, with their exit information where it arrived.
        /// </summary>
        public CompleteApplicationSession[] GetCompleteApplicationSessionData(
            String applicationName, String parentApplicationName,
            DateTime startDate, DateTime endDate, int maxCount)
        {
            // The date bounds are not nullable here, so both always apply. OrderByDescending and
            // Take stay in the query, so only the newest maxCount rows are loaded and mapped.
            return ExecuteAsReadOnlyTransaction(session =>
                QuerySessions(session, applicationName, parentApplicationName, startDate, endDate)
                    .OrderByDescending(s => s.OpenTimestamp)
                    .Take(maxCount)
                    .ToList()
                    .Select(CreateCompleteSessionDto)
                    .ToArray());
        }

        /// <summary>
        /// Exit code counts and launches per day of the matching applications between the dates.
        /// </summary>
        public DetailedApplicationLaunchData GetDetailedApplicationLaunchData(
            String applicationName, String parentApplicationName, DateTime? startDate,
            DateTime? endDate)
        {
            return ExecuteAsReadOnlyTransaction(session =>
            {
                // Materialised once, so both groupings below share one list instead of running the
                // query twice.
                IList<Entities.ApplicationSession> sessions =
                    QuerySessions(session, applicationName, parentApplicationName, startDate, endDate).ToList();

                // ApplicationName and ParentApplicationName echo the filters exactly as passed,
                // wildcards included, not the names that matched.
                return new DetailedApplicationLaunchData
                {
                    ApplicationName = applicationName,
                    ParentApplicationName = parentApplicationName,
                    ExitCodeCounts = sessions
                        .GroupBy(s => s.ExitCode)
                        .Select(g => new ExitCodeCountPair { ExitCode = g.Key, Occurences = g.Count() })
                        .ToArray(),
                    LaunchesPerDay = sessions
                        .GroupBy(s => s.OpenTimestamp.Date)
                        .OrderBy(g => g.Key)
                        .Select(g => new DayCountPair { Date = g.Key, LaunchCount = g.Count() })
                        .ToArray()
                };
            });
        }

        #endregion // Interface Methods

        #region Private Methods

        /// <summary>
        /// Sessions opened between the dates (either may be null), whose application (and parent
        /// session's application) match the filters, with their rows fetched.
        /// </summary>
        private static IQueryable<Entities.ApplicationSession> QuerySessions(ISession session,
            String applicationName, String parentApplicationName, DateTime? startDate, DateTime? endDate)
        {
            // The query is only composed here; nothing reaches the database until the caller
            // enumerates it.
            IQueryable<Entities.ApplicationSession> query = session.Query<Entities.ApplicationSession>();

            if (startDate.HasValue)
            {
                // The converted value is kept in a local so the expression captures a plain
                // DateTime. Both bounds are inclusive.
                DateTime start = ToUtc(startDate.Value);
                query = query.Where(s => s.OpenTimestamp >= start);
            }
            if (endDate.HasValue)
            {
                DateTime end = ToUtc(endDate.Value);
                query = query.Where(s => s.OpenTimestamp <= end);
            }
            if (applicationName != null)
            {
                // Only * is translated, so "Tool*" becomes "Tool%". The characters % and _ already
                // in the filter keep their LIKE meaning.
                String pattern = applicationName.Replace('*', '%');
                query = query.Where(s => SqlMethods.Like(s.Application.ApplicationName, pattern));
            }
            if (parentApplicationName != null)
            {
                String pattern = parentApplicationName.Replace('*', '%');
                // This path goes through ParentSession, so a session without a parent cannot match
                // once this filter is given.
                query = query.Where(s => SqlMethods.Like(s.ParentSession.Application.ApplicationName, pattern));
            }

            // The eager fetches load the application, user, machine and parent application with
            // the sessions. The in-memory grouping and CreateCompleteSessionDto read these without
            // further loads.
            return query
                .Fetch(s => s.Application)
                .Fetch(s => s.User)
                .Fetch(s => s.Machine)
                .Fetch(s => s.ParentSession).ThenFetch(p => p.Application);
        }

        /// <summary>
        /// Timestamps are stored as UTC; a date without a kind is taken to be UTC already.
        /// </summary>
        private static DateTime ToUtc(DateTime date)
        {
            // A Local 10:00 at UTC+2 becomes 08:00 UTC. An Unspecified 10:00 stays 10:00 and is
            // only marked as UTC.
            return (date.Kind == DateTimeKind.Unspecified) ? DateTime.SpecifyKind(date, DateTimeKind.Utc) : date.ToUniversalTime();
        }

        private static String GetParentApplicationName(Entities.ApplicationSession session)
        {
            // Returns null for a top-level session, which gives top-level launches their own group
            // in the launch counts.
            return (session.ParentSession != null) ? session.ParentSession.Application.ApplicationName : null;
        }

        private static CompleteApplicationSession CreateCompleteSessionDto(Entities.ApplicationSession row)
        {
            // The Application, User and Machine here are the contract types; the entities are
            // reached through the Entities alias. ParentSessionGuid is null when the session has
            // no parent.
            return new CompleteApplicationSession
            {
                SessionGuid = row.SessionGuid,
                OpenTimestamp = row.OpenTimestamp,
                ParentSessionGuid = (row.ParentSession != null) ? row.ParentSession.SessionGuid : (Guid?)null,
                CloseTimestamp = row.CloseTimestamp,
                ExitCode = row.ExitCode,
                Application = new Application
                {
                    ApplicationName = row.Application.ApplicationName,
                    Version = row.Application.Version,
                    Project = row.Application.Project,
                    ToolsRoot = row.Application.ToolsRoot,
                    LaunchLocation = row.Application.LaunchLocation
                },
                User = new User { UserName = row.User.UserName, Studio = row.User.Studio },
                Machine = new Machine
                {
                    MachineName = row.Machine.MachineName,
                    ProcessorName = row.Machine.ProcessorName,
                    LogicalProcessorCount = row.Machine.LogicalProcessorCount,
                    CoreCount = row.Machine.CoreCount,
                    MemoryCapacity = row.Machine.MemoryCapacity,
                    GraphicsCardName = row.Machine.GraphicsCardName
                }
            };
        }

        #endregion // Private Methods
    }

} // LORVIVIO.Services.Statistics.Implementations namespace
