/*
 * Pushes a build's map statistics to the statistics service, and reads asset lists from XML files.
 * The three Sync methods walk the levels or map hierarchies, skipping the level named "None". For
 * each map section they preload archetype data through PreloadPropAndInteriorArchetypes, load the
 * section's statistics, map model objects to DTOs with AutoMapper and send them through one
 * BuildClient per call. Each catches and logs any exception, so ProfileEnd is still reached after
 * a failure. The file loaders share LoadXmlDocument and GetValueFromXObject, return an empty
 * collection for a missing file and skip items that lack required values, while
 * SerialiseSectionVectorMap turns a point list into XML bytes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using AutoMapper;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Math;
using LORVIVIO.Base.Security.Cryptography;
using LORVIVIO.Model.Common;
using LORVIVIO.Model.Common.Map;
using LORVIVIO.Statistics.Client.ServiceClients;
using LORVIVIO.Statistics.Common;
using LORVIVIO.Statistics.Common.Config;
using LORVIVIO.Statistics.Common.Dto.GameAssetStats;
using LORVIVIO.Statistics.Common.Dto.GameAssetStats.Bundles;
using LORVIVIO.Statistics.Common.Dto.GameAssets;
using LORVIVIO.Statistics.Common.Dto.GameAssets.Bundles;
using LORVIVIO.Statistics.Common.Model.GameAssets;

namespace LORVIVIO.Statistics.Client.Common
{
    public partial class AssetSyncService
    {
        #region Entity Stat Syncing

        /// <summary>
        /// Uploads one EntityStatBundles per map section. It gathers the entities placed directly
        /// in the section and, for each interior archetype in that section, the interior's own
        /// entities plus every room's entities. Level and section are identified to the service by
        /// the string form of their hashes.
        /// </summary>
        public void SyncEntityStats(BuildDto build)
        {
            Log.Profile("Syncing Entity Stats for Build '{0}'", build.Identifier);
            try
            {
                // One client serves every upload made by this call, and it is disposed when the
                // loops finish or an exception leaves them.
                using (BuildClient client = new BuildClient(this.m_server))
                {
                    foreach (IMapHierarchy hierarchy in
                        MapHierarchies.Values.Where(item => item.OwningLevel.Name != "None"))
                    {
                        Log.Message("Processing level {0}", hierarchy.OwningLevel.Name);

                        // Request all the statistics that we can about the archetypes before
                        // hand so we can look them back up when processing the entity
                        // statistics. This is because the maps aren't build to the same
                        // platform as we need to process the stats for.
                        PreloadPropAndInteriorArchetypes(hierarchy);

                        foreach (IMapSection mapSection in hierarchy.AllSections)
                        {
                            Log.Debug(
                                "Syncing entity stats for section {0}.",
                                mapSection.Name);
                            // Loads the section's statistics, after the archetype preload above,
                            // before its ChildEntities and Archetypes are read below.
                            mapSection.RequestAllStatistics(false);

                            EntityStatBundles dto = new EntityStatBundles();
                            foreach (IEntity entity in mapSection.ChildEntities)
                            {
                                dto.Items.Add(
                                    Mapper.Map<IEntity, EntityStatBundle>(entity));
                            }

                            foreach (IInteriorArchetype interior in
                                mapSection.Archetypes.OfType<IInteriorArchetype>())
                            {
                                foreach (IEntity entity in interior.ChildEntities)
                                {
                                    dto.Items.Add(
                                        Mapper.Map<IEntity, EntityStatBundle>(entity));
                                }

                                foreach (IRoom room in interior.Rooms)
                                {
                                    foreach (IEntity entity in room.ChildEntities)
                                    {
                                        dto.Items.Add(
                                            Mapper.Map<IEntity, EntityStatBundle>(entity));
                                    }
                                }
                            }

                            // Skips the service call for a section with nothing to send, such as a
                            // section with no placed entities and no interiors holding any.
                            if (dto.Items.Any())
                            {
                                client.CreateEntityStats(
                                    build.Identifier,
                                    hierarchy.OwningLevel.Hash.ToString(),
                                    mapSection.Hash.ToString(),
                                    dto);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure ends the whole sync, so later levels and sections go unsent. The
                // exception is logged, not rethrown, so callers never see it.
                Log.ToolException(ex, "Unhandled exception while syncing entity stats.");
            }
            Log.ProfileEnd();
        }

        #endregion // Entity Stat Syncing

        #region Car Gen Syncing

        /// <summary>
        /// Follows the same level and section walk as SyncEntityStats, but sends each section's car
        /// generators as CarGenStatDtos. Sections without car generators produce no call.
        /// </summary>
        public void SyncCarGens(BuildDto build)
        {
            Log.Profile("Syncing Car Gen Stats");
            try
            {
                using (BuildClient client = new BuildClient(this.m_server))
                {
                    foreach (IMapHierarchy hierarchy in
                        MapHierarchies.Values.Where(item => item.OwningLevel.Name != "None"))
                    {
                        Log.Message("Processing level {0}", hierarchy.OwningLevel.Name);

                        // Request all the statistics that we can about the archetypes before
                        // hand so we can look them back up when processing the entity
                        // statistics. This is because the maps aren't build to the same
                        // platform as we need to process the stats for.
                        PreloadPropAndInteriorArchetypes(hierarchy);

                        foreach (IMapSection mapSection in hierarchy.AllSections)
                        {
                            Log.Debug(
                                "Syncing car gen stats for section {0}",
                                mapSection.Name);
                            mapSection.RequestAllStatistics(false);

                            CarGenStatDtos dto = new CarGenStatDtos();
                            foreach (ICarGen entity in mapSection.CarGens)
                            {
                                dto.Items.Add(
                                    Mapper.Map<ICarGen, CarGenStatDto>(entity));
                            }

                            if (dto.Items.Any())
                            {
                                client.CreateCarGenStats(
                                    build.Identifier,
                                    hierarchy.OwningLevel.Hash.ToString(),
                                    mapSection.Hash.ToString(),
                                    dto);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.ToolException(ex, "Unhandled exception while syncing car gens.");
            }
            Log.ProfileEnd();
        }

        #endregion // Car Gen Syncing

        #region Spawn Point Syncing

        /// <summary>
        /// Works in two passes over one shared SpawnPointStatDtos container. The first sends each
        /// level's own spawn points in batches. The second sends, per simple map archetype in every
        /// section, the spawn points that archetype carries.
        /// </summary>
        public void SyncSpawnPoints(BuildDto build)
        {
            Log.Profile("Syncing Spawn Point Stats");

            // This dto is defined outside the level loop to save memory
            SpawnPointStatDtos dtos = new SpawnPointStatDtos();

            try
            {
                using (BuildClient client = new BuildClient(this.m_server))
                {
                    // Build the spawn points for all the levels
                    foreach (ILevel level in
                        Levels.Where(item => item.Name != "None"))
                    {
                        Log.Message("Processing level {0}", level.Name);

                        // Loads the level's statistics so that SpawnPoints is filled before it is
                        // enumerated.
                        level.LoadAllStats();
                        List<SpawnPointStatDto> spawnPoints =
                            new List<SpawnPointStatDto>();

                        foreach (ISpawnPoint spawnPoint in level.SpawnPoints)
                        {
                            SpawnPointStatDto dto =
                                Mapper.Map<ISpawnPoint, SpawnPointStatDto>(spawnPoint);
                            // Level-wide points are tagged with the level hash string, while
                            // archetype points in the second pass carry ArchetypeIdentifier
                            // instead.
                            dto.LevelIdentifier = level.Hash.ToString();
                            spawnPoints.Add(dto);
                        }

                        if (spawnPoints.Any())
                        {
                            // Sends at most 1000 points per call. For example, 2500 points give
                            // batches at i = 0, 1000 and 2000 holding 1000, 1000 and 500 items,
                            // which makes three calls.
                            for (int i = 0; i < spawnPoints.Count; i += 1000)
                            {
                                // Gives the shared container a fresh list for every batch rather
                                // than reusing the previous one.
                                dtos.Items = spawnPoints.Skip(i).Take(1000).ToList();
                                client.CreateSpawnPointStats(
                                    build.Identifier, level.Hash.ToString(), dtos);
                            }
                        }
                    }

                    // Build the spawn points for archetypes in the map network. This is done
                    // a level at a time to reduce impact on memory.
                    foreach (IMapHierarchy hierarchy in
                        MapHierarchies.Values.Where(item => item.OwningLevel.Name != "None"))
                    {
                        // Request all the statistics that we can about the archetypes before
                        // hand so we can look them back up when processing the entity
                        // statistics. This is because the maps aren't build to the same
                        // platform as we need to process the stats for.
                        PreloadPropAndInteriorArchetypes(hierarchy);

                        foreach (IMapSection mapSection in hierarchy.AllSections)
                        {
                            Log.Debug("Syncing spawn point stats for section {0}",
                                mapSection.Name);
                            mapSection.RequestAllStatistics(false);

                            foreach (ISimpleMapArchetype archetype in
                                mapSection.Archetypes.OfType<ISimpleMapArchetype>())
                            {
                                // Empties whatever list dtos.Items holds at this point, which
                                // after the first pass is the last batch's list, so each
                                // archetype's points are sent on their own.
                                dtos.Items.Clear();
                                foreach (ISpawnPoint spawnPoint in
                                    archetype.SpawnPoints)
                                {
                                    SpawnPointStatDto dto =
                                        Mapper.Map<ISpawnPoint, SpawnPointStatDto>(spawnPoint);
                                    dto.ArchetypeIdentifier =
                                        archetype.Hash.ToString();
                                    // Forces a null availability mode whenever the source spawn
                                    // point has none, whatever the mapping put there.
                                    if (!spawnPoint.AvailabilityMode.HasValue)
                                    {
                                        dto.AvailabilityMode = null;
                                    }
                                    dtos.Items.Add(dto);
                                }

                                if (dtos.Items.Any())
                                {
                                    // Makes one call per archetype that has points. Only the
                                    // owning level's hash goes in the call, since each DTO already
                                    // names its archetype.
                                    client.CreateSpawnPointStats(
                                        build.Identifier,
                                        hierarchy.OwningLevel.Hash.ToString(),
                                        dtos);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.ToolException(ex, "Unhandled exception while syncing spawn points.");
            }
            Log.ProfileEnd();
        }

        #endregion // Spawn Point Syncing

        #region Asset Tooltip Syncing

        /// <summary>
        /// Builds a map from the hash of each item's key text to a display name. itemXPath selects
        /// the items, and hashXPath and nameXPath are evaluated relative to each item, using the
        /// first result. Items with no key value are skipped, a missing name falls back to the key
        /// text, and a repeated hash keeps the last item's name. For example, an item with key
        /// "prop_a" and no name yields hash("prop_a") → "prop_a". A missing file gives an empty
        /// dictionary with no warning.
        /// </summary>
        private IDictionary<uint, String> LoadAssetsFromFile(
            String filename, string itemXPath, string hashXPath, string nameXPath)
        {
            IDictionary<uint, String> result = new Dictionary<uint, String>();
            if (File.Exists(filename))
            {
                XDocument doc = LoadXmlDocument(filename);
                IEnumerable<XElement> items = doc.XPathSelectElements(itemXPath);
                foreach (XElement itemElem in items)
                {
                    IEnumerable hashAttrElems =
                        itemElem.XPathEvaluate(hashXPath) as IEnumerable;
                    XObject hashAttrElem =
                        hashAttrElems.Cast<XObject>().FirstOrDefault();

                    IEnumerable nameAttrElems =
                        itemElem.XPathEvaluate(nameXPath) as IEnumerable;
                    XObject nameAttrElem =
                        nameAttrElems.Cast<XObject>().FirstOrDefault();

                    if (hashAttrElem != null)
                    {
                        uint assetHash =
                            OneAtATime.ComputeHash(GetValueFromXObject(hashAttrElem));
                        string friendlyName =
                            (nameAttrElem == null ?
                                GetValueFromXObject(hashAttrElem) :
                                GetValueFromXObject(nameAttrElem));
                        result[assetHash] = friendlyName;
                    }
                }
            }
            return (result);
        }

        /// <summary>
        /// Collects pairs of game asset name and friendly name from each item matched by itemXPath,
        /// taking the first result of each relative XPath. An item is added only when both values
        /// are found. Repeated names stay as separate entries in document order, and a missing file
        /// gives an empty list.
        /// </summary>
        private IList<FriendlyGameAsset> LoadAssetsWithFriendlyNameFromFile(
            String filename, string itemXPath, string assetNameXPath, string fiendlyNameXPath)
        {
            IList<FriendlyGameAsset> result = new List<FriendlyGameAsset>();
            if (File.Exists(filename))
            {
                XDocument doc = LoadXmlDocument(filename);
                IEnumerable<XElement> items = doc.XPathSelectElements(itemXPath);
                foreach (XElement itemElem in items)
                {
                    IEnumerable assetNameAttrElems =
                        itemElem.XPathEvaluate(assetNameXPath) as IEnumerable;
                    XObject assetNameAttrElem =
                        assetNameAttrElems.Cast<XObject>().FirstOrDefault();

                    IEnumerable fnNameAttrElems =
                        itemElem.XPathEvaluate(fiendlyNameXPath) as IEnumerable;
                    XObject fnNameAttrElem =
                        fnNameAttrElems.Cast<XObject>().FirstOrDefault();

                    if (assetNameAttrElem != null && fnNameAttrElem != null)
                    {
                        string gameName = GetValueFromXObject(assetNameAttrElem);
                        string friendlyName = GetValueFromXObject(fnNameAttrElem);
                        result.Add(new FriendlyGameAsset(gameName, friendlyName));
                    }
                }
            }
            return (result);
        }

        /// <summary>
        /// Accepts only elements and attributes, so an XPath that selects text nodes, comments or
        /// other nodes makes the calling loader throw. For an element, Value joins all of its
        /// descendant text.
        /// </summary>
        private string GetValueFromXObject(XObject obj)
        {
            if (obj is XElement)
                return ((obj as XElement).Value);

            if (obj is XAttribute)
                return ((obj as XAttribute).Value);

            throw (new ArgumentException("Unsupported XObject type encountered."));
        }

        /// <summary>
        /// DTDs are parsed so that entities declared in the document expand. With no XmlResolver,
        /// external DTD or entity files are not fetched, and expansion beyond 10,000,000 characters
        /// raises an XmlException. Whitespace-only text is dropped, and the reader is disposed once
        /// the document has been loaded.
        /// </summary>
        private static XDocument LoadXmlDocument(String filename)
        {
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.DtdProcessing = DtdProcessing.Parse;
            settings.XmlResolver = null;
            settings.MaxCharactersFromEntities = 10000000;
            settings.IgnoreWhitespace = true;
            using (XmlReader reader = XmlReader.Create(filename, settings))
            {
                return (XDocument.Load(reader));
            }
        }
        #endregion // Asset Tooltip Syncing

        #region MiniGame Editor Syncing

        /// <summary>
        /// Reads /minigames/minigame elements and skips any element lacking one of its six required
        /// attributes. "type" must name a MatchType member, or Enum.Parse throws. Coordinates use
        /// the invariant culture, so "12.5" reads the same under any locale, and a malformed number
        /// throws; neither error is caught here.
        /// </summary>
        private IList<MiniGameVariant> LoadMiniGameVariantsFromFile(string filename)
        {
            IList<MiniGameVariant> results = new List<MiniGameVariant>();
            if (File.Exists(filename))
            {
                XDocument doc = LoadXmlDocument(filename);
                IEnumerable<XElement> minigames = doc.XPathSelectElements("/minigames/minigame");

                foreach (XElement minigame in minigames)
                {
                    XAttribute id = minigame.Attribute("type");
                    XAttribute name = minigame.Attribute("name");
                    XAttribute friendlyName = minigame.Attribute("friendly_name");
                    XAttribute x = minigame.Attribute("x");
                    XAttribute y = minigame.Attribute("y");
                    XAttribute z = minigame.Attribute("z");

                    if (id != null && name != null && friendlyName != null &&
                        x != null && y != null && z != null)
                    {
                        results.Add(new MiniGameVariant()
                        {
                            GameName = name.Value,
                            FriendlyName = friendlyName.Value,
                            MatchType = (MatchType)Enum.Parse(typeof(MatchType), id.Value),
                            Location = new Vector3f(
                                float.Parse(x.Value, CultureInfo.InvariantCulture),
                                float.Parse(y.Value, CultureInfo.InvariantCulture),
                                float.Parse(z.Value, CultureInfo.InvariantCulture)
                            )
                        });
                    }
                }
            }
            else
            {
                // A missing file only logs a warning, and the caller gets an empty list.
                Log.Warning("{0} file doesn't exist.", filename);
            }
            return results;
        }

        /// <summary>
        /// Takes each /cash_packs/cash_pack element that has both name and value attributes. The
        /// value is parsed as UInt32 with the current culture, so a negative, too-large or
        /// non-numeric value throws here uncaught. A missing file logs a warning and yields an
        /// empty list.
        /// </summary>
        private IList<CashPack> LoadCashPacksFromFile(string filename)
        {
            IList<CashPack> results = new List<CashPack>();
            if (File.Exists(filename))
            {
                XDocument doc = LoadXmlDocument(filename);
                IEnumerable<XElement> cashPacks = doc.XPathSelectElements("/cash_packs/cash_pack");

                foreach (XElement cashPack in cashPacks)
                {
                    XAttribute name = cashPack.Attribute("name");
                    XAttribute value = cashPack.Attribute("value");

                    if (name != null && value != null)
                    {
                        results.Add(new CashPack()
                        {
                            GameName = name.Value,
                            InGameAmount = UInt32.Parse(value.Value)
                        });
                    }
                }
            }
            else
            {
                Log.Warning("{0} file doesn't exist.", filename);
            }

            return (results);
        }

        #endregion // MiniGame Editor Syncing

        #region Map Statistics
        /// <summary>
        /// Rebuilds dto.ChildNodes from scratch, mapping each child node in order and appending it.
        /// When a child is itself an area, it recurses into that child's DTO, so the DTO tree
        /// mirrors the area nesting to any depth. Recursion relies on the mapping producing a
        /// BasicMapAreaStatDto for every IMapArea.
        /// </summary>
        private void AddMapAreaChildren(IMapArea mapArea, BasicMapAreaStatDto dto)
        {
            dto.ChildNodes = new List<BasicMapNodeStatBaseDto>();

            foreach (IMapNode childNode in mapArea.ChildNodes)
            {
                BasicMapNodeStatBaseDto childNodeDto = Mapper.Map<IMapNode, BasicMapNodeStatBaseDto>(childNode);
                dto.ChildNodes.Add(childNodeDto);

                if (childNode is IMapArea)
                    AddMapAreaChildren(childNode as IMapArea, childNodeDto as BasicMapAreaStatDto);
            }
        }

        /// <summary>
        /// Requests export entities, export archetypes and archetypes for all Exported sections
        /// first, then for all Interior sections. Sections of any other type get no preload here.
        /// </summary>
        private void PreloadPropAndInteriorArchetypes(IMapHierarchy hierarchy)
        {
            IEnumerable<StreamableStat> preloadStats = new StreamableStat[]
            {
                StreamableMapSectionStat.ExportEntities,
                StreamableMapSectionStat.ExportArchetypes,
                StreamableMapSectionStat.Archetypes
            };

            foreach (IMapSection section in hierarchy.AllSections.Where(item => item.Type == SectionType.Exported))
            {
                section.RequestStatistics(preloadStats, false);
            }

            foreach (IMapSection section in hierarchy.AllSections.Where(item => item.Type == SectionType.Interior))
            {
                section.RequestStatistics(preloadStats, false);
            }
        }
        #endregion // Map Statistics

        #region Exported Statistics
        /// <summary>
        /// Serialises the list of section vectors to a xml structure that we upload to
        /// the service.
        /// </summary>
        /// <param name="vectorMapPoints"></param>
        /// <returns></returns>
        public static byte[] SerialiseSectionVectorMap(IList<Vector2f> vectorMapPoints)
        {
            // Builds the whole document in memory and returns its bytes, so nothing is written to
            // disk.
            using (Stream stream = new MemoryStream())
            {
                XmlWriter writer = XmlWriter.Create(stream);
                writer.WriteStartElement("vectormap");

                // A null or empty list still produces a root vectormap element with no children.
                // One point (1.5, -2) becomes a point element with x="1.5" and y="-2".
                if (vectorMapPoints != null)
                {
                    foreach (Vector2f position in vectorMapPoints)
                    {
                        // Add the element for this position.
                        writer.WriteStartElement("point");
                        // ToString uses the invariant culture, so the decimal separator in the
                        // output does not depend on the machine's settings.
                        writer.WriteAttributeString("x", position.X.ToString(CultureInfo.InvariantCulture));
                        writer.WriteAttributeString("y", position.Y.ToString(CultureInfo.InvariantCulture));
                        writer.WriteEndElement();
                    }
                }

                writer.WriteEndElement();
                // Close flushes the writer's buffered output into the stream, which must happen
                // before the stream is read. With default writer settings the stream itself stays
                // open.
                writer.Close();

                // Rewinds to the start, without which ReadBytes would begin at the end and return
                // nothing.
                stream.Position = 0;
                using (BinaryReader reader = new BinaryReader(stream))
                {
                    // Reads the full stream length, so the array holds the complete serialised
                    // document.
                    return (reader.ReadBytes((int)stream.Length));
                }
            }
        }
        #endregion // Exported Statistics

        #region IDisposable Implementation

        /// <summary>
        /// Only writes a debug log line and releases nothing, since each sync method disposes its
        /// own BuildClient.
        /// </summary>
        public void Dispose()
        {
            LORVIVIO.Base.Logging.Log.Log__Debug("Disposing of asset sync service.");
        }

        #endregion // IDisposable Implementation
    }

} // LORVIVIO.Statistics.Client.Common namespace
