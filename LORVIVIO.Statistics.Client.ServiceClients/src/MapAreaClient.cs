using System.ServiceModel;
using LORVIVIO.Statistics.Common.Dto.GameAssets;
using LORVIVIO.Statistics.Common.Config;
using LORVIVIO.Statistics.Common.ServiceContract;

namespace LORVIVIO.Statistics.Client.ServiceClients
{
    /// <summary>
    /// Game Asset client to the map area asset service.
    /// </summary>
    public class MapAreaClient : ClientBaseEx<IMapAreaService>, IMapAreaService
    {
        #region Constructor
        /// <summary>
        /// Initialises a new instance of the <see cref="MapAreaClient"/> class.
        /// </summary>
        public MapAreaClient()
            : base()
        {
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="MapAreaClient"/> class.
        /// </summary>
        public MapAreaClient(bool displayMessageBox)
            : base(displayMessageBox)
        {
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="MapAreaClient"/> class that talks to the
        /// given statistics server.
        /// </summary>
        public MapAreaClient(IServer server)
            : base(server)
        {
        }
        #endregion

        #region Methods
        /// <summary>
        /// Retrieves all map area assets.
        /// </summary>
        /// <returns>
        /// A collection of all map area assets.
        /// </returns>
        public MapAreaDtos GetAll()
        {
            // Map area reads go through ExecuteCommand like every other client.
            return this.ExecuteCommand<MapAreaDtos>(() => this.Channel.GetAll());
        }

        /// <summary>
        /// Retrieves a single map area asset specified by its id.
        /// </summary>
        /// <param name="identifier">
        /// The id of the asset which will have its data retrieved.
        /// </param>
        /// <returns>
        /// A dto object containing the requested object.
        /// </returns>
        public MapAreaDto GetByIdentifier(string identifier)
        {
            // The map area identifier string is passed through unchanged.
            return this.ExecuteCommand<MapAreaDto>(() => this.Channel.GetByIdentifier(identifier));
        }

        /// <summary>
        /// Updates the data for multiple map area assets.
        /// </summary>
        /// <param name="dtos">
        /// The dto object containing the data that is to be used to update the entity.
        /// </param>
        public void PutAssets(MapAreaDtos dtos)
        {
            // The bulk update has no return value.
            this.ExecuteCommand(() => this.Channel.PutAssets(dtos));
        }

        /// <summary>
        /// Updates the data for a single map area asset.
        /// </summary>
        /// <param name="identifier">
        /// The id that identifies the asset to be updated.
        /// </param>
        /// <param name="dto">
        /// The dto object containing the data that is to be used to update the entity.
        /// </param>
        /// <returns>
        /// The updated map area asset object.
        /// </returns>
        public MapAreaDto PutAsset(string identifier, MapAreaDto dto)
        {
            // The result is the server's updated map area.
            return this.ExecuteCommand<MapAreaDto>(() => this.Channel.PutAsset(identifier, dto));
        }

        /// <summary>
        /// Deletes a single map area asset.
        /// </summary>
        /// <param name="identifier">
        /// The id that identifies the asset to be deleted.
        /// </param>
        public void DeleteAsset(string identifier)
        {
            // The delete has no return value.
            this.ExecuteCommand(() => this.Channel.DeleteAsset(identifier));
        }
        #endregion
    } // MapAreaClient
}
