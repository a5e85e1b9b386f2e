/*
 * Turns a profile session DTO and its nested sample tree into NHibernate entities and saves them
 * in one call to ExecuteAsTransaction. AddSession checks that the session times are UTC, then
 * AddSessionAction builds the entity graph through CreateProfileSessionForDto and passes only the
 * root session to Save. CreateProfileSessionForDto fills export-specific data first, which may
 * save new ExportFile rows. It then looks up the owning application session, which must already
 * exist. Last, it walks the samples recursively. Each sample's own times are checked for UTC while
 * the tree is built, so a bad child sample throws partway through the build.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NHibernate;
using LORVIVIO.Services.Configuration;
using LORVIVIO.Services.Persistence;
using LORVIVIO.Services.Statistics.Contracts.DataContracts;
using LORVIVIO.Services.Statistics.Contracts.ServiceContracts.Server;
using Entities = LORVIVIO.Services.Statistics.Data.Entities;

namespace LORVIVIO.Services.Statistics.Implementations
{
    public class ProfileSessionService :
        TransactionalService,
        IProfileSessionService
    {
        #region Constructor(s)

        public ProfileSessionService(IServer server)
            : base(server)
        {
        }

        #endregion // Constructor(s)

        #region Methods

        /// <summary>
        /// Only the session's own times are checked here. Sample times are checked later, one by
        /// one, as the tree is converted.
        /// </summary>
        public void AddSession(ProfileSession profileSessionDto)
        {
            if (profileSessionDto.StartTime.Kind != DateTimeKind.Utc)
            {
                throw new ArgumentException("StartTime must be in Utc.");
            }

            if (profileSessionDto.EndTime.Kind != DateTimeKind.Utc)
            {
                throw new ArgumentException("EndTime must be in Utc.");
            }

            this.ExecuteAsTransaction(session =>
                {
                    AddSessionAction(session, profileSessionDto);
                }, false);
        }

        /// <summary>
        /// The returned entity holds the whole graph (application session, samples, export files),
        /// but only this root object is handed to Save here.
        /// </summary>
        private void AddSessionAction(ISession session, ProfileSession profileSessionDto)
        {
            Entities.ProfileSession profileSessionToPersist =
                CreateProfileSessionForDto(session, profileSessionDto);

            session.Save(profileSessionToPersist);
        }

        /// <summary>
        /// Converts one sample and, depth first, all its descendants, so every child gets the same
        /// profile session and points back to its parent. For example, A with children B and C, and
        /// B with child D, gives D→B, B→A, C→A, and A with a null parent.
        /// </summary>
        private Entities.ProfileSample CreateProfileSampleForDto(
            ProfileSample sampleDto, 
            Entities.ProfileSession profileSession,
            Entities.ProfileSample parentSample)
        {
            if (sampleDto.StartTime.Kind != DateTimeKind.Utc)
            {
                throw new ArgumentException("StartTime must be in Utc.");
            }
            if (sampleDto.EndTime.Kind != DateTimeKind.Utc)
            {
                throw new ArgumentException("EndTime must be in Utc.");
            }

            Entities.ProfileSample sampleToPersist = new Entities.ProfileSample();
            sampleToPersist.ChildSamples = new List<Entities.ProfileSample>();
            sampleToPersist.EndTime = sampleDto.EndTime;
            sampleToPersist.Metric = sampleDto.Metric;
            sampleToPersist.ParentSample = parentSample;
            sampleToPersist.ProfileSession = profileSession;
            sampleToPersist.StartTime = sampleDto.StartTime;

            // Recursion depth equals the nesting depth of the DTO tree; an empty ChildSamples list
            // ends the branch.
            foreach (ProfileSample childSampleDto in sampleDto.ChildSamples)
            {
                Entities.ProfileSample childSampleToPersist =
                    CreateProfileSampleForDto(
                    childSampleDto,
                    profileSession,
                    sampleToPersist);

                sampleToPersist.ChildSamples.Add(childSampleToPersist);
            }

            return sampleToPersist;
        }

        private Entities.ProfileSession CreateProfileSessionForDto(ISession session, ProfileSession sessionDto)
        {
            Entities.ProfileSession profileSessionToPersist;

            // The `is` test picks the export branch for ExportProfileSession DTOs and any type
            // derived from them. Every other DTO becomes a plain ProfileSession entity.
            if (sessionDto is ExportProfileSession)
            {
                // Export profile session.
                Entities.ExportProfileSession exportProfileSession =
                    new Entities.ExportProfileSession();

                // This runs before the application session lookup, so new ExportFile rows are
                // already saved when an unknown application GUID throws below.
                SetExportProfileSessionData(
                    session,
                    exportProfileSession,
                    sessionDto as ExportProfileSession);

                profileSessionToPersist = exportProfileSession;
            }
            else
            {
                // Regular profile session.
                profileSessionToPersist = new Entities.ProfileSession();
            }
            profileSessionToPersist.ApplicationSession =
                GetApplicationSessionByGuid(session, sessionDto.ApplicationSessionGuid);

            profileSessionToPersist.EndTime = sessionDto.EndTime;
            profileSessionToPersist.Name = sessionDto.Name;
            profileSessionToPersist.ParentSessionGuid = sessionDto.ParentSessionGuid;
            profileSessionToPersist.SessionGuid = sessionDto.SessionGuid;
            profileSessionToPersist.StartTime = sessionDto.StartTime;
            profileSessionToPersist.TopLevelSamples =
                new List<Entities.ProfileSample>();

            foreach (ProfileSample sampleDto in sessionDto.Samples)
            {
                // Top-level samples get a null parent; only nested samples get a parent sample.
                Entities.ProfileSample sampleToPersist =
                    CreateProfileSampleForDto(
                    sampleDto,
                    profileSessionToPersist,
                    null);

                profileSessionToPersist.TopLevelSamples.Add(sampleToPersist);
            }

            return profileSessionToPersist;
        }

        /// <summary>
        /// The application session must already exist: a missing row throws ArgumentException
        /// carrying the GUID in Data under "SessionGuid". More than one matching row makes
        /// SingleOrDefault throw rather than pick one.
        /// </summary>
        private Entities.ApplicationSession GetApplicationSessionByGuid(ISession session, Guid guid)
        {
            Entities.ApplicationSession applicationSession = session
                .QueryOver<Entities.ApplicationSession>()
                .Where(a => a.SessionGuid == guid)
                .SingleOrDefault();

            if (applicationSession == null)
            {
                throw new ArgumentException("Application session doesn't exist in database.")
                {
                    Data = { { "SessionGuid", guid } }
                };
            }

            return applicationSession;
        }

        /// <summary>
        /// Finds an export file by its exact stored path or creates and saves one, so sessions that
        /// exported the same file share one ExportFile row.
        /// </summary>
        private Entities.ExportFile GetExportFileByPath(ISession session, String filepath)
        {
            Entities.ExportFile exportFile = session
                .QueryOver<Entities.ExportFile>()
                .Where(e => e.Filepath == filepath)
                .SingleOrDefault();

            if (exportFile == null)
            {
                exportFile = new Entities.ExportFile();
                exportFile.Filepath = filepath;

                session.Save(exportFile);
            }

            return exportFile;
        }

        private void SetExportProfileSessionData(
            ISession session,
            Entities.ExportProfileSession profileSession,
            ExportProfileSession sessionDto)
        {
            profileSession.ExportedFiles = new List<Entities.ExportFile>();
            profileSession.IncredibuildEnabled = sessionDto.IncredibuildEnabled;
            profileSession.IncredibuildStandalone = sessionDto.IncredibuildStandalone;
            profileSession.IncredibuildForcedCPUCount = sessionDto.IncredibuildForcedCPUCount;
            profileSession.Platforms = sessionDto.Platforms.ToList();
            profileSession.PrivateBytesEnd = sessionDto.PrivateBytesEnd;
            profileSession.PrivateBytesStart = sessionDto.PrivateBytesStart;
            profileSession.Success = sessionDto.Success;
            profileSession.ToolsVersion = sessionDto.ToolsVersion;

            // Paths are made absolute and lowercased before lookup, so "C:\Out\A.RPF" and
            // "c:\out\a.rpf" resolve to the same row. A relative path is resolved against the
            // process's current directory.
            foreach (String dtoPath in sessionDto.ExportedFiles)
            {
                String filepath = System.IO.Path.GetFullPath(dtoPath).ToLower();

                Entities.ExportFile exportFile = GetExportFileByPath(session, filepath);

                profileSession.ExportedFiles.Add(exportFile);
            }
        }

        #endregion // Methods
    }
}
