using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;
using LORVIVIO.Platform;
using LORVIVIO.Statistics.Common.Model.Playthrough;
using LORVIVIO.Statistics.Common.ServiceContract;

namespace LORVIVIO.Statistics.Client.ServiceClients
{

    /// <summary>
    /// Each method forwards to the playthrough service through the shared error handling.
    /// </summary>
    public class PlaythroughClient : ClientBaseEx<IPlaythroughService>, IPlaythroughService
    {
        #region Constructor(s)
        public PlaythroughClient()
            : base()
        {
        }

        public PlaythroughClient(Boolean displayMessageBox)
            : base(displayMessageBox)
        {
        }
        #endregion // Constructor(s)

        #region IPlayThroughService Implementation
        /// <summary>
        /// These lists come straight from the server and can be used to fill filter choices.
        /// </summary>
        public List<String> GetUsers()
        {
            return ExecuteCommand(() =>
            {
                return Channel.GetUsers();
            });
        }

        public List<String> GetBuilds()
        {
            return ExecuteCommand(() =>
            {
                return Channel.GetBuilds();
            });
        }

        public List<LORVIVIO.Platform.Platform> GetPlatforms()
        {
            return ExecuteCommand(() =>
            {
                return Channel.GetPlatforms();
            });
        }

        /// <summary>
        /// Returns all of the sessions from the database.
        /// </summary>
        /// <returns></returns>
        public List<SessionSubmission> GetSessions()
        {
            return ExecuteCommand(() =>
            {
                return Channel.GetSessions();
            });
        }

        /// <summary>
        /// Creates a session on the server.
        /// </summary>
        /// <param name="session"></param>
        /// <returns></returns>
        public SessionSubmission CreateSession(SessionSubmission session)
        {
            // The returned session is the server's copy, and its identifier is what later update
            // and attempt calls expect.
            return ExecuteCommand(() =>
            {
                return Channel.CreateSession(session);
            });
        }

        /// <summary>
        /// Updates a session on the server.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="session"></param>
        public void UpdateSession(String id, SessionSubmission session)
        {
            // id must be the identifier of a session already created on the server.
            ExecuteCommand(() =>
            {
                Channel.UpdateSession(id, session);
            });
        }

        /// <summary>
        /// Adds a mission attempt to the specified session.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="attempt"></param>
        public MissionAttemptSubmission AddMissionAttempt(String id, MissionAttemptSubmission attempt)
        {
            // The returned attempt carries the identifier needed for UpdateMissionAttempt and
            // AddCheckpointAttempt.
            return ExecuteCommand(() =>
            {
                return Channel.AddMissionAttempt(id, attempt);
            });
        }

        /// <summary>
        /// Updates a mission attempt as specfied by the indexes.
        /// </summary>
        /// <param name="sessionId"></param>
        /// <param name="attemptId"></param>
        /// <param name="attempt"></param>
        public void UpdateMissionAttempt(String sessionId, String attemptId, MissionAttemptSubmission attempt)
        {
            // The attempt is addressed within its session, so both identifiers are required.
            ExecuteCommand(() =>
            {
                Channel.UpdateMissionAttempt(sessionId, attemptId, attempt);
            });
        }

        /// <summary>
        /// Adds a checkpoint attempt to the specified session and mission attempt pair.
        /// </summary>
        /// <param name="sessionId"></param>
        /// <param name="attemptId"></param>
        /// <param name="attempt"></param>
        public void AddCheckpointAttempt(String sessionId, String attemptId, CheckpointAttemptSubmission attempt)
        {
            // Checkpoint attempts are nested under a mission attempt, which in turn belongs to a
            // session.
            ExecuteCommand(() =>
            {
                Channel.AddCheckpointAttempt(sessionId, attemptId, attempt);
            });
        }

        /// <summary>
        /// Adds a generic comment entry to the sessions comment collection.
        /// </summary>
        /// <param name="sessionId"></param>
        /// <param name="comment"></param>
        public void AddGenericComment(String sessionId, CommentSubmission comment)
        {
            // The comment is added to the session as a whole, not to a particular attempt.
            ExecuteCommand(() =>
            {
                Channel.AddGenericComment(sessionId, comment);
            });
        }
        #endregion // IPlayThroughService Implementation
    } // PlaythroughClient
}
