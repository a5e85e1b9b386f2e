using System;
using System.Linq;
using LORVIVIO.Configuration;
using LORVIVIO.Model.Common;
using LORVIVIO.Model.Common.Mission;
using LORVIVIO.Base.Logging;
using LORVIVIO.Interop.Bugstar;
using LORVIVIO.Interop.Bugstar.Organisation;
using LORVIVIO.Statistics.Common.Dto.GameAssets;
using LORVIVIO.Statistics.Client.ServiceClients;

namespace LORVIVIO.Model.Asset.Factories
{
    /// <summary>
    /// Builds mission collections either from a bug tracker project or from the statistics
    /// database.
    /// </summary>
    public class MissionFactory
    {
        /// <summary>
        /// Creates an collection of mission objects.
        /// </summary>
        /// <param name="fromBugstar">
        /// A value indicating whether the collection should be create from the bugstar mission
        /// collection as well.
        /// </param>
        /// <param name="bugstarProject">
        /// The bugstar object used to retrieve the missions from if the missions collection is
        /// gong to be created from bugstar also.
        /// </param>
        /// <returns>
        /// An collection of mission objects created from the game's meta data files.
        /// </returns>
        public IMissionCollection CreateCollection(bool fromBugstar, Project bugstarProject = null)
        {
            IMissionCollection collection = null;
            if (fromBugstar)
            {
                // A missing project is only an error when bugstar is chosen; otherwise the project
                // argument is ignored.
                if (bugstarProject == null)
                {
                    throw new ArgumentNullException("bugstarProject", "Attempting to create a mission collection from bugstar without providing the bugstar project.");
                }
                Log.Log__Profile("Mission collection creation - bugstar.");
                collection = this.CreateCollectionFromBugstar(bugstarProject);
                Log.Log__ProfileEnd();
            }
            else
            {
                Log.Log__Profile("Mission collection creation - database.");
                collection = this.CreateCollectionFromDatabase();
                Log.Log__ProfileEnd();
            }

            return collection;
        }

        /// <summary>
        /// Copies a bugstar missions values to a LORVIVIO.Model.Common.Mission.IMission.
        /// </summary>
        private void CopyBugstarMissionToMission(LORVIVIO.Interop.Bugstar.Game.Mission bgsMission,
            LORVIVIO.Model.Common.Mission.IMission mission)
        {
            mission.Description = bgsMission.Description;
            mission.MissionId = bgsMission.MissionId;
            mission.ScriptName = bgsMission.ScriptName;
            mission.ProjectedAttempts = bgsMission.ProjectedAttempts;
            mission.ProjectedAttemptsMin = bgsMission.ProjectedAttemptsMin;
            mission.ProjectedAttemptsMax = bgsMission.ProjectedAttemptsMax;
            mission.Singleplayer = bgsMission.Singleplayer;
            mission.Active = bgsMission.Active;
            // Marks the mission as found in the tracker so it can be told apart from missions that
            // come from other sources.
            mission.InBugstar = true;

            // Clears existing checkpoints first so that copying into a mission that already has
            // them replaces them rather than appending duplicates.
            mission.Checkpoints.Clear();
            foreach (LORVIVIO.Interop.Bugstar.Game.MissionCheckpoint bgsCheckpoint in bgsMission.Checkpoints)
            {
                // Create the checkpoint
                IMissionCheckpoint checkpoint = new MissionCheckpoint(bgsCheckpoint.Name);
                checkpoint.ProjectedAttempts = bgsCheckpoint.ProjectedAttempts;
                checkpoint.ProjectedAttemptsMin = bgsCheckpoint.ProjectedAttemptsMin;
                checkpoint.ProjectedAttemptsMax = bgsCheckpoint.ProjectedAttemptsMax;
                checkpoint.InBugstar = true;
                // Index follows the tracker's Ordering value, not the position in the enumeration.
                checkpoint.Index = bgsCheckpoint.Ordering;

                // Add the checkpoint to this mission
                mission.Checkpoints.Add(checkpoint);
            }
        }
        
        /// <summary>
        /// Creates an collection of mission objects using the bugstar objects passed in.
        /// </summary>
        /// <param name="bugstarProject">
        /// The bugstar object used to retrieve the missions from.
        /// </param>
        /// <returns>
        /// An collection of mission objects created from Bugstar.
        /// </returns>
        private IMissionCollection CreateCollectionFromBugstar(Project bugstarProject)
        {
            IMissionCollection collection = new MissionCollection();
            foreach (LORVIVIO.Interop.Bugstar.Game.Mission bugstarMission in bugstarProject.Missions)
            {
                // Create the mission
                IMission mission = new LORVIVIO.Model.Common.Mission.Mission(bugstarMission.Name);
                this.CopyBugstarMissionToMission(bugstarMission, mission);
                collection.Add(mission);
            }

            return collection;
        }

        /// <summary>
        /// Creates an collection of mission objects using the missions stored in the database.
        /// </summary>
        /// <returns>
        /// An collection of mission objects created from stored in the database.
        /// </returns>
        private IMissionCollection CreateCollectionFromDatabase()
        {
            IMissionCollection collection = null;
            try
            {
                using (GameAssetClient client = new GameAssetClient())
                {
                    collection = client.GetMissions();
                }
            }
            catch (Exception ex)
            {
                Log.Log__Exception(ex, "Unhandled exception occurred while retrieving the missions collection from the database.");
                collection = new MissionCollection();
            }
            return collection;
        }
    } // MissionFactory
} // LORVIVIO.Model.Asset.Factories
