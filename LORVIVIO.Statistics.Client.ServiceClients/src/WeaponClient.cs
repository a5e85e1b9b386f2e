using System;
using LORVIVIO.Statistics.Common.Dto.GameAssets;
using LORVIVIO.Statistics.Common.Config;
using LORVIVIO.Statistics.Common.ServiceContract;

namespace LORVIVIO.Statistics.Client.ServiceClients
{

    /// <summary>
    /// Client proxy for weapon assets. It mirrors the room and vehicle clients, and each call goes
    /// through the shared error wrapper.
    /// </summary>
    public class WeaponClient : ClientBaseEx<IWeaponService>, 
        IWeaponService
    {
        #region Constructor
        public WeaponClient()
            : base()
        {
        }

        /// <summary>
        /// displayMessageBox is passed to the base wrapper and decides whether failures are shown
        /// in a message box.
        /// </summary>
        public WeaponClient(bool displayMessageBox)
            : base(displayMessageBox)
        {

        }

        /// <summary>
        /// Initialises a new instance of the <see cref="WeaponClient"/> class that talks to the
        /// given statistics server.
        /// </summary>
        public WeaponClient(IServer server)
            : base(server)
        {
        }
        #endregion // Constructor

        #region  IWeaponService Members

        /// <summary>
        /// Get all asset instances.
        /// </summary>
        public WeaponDtos GetAll()
        {
            return ExecuteCommand<WeaponDtos>(() => Channel.GetAll());
        }

        /// <summary>
        /// Get a specific asset.
        /// </summary>
        public WeaponDto GetByIdentifier(String identifier)
        {
            return ExecuteCommand<WeaponDto>(() => Channel.GetByIdentifier(identifier));
        }

        /// <summary>
        /// Create an array of assets.
        /// </summary>
        public void PutAssets(WeaponDtos dtos)
        {
            // Sends all weapons in one call, so a failure applies to the whole set.
            ExecuteCommand(() => Channel.PutAssets(dtos));
        }

        /// <summary>
        /// Create a specific asset.
        /// </summary>
        public WeaponDto PutAsset(String identifier, WeaponDto dto)
        {
            // The identifier travels separately from the dto; the returned weapon is the stored
            // version.
            return ExecuteCommand<WeaponDto>(() => Channel.PutAsset(identifier, dto));
        }

        /// <summary> 
        /// Remove a specific asset.
        /// </summary>
        public void DeleteAsset(String identifier)
        {
            ExecuteCommand(() => Channel.DeleteAsset(identifier));
        }
        #endregion // IWeaponService Members
    }

} // LORVIVIO.Statistics.Client.ServiceClients namespace
