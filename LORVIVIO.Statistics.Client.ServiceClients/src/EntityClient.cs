using System.ServiceModel;
using LORVIVIO.Statistics.Common.Dto.GameAssets;
using LORVIVIO.Statistics.Common.Config;
using LORVIVIO.Statistics.Common.ServiceContract;

namespace LORVIVIO.Statistics.Client.ServiceClients
{
    /// <summary>
    /// Game Asset client to the entity asset service.
    /// </summary>
    public class EntityClient : ClientBaseEx<IEntityService>, IEntityService
    {
        #region Constructor
        /// <summary>
        /// Initialises a new instance of the <see cref="EntityClient"/> class.
        /// </summary>
        public EntityClient()
            : base()
        {
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="EntityClient"/> class.
        /// </summary>
        public EntityClient(bool displayMessageBox)
            : base(displayMessageBox)
        {
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="EntityClient"/> class that talks to the
        /// given statistics server.
        /// </summary>
        public EntityClient(IServer server)
            : base(server)
        {
        }
        #endregion

        #region Methods
        /// <summary>
        /// Retrieves all entity assets.
        /// </summary>
        /// <returns>
        /// A collection of all entity assets.
        /// </returns>
        public EntityDtos GetAll()
        {
            // Entity reads use the same wrapper as every other client.
            return this.ExecuteCommand<EntityDtos>(() => this.Channel.GetAll());
        }

        /// <summary>
        /// Retrieves a single entity asset specified by its id.
        /// </summary>
        /// <param name="identifier">
        /// The id of the asset which will have its data retrieved.
        /// </param>
        /// <returns>
        /// A dto object containing the requested object.
        /// </returns>
        public EntityDto GetByIdentifier(string identifier)
        {
            // The identifier string is forwarded to the server unchanged.
            return this.ExecuteCommand<EntityDto>(() => this.Channel.GetByIdentifier(identifier));
        }

        /// <summary>
        /// Updates the data for multiple entity assets.
        /// </summary>
        /// <param name="dtos">
        /// The dto object containing the data that is to be used to update the entity.
        /// </param>
        public void PutAssets(EntityDtos dtos)
        {
            // The void overload is used because a bulk put returns no data.
            this.ExecuteCommand(() => this.Channel.PutAssets(dtos));
        }

        /// <summary>
        /// Updates the data for a single entity asset.
        /// </summary>
        /// <param name="identifier">
        /// The id that identifies the asset to be updated.
        /// </param>
        /// <param name="dto">
        /// The dto object containing the data that is to be used to update the entity.
        /// </param>
        /// <returns>
        /// The updated entity asset object.
        /// </returns>
        public EntityDto PutAsset(string identifier, EntityDto dto)
        {
            // Callers should keep the returned dto because it reflects the server's stored state.
            return this.ExecuteCommand<EntityDto>(() => this.Channel.PutAsset(identifier, dto));
        }

        /// <summary>
        /// Deletes a single entity asset.
        /// </summary>
        /// <param name="identifier">
        /// The id that identifies the asset to be deleted.
        /// </param>
        public void DeleteAsset(string identifier)
        {
            // A delete has no result, so failures can only surface through ExecuteCommand.
            this.ExecuteCommand(() => this.Channel.DeleteAsset(identifier));
        }
        #endregion
    } // EntityClient
}
