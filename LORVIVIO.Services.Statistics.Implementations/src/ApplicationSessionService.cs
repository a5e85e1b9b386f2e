/*
 * Records the start and end of application sessions in the statistics database through NHibernate,
 * running each write inside ExecuteAsTransaction from the TransactionalService base class.
 * AddSession checks that the open timestamp is UTC, then builds a new ApplicationSession row. That
 * row's Application, User and Machine references are found by matching every descriptive column,
 * or are created and saved when no match exists, and its parent is looked up by GUID.
 * SetSessionExitInfo checks the close timestamp the same way, loads the existing session row by
 * GUID and writes the close time and exit code onto it.
 */
using System;
using System.Linq;
using NHibernate;
using NHibernate.Criterion;
using LORVIVIO.Services.Configuration;
using LORVIVIO.Services.Persistence;
using LORVIVIO.Services.Statistics.Contracts.DataContracts;
using LORVIVIO.Services.Statistics.Contracts.ServiceContracts.Server;
using LORVIVIO.Services.Statistics.Data.Entities;

namespace LORVIVIO.Services.Statistics.Implementations
{

    public class ApplicationSessionService : TransactionalService, 
        IApplicationSessionService
    {
        #region Constructor(s)

        /// <summary>
        /// Initialises a new instance of the <see cref="ApplicationSessionService"/> class.
        /// </summary>
        public ApplicationSessionService(IServer server)
            : base(server)
        {
        }
        #endregion

        #region Interface Methods
        public void AddSession(Contracts.DataContracts.ApplicationSession applicationSessionDto)
        {
            var openTimestamp = applicationSessionDto.OpenTimestamp;

            // The UTC check runs before any transaction is opened, so a Local or Unspecified
            // timestamp is rejected with ArgumentException and nothing is written.
            if (openTimestamp.Kind != DateTimeKind.Utc)
                throw new ArgumentException("OpenTimestamp must be in Utc.");

            // The lambda captures the DTO and runs against the ISession that ExecuteAsTransaction
            // supplies; throwException: false is passed through to that helper.
            ExecuteAsTransaction(
                session => AddSessionAction(session, applicationSessionDto),
                throwException: false);
        }

        public void SetSessionExitInfo(ApplicationSessionExit applicationSessionExitDto)
        {
            var closeTimestamp = applicationSessionExitDto.CloseTimestamp;

            // As in AddSession, a non-UTC close time is rejected before the database is touched.
            if (closeTimestamp.Kind != DateTimeKind.Utc)
                throw new ArgumentException("CloseTimestamp must be in Utc.");

            ExecuteAsTransaction(
                session => SetSessionExitInfoAction(session, applicationSessionExitDto),
                throwException: false);
        }
        #endregion

        #region Actions

        /// <summary>
        /// Only the new session row is saved here; any new Application, User or Machine rows it
        /// refers to were already saved inside the helper that built it.
        /// </summary>
        private void AddSessionAction(ISession session, Contracts.DataContracts.ApplicationSession applicationSessionDto)
        {
            var newRow = CreateApplicationSessionForDto(session, applicationSessionDto);

            session.Save(newRow);
        }
        #endregion
        
        private Data.Entities.Application CreateApplicationForDto(ISession session,
                                                                  Contracts.DataContracts.Application applicationDto)
        {
            Data.Entities.Application row;

            // A row is reused only when all five columns match. For example, the same name and
            // version launched from a different LaunchLocation gets its own Application row. More
            // than one matching row makes SingleOrDefault throw instead of returning a row.
            row = session.QueryOver<Data.Entities.Application>()
                         .Where(a => a.ApplicationName == applicationDto.ApplicationName)
                         .And(a => a.Version == applicationDto.Version)
                         .And(a => a.Project == applicationDto.Project)
                         .And(a => a.ToolsRoot == applicationDto.ToolsRoot)
                         .And(a => a.LaunchLocation == applicationDto.LaunchLocation)
                         .SingleOrDefault();

            if (row == null)
            {
                row = new Data.Entities.Application();
                row.ApplicationName = applicationDto.ApplicationName;
                row.Version = applicationDto.Version;
                row.Project = applicationDto.Project;
                row.ToolsRoot = applicationDto.ToolsRoot;
                row.LaunchLocation = applicationDto.LaunchLocation;

                // Saving the new row here attaches it to the session, so the session row built
                // afterwards can reference it within the same transaction.
                session.Save(row);
            }

            return row;
        }

        private Data.Entities.ApplicationSession CreateApplicationSessionForDto(ISession session,
                                                                                Contracts.DataContracts.ApplicationSession sessionDto)
        {
            Data.Entities.ApplicationSession row;

            row = new Data.Entities.ApplicationSession();
            row.SessionGuid = sessionDto.SessionGuid;
            row.OpenTimestamp = sessionDto.OpenTimestamp;

            // ParentSessionGuid is nullable; null means a top-level session and leaves
            // ParentSession unset.
            if (sessionDto.ParentSessionGuid != null)
            {
                row.ParentSession = session.QueryOver<Data.Entities.ApplicationSession>()
                                           .Where(a => a.SessionGuid == sessionDto.ParentSessionGuid.Value)
                                           .SingleOrDefault();

                // A missing parent is only logged; the session is still saved with a null
                // ParentSession rather than failing the whole insert.
                if (row.ParentSession == null)
                    Log.Error("Unable to find parent session row with guid '{0}'", sessionDto.ParentSessionGuid.Value);
            }

            // Each of these three calls either returns an existing row or saves a new one, so a
            // session insert can add up to four rows.
            row.Application = CreateApplicationForDto(session, sessionDto.Application);
            row.User = CreateUserForDto(session, sessionDto.User);
            row.Machine = CreateMachineForDto(session, sessionDto.Machine);

            return row;
        }

        private Data.Entities.Machine CreateMachineForDto(ISession session,
                                                          Contracts.DataContracts.Machine machineDto)
        {
            Data.Entities.Machine row;

            // Machines are matched on all six hardware fields, so a change such as a memory
            // upgrade from 16 to 32 GB on the same machine name creates a new Machine row.
            row = session.QueryOver<Data.Entities.Machine>()
                         .Where(m => m.MachineName == machineDto.MachineName)
                         .And(m => m.ProcessorName == machineDto.ProcessorName)
                         .And(m => m.LogicalProcessorCount == machineDto.LogicalProcessorCount)
                         .And(m => m.CoreCount == machineDto.CoreCount)
                         .And(m => m.MemoryCapacity == machineDto.MemoryCapacity)
                         .And(m => m.GraphicsCardName == machineDto.GraphicsCardName)
                         .SingleOrDefault();

            if (row == null)
            {
                row = new Data.Entities.Machine();
                row.MachineName = machineDto.MachineName;
                row.ProcessorName = machineDto.ProcessorName;
                row.LogicalProcessorCount = machineDto.LogicalProcessorCount;
                row.CoreCount = machineDto.CoreCount;
                row.MemoryCapacity = machineDto.MemoryCapacity;
                row.GraphicsCardName = machineDto.GraphicsCardName;

                session.Save(row);
            }

            return row;
        }

        private Data.Entities.User CreateUserForDto(ISession session,
                                                    Contracts.DataContracts.User userDto)
        {
            Data.Entities.User row;

            // A user's identity is name plus studio, so the same user name in two studios gives
            // two separate User rows.
            row = session.QueryOver<Data.Entities.User>()
                         .Where(u => u.UserName == userDto.UserName)
                         .And(u => u.Studio == userDto.Studio)
                         .SingleOrDefault();

            // Create a new one if it didn't exist.
            if (row == null)
            {
                row = new Data.Entities.User();
                row.UserName = userDto.UserName;
                row.Studio = userDto.Studio;

                session.Save(row);
            }

            return row;
        }

        private Data.Entities.ApplicationSession GetApplicationSessionByGuid(ISession session, Guid guid)
        {
            var row = session.QueryOver<Data.Entities.ApplicationSession>()
                             .Where(a => a.SessionGuid == guid)
                             .SingleOrDefault();

            // Unlike the parent lookup, a missing session is an error here; the GUID is attached
            // to the exception's Data for diagnosis.
            if (row == null)
            {
                var ex = new ArgumentException("Application session doesn't exist in database.");
                ex.Data.Add("SessionGuid", guid);
                throw ex;
            }

            return row;
        }

        private void SetSessionExitInfoAction(ISession session,
                                              Contracts.DataContracts.ApplicationSessionExit exitInfoDto)
        {
            var row = GetApplicationSessionByGuid(session, exitInfoDto.SessionGuid);

            // These assignments overwrite any earlier exit info, so a second exit report for the
            // same GUID replaces the first.
            row.CloseTimestamp = exitInfoDto.CloseTimestamp;
            row.ExitCode = exitInfoDto.ExitCode;

            session.Save(row);
        }
    }

} // LORVIVIO.Services.Statistics.Implementations namespace
