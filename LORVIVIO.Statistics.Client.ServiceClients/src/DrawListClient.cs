using System.ServiceModel;
using LORVIVIO.Statistics.Common.Dto.Telemetry;
using LORVIVIO.Statistics.Common.ServiceContract;

namespace LORVIVIO.Statistics.Client.ServiceClients
{
    /// <summary>
    /// Client that is used to talk to the draw list service.
    /// </summary>
    public class DrawListClient : ClientBaseEx<IDrawListService>, IDrawListService
    {
        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="DrawListClient"/> class.
        /// </summary>
        public DrawListClient()
            : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DrawListClient"/> class.
        /// </summary>
        /// <param name="displayMessageBox">
        /// A value indicating whether the user should be notified of connection
        /// failures.
        /// </param>
        public DrawListClient(bool displayMessageBox)
            : base(displayMessageBox)
        {
        }
        #endregion

        #region Methods
        /// <summary>
        /// Retrieves all draw lists.
        /// </summary>
        /// <returns>
        /// A collection of all draw lists.
        /// </returns>
        public DrawListDtos GetAll()
        {
            // The type argument is inferred from Channel.GetAll.
            return this.ExecuteCommand(() => this.Channel.GetAll());
        }

        /// <summary>
        /// Retrieves a single draw list specified by its hash.
        /// </summary>
        /// <param name="hash">
        /// The hash of the draw list to retrieve.
        /// </param>
        /// <returns>
        /// A dto object containing the requested draw list.
        /// </returns>
        public DrawListDto GetByHash(string hash)
        {
            // Draw lists are keyed by a hash string rather than an identifier.
            return this.ExecuteCommand(() => this.Channel.GetByHash(hash));
        }

        /// <summary>
        /// Updates the data for a single draw list.
        /// </summary>
        /// <param name="hash">
        /// The hash that identifies the draw list to be updated.
        /// </param>
        /// <param name="dto">
        /// The dto object containing the data that is to be used to update the entity.
        /// </param>
        /// <returns>
        /// The updated draw list object.
        /// </returns>
        public DrawListDto PutAsset(string hash, DrawListDto dto)
        {
            // This client exposes no bulk put or delete; only single draw lists keyed by hash can
            // be updated.
            return this.ExecuteCommand(() => this.Channel.PutAsset(hash, dto));
        }
        #endregion
    }
}
