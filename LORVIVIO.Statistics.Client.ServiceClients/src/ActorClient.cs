using System;
using System.Collections.Generic;
using LORVIVIO.Statistics.Common.Model.Organisation;
using LORVIVIO.Statistics.Common.ServiceContract;

namespace LORVIVIO.Statistics.Client.ServiceClients
{

    /// <summary>
    /// Represents a wcf client for the <see cref="IActorService"/>.
    /// </summary>
    public class ActorClient : ClientBaseEx<IActorService>, IActorService
    {
        #region Constructors
        /// <summary>
        /// Initialises a new instance of the <see cref="ActorClient"/> class.
        /// </summary>
        public ActorClient()
            : base()
        {
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="ActorClient"/> class.
        /// </summary>
        /// <param name="displayMessageBox">
        /// When true a message box will be displayed if the endpoint for the service cannot be found.
        /// </param>
        public ActorClient(bool displayMessageBox)
            : base(displayMessageBox)
        {
        }
        #endregion // Constructors

        #region IActorService Implementation
        /// <summary>
        /// Retrieves every actor available from the statistics database.
        /// </summary>
        /// <returns>
        /// A collection of <see cref="Actor"/> objects representing every actor held by the statistics database.
        /// </returns>
        public List<Actor> GetAllActors()
        {
            // Each call goes through ExecuteCommand, so an unreachable server is logged and may
            // show a message box before the exception reaches the caller.
            return ExecuteCommand(() => Channel.GetAllActors());
        }

        /// <summary>
        /// Retrieves every gamer available from the statistics database.
        /// </summary>
        /// <returns>
        /// A collection of <see cref="Gamer"/> objects representing every gamer held by the statistics database.
        /// </returns>
        public List<Gamer> GetAllGamers()
        {
            // The list is whatever the service returns; this client adds no filtering or caching.
            return ExecuteCommand(() => Channel.GetAllGamers());
        }

        /// <summary>
        /// Retrieves every group available from the statistics database.
        /// </summary>
        /// <returns>
        /// A collection of <see cref="ActorGroup"/> objects representing every group held by the statistics database.
        /// </returns>
        public List<ActorGroup> GetAllGroups()
        {
            return ExecuteCommand(() => Channel.GetAllGroups());
        }

        /// <summary>
        /// Retrieves every actor belonging to the specified group available from the statistics database
        /// </summary>
        /// <param name="groupName">
        /// The name of the group to retrieve actors for.
        /// </param>
        /// <returns>
        /// A collection of <see cref="Actor"/> objects representing every actor held by the statistics database
        /// belonging to the specified group.
        /// </returns>
        public List<Actor> GetAllActorsInGroup(string groupName)
        {
            // The group name is passed unchanged; how a null or unknown name is treated is left to
            // the service.
            return ExecuteCommand(() => Channel.GetAllActorsInGroup(groupName));
        }

        /// <summary>
        /// Retrieves every gamer belonging to the specified group available from the statistics database
        /// </summary>
        /// <param name="groupName">
        /// The name of the group to retrieve gamers for.
        /// </param>
        /// <returns>
        /// A collection of <see cref="Gamer"/> objects representing every gamer held by the statistics database
        /// belonging to the specified group.
        /// </returns>
        public List<Gamer> GetAllGamersInGroup(string groupName)
        {
            return ExecuteCommand(() => Channel.GetAllGamersInGroup(groupName));
        }

        /// <summary>
        /// Retrieves the gamer that has the specified gamer tag.
        /// </summary>
        /// <param name="platform">
        /// The platform that the gamertag is for.
        /// </param>
        /// <param name="gamerTag">
        /// The gamer tag to match.
        /// </param>
        /// <returns>
        /// The gamer that has a gamer tag that matches the specified <paramref name="gamerTag"/> for the specified
        /// <paramref name="platform"/> if found; otherwise, null.
        /// </returns>
        public Gamer GetGamerByGamerTag(string platform, string gamerTag)
        {
            // A null result is passed back unchanged when no gamer matches both the platform and
            // the tag.
            return ExecuteCommand(() => Channel.GetGamerByGamerTag(platform, gamerTag));
        }

        /// <summary>
        /// Creates the specified gamer on the statistics database.
        /// </summary>
        /// <param name="gamer">
        /// The gamer object that represents the gamer to create.
        /// </param>
        /// <returns>
        /// The newly created gamer object with the correct id.
        /// </returns>
        public Gamer CreateGamer(Gamer gamer)
        {
            // Use the returned gamer, not the argument, because it carries the identifier the
            // server assigned.
            return ExecuteCommand(() => Channel.CreateGamer(gamer));
        }

        /// <summary>
        /// Updates the specified gamer with the specified identifier using the specified update details.
        /// </summary>
        /// <param name="gamerId">
        /// The identifier for the gamer to update.
        /// </param>
        /// <param name="gamer">
        /// The gamer object that represents the updated details.
        /// </param>
        public void UpdateGamer(String gamerId, Gamer gamer)
        {
            // The lambda captures both arguments, so the service call uses them as they are at
            // call time.
            ExecuteCommand(() => Channel.UpdateGamer(gamerId, gamer));
        }
        #endregion // IActorService Implementation
    } // ActorClient {Class}
} // LORVIVIO.Statistics.Client.ServiceClients {Namespace}
