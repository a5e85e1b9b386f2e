/*
 * Builds a vehicle from a VehicleDto and fills in its statistics on demand from the statistics
 * service. Enum.Parse turns the category string into a VehicleCategory and throws if the string
 * matches no member. LoadStatsInternal fetches one stat bundle and passes it to
 * LoadStatsFromDatabase. That method copies the bundle into the base class properties, and each of
 * their setters also marks its stat as loaded.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using LORVIVIO.Metadata.Data;
using LORVIVIO.Model.Asset;
using LORVIVIO.Model.Common;
using LORVIVIO.Platform;
using LORVIVIO.Base.Logging;
using LORVIVIO.Statistics.Client.ServiceClients;
using LORVIVIO.Statistics.Common.Dto.GameAssets;
using LORVIVIO.Statistics.Common.Dto.GameAssets.Bundles;

namespace LORVIVIO.Model.Vehicle
{
    /// <summary>
    /// Vehicle whose statistics are retrieved from the statistics database.
    /// </summary>
    public class DbVehicle : Vehicle
    {
        #region Constructor(s)

        /// <summary>
        /// 
        /// </summary>
        /// <param name="dto"></param>
        /// <param name="parentCollection"></param>
        public DbVehicle(VehicleDto dto, IVehicleCollection parentCollection)
            : base(dto.Name, dto.FriendlyName, dto.GameName, (VehicleCategory)Enum.Parse(typeof(VehicleCategory), dto.Category), parentCollection)
        {
        }

        #endregion // Constructor(s)

        #region Controller Methods

        /// <summary>
        /// Loads the stats for this vehicle from the statistics database.
        /// </summary>
        protected override void LoadStatsInternal(IEnumerable<StreamableStat> statsToLoad)
        {
            // The parent must be a SingleBuildVehicleCollection, because its BuildIdentifier picks
            // the build to query; with any other parent type this cast throws.
            SingleBuildVehicleCollection collection = (SingleBuildVehicleCollection)this.ParentCollection;

            // The service is called only if some requested stat is not yet marked loaded; one load
            // then fills every stat, not just the requested ones.
            if (!AreStatsLoaded(statsToLoad))
            {
                // Any failure while fetching or applying the bundle is logged and swallowed. Stats
                // set before the failure keep their new values, the rest keep their old ones, and
                // the caller sees no exception.
                try
                {
                    using (BuildClient client = new BuildClient())
                    {
                        VehicleStatBundleDto bundle = client.GetVehicleStat(collection.BuildIdentifier, Hash.ToString());
                        this.LoadStatsFromDatabase(bundle);
                    }
                }
                catch (Exception ex)
                {
                    Log.Log__Exception(ex, "Unhandled exception while retrieving weapon stats.");
                }
            }
        }

        /// <summary>
        /// Populates this vehicle's stats from a database stat bundle.
        /// </summary>
        /// <param name="bundle"></param>
        internal void LoadStatsFromDatabase(VehicleStatBundleDto bundle)
        {
            // Each of these setters also marks its own stat as loaded, so a later AreStatsLoaded
            // check skips the fetch.
            this.PolyCount = bundle.PolyCount;
            this.CollisionCount = bundle.CollisionCount;
            this.BoneCount = bundle.BoneCount;
            this.HasLod1 = bundle.HasLod1;
            this.HasLod2 = bundle.HasLod2;
            this.HasLod3 = bundle.HasLod3;
            this.WheelCount = bundle.WheelCount;
            this.SeatCount = bundle.SeatCount;
            this.DoorCount = bundle.DoorCount;
            this.LightCount = bundle.LightCount;
            this.ExtraCount = bundle.ExtraCount;
            this.RudderCount = bundle.RudderCount;
            this.RotorCount = bundle.RotorCount;
            this.PropellerCount = bundle.PropellerCount;
            this.ElevatorCount = bundle.ElevatorCount;
            this.HandlebarCount = bundle.HandlebarCount;

            List<LORVIVIO.Model.Asset.Shader> shaders = new List<LORVIVIO.Model.Asset.Shader>();
            foreach (ShaderStatBundleDto shaderStat in bundle.ShaderStats)
            {
                shaders.Add(new LORVIVIO.Model.Asset.Shader(shaderStat));
            }
            // Sorting uses Shader's own comparison, so the Shaders array comes out in that order.
            shaders.Sort();
            this.Shaders = shaders.ToArray();

            // This must come after the Shaders assignment, because that setter rebuilds Textures
            // (distinct, ordered by name) when the array changes; AssetChildren is then refilled
            // from the new list.
            this.AssetChildren.Clear();
            this.AssetChildren.AddRange(this.Textures);

            // A new dictionary replaces any earlier one, and Add throws if the bundle lists the
            // same platform twice.
            this.PlatformStats = new Dictionary<LORVIVIO.Platform.Platform, IVehiclePlatformStat>();
            foreach (VehiclePlatformStatBundleDto platformStat in bundle.VehiclePlatformStats)
            {
                // The platform is read straight from the DTO; a null one throws here.
                LORVIVIO.Platform.Platform platform = platformStat.Platform.Value;
                IVehiclePlatformStat vehiclePlatformStat = new VehiclePlatformStat(platform, platformStat.PhysicalSize, platformStat.VirtualSize, platformStat.HiPhysicalSize, platformStat.HiVirtualSize);
                this.PlatformStats.Add(platform, vehiclePlatformStat);
            }
        }

        #endregion // Controller Methods
    }
}
