/*
 * Pushes game asset data to the statistics server, one kind of asset per public Sync method. Each
 * method reads its data either from model state held elsewhere in the class (MapHierarchies,
 * Levels, Cutscenes, ClipDictionaries, Missions) or from a config or CSV file whose path
 * Branch.Environment.Subst or Branch.Assets resolves. It turns the data into DTOs with AutoMapper
 * or plain collections and sends them through a service client built on m_server, which a using
 * block disposes once the batch is done. Each method brackets its work with Log.Profile and
 * Log.ProfileEnd. Most of them catch exceptions and report them through Log.ToolException rather
 * than throwing to the caller.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using AutoMapper;
using LORVIVIO.Configuration;
using ILevel = LORVIVIO.Model.Common.ILevel;
using ILevelCollection = LORVIVIO.Model.Common.ILevelCollection;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Logging.Universal;
using LORVIVIO.Base.Security.Cryptography;
using LORVIVIO.ManagedRage;
using LORVIVIO.Model.Animation;
using LORVIVIO.Model.Character;
using LORVIVIO.Model.Common;
using LORVIVIO.Model.Common.Animation;
using LORVIVIO.Model.Common.Map;
using LORVIVIO.Model.Common.Mission;
using LORVIVIO.Model.Map3;
using LORVIVIO.Model.Statistics.Captures;
using LORVIVIO.Model.Weapon;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.Statistics.Client.ServiceClients;
using LORVIVIO.Statistics.Common;
using LORVIVIO.Statistics.Common.Config;
using LORVIVIO.Statistics.Common.Dto.GameAssets;
using LORVIVIO.Statistics.Common.Model.GameAssets;
using CPedFactory = LORVIVIO.Model.Character.CharacterFactory;
using FriendlyGameAsset = LORVIVIO.Statistics.Common.Model.GameAssets.FriendlyGameAsset;

namespace LORVIVIO.Statistics.Client.Common
{
    /// <summary>
    /// Service that handles a request to sync game asset statistics.
    /// </summary>
    public partial class AssetSyncService
    {
        #region Controller Methods

        /// <summary>
        /// 
        /// </summary>
        public void SyncArchetypes()
        {
            // Everything runs inside one try, so an exception in any section stops the rest of the
            // levels too. ProfileEnd sits after the catch and still runs in that case.
            Log.Profile("Syncing Archetypes");
            try
            {
                // A single client is shared by all levels and sections and is disposed when the
                // whole pass ends.
                using (ArchetypeClient client = new ArchetypeClient(m_server))
                {
                    // Hierarchies whose owning level is named "None" are skipped. SyncMapAreas and
                    // SyncMapSections do not apply this filter.
                    IEnumerable<IMapHierarchy> hierarchies =
                        MapHierarchies.Values.Where(item => (item.OwningLevel as IAsset).Name != "None");
                    foreach (IMapHierarchy hierarchy in hierarchies)
                    {
                        Log.Message("Processing level {0}", (hierarchy.OwningLevel as IAsset).Name);
                        // Prop and interior archetypes for the level are preloaded before its
                        // sections are walked, so the archetype queries below run after that
                        // preload.
                        PreloadPropAndInteriorArchetypes(hierarchy);

                        foreach (IMapSection section in hierarchy.AllSections)
                        {
                            // Statistics are requested for the section before any archetype is
                            // mapped, so each DTO is built after the request.
                            Log.Debug("Updating archetypes for section {0}.", (section as IAsset).Name);
                            (section as IStreamableObject).RequestAllStatistics();

                            // OfType is deferred, so section.Archetypes is enumerated once by Any
                            // and again by the loop. An archetype that implements more than one of
                            // the four interfaces is sent in each matching batch.
                            IEnumerable<IDrawableArchetype> drawables = section.Archetypes.OfType<IDrawableArchetype>();
                            // Empty categories are never sent, so a section with no drawables
                            // makes no PutDrawables call.
                            if (drawables.Any())
                            {
                                ArchetypeDtos drawableDtos = new ArchetypeDtos();
                                foreach (IDrawableArchetype drawable in drawables)
                                {
                                    drawableDtos.Items.Add(Mapper.Map<IDrawableArchetype, DrawableArchetypeDto>(drawable));
                                }

                                client.PutDrawables(drawableDtos);
                            }

                            IEnumerable<IFragmentArchetype> fragments = section.Archetypes.OfType<IFragmentArchetype>();
                            if (fragments.Any())
                            {
                                ArchetypeDtos fragmentDtos = new ArchetypeDtos();
                                foreach (IFragmentArchetype fragment in fragments)
                                {
                                    fragmentDtos.Items.Add(
                                        Mapper.Map<IFragmentArchetype, FragmentArchetypeDto>(fragment));
                                }

                                // Fragments go in their own batch and request, even though the
                                // container type is the same ArchetypeDtos used for drawables.
                                client.PutFragments(fragmentDtos);
                            }

                            IEnumerable<IInteriorArchetype> interiors = section.Archetypes.OfType<IInteriorArchetype>();
                            if (interiors.Any())
                            {
                                ArchetypeDtos interiorDtos = new ArchetypeDtos();
                                foreach (IInteriorArchetype interior in interiors)
                                {
                                    interiorDtos.Items.Add(
                                        Mapper.Map<IInteriorArchetype, InteriorArchetypeDto>(interior));
                                }

                                client.PutInteriors(interiorDtos);
                            }

                            IEnumerable<IStatedAnimArchetype> statedAnims =
                                section.Archetypes.OfType<IStatedAnimArchetype>();
                            if (statedAnims.Any())
                            {
                                ArchetypeDtos statedAnimDtos = new ArchetypeDtos();
                                foreach (IStatedAnimArchetype statedAnim in statedAnims)
                                {
                                    statedAnimDtos.Items.Add(
                                        Mapper.Map<IStatedAnimArchetype, StatedAnimArchetypeDto>(statedAnim));
                                }

                                // At most four Put calls are made per section, one per archetype
                                // category that has members.
                                client.PutStatedAnims(statedAnimDtos);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.ToolException(e, "Unhandled exception while syncing archetypes.");
            }
            Log.ProfileEnd();
        }

        /// <summary>
        /// 
        /// </summary>
        public void SyncCaptureRelatedStrings()
        {
            Log.Profile("Syncing Capture Related Strings");
            // The strings file is loaded before the try, so a missing or malformed file throws
            // straight out of this method instead of being logged as an unhandled exception.
            String gameStringsFilename = Branch.Environment.Subst(c_gameStringsRelativePath);
            XDocument gameStringsDoc = XDocument.Load(gameStringsFilename);
            
            try
            {
                using (CaptureClient client = new CaptureClient(m_server))
                {
                    Log.Message("Syncing Capture Zones");
                    // The debug location list is optional. When the file is absent, zones come
                    // only from the game strings file and the cutscenes.
                    String debugLocationListFilename = Branch.Environment.Subst(c_debugLocationListPath);
                    if (File.Exists(debugLocationListFilename))
                    {
                        XDocument debugLocationListDoc = XDocument.Load(debugLocationListFilename);
                        // The XPath starts with //, so name elements under Item are matched at any
                        // depth. Each element's text becomes one zone.
                        foreach (XElement item in debugLocationListDoc.XPathSelectElements("//Item/name"))
                        {
                            client.CreateZone(item.Value);
                        }
                    }

                    // A name that appears in more than one source is sent to CreateZone once per
                    // appearance. The client call receives the duplicates as they are.
                    foreach (XElement valueNode in gameStringsDoc.XPathSelectElements("//zones/zone"))
                    {
                        client.CreateZone(valueNode.Value);
                    }

                    // Program synced cutscene zones (for having unique zone sets), named 'zone_<cutscene zone name>'
                    foreach (ICutscene cutscene in Cutscenes)
                    {
                        // For example, a cutscene named intro_a produces the zone name
                        // zone_intro_a.
                        client.CreateZone(String.Format("zone_{0}", cutscene.Name));
                    }
                    
                    Log.Message("Syncing Capture Cpu Sets");
                    // The remaining sections follow the same pattern: each XPath selects elements
                    // anywhere in the strings document, and each element's text is sent through
                    // the matching Create call.
                    foreach (XElement valueNode in gameStringsDoc.XPathSelectElements("//cpu_sets/cpu_set"))
                    {
                        client.CreateCpuSet(valueNode.Value);
                    }

                    Log.Message("Syncing Capture Cpu Metrics");
                    foreach (XElement valueNode in gameStringsDoc.XPathSelectElements("//cpu_metrics/cpu_metric"))
                    {
                        client.CreateCpuMetric(valueNode.Value);
                    }
                    
                    Log.Message("Syncing Capture Thread Names");
                    foreach (XElement valueNode in gameStringsDoc.XPathSelectElements("//thread_names/thread_name"))
                    {
                        client.CreateThreadName(valueNode.Value);
                    }
                    
                    Log.Message("Syncing Capture Memory Buckets");
                    foreach (XElement valueNode in gameStringsDoc.XPathSelectElements("//memory_buckets/memory_bucket"))
                    {
                        client.CreateMemoryBucket(valueNode.Value);
                    }
                    
                    Log.Message("Syncing Capture Streaming Memory Modules");
                    foreach (XElement valueNode in gameStringsDoc.XPathSelectElements(
                        "//streaming_memory_modules/streaming_memory_module"))
                    {
                        client.CreateStreamingMemoryModule(valueNode.Value);
                    }
                    
                    Log.Message("Syncing Capture Streaming Memory Categories");
                    foreach (XElement valueNode in gameStringsDoc.XPathSelectElements(
                        "//streaming_memory_categories/streaming_memory_category"))
                    {
                        client.CreateStreamingMemoryCategory(valueNode.Value);
                    }
                }
            }
            catch (Exception e)
            {
                Log.ToolException(e, "Unhandled exception while syncing capture names.");
            }
            Log.ProfileEnd();
        }
        
        /// <summary>
        /// 
        /// </summary>
        public void SyncCashPacks()
        {
            // The path is resolved before the try. Loading happens inside it, so a missing or
            // invalid cash pack file is logged, not thrown.
            String filename = Branch.Environment.Subst(@"$(toolsconfig)\config\statistics\cash_packs.xml");
            Log.Profile("Syncing Cash Packs");
            
            try
            {
                // The file is read in full before the client is created, so a load failure means
                // no connection is opened.
                IList<CashPack> gameAssets = LoadCashPacksFromFile(filename);
                using (GameAssetClient client = new GameAssetClient(m_server))
                {
                    client.UpdateCashPacks(gameAssets);
                }
            }
            catch (Exception e)
            {
                Log.ToolException(e, "Unhandled exception while syncing cash packs.");
            }
            Log.ProfileEnd();
        }
        
        /// <summary>
        /// 
        /// </summary>
        public void SyncCharacters()
        {
            Log.Profile("Syncing Characters");

            // Main project characters
            ICharacterCollection collection = 
                CPedFactory.CreateCollection(DataSource.SceneXml, this.Branch);
            // The private overload catches its own exceptions, so a failure in one collection does
            // not stop the DLC collections that follow.
            SyncCharacters(collection);

            // Sync the DLC characters too
            foreach (IProject dlcProject in this.Branch.Project.Config.DLCProjects.Values)
            {
                IBranch dlcBranch = dlcProject.DefaultBranch;

                // The collection variable is reused, and a fresh collection is built for every DLC
                // branch from the same SceneXml data source.
                collection = CPedFactory.CreateCollection(DataSource.SceneXml, dlcBranch);
                SyncCharacters(collection);
            }

            Log.ProfileEnd();
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="collection"></param>
        private void SyncCharacters(ICharacterCollection collection)
        {
            try
            {
                // A new client is opened for each collection. An exception stops the rest of that
                // collection only.
                using (CharacterClient client = new CharacterClient(m_server))
                {
                    foreach (LORVIVIO.Model.Common.ICharacter character in collection.AllCharacters)
                    {
                        Log.Debug("Updating {0}", character.Name);
                        CharacterDto characterDto = Mapper.Map<LORVIVIO.Model.Common.ICharacter, CharacterDto>(character);
                        // Each character is sent by itself, keyed by the Identifier the mapper
                        // produced, so a collection of N characters makes N PutAsset calls.
                        client.PutAsset(characterDto.Identifier, characterDto);
                    }
                }
            }
            catch (Exception e)
            {
                Log.ToolException(e, "Unhandled exception while syncing characters.");
            }
        }

        /// <summary>
        /// 
        /// </summary>
        public void SyncClipDictionaries()
        {
            Log.Profile("Syncing Clip Dictionaries");
            
            try
            {
                using (GameAssetClient client = new GameAssetClient(m_server))
                {
                    // The ClipDictionaries collection is passed through as it is, in a single
                    // update call.
                    client.UpdateClipDictionaries(ClipDictionaries);
                }
            }
            catch (Exception e)
            {
                Log.ToolException(e, "Unhandled exception while syncing clip dictionaries.");
            }
            Log.ProfileEnd();
        }

        /// <summary>
        /// 
        /// </summary>
        public void SyncCutscenes()
        {
            Log.Profile("Syncing Cutscenes");
            try
            {
                // Only the Duration stat is loaded for each cutscene before upload, so
                // UpdateCutscenes sends the cutscenes once that load has been requested. If
                // loading fails for one cutscene, the whole upload is skipped.
                foreach (ICutscene cutscene in Cutscenes)
                {
                    (cutscene as IStreamableObject).LoadStats(new StreamableStat[] 
                    {
                        StreamableCutsceneStat.Duration,
                    });
                }

                using (GameAssetClient client = new GameAssetClient(m_server))
                {
                    client.UpdateCutscenes(Cutscenes);
                }

            }
            catch (Exception e)
            {
                Log.ToolException(e, "Unhandled exception while syncing cutscenes.");
            }
            Log.ProfileEnd();
        }
        
        /// <summary>
        /// 
        /// </summary>
        public void SyncDrawLists()
        {
            String filename = Branch.Environment.Subst(@"$(toolsconfig)\config\statistics\drawlists.xml");
            Log.Profile("Syncing Drawlists");
            
            try
            {
                // The @name attribute is passed as both arguments of LoadAssetsFromFile, and only
                // the dictionary values are used below; the uint keys are discarded.
                IDictionary<uint, string> drawLists = 
                    this.LoadAssetsFromFile(filename, @"/drawlists/drawlists", "@name", "@name");
                using (GameAssetClient client = new GameAssetClient(m_server))
                {
                    // Each drawlist name becomes one GameAsset, and all of them are sent in one
                    // call.
                    client.UpdateDrawLists(
                        drawLists
                        .Select(item => new GameAsset(item.Value))
                        .ToList());
                }
            }
            catch (Exception e)
            {
                Log.ToolException(e, "Unhandled exception while syncing drawlists.");
            }
            Log.ProfileEnd();
        }

        /// <summary>
        /// 
        /// </summary>
        public void SyncEntities()
        {
            Log.Profile("Syncing Entities");
            try
            {
                using (EntityClient client = new EntityClient(m_server))
                {
                    // This uses the same "None" level filter and the same per-level preload as
                    // SyncArchetypes, followed by a statistics request for each section.
                    IEnumerable<IMapHierarchy> hierarchies =
                        MapHierarchies.Values.Where(item => (item.OwningLevel as IAsset).Name != "None");
                    foreach (IMapHierarchy hierarchy in hierarchies)
                    {
                        Log.Message("Processing level {0}", (hierarchy.OwningLevel as IAsset).Name);
                        PreloadPropAndInteriorArchetypes(hierarchy);

                        foreach (IMapSection section in hierarchy.AllSections)
                        {
                            Log.Debug("Updating entities for section {0}.", (section as IAsset).Name);
                            (section as IStreamableObject).RequestAllStatistics();

                            EntityDtos entityDtos;
                            // One DTO batch is collected per section. It holds the section's own
                            // entities, the entities of its interiors and the entities of those
                            // interiors' rooms.
                            entityDtos = new EntityDtos();
                            if (section.ChildEntities.Any())
                            {
                                entityDtos.Items.AddRange(Mapper.Map<IEnumerable<IEntity>, IEnumerable<EntityDto>>(section.ChildEntities));
                            }

                            // The filter uses the concrete InteriorArchetype class, so only
                            // archetypes of that class or a subclass add interior and room
                            // entities here.
                            IEnumerable<IInteriorArchetype> interiors = section.Archetypes.OfType<InteriorArchetype>();
                            if (interiors.Any())
                            {
                                foreach (IInteriorArchetype interior in interiors)
                                {
                                    // Entities placed directly in the interior are added before
                                    // the entities of its rooms.
                                    if (interior.ChildEntities.Any())
                                    {
                                        entityDtos.Items.AddRange(
                                            Mapper.Map<IEnumerable<IEntity>, IEnumerable<EntityDto>>(interior.ChildEntities));
                                    }

                                    // Rooms are part of an interior so render all entities together at the same level
                                    foreach (IRoom room in interior.Rooms.Where(item => item.ChildEntities.Any()))
                                    {
                                        entityDtos.Items.AddRange(
                                            Mapper.Map<IEnumerable<IEntity>, IEnumerable<EntityDto>>(room.ChildEntities));
                                    }
                                }
                            }

                            // Sections that end with no entities from any of the three sources
                            // make no PutAssets call.
                            if (entityDtos.Items.Any())
                            {
                                client.PutAssets(entityDtos);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.ToolException(e, "Unhandled exception while syncing entities.");
            }
            Log.ProfileEnd();
        }
        
        /// <summary>
        /// 
        /// </summary>
        public void SyncLevels()
        {
            Log.Profile("Syncing Levels");
            String filename = Branch.Environment.Subst(c_levelsRelativePath);
            // When the levels file is missing, no level is synced and nothing is logged apart from
            // the profile markers.
            if (File.Exists(filename))
            {
                // The file is loaded outside the try, so malformed XML propagates to the caller.
                XDocument doc = XDocument.Load(filename);

                try
                {
                    using (LevelClient client = new LevelClient(m_server))
                    {
                        // As in the map syncs, levels named "None" are left out.
                        IEnumerable<ILevel> levels = Levels.Where(item => (item as IAsset).Name != "None");
                        foreach (ILevel level in levels)
                        {
                            Log.Debug("Updating {0}", (level as IAsset).Name);
                            LevelDto levelDto = Mapper.Map<ILevel, LevelDto>(level);
                            // LevelIdx is the 1-based position of the matching /levels/level
                            // element. Elements without friendlyName still count. For example, if
                            // the third element's friendlyName equals the level's name, the
                            // counter has been raised twice and LevelIdx is 3.
                            uint levelIdx = 1;
                            // The document is scanned again for every level, so the work grows as
                            // levels times level elements.
                            foreach (XElement levelNode in doc.XPathSelectElements("/levels/level"))
                            {
                                XAttribute friendlyNameAttr = levelNode.Attribute("friendlyName");
                                // The match compares friendlyName with the asset name exactly. If
                                // no element matches, LevelIdx is never assigned here and keeps
                                // whatever value the mapper gave it.
                                if ((friendlyNameAttr != null) && (friendlyNameAttr.Value == (level as IAsset).Name))
                                {
                                    levelDto.LevelIdx = levelIdx;
                                    break;
                                }
                                else
                                {
                                    levelIdx++;
                                }
                            }

                            client.PutAsset(levelDto.Identifier, levelDto);
                        }
                    }
                }
                catch (Exception e)
                {
                    Log.ToolException(e, "Unhandled exception while syncing levels.");
                }
            }
            Log.ProfileEnd();
        }

        /// <summary>
        /// 
        /// </summary>
        public void SyncMapAreas()
        {
            Log.Profile("Syncing Map Areas");
            // All hierarchies are processed here, including a level named "None".
            foreach (IMapHierarchy hierarchy in MapHierarchies.Values)
            {
                Log.Message("Processing level {0}", (hierarchy.OwningLevel as IAsset).Name);

                // The try sits inside the loop and a new client is made for each hierarchy, so one
                // hierarchy's failure is logged and the next hierarchy is still processed.
                try
                {
                    using (MapAreaClient client = new MapAreaClient(m_server))
                    {
                        // Put all areas up for updating
                        foreach (IMapArea area in hierarchy.AllAreas)
                        {
                            Log.Debug("Updating area {0}", (area as IAsset).Name);
                            MapAreaDto areaDto = Mapper.Map<IMapArea, MapAreaDto>(area);
                            // Each area is sent by itself, keyed by its mapped Identifier.
                            client.PutAsset(areaDto.Identifier, areaDto);
                        }
                    }
                }
                catch (Exception e)
                {
                    Log.ToolException(e, "Unhandled exception while syncing map areas.");
                }
            }

            Log.ProfileEnd();
        }
        
        /// <summary>
        /// 
        /// </summary>
        public void SyncMapSections()
        {
            Log.Profile("Syncing Map Sections");
            // The structure matches SyncMapAreas: a per-hierarchy try and client, and one PutAsset
            // for each section in AllSections.
            foreach (IMapHierarchy hierarchy in MapHierarchies.Values)
            {
                Log.Message("Processing level {0}", (hierarchy.OwningLevel as IAsset).Name);

                try
                {
                    using (MapSectionClient client = new MapSectionClient(m_server))
                    {
                        // Put all sections up for updating
                        foreach (IMapSection section in hierarchy.AllSections)
                        {
                            Log.Debug("Updating section {0}", (section as IAsset).Name);
                            MapSectionDto sectionDto = Mapper.Map<IMapSection, MapSectionDto>(section);
                            client.PutAsset(sectionDto.Identifier, sectionDto);
                        }
                    }
                }
                catch (Exception e)
                {
                    Log.ToolException(e, "Unhandled exception while syncing map sections.");
                }
            }
            Log.ProfileEnd();
        }
        
        /// <summary>
        /// 
        /// </summary>
        public void SyncMemoryNames()
        {
            Log.Profile("Syncing MemoryNames");

            // Both CSVs live under the branch's assets folder in reports\telemetry. They are read
            // as is, with no environment substitution.
            string memoryStoreCsv = Path.Combine(this.Branch.Assets, "reports", "telemetry", "memory_stores.csv");
            string memoryPoolCsv = Path.Combine(this.Branch.Assets, "reports", "telemetry", "memory_pools.csv");

            Dictionary<uint, string> memoryStoreNames = new Dictionary<uint, string>();
            Dictionary<uint, string> memoryPoolNames = new Dictionary<uint, string>();

            // These calls are outside the try. UpdateMemoryHash rethrows read and parse failures
            // wrapped in an Exception, so they leave this method without being logged here. A
            // missing file only logs an error and leaves the dictionary empty, and the empty
            // dictionary is still uploaded below.
            UpdateMemoryHash(memoryStoreCsv, memoryStoreNames);
            UpdateMemoryHash(memoryPoolCsv, memoryPoolNames);

            // The heap names are fixed here rather than read from a file.
            string[] heaps = new[]
            {
                "v_game", "v_frag", "v_resource", "v_streaming", "v_resource_slush", "v_smallocator", "p_game", "p_Resource", "p_streaming", "p_resource_slush", "audVehicleAudioEntity", 
                "CObject", "CTask", "CTaskInfo", "CVehicle", "perm arch", "streamed arch"
            };

            IDictionary<uint, string> memoryHeaps = new Dictionary<uint, string>();
            foreach (string heap in heaps)
            {
                // Each heap name is keyed by its OneAtATime hash. If two names produced the same
                // hash, the later name would overwrite the earlier one.
                uint hashed = OneAtATime.ComputeHash(heap);
                memoryHeaps[hashed] = heap;
            }

            try
            {
                using (GameAssetClient client = new GameAssetClient(m_server))
                {
                    // Pools, stores and heaps are sent in that order through one client. A failure
                    // in one call skips the calls after it.
                    client.UpdateMemoryPools(memoryPoolNames);
                    client.UpdateMemoryStores(memoryStoreNames);
                    client.UpdateMemoryHeaps(memoryHeaps);
                }
            }
            catch (Exception e)
            {
                Log.ToolException(e, "Unhandled exception while syncing memory names.");
            }
            Log.ProfileEnd();
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="memoryHash"></param>
        private void UpdateMemoryHash(String filename, Dictionary<uint, string> memoryHash)
        {
            // A missing file is reported as an error but is not thrown, so the caller goes on with
            // whatever the dictionary already holds.
            if (!File.Exists(filename))
            {
                Log.Error(
                    "{0} does not exist, memory name table in DB could be stale, telemtry might be lost.",
                    filename);

                return;
            }

            try
            {
                string[] lines = File.ReadAllLines(filename);
                // The first line is skipped as a header, so a file with only one line adds
                // nothing.
                foreach (string line in lines.Skip(1))
                {
                    // A plain comma split is used. Column 0 is the name and column 1 is the hash.
                    // Further columns are ignored, and lines with fewer than two columns are
                    // skipped with no log.
                    string[] components = line.Split(new char[] { ',' });

                    if (components.Count() >= 2)
                    {
                        string hashTableName = components[0].Trim();
                        string hashValueString = components[1].Trim();

                        uint hashValue;
                        // Decimal parsing is tried first, then hex after a lowercase "0x" prefix.
                        // For example, "26" and "0x1A" both give 26. An uppercase "0X" prefix or a
                        // value above uint.MaxValue fails both parses and goes to the error
                        // branch.
                        if (uint.TryParse(hashValueString, out hashValue)
                            || (hashValueString.StartsWith("0x")
                            && uint.TryParse(hashValueString.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out hashValue)))
                        {
                            Log.Debug("Updating Name Hash table {0} : {1}", hashTableName, hashValue.ToString());

                            // A later line with the same hash replaces the earlier name. The entry
                            // is stored before the check below, so a mismatch does not keep it
                            // out.
                            memoryHash[hashValue] = hashTableName;
                            // The name is hashed again with atStringHash, second argument 0, and
                            // compared with the file's value. A mismatch only produces a warning.
                            uint checkHash = StringHashUtil.atStringHash(hashTableName, 0);

                            if (checkHash != hashValue)
                            {
                                Log.Warning(
                                    "Hashing algorithm is not what is expected (file={0}) (atStringHash={1})",
                                    hashValue,
                                    checkHash);
                            }
                        }
                        else
                        {
                            Log.Error("{0} contains unrecognisable hash {1}", filename, hashValueString);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception, including one from reading the file, is wrapped with context and
                // rethrown instead of being logged here.
                throw new Exception("Error during memory hash file handling", e);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        public void SyncMiniGameVariants()
        {
            String filename = Branch.Environment.Subst(@"$(toolsconfig)\config\statistics\minigames.xml");
            Log.Profile("Syncing Mini-Game Variants");
            
            try
            {
                // This follows the cash pack pattern: the path is resolved, the whole file is
                // loaded inside the try, and the result is sent in one update call.
                IList<MiniGameVariant> gameAssets = LoadMiniGameVariantsFromFile(filename);
                using (GameAssetClient client = new GameAssetClient(m_server))
                {
                    client.UpdateMiniGameVariants(gameAssets);
                }
            }
            catch (Exception e)
            {
                Log.ToolException(e, "Unhandled exception while syncing mini-game variants.");
            }
            Log.ProfileEnd();
        }
        
        /// <summary>
        /// 
        /// </summary>
        public void SyncMissions()
        {
            Log.Profile("Syncing Missions");

            try
            {
                using (GameAssetClient client = new GameAssetClient(m_server))
                {
                    // The Missions collection is passed through as it is, in a single update call.
                    client.UpdateMissions(Missions);
                }
            }
            catch (Exception e)
            {
                Log.ToolException(e, "Unhandled exception while syncing missions.");
            }
            Log.ProfileEnd();
        }
        
        /// <summary>
        /// 
        /// </summary>
        public void SyncMovies()
        {
            String filename = Branch.Environment.Subst(@"$(toolsconfig)\config\statistics\movies.xml");
            Log.Profile("Syncing movies");
            
            try
            {
                // Each /movies/movie element provides the asset name from its asset_name attribute
                // and a display name from its friendly_name attribute. The whole list is loaded
                // before the client is opened.
                IList<FriendlyGameAsset> gameAssets = this.LoadAssetsWithFriendlyNameFromFile(
                    filename, @"/movies/movie", "@asset_name", "@friendly_name");
                
                using (GameAssetClient client = new GameAssetClient(m_server))
                {
                    client.UpdateMovies(gameAssets);
                }
            }
            catch (Exception e)
            {
                Log.ToolException(e, "Unhandled exception while syncing movies.");
            }
            Log.ProfileEnd();
        }

        #endregion // Controller Methods
    } // AssetSyncService
}
