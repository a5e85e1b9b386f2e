using System;
using LORVIVIO.Statistics.Common.Dto.GameAssets;
using LORVIVIO.Statistics.Common.Config;
using LORVIVIO.Statistics.Common.ServiceContract;

namespace LORVIVIO.Statistics.Client.ServiceClients
{

    /// <summary>
    /// Client proxy for room assets. It has the same shape as the vehicle and weapon clients, so
    /// changes to one usually need the same change in the others.
    /// </summary>
    public class RoomClient : ClientBaseEx<IRoomService>, 
        IRoomService
    {
        #region Constructor
        public RoomClient()
            : base()
        {
        }

        /// <summary>
        /// displayMessageBox is passed to the base wrapper and controls whether errors are shown to
        /// the user.
        /// </summary>
        public RoomClient(bool displayMessageBox)
            : base(displayMessageBox)
        {

        }

        /// <summary>
        /// Initialises a new instance of the <see cref="RoomClient"/> class that talks to the
        /// given statistics server.
        /// </summary>
        public RoomClient(IServer server)
            : base(server)
        {
        }
        #endregion // Constructor

        #region  IRoomService Methods

        /// <summary>
        /// Get all asset instances.
        /// </summary>
        public RoomDtos GetAll()
        {
            return ExecuteCommand<RoomDtos>(() => Channel.GetAll());
        }

        /// <summary>
        /// Get a specific asset.
        /// </summary>
        public RoomDto GetByIdentifier(String identifier)
        {
            return ExecuteCommand<RoomDto>(() => Channel.GetByIdentifier(identifier));
        }

        /// <summary>
        /// Create an array of assets.
        /// </summary>
        public void PutAssets(RoomDtos dtos)
        {
            // Sends all rooms in a single call, so one failure affects the whole batch.
            ExecuteCommand(() => Channel.PutAssets(dtos));
        }

        /// <summary>
        /// Create a specific asset.
        /// </summary>
        public RoomDto PutAsset(String identifier, RoomDto dto)
        {
            // The identifier is passed separately from the dto; the returned room is the service's
            // copy after the write.
            return ExecuteCommand<RoomDto>(() => Channel.PutAsset(identifier, dto));
        }

        /// <summary>
        /// Remove a specific asset.
        /// </summary>
        public void DeleteAsset(String identifier)
        {
            ExecuteCommand(() => Channel.DeleteAsset(identifier));
        }
        #endregion // IRoomService Methods
    }

} // LORVIVIO.Statistics.Client.ServiceClients namespace
