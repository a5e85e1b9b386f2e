using System;
using LORVIVIO.Statistics.Common.Dto.GameAssets;
using LORVIVIO.Statistics.Common.Config;
using LORVIVIO.Statistics.Common.ServiceContract;

namespace LORVIVIO.Statistics.Client.ServiceClients
{

    /// <summary>
    /// Client proxy for vehicle assets. It has the same shape as the room and weapon clients, and
    /// every call goes through the shared error wrapper.
    /// </summary>
    public class VehicleClient : ClientBaseEx<IVehicleService>, 
        IVehicleService
    {
        #region Constructor
        public VehicleClient()
            : base()
        {
        }

        /// <summary>
        /// displayMessageBox is given to the base wrapper and controls whether failures are shown
        /// in a message box.
        /// </summary>
        public VehicleClient(bool displayMessageBox)
            : base(displayMessageBox)
        {

        }

        /// <summary>
        /// Initialises a new instance of the <see cref="VehicleClient"/> class that talks to the
        /// given statistics server.
        /// </summary>
        public VehicleClient(IServer server)
            : base(server)
        {
        }
        #endregion // Constructor

        #region  IVehicleService Members

        /// <summary>
        /// Get all asset instances.
        /// </summary>
        public VehicleDtos GetAll()
        {
            return ExecuteCommand<VehicleDtos>(() => Channel.GetAll());
        }

        /// <summary>
        /// Get a specific asset.
        /// </summary>
        public VehicleDto GetByIdentifier(String identifier)
        {
            return ExecuteCommand<VehicleDto>(() => Channel.GetByIdentifier(identifier));
        }

        /// <summary>
        /// Create an array of assets.
        /// </summary>
        public void PutAssets(VehicleDtos dtos)
        {
            // Sends every vehicle in one call, so a failure applies to the whole set.
            ExecuteCommand(() => Channel.PutAssets(dtos));
        }

        /// <summary>
        /// Create a specific asset.
        /// </summary>
        public VehicleDto PutAsset(String identifier, VehicleDto dto)
        {
            // The identifier is sent separately from the dto; the result is the vehicle as stored
            // by the service.
            return ExecuteCommand<VehicleDto>(() => Channel.PutAsset(identifier, dto));
        }

        /// <summary>
        /// Remove a specific asset.
        /// </summary>
        public void DeleteAsset(String identifier)
        {
            ExecuteCommand(() => Channel.DeleteAsset(identifier));
        }
        #endregion // IVehicleService Members
    }

} // LORVIVIO.Statistics.Client.ServiceClients namespace
