/*
 * Reads statistics for the local build's assets and sends them to the statistics server against
 * one build identifier, with one sync method per kind of asset or map data. Each method opens a
 * client on m_server and walks the shared asset collections. It loads or requests each asset's
 * stats, maps them with the static AutoMapper maps that AutoMapperConfiguration.Initialise sets
 * up, and posts them keyed by the string form of the asset's hash. Initialise must have run before
 * any method here. A failure is logged and ends only that method, so a caller can run the syncs
 * one after another.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AutoMapper;
using LORVIVIO.Model.Common;
using LORVIVIO.Model.Common.Animation;
using LORVIVIO.Model.Common.Map;
using LORVIVIO.Statistics.Client.ServiceClients;
using LORVIVIO.Statistics.Common.Dto.GameAssets;
using LORVIVIO.Statistics.Common.Dto.GameAssets.Bundles;
using LORVIVIO.Statistics.Common.Dto.GameAssetStats.Bundles;

namespace LORVIVIO.Statistics.Client.Common
{
    /// <summary>
    /// The per-build statistics syncs: each loads the assets' statistics from the local build and
    /// stores them against the given build on the statistics server.
    /// </summary>
    public partial class AssetSyncService
    {
        #region Asset Stat Syncing
        public void SyncClipDictionaryStats(BuildDto build)
        {
            // Opens a profile scope that ProfileEnd closes below; ProfileEnd sits after the
            // try/catch so the scope is closed whether the upload succeeds or throws.
            Log.Profile("Syncing Clip Dictionary Stats for Build '{0}'", build.Identifier);
            try
            {
                // The using block disposes the client before any exception reaches the catch
                // below.
                using (BuildClient client = new BuildClient(this.m_server))
                {
                    // All clip dictionaries go in one call rather than one call per asset, and no
                    // stats are loaded here first.
                    client.CreateClipDictionaryStats(build.Identifier, ClipDictionaries);
                }
            }
            catch (Exception ex)
            {
                // Catching every exception means a failed upload is only logged and the caller's
                // next sync still runs.
                Log.ToolException(ex, "Unhandled exception while syncing clip dictionary stats.");
            }
            Log.ProfileEnd();
        }

        /// <summary>
        /// The server keeps cutscene stats on the cutscene assets rather than per build, so this
        /// loads all of their stats and updates the cutscenes.
        /// </summary>
        public void SyncCutsceneStats(BuildDto build)
        {
            Log.Profile("Syncing Cutscene Stats for Build '{0}'", build.Identifier);
            try
            {
                // Stats are loaded on every cutscene before the single update below, which sends
                // the cutscenes themselves; the build identifier is used only in the log message.
                foreach (ICutscene cutscene in Cutscenes)
                {
                    (cutscene as IStreamableObject).LoadAllStats();
                }

                using (GameAssetClient client = new GameAssetClient(m_server))
                {
                    client.UpdateCutscenes(Cutscenes);
                }
            }
            catch (Exception ex)
            {
                Log.ToolException(ex, "Unhandled exception while syncing cutscene stats.");
            }
            Log.ProfileEnd();
        }

        public void SyncCharacterStats(BuildDto build)
        {
            Log.Profile("Syncing Character Stats for Build '{0}'", build.Identifier);
            try
            {
                using (BuildClient client = new BuildClient(this.m_server))
                {
                    // One request per character; if a load or request throws, the loop stops there
                    // and the characters after it are not sent for this build.
                    foreach (ICharacter character in Characters)
                    {
                        // Loads the stats before mapping so they are in place when the character
                        // is mapped to CharacterStatBundleDto.
                        character.LoadAllStats();
                        // Keyed by the build identifier and the character's hash as a string.
                        client.CreateCharacterStat(build.Identifier, character.Hash.ToString(),
                            Mapper.Map<ICharacter, CharacterStatBundleDto>(character));
                    }
                }
            }
            catch (Exception ex)
            {
                Log.ToolException(ex, "Unhandled exception while syncing character stats.");
            }
            Log.ProfileEnd();
        }

        public void SyncVehicleStats(BuildDto build)
        {
            Log.Profile("Syncing Vehicle Stats for Build '{0}'", build.Identifier);
            try
            {
                using (BuildClient client = new BuildClient(this.m_server))
                {
                    foreach (IVehicle vehicle in Vehicles)
                    {
                        // Same pattern as the character sync: load, map to VehicleStatBundleDto,
                        // post keyed by the vehicle's hash, stop at the first failure.
                        vehicle.LoadAllStats();
                        client.CreateVehicleStat(build.Identifier, vehicle.Hash.ToString(),
                            Mapper.Map<IVehicle, VehicleStatBundleDto>(vehicle));
                    }
                }
            }
            catch (Exception ex)
            {
                Log.ToolException(ex, "Unhandled exception while syncing vehicle stats.");
            }
            Log.ProfileEnd();
        }

        public void SyncWeaponStats(BuildDto build)
        {
            Log.Profile("Syncing Weapon Stats for Build '{0}'", build.Identifier);
            try
            {
                using (BuildClient client = new BuildClient(this.m_server))
                {
                    foreach (IWeapon weapon in Weapons)
                    {
                        // Same pattern again for weapons, mapped to WeaponStatBundleDto.
                        weapon.LoadAllStats();
                        client.CreateWeaponStat(build.Identifier, weapon.Hash.ToString(),
                            Mapper.Map<IWeapon, WeaponStatBundleDto>(weapon));
                    }
                }
            }
            catch (Exception ex)
            {
                Log.ToolException(ex, "Unhandled exception while syncing weapon stats.");
            }
            Log.ProfileEnd();
        }

        public void SyncLevelStats(BuildDto build)
        {
            Log.Profile("Syncing Level Stats for Build '{0}'", build.Identifier);
            try
            {
                using (BuildClient client = new BuildClient(this.m_server))
                {
                    // Levels named "None" are skipped, and every map sync below filters each
                    // hierarchy's owning level the same way.
                    foreach (ILevel level in Levels.Where(item => item.Name != "None"))
                    {
                        level.LoadAllStats();
                        client.CreateLevelStat(build.Identifier, level.Hash.ToString(),
                            Mapper.Map<ILevel, LevelStatBundleDto>(level));
                    }
                }
            }
            catch (Exception ex)
            {
                Log.ToolException(ex, "Unhandled exception while syncing level stats.");
            }
            Log.ProfileEnd();
        }
        #endregion // Asset Stat Syncing

        #region Map Stat Syncing
        public void SyncMapHierarchy(BuildDto build)
        {
            Log.Profile("Syncing Map Hierarchies for Build '{0}'", build.Identifier);
            try
            {
                using (BuildClient client = new BuildClient(this.m_server))
                {
                    // One bundle per level hierarchy, posted once all of its top-level nodes have
                    // been mapped.
                    foreach (IMapHierarchy hierarchy in
                        MapHierarchies.Values.Where(item => item.OwningLevel.Name != "None"))
                    {
                        Log.Message("Processing level {0}", hierarchy.OwningLevel.Name);
                        // A fresh bundle per hierarchy, so nodes of one level never end up in
                        // another level's upload.
                        MapHierarchyBundleDto bundle = new MapHierarchyBundleDto();
                        foreach (IMapNode node in hierarchy.ChildNodes)
                        {
                            BasicMapNodeStatBaseDto nodeDto = Mapper.Map<IMapNode, BasicMapNodeStatBaseDto>(node);
                            bundle.ChildNodes.Add(nodeDto);
                            // For an area, AddMapAreaChildren is also called with both the model
                            // area and its DTO, which is already in the bundle, so anything it
                            // adds to that DTO is part of the upload.
                            if (node is IMapArea)
                                AddMapAreaChildren(node as IMapArea, nodeDto as BasicMapAreaStatDto);
                        }
                        // Posted under the owning level's hash, not the hierarchy's own.
                        client.CreateMapHierarchy(build.Identifier, hierarchy.OwningLevel.Hash.ToString(), bundle);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.ToolException(ex, "Unhandled exception while syncing map hierarchies.");
            }
            Log.ProfileEnd();
        }

        public void SyncArchetypeStats(BuildDto build)
        {
            Log.Profile("Syncing Archetype Stats for Build '{0}'", build.Identifier);
            try
            {
                using (BuildClient client = new BuildClient(this.m_server))
                {
                    foreach (IMapHierarchy hierarchy in
                        MapHierarchies.Values.Where(item => item.OwningLevel.Name != "None"))
                    {
                        Log.Message("Processing level {0}", hierarchy.OwningLevel.Name);
                        // Archetypes are sent one request per section; for example, a level with
                        // 40 sections, 3 of them without archetypes, makes 37 requests.
                        foreach (IMapSection mapSection in hierarchy.AllSections)
                        {
                            // Statistics are requested before the archetypes are read, so the
                            // mapped bundles are built after the request.
                            mapSection.RequestAllStatistics(false);
                            ArchetypeStatBundles dto = new ArchetypeStatBundles();
                            foreach (IMapArchetype archetype in mapSection.Archetypes)
                            {
                                dto.Items.Add(Mapper.Map<IMapArchetype, ArchetypeStatBundle>(archetype));
                            }

                            // Sections without archetypes are not uploaded.
                            if (dto.Items.Any())
                            {
                                // Routed by build identifier, level hash and section hash.
                                client.CreateArchetypeStats(build.Identifier,
                                    hierarchy.OwningLevel.Hash.ToString(), mapSection.Hash.ToString(), dto);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.ToolException(ex, "Unhandled exception while syncing archetype stats.");
            }
            Log.ProfileEnd();
        }

        public void UpdateMapAreaStats(BuildDto build)
        {
            Log.Profile("Updating Map Area Stats for Build '{0}'", build.Identifier);
            try
            {
                using (BuildClient client = new BuildClient(this.m_server))
                {
                    // Unlike the other map syncs, this one loads no stats and logs no per-level
                    // message; each area is mapped with whatever it already holds.
                    foreach (IMapHierarchy hierarchy in
                        MapHierarchies.Values.Where(item => item.OwningLevel.Name != "None"))
                    {
                        foreach (IMapArea area in hierarchy.AllAreas)
                        {
                            client.UpdateMapAreaStat(build.Identifier, hierarchy.OwningLevel.Hash.ToString(),
                                area.Hash.ToString(), Mapper.Map<IMapArea, MapAreaStatBundleDto>(area));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.ToolException(ex, "Unhandled exception while updating map area stats.");
            }
            Log.ProfileEnd();
        }

        public void UpdateMapSectionStats(BuildDto build)
        {
            Log.Profile("Updating Map Section Stats for Build '{0}'", build.Identifier);
            try
            {
                using (BuildClient client = new BuildClient(this.m_server))
                {
                    foreach (IMapHierarchy hierarchy in
                        MapHierarchies.Values.Where(item => item.OwningLevel.Name != "None"))
                    {
                        Log.Message("Processing level {0}", hierarchy.OwningLevel.Name);
                        // Runs once per hierarchy, before any of its sections request statistics
                        // or are mapped.
                        PreloadPropAndInteriorArchetypes(hierarchy);
                        foreach (IMapSection mapSection in hierarchy.AllSections)
                        {
                            // Each section requests its statistics just before it is mapped and
                            // sent.
                            mapSection.RequestAllStatistics(false);
                            client.UpdateMapSectionStat(build.Identifier, hierarchy.OwningLevel.Hash.ToString(),
                                mapSection.Hash.ToString(), Mapper.Map<IMapSection, MapSectionStatBundleDto>(mapSection));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.ToolException(ex, "Unhandled exception while updating map section stats.");
            }
            Log.ProfileEnd();
        }
        #endregion // Map Stat Syncing
    } // AssetSyncService
} // LORVIVIO.Statistics.Client.Common namespace
