using System;
using System.Collections.Generic;
using System.ServiceModel;
using LORVIVIO.Platform;
using LORVIVIO.Statistics.Common.Model.Playthrough;

namespace LORVIVIO.Statistics.Common.ServiceContract
{
    /// <summary>
    /// Contract of the statistics server's Playthrough service.
    /// </summary>
    [ServiceContract]
    public interface IPlaythroughService
    {
        #region Methods
        /// <summary>
        /// These lists come straight from the server and can be used to fill filter choices.
        /// </summary>
        [OperationContract]
        List<String> GetUsers();

        [OperationContract]
        List<String> GetBuilds();

        [OperationContract]
        List<LORVIVIO.Platform.Platform> GetPlatforms();

        /// <summary>
        /// Returns all of the sessions from the database.
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        List<SessionSubmission> GetSessions();

        /// <summary>
        /// Creates a session on the server.
        /// </summary>
        /// <param name="session"></param>
        /// <returns></returns>
        [OperationContract]
        SessionSubmission CreateSession(SessionSubmission session);

        /// <summary>
        /// Updates a session on the server.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="session"></param>
        [OperationContract]
        void UpdateSession(String id, SessionSubmission session);

        /// <summary>
        /// Adds a mission attempt to the specified session.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="attempt"></param>
        [OperationContract]
        MissionAttemptSubmission AddMissionAttempt(String id, MissionAttemptSubmission attempt);

        /// <summary>
        /// Updates a mission attempt as specfied by the indexes.
        /// </summary>
        /// <param name="sessionId"></param>
        /// <param name="attemptId"></param>
        /// <param name="attempt"></param>
        [OperationContract]
        void UpdateMissionAttempt(String sessionId, String attemptId, MissionAttemptSubmission attempt);

        /// <summary>
        /// Adds a checkpoint attempt to the specified session and mission attempt pair.
        /// </summary>
        /// <param name="sessionId"></param>
        /// <param name="attemptId"></param>
        /// <param name="attempt"></param>
        [OperationContract]
        void AddCheckpointAttempt(String sessionId, String attemptId, CheckpointAttemptSubmission attempt);

        /// <summary>
        /// Adds a generic comment entry to the sessions comment collection.
        /// </summary>
        /// <param name="sessionId"></param>
        /// <param name="comment"></param>
        [OperationContract]
        void AddGenericComment(String sessionId, CommentSubmission comment);
        #endregion // Methods
    } // IPlaythroughService
} // LORVIVIO.Statistics.Common.ServiceContract namespace
