using System;
using System.Collections.Generic;
using LORVIVIO.Statistics.Common.Model.Organisation;
using System.ServiceModel;

namespace LORVIVIO.Statistics.Common.ServiceContract
{
    /// <summary>
    /// Contract of the statistics server's Actor service.
    /// </summary>
    [ServiceContract]
    public interface IActorService
    {
        #region Methods
        /// <summary>
        /// Retrieves every actor available from the statistics database.
        /// </summary>
        /// <returns>
        /// A collection of <see cref="Actor"/> objects representing every actor held by the statistics database.
        /// </returns>
        [OperationContract]
        List<Actor> GetAllActors();

        /// <summary>
        /// Retrieves every gamer available from the statistics database.
        /// </summary>
        /// <returns>
        /// A collection of <see cref="Gamer"/> objects representing every gamer held by the statistics database.
        /// </returns>
        [OperationContract]
        List<Gamer> GetAllGamers();

        /// <summary>
        /// Retrieves every group available from the statistics database.
        /// </summary>
        /// <returns>
        /// A collection of <see cref="ActorGroup"/> objects representing every group held by the statistics database.
        /// </returns>
        [OperationContract]
        List<ActorGroup> GetAllGroups();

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
        [OperationContract]
        List<Actor> GetAllActorsInGroup(string groupName);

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
        [OperationContract]
        List<Gamer> GetAllGamersInGroup(string groupName);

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
        [OperationContract]
        Gamer GetGamerByGamerTag(string platform, string gamerTag);

        /// <summary>
        /// Creates the specified gamer on the statistics database.
        /// </summary>
        /// <param name="gamer">
        /// The gamer object that represents the gamer to create.
        /// </param>
        /// <returns>
        /// The newly created gamer object with the correct id.
        /// </returns>
        [OperationContract]
        Gamer CreateGamer(Gamer gamer);

        /// <summary>
        /// Updates the specified gamer with the specified identifier using the specified update details.
        /// </summary>
        /// <param name="gamerId">
        /// The identifier for the gamer to update.
        /// </param>
        /// <param name="gamer">
        /// The gamer object that represents the updated details.
        /// </param>
        [OperationContract]
        void UpdateGamer(String gamerId, Gamer gamer);
        #endregion // Methods
    } // IActorService
} // LORVIVIO.Statistics.Common.ServiceContract namespace
