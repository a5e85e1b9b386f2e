using System.ServiceModel;
using LORVIVIO.Statistics.Common.Dto.GameAssets;
using LORVIVIO.Statistics.Common.Config;
using LORVIVIO.Statistics.Common.ServiceContract;

namespace LORVIVIO.Statistics.Client.ServiceClients
{
    /// <summary>
    /// Game Asset client to the character asset service.
    /// </summary>
    public class CharacterClient : ClientBaseEx<ICharacterService>, ICharacterService
    {
        #region Constructor
        /// <summary>
        /// Initialises a new instance of the <see cref="CharacterClient"/> class.
        /// </summary>
        public CharacterClient()
            : base()
        {
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="CharacterClient"/> class.
        /// </summary>
        public CharacterClient(bool displayMessageBox)
            : base(displayMessageBox)
        {
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="CharacterClient"/> class that talks to the
        /// given statistics server.
        /// </summary>
        public CharacterClient(IServer server)
            : base(server)
        {
        }
        #endregion

        #region Methods
        /// <summary>
        /// Retrieves all character assets.
        /// </summary>
        /// <returns>
        /// A collection of all character assets.
        /// </returns>
        public CharacterDtos GetAll()
        {
            // The explicit type argument selects the value-returning ExecuteCommand overload.
            return this.ExecuteCommand<CharacterDtos>(() => this.Channel.GetAll());
        }

        /// <summary>
        /// Retrieves a single character asset specified by its id.
        /// </summary>
        /// <param name="identifier">
        /// The id of the asset which will have its data retrieved.
        /// </param>
        /// <returns>
        /// A dto object containing the requested object.
        /// </returns>
        public CharacterDto GetByIdentifier(string identifier)
        {
            // The identifier is a string and is forwarded without validation.
            return this.ExecuteCommand<CharacterDto>(() => this.Channel.GetByIdentifier(identifier));
        }

        /// <summary>
        /// Updates the data for multiple character assets.
        /// </summary>
        /// <param name="dtos">
        /// The dto object containing the data that is to be used to update the entity.
        /// </param>
        public void PutAssets(CharacterDtos dtos)
        {
            // A batch update with no result goes through the void overload.
            this.ExecuteCommand(() => this.Channel.PutAssets(dtos));
        }

        /// <summary>
        /// Updates the data for a single character asset.
        /// </summary>
        /// <param name="identifier">
        /// The id that identifies the asset to be updated.
        /// </param>
        /// <param name="dto">
        /// The dto object containing the data that is to be used to update the entity.
        /// </param>
        /// <returns>
        /// The updated character asset object.
        /// </returns>
        public CharacterDto PutAsset(string identifier, CharacterDto dto)
        {
            // The returned dto is the server's updated copy, which may differ from the dto that
            // was passed in.
            return this.ExecuteCommand<CharacterDto>(() => this.Channel.PutAsset(identifier, dto));
        }

        /// <summary>
        /// Deletes a single character asset.
        /// </summary>
        /// <param name="identifier">
        /// The id that identifies the asset to be deleted.
        /// </param>
        public void DeleteAsset(string identifier)
        {
            // The delete returns nothing, so the caller cannot tell from the return value whether
            // the asset existed.
            this.ExecuteCommand(() => this.Channel.DeleteAsset(identifier));
        }
        #endregion
    } // CharacterClient
}
