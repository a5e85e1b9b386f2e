/*
 * Reads and replaces per-build statistics for vehicles and weapons, and holds compact archetype
 * data for the build service. Each read resolves the build and the asset from their identifiers,
 * finds the stat matching both through an NHibernate criteria, and maps the result to a DTO,
 * raising an HTTP 400 fault when none exists. The create methods replace any stat already held for
 * that build and asset. They store the bundle's shaders and textures, map the bundle into a new
 * stat, and attach platform stats and shader/texture stats before saving. Shaders and textures are
 * stored before linking so that the hashes the shader stats refer to can be looked up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Net;
using AutoMapper;
using NHibernate;
using NHibernate.Criterion;
using LORVIVIO.Statistics.Common.Dto;
using LORVIVIO.Statistics.Common.Dto.GameAssets;
using LORVIVIO.Statistics.Common.Dto.GameAssets.Bundles;
using LORVIVIO.Statistics.Common.ServiceContract;
using LORVIVIO.Statistics.Domain.Entities.GameAssets;
using LORVIVIO.Statistics.Domain.Entities.GameAssetStats;
using LORVIVIO.Statistics.Server.Repository;

namespace LORVIVIO.Statistics.Server.Services
{
    /// <summary>
    /// GameAssetService implementation.
    /// </summary>
    public partial class BuildService : GameAssetServiceBase<Build, BuildDto, BuildDtos>, IBuildService
    {
        #region Controller Methods
        /// <summary>
        /// Controller method for retrieving a specific vehicle stat from a build.
        /// </summary>
        private VehicleStatBundleDto GetVehicleStatCommand(IRepositoryLocator locator, String buildIdentifier, String vehicleHash)
        {
            // Both lookups pass true, unlike the lookups in CreateShadersAndTextures, which pass
            // false and then test the result for null.
            Build build = GetAssetByIdentifier<Build>(locator, buildIdentifier, true);
            Vehicle vehicle = GetAssetByIdentifier<Vehicle>(locator, vehicleHash, true);

            DetachedCriteria gameAssetStatCriteria = DetachedCriteria.For<VehicleStat>();
            // Criteria properties are named by string ("Build", "Vehicle"), so a renamed entity
            // property breaks this query only at run time, not at compile time.
            gameAssetStatCriteria.Add(Restrictions.Eq("Build", build));
            gameAssetStatCriteria.Add(Restrictions.Eq("Vehicle", vehicle));

            // A null result means the vehicle exists but has no stat in this build, which is
            // reported as a client error rather than an empty bundle.
            VehicleStat vehicleStat = locator.FindFirst<VehicleStat>(gameAssetStatCriteria);
            if (vehicleStat == null)
            {
                throw new WebFaultException<string>("Vehicle doesn't have a stat in build.", HttpStatusCode.BadRequest);
            }

            return (Mapper.Map<VehicleStat, VehicleStatBundleDto>(vehicleStat));
        }

        /// <summary>
        /// Controller method for creating a vehicle stat from a vehicle stat bundle.
        /// </summary>
        private void CreateVehicleStat(IRepositoryLocator locator, String buildIdentifier, string vehicleHash, VehicleStatBundleDto vehicleStatBundle)
        {
            Build build = GetAssetByIdentifier<Build>(locator, buildIdentifier, true);
            Vehicle vehicle = GetAssetByIdentifier<Vehicle>(locator, vehicleHash, true);

            DetachedCriteria gameAssetStatCriteria = DetachedCriteria.For<VehicleStat>();
            gameAssetStatCriteria.Add(Restrictions.Eq("Build", build));
            gameAssetStatCriteria.Add(Restrictions.Eq("Vehicle", vehicle));

            // Any stat already stored for this build and vehicle is deleted first, so the method
            // acts as a replace. Posting two bundles in turn leaves only the second one's data.
            VehicleStat existingStat = locator.FindFirst<VehicleStat>(gameAssetStatCriteria);
            if (existingStat != null)
            {
                locator.Delete(existingStat);
            }

            // This must run before LinkShaderStatsToGameAssetStat, which resolves every shader and
            // texture hash in the bundle's shader stats against stored assets.
            CreateShadersAndTextures(locator, vehicleStatBundle);
            VehicleStat newVehicleStat = Mapper.Map<VehicleStatBundleDto, VehicleStat>(vehicleStatBundle);
            // Build and Vehicle come from the route identifiers, not from the mapped bundle, so
            // the caller's path decides which build and asset own the new stat.
            newVehicleStat.Build = GetAssetByIdentifier<Build>(locator, buildIdentifier, true);
            newVehicleStat.Vehicle = GetAssetByIdentifier<Vehicle>(locator, vehicleHash, true);

            //link up platform stats
            newVehicleStat.VehiclePlatformStats = new List<VehiclePlatformStat>();
            // Each platform bundle becomes a child row that points back to the new stat. Its
            // Platform is resolved from the bundle's enum value into a stored reference entity.
            foreach (VehiclePlatformStatBundleDto platformStatBundle in vehicleStatBundle.VehiclePlatformStats)
            {
                VehiclePlatformStat platformStat = Mapper.Map<VehiclePlatformStatBundleDto, VehiclePlatformStat>(platformStatBundle);
                platformStat.VehicleStat = newVehicleStat;
                platformStat.Platform = GetEnumReferenceByValue<LORVIVIO.Platform.Platform>(locator, platformStatBundle.Platform.Value);
                newVehicleStat.VehiclePlatformStats.Add(platformStat);
            }

            //link up shader stat entities
            LinkShaderStatsToGameAssetStat(locator, newVehicleStat, vehicleStatBundle);

            // Only the parent is saved here; the platform stats and shader stats are reached
            // through its collections.
            locator.Save(newVehicleStat);
        }

        /// <summary>
        /// Controller method for retrieving the weapons that have a stat in a build.
        /// </summary>
        private WeaponDtos GetWeaponsForBuildCommand(IRepositoryLocator locator, String buildIdentifier)
        {
            // Used only to filter stats; the build's own data is not returned.
            Build build = GetAssetByIdentifier<Build>(locator, buildIdentifier, true);

            DetachedCriteria gameAssetStatCriteria = DetachedCriteria.For<WeaponStat>();
            gameAssetStatCriteria.Add(Restrictions.Eq("Build", build));

            WeaponDtos weapons = new WeaponDtos();
            // One weapon is added per matching stat row, so a build with no weapon stats returns a
            // WeaponDtos with no items.
            foreach (WeaponStat weaponStat in locator.FindAll<WeaponStat>(gameAssetStatCriteria))
            {
                weapons.Items.Add(Mapper.Map<Weapon, WeaponDto>(weaponStat.Weapon));
            }

            return (weapons);
        }

        /// <summary>
        /// Controller method for retrieving a specific weapon from a build.
        /// </summary>
        private WeaponDto GetWeaponForBuildCommand(IRepositoryLocator locator, String buildIdentifier, String weaponHash)
        {
            Build build = GetAssetByIdentifier<Build>(locator, buildIdentifier, true);
            Weapon weapon = GetAssetByIdentifier<Weapon>(locator, weaponHash, true);

            DetachedCriteria gameAssetStatCriteria = DetachedCriteria.For<WeaponStat>();
            gameAssetStatCriteria.Add(Restrictions.Eq("Build", build));
            gameAssetStatCriteria.Add(Restrictions.Eq("Weapon", weapon));

            // The stat is only a membership check; the weapon itself is what gets mapped and
            // returned.
            WeaponStat weaponStat = locator.FindFirst<WeaponStat>(gameAssetStatCriteria);
            if (weaponStat == null)
            {
                throw new WebFaultException<string>("Weapon doesn't have a stat in build.", HttpStatusCode.BadRequest);
            }

            return (Mapper.Map<Weapon, WeaponDto>(weapon));
        }

        /// <summary>
        /// Controller method for retrieving a specific weapon stat from a build.
        /// </summary>
        private WeaponStatBundleDto GetWeaponStatCommand(IRepositoryLocator locator, String buildIdentifier, String weaponHash)
        {
            Build build = GetAssetByIdentifier<Build>(locator, buildIdentifier, true);
            Weapon weapon = GetAssetByIdentifier<Weapon>(locator, weaponHash, true);

            DetachedCriteria gameAssetStatCriteria = DetachedCriteria.For<WeaponStat>();
            gameAssetStatCriteria.Add(Restrictions.Eq("Build", build));
            gameAssetStatCriteria.Add(Restrictions.Eq("Weapon", weapon));

            // Same lookup as GetWeaponForBuildCommand, but the stat is returned instead of the
            // weapon.
            WeaponStat weaponStat = locator.FindFirst<WeaponStat>(gameAssetStatCriteria);
            if (weaponStat == null)
            {
                throw new WebFaultException<string>("Weapon doesn't have a stat in build.", HttpStatusCode.BadRequest);
            }

            return (Mapper.Map<WeaponStat, WeaponStatBundleDto>(weaponStat));
        }

        /// <summary>
        /// Controller method for creating a weapon stat from a weapon stat bundle.
        /// </summary>
        private void CreateWeaponStat(IRepositoryLocator locator, String buildIdentifier, string weaponHash, WeaponStatBundleDto weaponStatBundle)
        {
            Build build = GetAssetByIdentifier<Build>(locator, buildIdentifier, true);
            Weapon weapon = GetAssetByIdentifier<Weapon>(locator, weaponHash, true);

            DetachedCriteria gameAssetStatCriteria = DetachedCriteria.For<WeaponStat>();
            gameAssetStatCriteria.Add(Restrictions.Eq("Build", build));
            gameAssetStatCriteria.Add(Restrictions.Eq("Weapon", weapon));

            // Mirrors CreateVehicleStat: any existing stat for this build and weapon is deleted,
            // so a create replaces it.
            WeaponStat existingStat = locator.FindFirst<WeaponStat>(gameAssetStatCriteria);
            if (existingStat != null)
            {
                locator.Delete(existingStat);
            }

            // As with vehicles, shaders and textures are stored before the shader stats that refer
            // to them are linked.
            CreateShadersAndTextures(locator, weaponStatBundle);
            WeaponStat newWeaponStat = Mapper.Map<WeaponStatBundleDto, WeaponStat>(weaponStatBundle);
            newWeaponStat.Build = GetAssetByIdentifier<Build>(locator, buildIdentifier, true);
            newWeaponStat.Weapon = GetAssetByIdentifier<Weapon>(locator, weaponHash, true);

            //link up platform stats
            newWeaponStat.WeaponPlatformStats = new List<WeaponPlatformStat>();
            // Each weapon platform bundle is mapped, pointed back at the new weapon stat, and
            // given a stored Platform reference.
            foreach (WeaponPlatformStatBundleDto platformStatBundle in weaponStatBundle.WeaponPlatformStats)
            {
                WeaponPlatformStat platformStat = Mapper.Map<WeaponPlatformStatBundleDto, WeaponPlatformStat>(platformStatBundle);
                platformStat.WeaponStat = newWeaponStat;
                platformStat.Platform = GetEnumReferenceByValue<LORVIVIO.Platform.Platform>(locator, platformStatBundle.Platform.Value);
                newWeaponStat.WeaponPlatformStats.Add(platformStat);
            }

            //link up shader stat entities
            LinkShaderStatsToGameAssetStat(locator, newWeaponStat, weaponStatBundle);

            locator.Save(newWeaponStat);
        }

        /// <summary>
        /// Helper method that saves any new shaders and textures.
        /// </summary>
        private void CreateShadersAndTextures(IRepositoryLocator locator, GameAssetStatBundleDtoBase bundle)
        {
            foreach (ShaderBundleDto shaderBundleDto in bundle.Shaders)
            {
                // Shaders are keyed by their hash as a decimal string. Passing false lets the
                // lookup return null for an unknown hash, which is handled next.
                Shader shader = GetAssetByIdentifier<Shader>(locator, shaderBundleDto.Hash.ToString(), false);
                if (shader != null)
                {
                    // A known shader keeps its identity and stored fields; only its Name is
                    // refreshed from the bundle.
                    shader.Name = shaderBundleDto.Name;
                }
                else
                {
                    shader = Mapper.Map<ShaderBundleDto, Shader>(shaderBundleDto);
                    // Id is reset to zero so SaveOrUpdate inserts a new row instead of treating
                    // any Id carried in the bundle as an existing one.
                    shader.Id = 0;
                }
                locator.SaveOrUpdate(shader);
            }

            foreach (TextureBundleDto textureBundleDto in bundle.Textures)
            {
                // Textures follow the shader pattern, but a known texture has four fields
                // refreshed: Name, Filename, AlphaFilename and TextureType.
                Texture texture = GetAssetByIdentifier<Texture>(locator, textureBundleDto.Hash.ToString(), false);
                if (texture != null)
                {
                    texture.Name = textureBundleDto.Name;
                    texture.Filename = textureBundleDto.Filename;
                    texture.AlphaFilename = textureBundleDto.AlphaFilename;
                    texture.TextureType = textureBundleDto.TextureType;
                }
                else
                {
                    texture = Mapper.Map<TextureBundleDto, Texture>(textureBundleDto);
                    // Reset to zero for the same reason as the shader Id.
                    texture.Id = 0;
                }
                locator.SaveOrUpdate(texture);
            }
        }

        /// <summary>
        /// Helper method to link up the new shader and texture statistics to the asset statistic.
        /// </summary>
        private void LinkShaderStatsToGameAssetStat(IRepositoryLocator locator, GameAssetStatBase stat, GameAssetStatBundleDtoBase bundle)
        {
            // Any existing shader stats on the entity are replaced by a fresh list built only from
            // the bundle.
            stat.ShaderStats = new List<ShaderStat>();
            foreach (ShaderStatBundleDto shaderStatBundleDto in bundle.ShaderStats)
            {
                ShaderStat shaderStat = new ShaderStat();
                shaderStat.GameAssetStatBase = stat;
                // Passing true here expects the shader to exist already, which holds when
                // CreateShadersAndTextures has run on the same bundle.
                shaderStat.Shader = GetAssetByIdentifier<Shader>(locator, shaderStatBundleDto.ShaderHash.ToString(), true);
                shaderStat.TextureStats = new List<TextureStat>();
                // Each texture hash becomes its own TextureStat with no de-duplication. A shader
                // stat listing textures [A, B, A] yields three TextureStats, all pointing back to
                // the same ShaderStat.
                foreach (long textureHash in shaderStatBundleDto.Textures)
                {
                    TextureStat textureStat = new TextureStat();
                    textureStat.ShaderStat = shaderStat;
                    textureStat.Texture = GetAssetByIdentifier<Texture>(locator, textureHash.ToString(), true);
                    shaderStat.TextureStats.Add(textureStat);
                }
                stat.ShaderStats.Add(shaderStat);
            }
        }
        #endregion // Controller Methods

        #region Archetype Data
        /// <summary>
        /// Database entity types that make up an archetype stat.
        /// </summary>
        private static readonly Type[] c_archetypeDbTypes = new Type[]
            {
                typeof(GameAssetStatBase),
                typeof(ArchetypeStat),
                typeof(SimpleMapArchetypeStat),
                typeof(DrawableArchetypeStat),
                typeof(FragmentArchetypeStat),
                typeof(InteriorArchetypeStat),
                typeof(StatedAnimArchetypeStat)
            };

        /// <summary>
        /// Lightweight view of an archetype.
        /// </summary>
        private class ArchetypeView
        {
            /// <summary>
            /// Carries three plain values instead of a full archetype entity.
            /// </summary>
            public String Name { get; set; }
            /// <summary>
            /// A single-character code, kept as it is stored.
            /// </summary>
            public char Type { get; set; }
            /// <summary>
            /// Identifier of a stat row, held as a long.
            /// </summary>
            public long ReferencedStatId { get; set; }
        }

        /// <summary>
        /// Lightweight view of an entity.
        /// </summary>
        private class EntityView
        {
            public String Name { get; set; }
            /// <summary>
            /// The link to the archetype is a name string, so matching against an ArchetypeView
            /// goes through its Name, not an object reference.
            /// </summary>
            public String ArchetypeName { get; set; }
            public long ReferencedStatId { get; set; }
        }
        #endregion // Archetype Data

    }

} // LORVIVIO.Statistics.Server.Services namespace
