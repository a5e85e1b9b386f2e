using System;
using System.Collections.Generic;
using System.Linq;
using LORVIVIO.Base.Logging;
using LORVIVIO.Metadata.Data;
using LORVIVIO.Model.Asset;
using LORVIVIO.Model.Common;
using LORVIVIO.Model.Common.Map;
using LORVIVIO.Model.Common.Weapon;
using LORVIVIO.Platform;
using LORVIVIO.Statistics.Client.ServiceClients;
using LORVIVIO.Statistics.Common.Dto.GameAssets;
using LORVIVIO.Statistics.Common.Dto.GameAssets.Bundles;

namespace LORVIVIO.Model.Weapon
{
    /// <summary>
    /// A database-backed representation of a <see cref="Weapon"/>.
    /// </summary>
    public class DbWeapon : Weapon
    {
        #region Constructor(s)
        /// <summary>
        /// Initializes a new instance of the <see cref="DbWeapon"/> class using
        /// the specified data transfer object.
        /// </summary>
        /// <param name="dto"></param>
        /// <param name="parentCollection"></param>
        public DbWeapon(WeaponDto dto, IWeaponCollection parentCollection)
            : base(dto.Name, dto.FriendlyName, dto.ModelName, dto.StatName,
            (WeaponCategory)Enum.Parse(typeof(WeaponCategory), dto.Category), parentCollection)
        {
        }
        #endregion

        /// <summary>
        /// Loads the specified stats from the statistics service (if they aren't already loaded.)
        /// </summary>
        /// <param name="statsToLoad"></param>
        protected override void LoadStatsInternal(IEnumerable<StreamableStat> statsToLoad)
        {
            // The cast throws if the parent collection is any other type, including before the
            // load attempt; this loader supports only single-build collections.
            SingleBuildWeaponCollection weaponCollection = (SingleBuildWeaponCollection)ParentCollection;

            // Don't bother loading if we don't need to for our requested stats.
            if (!AreStatsLoaded(statsToLoad))
            {
                // Failures are logged and swallowed, so the stats stay unloaded and callers see
                // the default values.
                try
                {
                    using (BuildClient client = new BuildClient())
                    {
                        WeaponStatBundleDto bundle = client.GetWeaponStat(
                            weaponCollection.BuildIdentifier, Hash.ToString()
                            );
                        LoadStatsFromDatabase(bundle);
                    }
                }
                catch (Exception ex)
                {
                    Log.Log__Exception(ex, "Unhandled exception while retrieving weapon stats.");
                }
            }
        }

        /// <summary>
        /// Loads this weapons stats from the database.
        /// </summary>
        /// <param name="bundle">The bundle that contains the stat information.</param>
        internal void LoadStatsFromDatabase(WeaponStatBundleDto bundle)
        {
            PolyCount = bundle.PolyCount;
            CollisionCount = bundle.CollisionCount;
            BoneCount = bundle.BoneCount;
            HasLod = bundle.HasLod;
            LodPolyCount = bundle.LodPolyCount;
            GripCount = bundle.GripCount;
            MagazineCount = bundle.MagazineCount;
            AttachmentCount = bundle.AttachmentCount;

            // being process of structre shaders and then related textures (tangible, tint, etc),
            // note how textures are derived from shaders!
            List<IShader> shaders = new List<IShader>();
            foreach (ShaderStatBundleDto shaderDto in bundle.ShaderStats)
            {
                shaders.Add(new LORVIVIO.Model.Asset.Shader(shaderDto));
            }
            // Shaders are sorted before assignment so the array order stays stable across loads,
            // which also keeps the change check meaningful.
            shaders.Sort();
            this.Shaders = shaders.ToArray();
            // Asset children are replaced with the derived textures, so this must run after
            // Shaders has been assigned and Textures rebuilt.
            this.AssetChildren.Clear();
            this.AssetChildren.AddRange(this.Textures);

            // build up the detailed platform stats objects
            this.PlatformStats = new Dictionary<LORVIVIO.Platform.Platform, IWeaponPlatformStat>();
            foreach (WeaponPlatformStatBundleDto pair in bundle.WeaponPlatformStats)
            {
                // Value throws if the service returns an entry without a platform.
                LORVIVIO.Platform.Platform platform = pair.Platform.Value;
                IWeaponPlatformStat stat = new WeaponPlatformStat(platform,
                  pair.PhysicalSize, pair.VirtualSize);
                // Add throws if the bundle lists the same platform twice; that exception ends up
                // in the caller's log-and-swallow handler.
                this.PlatformStats.Add(platform, stat);
            }
        }
    } // DbWeapon

} // LORVIVIO.Model.Weapon
