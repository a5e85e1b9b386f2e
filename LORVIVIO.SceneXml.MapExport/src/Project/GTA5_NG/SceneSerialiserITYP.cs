/*
 * Turns parsed scene objects into ITYP archetype XML files and into the manifest entries that
 * point at them. Process resets the containers and walks each scene through ProcessScene and
 * ProcessSceneObject, which fill archetypes and composite entity types; it then names the
 * containers. Serialise writes each container that has archetypes, and WriteManifestData emits one
 * dependency element per container. With splitting on, a streamed container and one container per
 * interior sit beside the main and permanent ones, and a non-null InteriorContainerMap routes
 * interiors into their own files. Static builders turn archetypes, interiors, composite entity
 * types and 2dfx extensions into XElements under a CMapTypes root.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Math;
using LORVIVIO.ManagedRage;
using LORVIVIO.Pipeline.Content;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.SceneXml;
using LORVIVIO.SceneXml.MapExport.AssetCombine;
using LORVIVIO.SceneXml.MapExport.Framework;
using LORVIVIO.SceneXml.MapExport.Project.GTA5_NG.Collections;
using LORVIVIO.SceneXml.Statistics;
using LORVIVIO.Metadata.Util;
using LORVIVIO.SceneXml.MapExport.Util;
using LORVIVIO.SceneXml.Utils;
using LORVIVIO.Platform;

namespace LORVIVIO.SceneXml.MapExport.Project.GTA5_NG
{
    /// <summary>
    /// ITYP File Serialisation Implementation.
    /// </summary>
    public sealed class SceneSerialiserITYP : LORVIVIO.SceneXml.MapExport.Framework.SceneSerialiserITYP<ITYPContainer>
    {
        #region Constructor

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="config"></param>
        /// <param name="scenes"></param>
        /// <param name="af"></param>
        public SceneSerialiserITYP(IBranch branch, Scene[] scenes, bool splitITYP, AssetFile af, InteriorContainerNameMap interiorNameMap, string audioCollisionFilename, IDictionary<string, IEnumerable<ArchetypeLite>> coreArchetypeObjects)
            : base(branch, scenes, af, interiorNameMap, audioCollisionFilename, coreArchetypeObjects)
        {
            // splitITYP_ is assigned before Reset runs because Reset reads it to decide whether to
            // create the streamed container and the interior map. If these two lines swapped, a
            // split serialiser would start with both of those null and keep them null until
            // Process calls Reset again.
            this.splitITYP_ = splitITYP;
            // This collection belongs to the serialiser and is handed to
            // CompositeEntityType.CreateAll in ProcessScene. The static XML builders, such as
            // AsCMapTypes, create their own collection for each file they build.
            this.effectCollection = new EffectCollection(branch);
            // Reset runs here as well as in Process, so the main and permanent containers exist as
            // soon as the object is built. WriteManifestData reads Container without a null check,
            // so it needs this even if Process is never called.
            this.Reset();
        }
        #endregion // Constructor

        #region Constants
        /// <summary>
        /// ITYP serialiser version for high detail ITYP serialisation
        /// </summary>
        protected const int ITYP_VERSION = 2;

        /// <summary>
        /// URL to the wiki page describing why it is a bad idea to include empty itypes.
        /// </summary>
        private const string URL_EMPTY_ITYP = @"https://wiki.example/index.php/Map_Export_Errors#Empty_ITYP_File";

        /// <summary>
        /// 
        /// </summary>
        private const String LIMBO = "limbo";

        /// <summary>
        /// Constants controlling links etc
        /// </summary>
        private const int MAX_MILO_ROOMS = 31;
        /// <summary>
        /// AsCMloArchetypeDef compares these limits with the sizes of its room and portal
        /// dictionaries. The room dictionary always holds the synthetic limbo room too, so 30 real
        /// rooms plus limbo give 31 and pass, while 31 real rooms give 32 and log an error.
        /// Exceeding either limit only logs; nothing is trimmed.
        /// </summary>
        private const int MAX_MILO_PORTALS = 255;

        #endregion // Constants

        #region Members
        
        /// <summary>
        /// ModelAudioCollision list.
        /// </summary>
        public ModelAudioCollisionCollection ModelAudioCollision; 

        /// <summary>
        /// Effect Collection.
        /// </summary>
        private EffectCollection effectCollection;

        /// <summary>
        /// Whether or not we should split the ITYP into the actual container and a
        /// streamed ITYP.
        /// </summary>
        private bool splitITYP_;
        #endregion // Members

        #region Public Methods
        
        /// <summary>
        /// 
        /// </summary>
        /// <param name="pathname"></param>
        /// <returns></returns>
        public override bool Process(String pathname)
        {
            // Each call rebuilds every container from scratch through Reset, so calling Process
            // twice does not double the archetypes. Only ModelAudioCollision survives between
            // calls. The scene list is logged first, one file name per line, before any work is
            // done.
            Log.Log__Message("Starting ITYP processing:");
            Log.Log__Message("\tScenes ({0}):", Scenes.Length);
            foreach (Scene scene in Scenes)
                Log.Log__Message("\t\t{0}", scene.Filename);

            // Reset must come before ProcessScenes. It supplies the empty main and permanent
            // containers and, when splitting, the streamed container and the empty interior map
            // that ProcessSceneObject fills as it meets interiors.
            this.Reset();
            ProcessScenes(Scenes);

            // The container name is the output path without its directory or extension, so
            // "x/y/area.xml" gives "area". Serialise builds every file name from container names,
            // so Process must have run before Serialise for the names to be set.
            Container.Name = Path.GetFileNameWithoutExtension(pathname);

            if (this.splitITYP_)
            {
                // With a main name of "area", the streamed container is named "area_strm", and
                // Serialise writes it as "area_strm.ityp" in the same directory as the main file.
                StreamedContainer.Name = Container.Name + "_strm";

                // The interior containers are renamed in place. The map key stays the short
                // interior name from InteriorNameMap; only the container's own Name gains the main
                // name as a prefix.
                foreach (KeyValuePair<String, ITYPContainer> keyValue in this.InteriorContainerMap)
                {
                    // Interior files are named after the main container and the interior key, for
                    // example "area_int1".
                    keyValue.Value.Name = String.Format("{0}_{1}", Container.Name, keyValue.Key);
                }
            }

            return (true);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="xmlDoc"></param>
        /// <returns></returns>
        public override bool WriteManifestData(XDocument xmlDoc)
        {
            // The main container is handled first. AsManifestITYPDependency2 returns null when the
            // container has neither an interior archetype nor any dependency, and then nothing is
            // added for it.
            XElement containerDependency = AsManifestITYPDependency2(this.Container);

            if (null != containerDependency)
            {
                // xmlDoc must already have a root element, because each dependency element is
                // appended directly to xmlDoc.Root.
                xmlDoc.Root.Add(containerDependency);
            }

            // Also process the streamed and interior containers.
            if (this.splitITYP_)
            {
                // Only the interior containers are visited in this loop. Each one adds at most one
                // element, in the map's enumeration order, and an interior container always holds
                // its interior archetype, so it always yields an element.
                foreach (KeyValuePair<String, ITYPContainer> keyValue in this.InteriorContainerMap)
                {
                    containerDependency = AsManifestITYPDependency2(keyValue.Value);

                    if (null != containerDependency)
                    {
                        xmlDoc.Root.Add(containerDependency);
                    }
                }
            }
            return (true);
        }

        /// <summary>
        /// Similar to WriteManifestData but forces dependencies.
        /// </summary>
        /// <param name="xmlDoc"></param>
        /// <param name="forceDependency"></param>
        /// <returns></returns>
        public bool WriteManifestData(XDocument xmlDoc, IEnumerable<String> forceDependency)
        {
            // An empty list takes the ordinary path, so callers may always pass a list.
            if (forceDependency.Any())
            {
                // Forced names are merged into the main container's itypNames. When forced names
                // are present, AsManifestITYPDependency2 always returns an element for the main
                // container, even if the container has no dependencies or interiors of its own. A
                // null forceDependency is not accepted, because the Enumerable.Any call on it
                // throws ArgumentNullException.
                XElement containerDependency = AsManifestITYPDependency2(this.Container, forceDependency);

                if (null != containerDependency)
                {
                    xmlDoc.Root.Add(containerDependency);
                }

                // Also process the streamed and interior containers.
                if (this.splitITYP_)
                {
                    foreach (KeyValuePair<String, ITYPContainer> keyValue in this.InteriorContainerMap)
                    {
                        // Interior containers get no forced dependencies; only the main container
                        // does.
                        containerDependency = AsManifestITYPDependency2(keyValue.Value);

                        if (null != containerDependency)
                        {
                            xmlDoc.Root.Add(containerDependency);
                        }
                    }
                }

                return (true);
            }

            return WriteManifestData(xmlDoc);
        }

        /// <summary>
        /// Merge another serialiser into this one.
        /// </summary>
        /// <param name="sourceSerialiser"></param>
        public void MergeWith(SceneSerialiserITYP sourceSerialiser)
        {
            // The source is merged into this serialiser. Only the main and streamed containers are
            // merged, each only when both sides have one; the source's permanent container and
            // interior containers are not carried over. The composite entity types held in a
            // container are carried only as far as ITYPContainer.MergeWith takes them.
            if (null != this.Container && null != sourceSerialiser.Container)
            {
                this.Container.MergeWith(sourceSerialiser.Container);
            }

            if (null != this.StreamedContainer && null != sourceSerialiser.StreamedContainer)
            {
                this.StreamedContainer.MergeWith(sourceSerialiser.StreamedContainer);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="container"></param>
        /// <param name="pathname"></param>
        /// <param name="scenes"></param>
        /// <param name="branch"></param>
        /// <param name="assetFile"></param>
        /// <param name="modelAudioCollisionCollection"></param>
        /// <param name="coreArchetypeObjects">Core archetypes.  If this is a DLC manifest then we output attributes indicating this object may be part of a new parent core object</param>
        public static void WriteContainerToDisc(ITYPContainer container, String pathname, LORVIVIO.SceneXml.Scene[] scenes, IBranch branch, AssetFile assetFile, ModelAudioCollisionCollection modelAudioCollisionCollection, IDictionary<string, IEnumerable<ArchetypeLite>> coreArchetypeObjects)
        {
            // If there are no sections to output then don't write this ITYP file.
            if (container.ArchetypeCount == 0)
            {
                return;
            }

            // The saved document holds an XML declaration, then a comment listing the source scene
            // files, then the CMapTypes root built by AsCMapTypes. It is built in memory and
            // written in one Save call.
            XDocument xmlDoc = new XDocument(
                new XDeclaration("1.0", "utf-8", null)
            );

            // Append some meta-data about which scenes this file was generated from.
            StringBuilder commentBuilder = new StringBuilder();
            commentBuilder.Append("ITYP file generated from SceneXml files:\n");
            foreach (Scene scene in scenes)
            {
                // Each scene file name sits on its own line inside the XML comment, indented by
                // two tabs, under a single heading line.
                commentBuilder.AppendFormat("\t\t{0}{1}", scene.Filename, Environment.NewLine);
            }
            XComment comment = new XComment(commentBuilder.ToString());
            xmlDoc.Add(comment);

            XElement rootNode = AsCMapTypes("CMapTypes", container, branch, assetFile, modelAudioCollisionCollection, coreArchetypeObjects);
            xmlDoc.Add(rootNode);

            // Save replaces any file already at pathname. Because of the early return for empty
            // containers, a file written by an earlier run for a container that is now empty is
            // left on disc as it was.
            xmlDoc.Save(pathname);
        }


        public override bool Serialise(String pathname)
        {
            Log.Log__Message("Starting ITYP serialisation:");

            // Both containers must be checked because a split export can put everything in the
            // streamed container. When split is off, StreamedContainer may be null and the warning
            // is skipped.
            if (null != this.Container && 0 == this.Container.ArchetypeCount &&
                null != this.StreamedContainer && 0 == this.StreamedContainer.ArchetypeCount)
            {
                Log.Log__Warning("Container {0} has an empty ITYP file.  This should be disabled in the content tree and game metadata files as it causes seeks.  See {1} for more information.",
                    this.Container.Name,
                    SceneSerialiserITYP.URL_EMPTY_ITYP);
            }

            // Only the directory part of pathname is used. Every output file goes into that
            // directory, and its name comes from the container names that Process set.
            String directory = Path.GetDirectoryName(pathname);
            String itypPath = (Path.Combine(directory, this.Container.Name + ".ityp"));
            // The permanent container always gets a path, for example "area_permanent.ityp", but
            // the static writer only creates the file when that container holds at least one
            // archetype.
            String permanentItypPath = (Path.Combine(directory, String.Format("{0}_permanent.ityp", this.Container.Name)));

            // Both of these calls run whether or not splitting is on. Each call skips a container
            // with no archetypes, so an empty main container produces no file at all.
            WriteContainerToDisc(this.Container, itypPath);
            WriteContainerToDisc(this.PermanentContainer, permanentItypPath);

            // If we are splitting our ITYP, we need to serialise out the additional files.
            // The actual container will be the filename with _strm and additionally there will
            // one per interior
            if (this.splitITYP_)
            {
                // StreamedContainer is not null here because Reset creates it whenever splitting
                // is on, and splitITYP_ does not change after construction.
                String strmItypPath = (Path.Combine(directory, this.StreamedContainer.Name + ".ityp"));

                WriteContainerToDisc(this.StreamedContainer, strmItypPath);

                foreach (String key in this.InteriorContainerMap.Keys)
                {
                    ITYPContainer container;
                    // Reading through TryGetValue while iterating the key collection does not
                    // modify the map.
                    if (this.InteriorContainerMap.TryGetValue(key, out container))
                    {
                        String containerPath = (Path.Combine(directory, container.Name + ".ityp"));
                        // Each interior file takes the container name that Process assigned, for
                        // example "area_int1.ityp". The map is only read in this loop, so
                        // iterating over its keys is not disturbed.
                        WriteContainerToDisc(container, containerPath);
                    }
                }
            }

            return (true);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="pathname"></param>
        private void WriteContainerToDisc(ITYPContainer container, string pathname)
        {
            // Forwards to the static writer with this serialiser's scenes, branch, asset file,
            // audio collision data and core archetypes. Every file written through this overload
            // therefore lists the same set of source scenes in its header comment.
            WriteContainerToDisc(container, pathname, Scenes, Branch, AssetFile, ModelAudioCollision, CoreArchetyopeObjects);
        }
        #endregion // Public Methods

        #region Protected Methods
        
        /// <summary>
        /// 
        /// </summary>
        protected override void Reset()
        {
            // The audio collision collection is kept across resets; only the containers are
            // recreated.
            this.Container = new LORVIVIO.SceneXml.MapExport.Project.GTA5_NG.Collections.ITYPContainer();
            // PermanentContainer is recreated on every reset, split or not. Serialise writes it as
            // a separate "_permanent" file, but neither WriteManifestData overload adds an element
            // for it.
            this.PermanentContainer = new LORVIVIO.SceneXml.MapExport.Project.GTA5_NG.Collections.ITYPContainer();

            // The collection is created the first time Reset runs, which is during construction.
            // It is built from the branch and AudioCollisionFilename, and every later reset reuses
            // it.
            if (this.ModelAudioCollision == null)
                this.ModelAudioCollision = new ModelAudioCollisionCollection(this.Branch, AudioCollisionFilename);

            // InteriorContainerMap stays null when split is off, and ProcessSceneObject tests that
            // null to choose the unsplit path.
            if (this.splitITYP_)
            {
                this.StreamedContainer = new LORVIVIO.SceneXml.MapExport.Project.GTA5_NG.Collections.ITYPContainer();
                // A fresh map drops any interior containers from an earlier Process call, so
                // interiors are never written twice. Both split members are left untouched when
                // splitting is off.
                this.InteriorContainerMap = new Dictionary<String, ITYPContainer>();
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        protected override LORVIVIO.SceneXml.MapExport.Project.GTA5_NG.Collections.ITYPContainer CreateITYPContainer()
        {
            // ProcessSceneObject calls this to create one new container per interior when
            // splitting is on; each call returns a new, empty container.
            return new LORVIVIO.SceneXml.MapExport.Project.GTA5_NG.Collections.ITYPContainer();
        }

        /// <summary>
        /// Create CMapTypes XElement for use in ITYP
        /// </summary>
        /// <param name="name"></param>
        /// <param name="container"></param>
        /// <returns></returns>
        protected static XElement AsCMapTypes(String name, ITYPContainer container, IBranch branch, AssetFile assetFile, 
            ModelAudioCollisionCollection modelAudioCollisionCollection, IDictionary<string, IEnumerable<ArchetypeLite>> coreArchetypeObjects)
        {
            // The framework builder supplies the common CMapTypes children. One of them must be
            // the "archetypes" element, because the First call below throws
            // InvalidOperationException when no child has that name.
            XElement result = LORVIVIO.SceneXml.MapExport.Framework.SceneSerialiserITYP<ITYPContainer>.AsFwMapTypes(name, container);
            // serialiserVersion carries ITYP_VERSION, which is 2, as a value attribute on its own
            // element.
            Xml.CreateElementWithValueAttribute<int>(result, "serialiserVersion", ITYP_VERSION);
            // A new effect collection is made on each call. It is passed to every particle
            // extension built for this file, where it decides the particle trigger type.
            EffectCollection effectCollection = new EffectCollection(branch);

            // Get CMapTypes->archetypes node to add child archetypes into
            XElement archetypesNode = result.Elements().First(element => element.Name.LocalName == "archetypes");
            // Archetypes are written in container order. The time test comes first, so an object
            // that is both a time object and an interior is written as CTimeArchetypeDef, and the
            // interior builder never sees it.
            foreach (Archetype archetype in container.Archetypes)
            {
                XElement elem = null;
                if (archetype.Object.IsTimeObject())
                {
                    elem = AsCTimeArchetypeDef(archetype, assetFile, modelAudioCollisionCollection, effectCollection, coreArchetypeObjects);
                }
                else if (archetype.Object.IsMilo())
                {
                    elem = AsCMloArchetypeDef(archetype, container, branch, coreArchetypeObjects);
                }
                else
                {
                    elem = AsCBaseArchetypeDef(archetype, assetFile, modelAudioCollisionCollection, effectCollection, coreArchetypeObjects);
                }

                // A null element from a builder is skipped, so that archetype is left out of the
                // archetypes list and nothing else is written in its place.
                if (null!=elem)
                {
                    archetypesNode.Add(elem);
                }
            }

            // Add txdRelationships.
            XElement txdRelationship = new XElement("txdRelationships");
            // txdRelationships is always written as an empty element; no relationship Items are
            // added to it in this method.
            result.Add(txdRelationship);

            // Add CompositeEntityTypes
            XElement compositeNode = new XElement("compositeEntityTypes");
            // Composite entity types are written in the dictionary's enumeration order, one Item
            // each. The dictionary key is not written; each Item carries the value's own Name.
            foreach (KeyValuePair<String, CompositeEntityType> entityType in container.CompositeEntityTypes)
            {
                XElement compositeEntityType = AsCCompositeEntityType(entityType.Value);
                compositeNode.Add(compositeEntityType);
            }
            result.Add(compositeNode);

            return result;
        }

        /// <summary>
        /// Create CBaseArchetypeDef XElement for use in ITYP CMapTypes->archetypes
        /// </summary>
        /// <param name="archetype"></param>
        /// <returns></returns>
        protected static XElement AsCBaseArchetypeDef(Archetype archetype, AssetFile assetFile, ModelAudioCollisionCollection modelAudioCollisionCollection, EffectCollection effectCollection, IDictionary<string, IEnumerable<ArchetypeLite>> coreArchetypeObjects)
        {

            // This stays at its default unless the DLC lookup below runs and finds a match. The
            // result is passed to both the framework builder and AssetType.GetAssetType.
            var coreArchetypeObject = default(ArchetypeLite);

            // Only attempt to create new archetypes if this is a DLC manifest
            bool allowSetParent = Archetype.Branch.Project.ForceFlags.AllNewContent || archetype.Object.IsNewDLCObject();
            // The core lookup runs only for DLC projects, and only when neither the project-wide
            // AllNewContent flag nor the object's own new-DLC marker is set. Either flag keeps the
            // default, so such archetypes are not tied to a core parent.
            if (Archetype.Branch.Project.IsDLC && !allowSetParent)
            {
                // Go through all the sections and work out if we have an archetype already defined
                var coreArchetypes = coreArchetypeObjects.Values;
                // DLC content that is not new reuses the first core archetype with the same name,
                // ignoring case, from any section. Otherwise coreArchetypeObject stays null.
                coreArchetypeObject = coreArchetypes.SelectMany(l => l.Where(a => a.Name.Equals(archetype.Name, StringComparison.OrdinalIgnoreCase))).FirstOrDefault();                
            }

            // The framework element is re-typed from its default to CBaseArchetypeDef.
            // AsCTimeArchetypeDef later takes this same element and re-types it once more.
            XElement parent = LORVIVIO.SceneXml.MapExport.Framework.SceneSerialiserITYP<ITYPContainer>.AsFwArchetypeDef(archetype, assetFile, coreArchetypeObject);
            parent.SetAttributeValue("type", "CBaseArchetypeDef");

            // The asset type is worked out from the archetype, the asset file and the core
            // archetype match, so its value comes from the same inputs as the framework element
            // above.
            fwArchetypeDef_eAssetType assetType = AssetType.GetAssetType(archetype, assetFile, coreArchetypeObject);
            Xml.CreateElementWithText(parent, "assetType", assetType.ToString());

            // Flags are computed from the archetype and added as their own element after
            // assetType, then the extensions element follows.
            CBaseArchetype_Flags flags = ArchetypeFlags.Get(archetype);
            XElement flagsElement = ArchetypeFlags.AsXml(flags);
            parent.Add(flagsElement);

            // Add child extensions
            XElement extensionsNode = new XElement("extensions");
            parent.Add(extensionsNode);

            // Each extension goes through the 2dfx dispatcher. Skipped or unsupported kinds come
            // back null and are left out, so the extensions element can stay empty even when the
            // archetype has extensions.
            foreach (Extension extension in archetype.Extensions)
            {
                XElement extensionDef = AsCExtensionDef(extension, effectCollection);
                if (null != extensionDef)
                    extensionsNode.Add(extensionDef);
            }

            // Add the ModelAudioCollisionSettings extension.
            String modelAudioCollisionRAVEName = modelAudioCollisionCollection.GetRAVEName(archetype.Name);
            // An empty RAVE name means the model has no audio collision settings, so no extension
            // is added.
            if (modelAudioCollisionRAVEName != String.Empty)
            {
                XElement audioCollisionSettings = SceneSerialiserITYP.CExtensionDefAudioCollisionSettings(archetype, modelAudioCollisionRAVEName);
                if (null != audioCollisionSettings)
                {
                    extensionsNode.Add(audioCollisionSettings);
                }
            }

            return parent;
        }

        /// <summary>
        /// Create CTimeArchetypeDef XElement for use in ITYP CMapTypes->archetypes
        /// </summary>
        /// <param name="archetype"></param>
        /// <param name="coreArchetypeObjects"></param>
        /// <returns></returns>
        protected static XElement AsCTimeArchetypeDef(Archetype archetype, AssetFile assetFile, ModelAudioCollisionCollection modelAudioCollisionCollection, EffectCollection effectCollection, IDictionary<string, IEnumerable<ArchetypeLite>> coreArchetypeObjects)
        {
            // Time flags are read from the object before the base element is built. The base
            // element is reused whole: only its type attribute is swapped, and a timeFlags element
            // is added at the end after the extensions.
            uint timeFlags = Flags.GetTimeFlags(archetype.Object);
            XElement baseDef = LORVIVIO.SceneXml.MapExport.Project.GTA5_NG.SceneSerialiserITYP.AsCBaseArchetypeDef(archetype, assetFile, modelAudioCollisionCollection, effectCollection, coreArchetypeObjects);
            baseDef.SetAttributeValue("type", "CTimeArchetypeDef");
            Xml.CreateElementWithValueAttribute<uint>(baseDef, "timeFlags", timeFlags);

            return baseDef;
        }

        /// <summary>
        /// Create CMlo XElement for use in ITYP
        /// </summary>
        /// <param name="archetype"></param>
        /// <param name="container"></param>
        /// <param name="branch"></param>
        /// <returns></returns>
        protected static XElement AsCMloArchetypeDef(Archetype archetype, ITYPContainer container, IBranch branch, IDictionary<string, IEnumerable<ArchetypeLite>> coreArchetypeObjects)
        {
            String[] room_lst;
            List<Archetype> entries;
            Dictionary<TargetObjectDef, MiloRoom> rooms;
            Dictionary<TargetObjectDef, MiloPortal> portals;
            TargetObjectDef limbo;

            // The scene is used only to name the interior, by file name without extension, in the
            // limit errors below.
            Scene scene = archetype.Object.MyScene;

            // The order matters. Rooms must exist before portals link to them, limbo must be
            // trimmed after the portals are known, and entity sets must strip their objects from
            // entries before the entity list is built.
            SceneSerialiserITYP.MiloPreParseRooms(archetype, out rooms, out room_lst, out limbo, out entries);
            // rooms is passed by ref so the portal pass can add each portal to the Portals list of
            // the rooms on either side of it.
            SceneSerialiserITYP.MiloPreParsePortals(archetype, limbo, ref rooms, out portals); 
            // rooms[limbo] must exist here. MiloPreParseRooms always adds limbo, so this lookup
            // cannot fail.
            SceneSerialiserITYP.MiloPortParseLimbo(archetype, rooms[limbo], portals);

            Dictionary<String, List<TargetObjectDef>> entry_sets;
            // entries is passed by ref because the entity-set pass removes set members from it in
            // place. After this call, entries holds only objects that are not in any set.
            SceneSerialiserITYP.MiloPortParseEntrySets(archetype, out entry_sets, ref entries);

            // Exceeding either limit only logs an error. The element is still written with every
            // room and portal.
            if (rooms.Count > MAX_MILO_ROOMS)
            {
                Log.Log__Error("Interior {0}: maximum number of rooms exceeded {1}.  Reduce the number of rooms in this interior.",
                    Path.GetFileNameWithoutExtension(scene.Filename), rooms.Count);
            }

            if (portals.Count > MAX_MILO_PORTALS)
            {
                Log.Log__Error("Interior {0}: maximum number of portals exceeded {1}.  Reduce the number of portals in this interior.",
                    Path.GetFileNameWithoutExtension(scene.Filename), portals.Count);
            }

            uint mloFlags = Flags.GetMiloFlags(archetype.Object);
            // lodDist falls back to the MILO_DETAIL default when the interior has no such
            // attribute.
            float lodDist = archetype.Object.GetAttribute(AttrNames.MILO_DETAIL, AttrDefaults.MILO_DETAIL);

            // Unlike ordinary archetypes, this element is built by hand rather than through the
            // framework builder. name and assetName are both the archetype name, and assetType is
            // always assetless.
            XElement parent = new XElement("Item");
            parent.Add(new XAttribute("type", "CMloArchetypeDef"));
            Xml.CreateElementWithText(parent, "name", archetype.Name);
            Xml.CreateElementWithText(parent, "assetName", archetype.Name);
            Xml.CreateElementWithText(parent, "assetType", fwArchetypeDef_eAssetType.ASSET_TYPE_ASSETLESS.ToString());
            Xml.CreateElementWithValueAttribute<uint>(parent, "mloFlags", mloFlags);
            Xml.CreateElementWithValueAttribute<float>(parent, "lodDist", lodDist);
            // physicsDictionary takes the interior object's export name rather than the archetype
            // name.
            Xml.CreateElementWithText(parent, "physicsDictionary", archetype.Object.GetObjectName());

            // These record which set members were found in which room or which portal. They are
            // used after every set has been written, to remove those members from the children
            // lists.
            Dictionary<MiloRoom, List<TargetObjectDef>> assigned = new Dictionary<MiloRoom, List<TargetObjectDef>>();
            Dictionary<MiloPortal, List<TargetObjectDef>> p_assigned = new Dictionary<MiloPortal, List<TargetObjectDef>>();

            // All entity sets from the rooms MUST be added together and saved to the ITYP.
            XElement entitiesSetElement = new XElement("entitySets");

            // Each entity set becomes one Item holding its name, a locations int array and its
            // entities. Sets are written in the order of the dictionary built by
            // MiloPortParseEntrySets.
            foreach (KeyValuePair<string, List<TargetObjectDef>> kvp in entry_sets)
            {
                XElement container_set_entry = Xml.CreateElementWithAttribute<string>(entitiesSetElement, "Item", "type", "CMloEntitySet");
                Xml.CreateElementWithText(container_set_entry, "name", kvp.Key);
                XElement container_entities_set = new XElement("entities");

                // List of indices to the assigned rooms forming this set.
                List<int> items = new List<int>();
                // For each set member, the loops below find where it lives and record that as one
                // locations value. Locations run parallel to the set's entities: the n-th location
                // belongs to the n-th entity.
                foreach (TargetObjectDef obj in kvp.Value)
                {
                    // index stays 0 unless a room or a portal holds the object, and i counts the
                    // rooms or portals passed over so far in each scan.
                    int index = 0;
                    int i = 0;
                    foreach (MiloRoom room in rooms.Values)
                    {
                        // Rooms are scanned in dictionary insertion order, so i matches the room's
                        // position in the "rooms" element written later. Limbo is inserted first
                        // and always has index 0.
                        if (room.Children.Contains(obj))
                        {
                            if (!assigned.ContainsKey(room))
                                assigned.Add(room, new List<TargetObjectDef>());

                            assigned[room].Add(obj);
                            // i equals the number of rooms skipped before the match, so a match in
                            // the third room gives an index of 2.
                            index = i;
                            break;
                        }
                        i++;
                    }

                    i = 0;
                    // The portal scan runs after the room scan and can overwrite a room index. An
                    // object that is both in a room and attached to a portal is recorded as a
                    // portal.
                    foreach (MiloPortal portal in portals.Values)
                    {
                        // The attached-object array is rebuilt for every object in every set.
                        // Non-Guid entries are skipped, and a Guid that FindObject cannot resolve
                        // gives a null slot.
                        TargetObjectDef[] portalObjectDefs = portal.Portal.GetParameter<Object[]>(ParamNames.MLOPORTAL_ATTACHED_OBJECTS, ParamDefaults.MLOPORTAL_ATTACHED_OBJECTS)
                            .OfType<Guid>()
                            .ToArray()
                            .Select(attachedObjectGuid => obj.MyScene.FindObject(attachedObjectGuid))
                            .ToArray();

                        // For each portal, its children are tested before its attached objects.
                        // The first portal that matches either way ends the scan, so a later
                        // portal cannot claim the object.
                        if (portal.Children.Contains(obj))
                        {
                            if (!p_assigned.ContainsKey(portal))
                                p_assigned.Add(portal, new List<TargetObjectDef>());

                            p_assigned[portal].Add(obj);
                            // The top bit marks the index as a portal index.
                            index = i;
                            // Setting the top bit makes the index negative, which marks it as a
                            // portal index rather than a room index. Portal 2 becomes 0x80000002,
                            // which is written as -2147483646.
                            index |= Int32.MinValue;
                            break;
                        }
                        else if (portalObjectDefs.Contains(obj))
                        {
                            // The top bit marks the index as a portal index.
                            index = i;
                            index |= Int32.MinValue;
                            break;
                        }
                        i++;
                    }

                    // An index of 0 is also a valid result, meaning the first room (limbo, which
                    // is always added first) or the first portal before its top bit is set. So
                    // objects in limbo or in room slot 0 are also reported here. Only objects
                    // found nowhere keep the initial 0 silently.
                    if (index == 0)
                    {
                        // Log some kind of error and void this report as potentially
                        // wildly innacurate.
                        Log.Log__ErrorCtx(obj.Name, "The interior group {0} has object {1} listed that is neither in a room nor attached to a portal!",
                            kvp.Key, obj.Name);
                    }

                    // The location is added even when the error above was logged, which keeps the
                    // locations list and the entities list the same length and in step.
                    items.Add(index);

                    // Set members are written with -1 as the last argument, whereas the main
                    // entities list below passes a running count for each entity it writes.
                    XElement entity_def = SceneSerialiserIMAP._AsCEntityDef(branch, new Entity(obj), new Entity(archetype.Object), -1);
                    container_entities_set.Add(entity_def);

                    // A referenced object with a file makes that file's base name a dependency of
                    // the container. For DLC projects, a referenced object that is new DLC content
                    // gets the map prefix added first, when AppendMapPrefixIfRequired calls for
                    // it.
                    if (obj.IsRefObject() && !String.IsNullOrEmpty(obj.RefFile))
                    {
                        String name = Path.GetFileNameWithoutExtension(obj.RefFile);
                        if (Entity.Branch.Project.IsDLC && obj.RefObject.IsNewDLCObject())
                        {
                            name = MapAsset.AppendMapPrefixIfRequired(Entity.Branch.Project, name);
                        }

                        container.AddDependency(name);
                    }
                }

                // Despite its name, the variable holds newline-separated values. The leading and
                // trailing newlines place each int on its own line inside the int_array element,
                // for example "\n0\n-2147483646\n".
                string commaSeperated = string.Join("\n", items);
                commaSeperated = "\n" + commaSeperated + "\n";
                XElement locElement = Xml.CreateElementWithText(container_set_entry, "locations", commaSeperated);
                // The content attribute marks the newline-separated text as an integer array, with
                // one value per entity in this set.
                XAttribute intArray = new XAttribute("content", "int_array");
                locElement.Add(intArray);
                container_set_entry.Add(locElement);
                container_set_entry.Add(container_entities_set);
            }

            // Last thing is to remove all the assigned children from their parents, leaving only the unassigned ones.
            foreach (KeyValuePair<MiloRoom, List<TargetObjectDef>> kvp in assigned)
            {
                // Removal is deferred until every set has been written, so an object listed in
                // several sets is still found in its room for each of them. Afterwards each room's
                // children are only objects outside all sets.
                foreach (TargetObjectDef obj in kvp.Value)
                    kvp.Key.Children.Remove(obj);
            }
            foreach (KeyValuePair<MiloPortal, List<TargetObjectDef>> kvp in p_assigned)
            {
                foreach (TargetObjectDef obj in kvp.Value)
                    kvp.Key.Children.Remove(obj);
            }


            // Create our entities list with the remaining unassigned archetypes.
            XElement entities_element = new XElement("entities");
            {
                // count numbers only the entities actually written. It skips set members and so
                // stays equal to each entity's position in this entities element.
                int count = 0;
                foreach (Archetype child_archetype in entries)
                {
                    if (!child_archetype.Object.IsPartOfAnEntitySet())
                    {
                        XElement child_entity = SceneSerialiserIMAP._AsCEntityDef(branch, new Entity(child_archetype.Object), new Entity(archetype.Object), count++);
                        entities_element.Add(child_entity);
                    }

                    // Dependencies are collected for every entry, including any that the
                    // entity-set test just above kept out of the entities element.
                    if (child_archetype.Object.IsRefObject() && !String.IsNullOrEmpty(child_archetype.Object.RefFile))
                    {
                        String name = Path.GetFileNameWithoutExtension(child_archetype.Object.RefFile);
                        if (Entity.Branch.Project.IsDLC && child_archetype.Object.RefObject.IsNewDLCObject())
                        {
                            name = MapAsset.AppendMapPrefixIfRequired(Entity.Branch.Project, name);
                        }
                        container.AddDependency(name);
                    }
                }
                parent.Add(entities_element);

                // Get all our archetype objects that AREN'T part of an entity set and apply them to the rooms.
                List<TargetObjectDef> unassigned = entries.Where(entry => !entry.Object.IsPartOfAnEntitySet()).Select(entry => entry.Object).ToList();

                // Create our rooms list
                XElement rooms_element = new XElement("rooms");
                // unassigned applies the same filter, in the same order, as the entities loop
                // above, so IndexOf on it gives an entity's position there. Rooms write those
                // positions into attachedObjects, and are listed in the same order the set scan
                // used, so set location values point at the right room Item.
                foreach (KeyValuePair<TargetObjectDef, MiloRoom> kvp in rooms)
                {
                    XElement room_element = SceneSerialiserITYP.AsCMloRoomDef(rooms_element, kvp.Value, unassigned);
                    rooms_element.Add(room_element);
                }
                parent.Add(rooms_element);

                // Create our portals list
                XElement portals_element = new XElement("portals");
                // Portals are written in the dictionary order the set scan used for portal
                // indices, and each one resolves its attached objects against unassigned.
                foreach (KeyValuePair<TargetObjectDef, MiloPortal> kvp in portals)
                {
                    XElement portal_element = SceneSerialiserITYP.AsCMloPortalDef(portals_element, kvp.Value, room_lst, unassigned);
                    portals_element.Add(portal_element);
                }
                parent.Add(portals_element);

                // If the entity sets have been created then add them to the file
                if(entitiesSetElement.Elements().Any())
                {
                    // entitySets is added only when at least one set produced an Item; otherwise
                    // the element is left out entirely.
                    parent.Add(entitiesSetElement);
                }

                // Timecycle spheres are gathered from the whole interior hierarchy and added last,
                // after the entities, rooms, portals and any entity sets.
                SceneSerialiserITYP.SerialiseTimecycleSpheres(archetype.Object, parent);
            }

            return parent;
        }
        #endregion // Protected Methods

        #region CompositeEntityTypes

        /// <summary>
        /// Create CCompositeEntityType XElement for use in ITYP CMapTypes->archetypes
        /// </summary>
        /// <param name="compositeEntityType"></param>
        /// <returns></returns>
        protected static XElement AsCCompositeEntityType(CompositeEntityType compositeEntityType)
        {
            // The Item is written in this order: Name, lodDist, flags, specialAttribute, start
            // model or imap, end model or imap, PtFxAssetName, Animations, then the box and the
            // sphere.
            XElement parent = new XElement("Item");

            // The box starts default-constructed. It grows with the start and end models when they
            // are not imap groups, and with every animated object.
            BoundingBox3f boundingBox = new BoundingBox3f();
            // The start object's scene is used to resolve skeleton roots for every animated object
            // of this type.
            Scene scene = compositeEntityType.StartObject.MyScene;
            // LOD distance, flags and special attribute all come from the start object only; the
            // end object does not affect them.
            float lodDist = SceneOverrideIntegrator.Instance.GetObjectLODDistance(compositeEntityType.StartObject);
            uint flags = Flags.GetFlags(compositeEntityType.StartObject);
            int specialAttribute = compositeEntityType.StartObject.GetAttribute(AttrNames.OBJ_ATTRIBUTE, AttrDefaults.OBJ_ATTRIBUTE);

            // This clears bit 17 (0x00020000) of the start object's flags. All other bits pass
            // through unchanged.
            flags &= 0xFFFDFFFF;

            Xml.CreateElementWithText(parent, "Name", compositeEntityType.Name);
            Xml.CreateElementWithValueAttribute(parent, "lodDist", lodDist.ToString());
            Xml.CreateElementWithValueAttribute(parent, "flags", flags.ToString("d"));
            Xml.CreateElementWithValueAttribute(parent, "specialAttribute", specialAttribute);

            // StatedAnim imap group dummy support.  Need to reference the child imap directly and export the parent's name 
            // rather than de-reference and export the children.

            String objectOrGroupName = compositeEntityType.StartObject.GetObjectName();
            // An imap group dummy is referenced by its imapName parameter instead of its model
            // name, and it adds nothing to the bounding box.
            if (compositeEntityType.StartObject.IsIMAPGroupDummy())
            {
                objectOrGroupName = compositeEntityType.StartObject.GetParameter<String>("imapName", PropDefaults.IMAP_GROUP_DUMMY_NAME);
                // A missing imapName is logged, and the element is still written, possibly with
                // null text.
                if (null == objectOrGroupName)
                {
                    Log.Log__ErrorCtx(compositeEntityType.StartObject.Name, "StatedAnim state object {0} is an imap group, but name property is not set!", compositeEntityType.StartObject.Name);
                }
                Xml.CreateElementWithText(parent, "StartImapFile", objectOrGroupName);
            }
            else
            {
                boundingBox.Expand(compositeEntityType.StartObject.GetLocalBoundingBox());
                Xml.CreateElementWithText(parent, "StartModel", objectOrGroupName);
            }

            objectOrGroupName = compositeEntityType.EndObject.GetObjectName();
            if (compositeEntityType.EndObject.IsIMAPGroupDummy())
            {
                objectOrGroupName = compositeEntityType.EndObject.GetParameter<String>("imapName", PropDefaults.IMAP_GROUP_DUMMY_NAME);
                if (null == objectOrGroupName)
                {
                    Log.Log__ErrorCtx(compositeEntityType.EndObject.Name, "StatedAnim state object {0} is an imap group, but name property is not set!", compositeEntityType.EndObject.Name);
                }
                Xml.CreateElementWithText(parent, "EndImapFile", objectOrGroupName);
                // Don't expand the bounding box from this object as we've exported it as an index name rather than a literal model.
            }
            else
            {
                boundingBox.Expand(compositeEntityType.EndObject.GetLocalBoundingBox());
                Xml.CreateElementWithText(parent, "EndModel", objectOrGroupName);
            }

            // NOTE: This can be null if no effects were specified.
            Xml.CreateElementWithText(parent, "PtFxAssetName", compositeEntityType.PtfxAssetName);

            // Calculate our animation entities, calculate our beginning and end manually.
            XElement animations = new XElement("Animations");
            // Each animated object gets an Item naming its model, its animation dictionary and its
            // clip, then the phase range and its 2dfx. AnimName repeats the model name.
            foreach (TargetObjectDef animatedObject in compositeEntityType.AnimationObjects)
            {
                XElement anim = new XElement("Item");
                animations.Add(anim);

                Xml.CreateElementWithText(anim, "AnimatedModel", animatedObject.GetObjectName());
                Xml.CreateElementWithText(anim, "AnimDict", animatedObject.GetAttribute(AttrNames.OBJ_ANIM, AttrDefaults.OBJ_ANIM));
                Xml.CreateElementWithText(anim, "AnimName", animatedObject.GetObjectName());

                float punchInPhase = 0;
                float punchOutPhase = 1;
                // The start and end frames come from the proxy object, so they are the same for
                // every animated object of this type.
                int animStart = compositeEntityType.ProxyObject.GetAttribute(AttrNames.STATEDANIM_ANIM_START, AttrDefaults.STATEDANIM_ANIM_START);
                int animEnd = compositeEntityType.ProxyObject.GetAttribute(AttrNames.STATEDANIM_ANIM_END, AttrDefaults.STATEDANIM_ANIM_END);

                // The phases start at 0 and 1, but both are assigned through the out parameters
                // from the object's "visibility" track between the proxy's start and end frames.
                LORVIVIO.SceneXml.Utils.AnimationUtil.CalculateRelativeAnimRange(animatedObject, "visibility", animStart, animEnd, out punchInPhase, out punchOutPhase);
                Xml.CreateElementWithValueAttribute(anim, "punchInPhase", punchInPhase);
                Xml.CreateElementWithValueAttribute(anim, "punchOutPhase", punchOutPhase);

                List<Definition> fxdefs = new List<Definition>();
                // When the animated object has a skeleton root, effects are gathered from that
                // root with isSkeleton set, which skips the DontExport and active checks. A root
                // that cannot be found gives no effects.
                if (animatedObject.SkeletonRootGuid != Guid.Empty)
                {
                    // The skeleton root is looked up in the start object's scene, not the animated
                    // object's own scene.
                    TargetObjectDef skeletonroot = scene.FindObject(animatedObject.SkeletonRootGuid);
                    if (null != skeletonroot)
                        ProcessScene2DFX(scene, fxdefs, skeletonroot, true);
                }
                else
                {
                    ProcessScene2DFX(scene, fxdefs, animatedObject);
                }

                // effectsData is added to the Item even when no effect was found, so it can be
                // empty.
                XElement defs2dfx = new XElement("effectsData");
                anim.Add(defs2dfx);
                foreach (Definition fxdef in fxdefs)
                {
                    // Each Definition renders itself relative to the animated object. A null
                    // result is dropped and the other effects still go in.
                    XNode fxelement = fxdef.ToMETA2dfx(animatedObject);
                    if (null != fxelement)
                        defs2dfx.Add(fxelement);
                }

                boundingBox.Expand(animatedObject.GetLocalBoundingBox());
            }
            parent.Add(animations);

            Xml.CreateElementWithVectorAttributes(parent, "bbMin", boundingBox.Min);
            Xml.CreateElementWithVectorAttributes(parent, "bbMax", boundingBox.Max);

            // The bounding sphere is derived from the finished box, so it covers every part that
            // expanded the box.
            BoundingSpheref sphere = new BoundingSpheref(boundingBox);
            Xml.CreateElementWithVectorAttributes(parent, "bsCentre", sphere.Centre);
            Xml.CreateElementWithValueAttribute(parent, "bsRadius", sphere.Radius);

            return parent;
        }

        #endregion // CompositeEntityTypes

        #region Extensions (Definition)

        private XElement AsCCompositeEntityParticleEffect(Extension extension, ObjectDef rootObject, CompositeEntityType compositeEntity)
        {
            if (extension.Object.GetAttribute(AttrNames.TWODFX_PARTICLE_DONTEXPORT, AttrDefaults.TWODFX_PARTICLE_DONTEXPORT))
                return null;

            return new XElement("Item");
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="extension"></param>
        /// <returns></returns>
        protected static XElement AsCExtensionDef(Extension extension, EffectCollection effectCollection)
        {
            // Anything that is not a 2dfx object yields null and logs nothing.
            if (extension.Object.Is2dfx())
            {
                // The tests run in this order and the first match wins, so an object that would
                // pass two tests is written as the earlier kind. Both ladder kinds share one
                // builder, which tells them apart itself.
                if (extension.Object.Is2dfxAudioEmitter())
                    return AsCExtensionDefAudioEmitter(extension);
                else if (extension.Object.Is2dfxBuoyancy())
                    return AsCExtensionDefBuoyancy(extension);
                else if (extension.Object.Is2dfxDecal())
                    return AsCExtensionDefDecal(extension);
                else if (extension.Object.Is2dfxExplosionEffect())
                    return AsCExtensionDefExplosionEffect(extension);
                else if (extension.Object.Is2dfxLadderFx() || extension.Object.Is2dfxRSLadder())
                    return AsCExtensionDefLadder(extension);
                else if (extension.Object.Is2dfxLightEffect())
                    return null;
                else if (extension.Object.Is2dfxLightShaft())
                    return AsCExtensionDefLightShaft(extension);
                else if (extension.Object.Is2dfxProcObject())
                    return AsCExtensionDefProcObject(extension);
                else if (extension.Object.Is2dfxScript())
                    return AsCExtensionDefScript(extension);
                else if (extension.Object.Is2dfxParticleEffect())
                    return AsCExtensionDefParticleEffect(extension, effectCollection);
                else if (extension.Object.Is2dfxScrollbar())
                    return AsCExtensionDefScrollbars(extension);
                else if (extension.Object.Is2dfxSpawnPoint())
                    return AsCExtensionDefSpawnPoint(extension);
                else if (extension.Object.Is2dfxSwayableEffect())
                {
                    // Swayable and WalkDontWalk helpers log a warning against the extension's
                    // parent object and yield null, so they are left out of the archetype.
                    Log.Log__WarningCtx(extension.Parent.Name, "Swayable helpers are currently not supported.");
                    return null;
                } 
                else if (extension.Object.Is2dfxWalkDontWalk())
                {
                    Log.Log__WarningCtx(extension.Parent.Name, "WalkDontWalk helpers are currently not supported.");
                    return null;
                } 
                else if (extension.Object.Is2dfxRsWindDisturbance())
                    return AsCExtensionDefWindDisturbance(extension);
                else if (extension.Object.Is2dfxDoor())
                    return AsCExtensionDefDoor(extension);
                else if (extension.Object.Is2dfxExpression())
                    return AsCExtensionDefExpression(extension);
                else
                {
                    // Any other 2dfx kind is logged as an error and yields null. The rest of the
                    // archetype, including its other extensions, is still written.
                    String message = String.Format("Unrecognised 2dfx type: the serialiser doesn't know about the CExtensionDef required for object {0}.", extension.Object.Name);
                    Log.Log__ErrorCtx(extension.Object.Name, message);
                    return (null);
                }
            }
            else 
            {
                return (null);
            }
        }
        protected static XElement AsCExtensionDefCommon(Extension extension, bool buildOffsetPosition = true)
        {
            // Every extension builder starts here. The framework element is re-typed to
            // CExtensionDef, and each caller then gives it its own type name.
            XElement parent = LORVIVIO.SceneXml.MapExport.Framework.SceneSerialiserITYP<ITYPContainer>.AsFwExtensionDef(extension);
            parent.SetAttributeValue("type", "CExtensionDef");

            // offsetPosition is the extension's translation in its parent's space, taken from
            // NodeTransform times the inverse of the parent's transform. With no parent, the
            // default-constructed matrix stands in for that inverse. The wind builder passes false
            // and writes its own offset.
            if (buildOffsetPosition)
            {
                Matrix34f parentTransform = new Matrix34f();
                if (extension.Object.HasParent())
                    parentTransform = extension.Object.Parent.NodeTransform.Inverse();

                Matrix34f relativeTransform = extension.Object.NodeTransform * parentTransform;

                Vector3f offsetPosition = relativeTransform.Translation;
                Xml.CreateElementWithVectorAttributes(parent, "offsetPosition", offsetPosition);
            }

            return parent;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="extension"></param>
        /// <returns></returns>
        protected static XElement AsCExtensionDefAudioEmitter(Extension extension)
        {
            XElement parent = AsCExtensionDefCommon(extension, true);
            parent.SetAttributeValue("type", "CExtensionDefAudioEmitter");
            
            // The rotation uses the transposed form: the transposed node transform times the
            // inverse of the transposed parent transform. This differs from the untransposed
            // product that the common offset uses.
            Matrix34f tranNodeTransform = extension.Object.NodeTransform.Transpose();
            Matrix34f tranParentTransform = new Matrix34f();
            Matrix34f inverseParentTransform = new Matrix34f();
            if (extension.Object.HasParent())
            {
                tranParentTransform = extension.Object.Parent.NodeTransform.Transpose();
                inverseParentTransform = tranParentTransform.Inverse();
            }
            Matrix34f relativeTransform = tranNodeTransform * inverseParentTransform;
            Quaternionf offsetOrientation = new Quaternionf(relativeTransform);
            Xml.CreateElementWithVectorAttributes(parent, "offsetRotation", offsetOrientation);

            string soundName = extension.Object.GetAttribute<string>(AttrNames.TWODFX_AUDIO_EMITTER_EFFECT, AttrDefaults.TWODFX_AUDIO_EMITTER_EFFECT);
            // The sound name is hashed with atStringHash; only the hash is written, as effectHash,
            // and the name itself is not stored.
            uint soundHash = LORVIVIO.ManagedRage.StringHashUtil.atStringHash(soundName);

            Xml.CreateElementWithValueAttribute<uint>(parent, "effectHash", soundHash);

            return (parent);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="archtype"></param>
        /// <param name="modelAudioCollisionRAVEName"></param>
        /// <returns></returns>
        protected static XElement CExtensionDefAudioCollisionSettings(Archetype archtype, String modelAudioCollisionRAVEName)
        {
            // This is built without the common extension base. The Item carries the archetype
            // name, a zero offset and the collision settings name as text.
            XElement parent  = Xml.CreateElementWithAttribute<String>(null, "Item", "type", "CExtensionDefAudioCollisionSettings");

            Xml.CreateElementWithText(parent, "name", archtype.Name);
            Xml.CreateElementWithVectorAttributes(parent, "offsetPosition", new Vector3f(0, 0, 0));
            Xml.CreateElementWithText(parent, "settings", modelAudioCollisionRAVEName);

            return (parent);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="extension"></param>
        /// <returns></returns>
        protected static XElement AsCExtensionDefBuoyancy(Extension extension)
        {
            // Only the common fields and the type name are written for buoyancy.
            XElement parent = AsCExtensionDefCommon(extension, true);
            parent.SetAttributeValue("type", "CExtensionDefBuoyancy");
            return (parent);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="extension"></param>
        /// <returns></returns>
        protected static XElement AsCExtensionDefDecal(Extension extension)
        {
            XElement parent = AsCExtensionDefCommon(extension, true);
            parent.SetAttributeValue("type", "CExtensionDefDecal");
            
            // The decal rotation uses the untransposed product, NodeTransform times the inverse
            // parent transform, the same product as the common offset.
            Matrix34f parentTransform = new Matrix34f();
            if (extension.Object.HasParent())
                parentTransform = extension.Object.Parent.NodeTransform.Inverse();

            Matrix34f relativeTransform = extension.Object.NodeTransform * parentTransform;

            // Explicit calculation because the side-effects within ToRadians are causing a merge conflict.
            Quaternionf offsetOrientation = new Quaternionf(relativeTransform);
            Xml.CreateElementWithVectorAttributes(parent, "offsetRotation", offsetOrientation);

            String decalName = extension.Object.GetAttribute(AttrNames.TWODFX_DECAL_NAME, AttrDefaults.TWODFX_DECAL_NAME);
            // An empty decal name is replaced by the default name, so the element is never written
            // with empty text.
            if ("" == decalName)
                decalName = AttrDefaults.TWODFX_DECAL_NAME;

            Xml.CreateElementWithText(parent, "decalName", decalName);

            int decalType = extension.Object.GetAttribute<int>(AttrNames.TWODFX_DECAL_TRIGGER, AttrDefaults.TWODFX_DECAL_TRIGGER);
            Xml.CreateElementWithValueAttribute<int>(parent, "decalType", decalType);

            int boneTag;
            bool attachToAll = extension.Object.GetAttribute(AttrNames.TWODFX_DECAL_ATTACH_TO_ALL, AttrDefaults.TWODFX_DECAL_ATTACH_TO_ALL);
            // With attach-to-all set, boneTag is -1 and the per-bone attribute is not read at all.
            if (attachToAll)
            {
                boneTag = -1;
            }
            else
            {
                boneTag = extension.Object.GetAttribute(AttrNames.TWODFX_DECAL_ATTACH, AttrDefaults.TWODFX_DECAL_ATTACH);
            }

            Xml.CreateElementWithValueAttribute<int>(parent, "boneTag", boneTag);

            float scale = extension.Object.GetAttribute<float>(AttrNames.TWODFX_DECAL_SCALE, AttrDefaults.TWODFX_DECAL_SCALE);
            Xml.CreateElementWithValueAttribute<float>(parent, "scale", scale);

            // The probability is read as an int attribute and then widened to float.
            float probability = extension.Object.GetAttribute<int>(AttrNames.TWODFX_PARTICLE_PROBABILITY, AttrDefaults.TWODFX_PARTICLE_PROBABILITY);
            Xml.CreateElementWithValueAttribute<float>(parent, "probability", probability);

            // Decal flags are computed from the object and written last, after probability.
            uint decalFlags = Flags.GetDecalFlags(extension.Object);
            Xml.CreateElementWithValueAttribute<uint>(parent, "flags", decalFlags);

            return (parent);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="extension"></param>
        /// <returns></returns>
        protected static XElement AsCExtensionDefExplosionEffect(Extension extension)
        {
            XElement parent = AsCExtensionDefCommon(extension, true);
            parent.SetAttributeValue("type", "CExtensionDefExplosionEffect");
            
            Matrix34f parentTransform = new Matrix34f();
            if (extension.Object.HasParent())
                parentTransform = extension.Object.Parent.NodeTransform.Inverse();

            Matrix34f relativeTransform = extension.Object.NodeTransform * parentTransform;

            // Explicit calculation because the side-effects within ToRadians are causing a merge conflict.
            Quaternionf offsetOrientation = new Quaternionf(relativeTransform);
            Xml.CreateElementWithVectorAttributes(parent, "offsetRotation", offsetOrientation);

            int explosionType = extension.Object.GetAttribute(AttrNames.TWODFX_EXPLOSION_TRIGGER, AttrDefaults.TWODFX_EXPLOSION_TRIGGER);

            // As with decals, a boneTag of -1 stands for attaching to every bone; otherwise the
            // explosion's own attach attribute supplies the tag.
            int boneTag;
            bool attachToAll = extension.Object.GetAttribute(AttrNames.TWODFX_EXPLOSION_ATTACH_TO_ALL, AttrDefaults.TWODFX_EXPLOSION_ATTACH_TO_ALL);
            if (attachToAll)
            {
                boneTag = -1;
            }
            else
            {
                boneTag = extension.Object.GetAttribute(AttrNames.TWODFX_EXPLOSION_ATTACH, AttrDefaults.TWODFX_EXPLOSION_ATTACH);
            }

            uint flags = Flags.GetExplosionFlags(extension.Object);

            String explosionName = extension.Object.GetAttribute(AttrNames.TWODFX_EXPLOSION_NAME, AttrDefaults.TWODFX_EXPLOSION_NAME);
            if ("" == explosionName)
                explosionName = AttrDefaults.TWODFX_EXPLOSION_NAME;

            // After offsetRotation the elements follow in this order: explosionName, boneTag,
            // explosionType, flags. An empty explosion name falls back to the default, as decals
            // do.
            Xml.CreateElementWithText(parent, "explosionName", explosionName);
            Xml.CreateElementWithValueAttribute<int>(parent, "boneTag", boneTag);
            Xml.CreateElementWithValueAttribute<int>(parent, "explosionType", explosionType);
            Xml.CreateElementWithValueAttribute<uint>(parent, "flags", flags);

            return (parent);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="extension"></param>
        /// <returns></returns>
        protected static XElement AsCExtensionDefParticleEffect(Extension extension, EffectCollection effectCollection)
        {
            // Don't-export and inactive particle helpers are dropped before any element is built,
            // so they leave no trace in the extensions list.
            if (extension.Object.GetAttribute(AttrNames.TWODFX_PARTICLE_DONTEXPORT, AttrDefaults.TWODFX_PARTICLE_DONTEXPORT))
                return (null);

            if (!extension.Object.IsActive())
                return (null);

            XElement parent = AsCExtensionDefCommon(extension, true);
            parent.SetAttributeValue("type", "CExtensionDefParticleEffect");
            
            Matrix34f tranNodeTransform = extension.Object.NodeTransform.Transpose();
            Matrix34f tranParentTransform = new Matrix34f();
            Matrix34f inverseParentTransform = new Matrix34f();
            if (extension.Object.HasParent())
            {
                tranParentTransform = extension.Object.Parent.NodeTransform.Transpose();
                inverseParentTransform = tranParentTransform.Inverse();
            }
            Matrix34f relativeTransform = tranNodeTransform * inverseParentTransform;
            Quaternionf offsetOrientation = new Quaternionf(relativeTransform);
            Xml.CreateElementWithVectorAttributes(parent, "offsetRotation", offsetOrientation);

            String fxName = extension.Object.GetAttribute(SceneXml.AttrNames.TWODFX_PARTICLE_NAME, AttrDefaults.TWODFX_PARTICLE_NAME);
            if ("" == fxName)
                fxName = AttrDefaults.TWODFX_PARTICLE_NAME;

            // The map name is the export file name without extension. Together with the effect
            // name and the parent's name, it picks the trigger type from the effect collection.
            string mapName = Path.GetFileNameWithoutExtension(extension.Object.MyScene.ExportFilename);
            EffectCollection.PtfxTriggerType fxType = effectCollection.GetAssetTriggerTypeForEffect(fxName, extension.Object.Parent.Name, mapName);

            Xml.CreateElementWithText(parent, "fxName", fxName);
            Xml.CreateElementWithValueAttribute<int>(parent, "fxType", (int)fxType);

            int boneTag = extension.Object.GetAttribute(AttrNames.TWODFX_PARTICLE_ATTACH, AttrDefaults.TWODFX_PARTICLE_ATTACH);
            bool attachToAll = extension.Object.GetAttribute(AttrNames.TWODFX_PARTICLE_ATTACH_TO_ALL, AttrDefaults.TWODFX_PARTICLE_ATTACH_TO_ALL);
            // Unlike decals, the per-bone tag is always read first, then replaced by -1 when
            // attach-to-all is set.
            if (attachToAll)
            {
                boneTag = -1;
            }
            Xml.CreateElementWithValueAttribute<int>(parent, "boneTag", boneTag);

            float scale = extension.Object.GetAttribute<float>(AttrNames.TWODFX_PARTICLE_SCALE, AttrDefaults.TWODFX_PARTICLE_SCALE);
            Xml.CreateElementWithValueAttribute<float>(parent, "scale", scale);

            float probability = extension.Object.GetAttribute<int>(AttrNames.TWODFX_PARTICLE_PROBABILITY, AttrDefaults.TWODFX_PARTICLE_PROBABILITY);
            Xml.CreateElementWithValueAttribute<float>(parent, "probability", probability);

            uint particleFlags = Flags.GetParticleFlags(extension.Object);
            Xml.CreateElementWithValueAttribute<uint>(parent, "flags", particleFlags);

            int tintR = extension.Object.GetAttribute<int>(AttrNames.TWODFX_PARTICLE_COLOUR_R, AttrDefaults.TWODFX_PARTICLE_COLOUR_R);
            int tintG = extension.Object.GetAttribute<int>(AttrNames.TWODFX_PARTICLE_COLOUR_G, AttrDefaults.TWODFX_PARTICLE_COLOUR_G);
            int tintB = extension.Object.GetAttribute<int>(AttrNames.TWODFX_PARTICLE_COLOUR_B, AttrDefaults.TWODFX_PARTICLE_COLOUR_B);
            int tintA = extension.Object.GetAttribute<int>(AttrNames.TWODFX_PARTICLE_COLOUR_A, AttrDefaults.TWODFX_PARTICLE_COLOUR_A);
            // The tint channels are passed as raw 0 to 255 values in a Vector4f, alpha included,
            // and are not scaled to the 0 to 1 range.
            Xml.CreateColor32Element(parent, "color", new Vector4f((float)tintR, (float)tintG, (float)tintB, (float)tintA), false);

            return (parent);
        }

        /// <summary>
        /// 
        /// </summary> 
        /// <param name="extension"></param>
        /// <returns></returns>
        protected static XElement AsCExtensionDefLightEffect(Extension extension)
        {
            // A light marked don't-export yields null before any other attribute or parameter is
            // read.
            bool dontExport = extension.Object.GetAttribute(AttrNames.TWODFX_LIGHT_DONT_EXPORT, AttrDefaults.TWODFX_LIGHT_DONT_EXPORT);
            if (dontExport)
            {
                return null;
            }
            // Scalar settings come from object attributes, while colour, cone sizes, intensity,
            // falloff and the shadow map come from light parameters through ParamHelpers.
            int flashiness = extension.Object.GetAttribute<int>(AttrNames.TWODFX_LIGHT_FLASHINESS, AttrDefaults.TWODFX_LIGHT_FLASHINESS);
            float volIntensity = extension.Object.GetAttribute<float>(AttrNames.TWODFX_LIGHT_VOLUME_INTENSITY, AttrDefaults.TWODFX_LIGHT_VOLUME_INTENSITY);
            float volSizeScale = extension.Object.GetAttribute<float>(AttrNames.TWODFX_LIGHT_VOLUME_SIZE, AttrDefaults.TWODFX_LIGHT_VOLUME_SIZE);
            int boneTag = extension.Object.GetAttribute<int>(AttrNames.TWODFX_LIGHT_ATTACH, AttrDefaults.TWODFX_LIGHT_ATTACH);
            float coronaSize = extension.Object.GetAttribute<float>(AttrNames.TWODFX_LIGHT_CORONA_SIZE, AttrDefaults.TWODFX_LIGHT_CORONA_SIZE);
            float coronaIntensity = extension.Object.GetAttribute<float>(AttrNames.TWODFX_LIGHT_CORONA_INTENSITY, AttrDefaults.TWODFX_LIGHT_CORONA_INTENSITY);
            float coronaZBias = extension.Object.GetAttribute<float>(AttrNames.TWODFX_LIGHT_CORONA_ZBIAS, AttrDefaults.TWODFX_LIGHT_CORONA_ZBIAS);
            String projectedTextureKeyString = extension.Object.GetAttribute<string>(AttrNames.TWODFX_LIGHT_SHADOW_NAME, AttrDefaults.TWODFX_LIGHTPHOTO_SHADOW_NAME);

            Vector3f parm_color = ParamHelpers.GetLightParam<Vector3f>(extension.Object, ParamNames.TWODFX_LIGHT_COLOUR, ParamDefaults.TWODFX_LIGHT_COLOUR);
            // A colour of 1.0 becomes 255. Values outside 0 to 1 are not clamped here.
            Vector3i color = (parm_color*255).ToVector3i();

            String projectionMapPath = ParamHelpers.GetLightParam<string>(extension.Object, ParamNames.TWODFX_LIGHT_SHADOW_MAP, ParamDefaults.TWODFX_LIGHT_SHADOW_MAP);
            float hotspot = ParamHelpers.GetLightParam<float>(extension.Object, ParamNames.TWODFX_LIGHT_HOTSPOT, ParamDefaults.TWODFX_LIGHT_HOTSPOT);
            float falloff = ParamHelpers.GetLightParam<float>(extension.Object, ParamNames.TWODFX_LIGHT_FALLSIZE, ParamDefaults.TWODFX_LIGHT_FALLSIZE);
            // The hotspot and falloff sizes are halved to give the inner and outer cone angles; a
            // 60 hotspot becomes 30.
            hotspot /= 2.0f;
            falloff /= 2.0f;
            float intensity = ParamHelpers.GetLightParam<float>(extension.Object, ParamNames.TWODFX_LIGHT_INTENSITY, ParamDefaults.TWODFX_LIGHT_INTENSITY);
            float falloffDistance = ParamHelpers.GetLightParam<float>(extension.Object, ParamNames.TWODFX_LIGHT_ATTENUATION_END, ParamDefaults.TWODFX_LIGHT_ATTENUATION_END);
            Vector3f volOuterColour = ParamHelpers.GetLightParam<Vector3f>(extension.Object, ParamNames.TWODFX_LIGHT_VOL_OUTER_COLOUR, ParamDefaults.TWODFX_LIGHT_VOL_OUTER_COLOUR);
            // The outer volume colour is scaled by 255 in the same way as the main colour before
            // it is converted to integers.
            Vector3i volOuterColourI = (volOuterColour * 255).ToVector3i();
            float volOuterIntensity = ParamHelpers.GetLightParam<float>(extension.Object, ParamNames.TWODFX_LIGHT_VOL_OUTER_COLOUR_INTEN, ParamDefaults.TWODFX_LIGHT_VOL_OUTER_COLOUR_INTEN);
            float volOuterExponent = ParamHelpers.GetLightParam<float>(extension.Object, ParamNames.TWODFX_LIGHT_VOL_OUTER_COLOUR_EXP, ParamDefaults.TWODFX_LIGHT_VOL_OUTER_COLOUR_EXP);
            uint lightFlags = Flags.GetLightFlags(extension.Object);
            // 0xf00fff is the default passed to GetTimeFlags. A result of 0 is only warned about,
            // and the light is still written.
            uint timeFlags = Flags.GetTimeFlags(extension.Object, 0xf00fff);
            if (timeFlags == 0)
            {
                Log.Log__WarningCtx(extension.Object.Name, "Light object {0} has no time set. The light won't be visible.", extension.Object.Name);
            }
            int lightType = ParamHelpers.GetLightParam<int>(extension.Object, ParamNames.TWODFX_LIGHT_TYPE, ParamDefaults.TWODFX_LIGHT_TYPE);
            Flags.TwodfxLightTypes lType = Flags.TwodfxLightTypes.TWODFX_LIGHT_STANDARD;
            // Light type 0 or 1 maps to standard, 6 maps to capsule, and every other value above 1
            // maps to spot.
            if (lightType > 1)
            {
                if (lightType == 6)
                {
                    lType = Flags.TwodfxLightTypes.TWODFX_LIGHT_CAPSULE;
                }
                else
                {
                    lType = Flags.TwodfxLightTypes.TWODFX_LIGHT_SPOT;
                }
            }
            float exponentialFalloff = ParamHelpers.GetLightParam<float>(extension.Object, ParamNames.TWODFX_LIGHT_EXP_FALLOFF, ParamDefaults.TWODFX_LIGHT_EXP_FALLOFF);

            // Check that the path to the projection map actually exists.
            if ((projectionMapPath != null) && (!System.IO.File.Exists(projectionMapPath)))
            {
                // A projection map path that does not exist on disc is logged and set to null, so
                // it cannot replace the shadow attribute below.
                Log.Log__WarningCtx(extension.Object.Name, "The light's ({0}) projection texture {1} does not exist on your machine. Won't be considered.",
                            extension.Object.Name, projectionMapPath);
                projectionMapPath = null;
            }

            // Check for non-defaulted shadow map attribute
            if ((projectedTextureKeyString == AttrDefaults.TWODFX_LIGHTPHOTO_SHADOW_NAME) 
                && (projectionMapPath != null))
            {
                // The projection map path is used only when the shadow attribute still has its
                // default value. A non-default attribute takes precedence, and the warning below
                // records both values.
                projectedTextureKeyString = projectionMapPath;
            }
            else if (projectionMapPath != null)
            {
                Log.Log__WarningCtx(extension.Object.Name, "Shadow map ATTRIBUTE on light {0} is set to non-default {1}. Overriding the artist's defined Projection map {2}!\n",
                    extension.Object.Name, projectedTextureKeyString, projectionMapPath);
            }

            // Only the base file name is hashed, so "c:/tex/spot.dds" and "spot" give the same
            // projectedTextureKey.
            projectedTextureKeyString = Path.GetFileNameWithoutExtension(projectedTextureKeyString);
            uint projectedTextureKey = StringHashUtil.atStringHash(projectedTextureKeyString);

            float capRange = ParamHelpers.GetLightParam<float>(extension.Object, ParamNames.TWODFX_LIGHT_CAPSULE_WIDTH, ParamDefaults.TWODFX_LIGHT_CAPSULE_WIDTH);

            //=============== END PARAMETER BLOCK CONSTRUCTION ==============

            // Create xml element

            // Set up the xml component
            XElement parent = AsCExtensionDefCommon(extension, true);
            parent.SetAttributeValue("type", "CExtensionDefLightEffect");

            // Calculate rotation
            Matrix34f parentTransform = new Matrix34f();
            if (extension.Object.HasParent())
                parentTransform = extension.Object.Parent.NodeTransform.Inverse();
            // offsetRotation comes from the untransposed product, while direction and tangent
            // below come from the transposed inertial transform.
            Matrix34f relativeTransform = extension.Object.NodeTransform * parentTransform;

            Quaternionf offsetOrientation = new Quaternionf(relativeTransform);

            Xml.CreateElementWithVectorAttributes(parent, "offsetRotation", offsetOrientation);

            // Get the inertial transform.
            Matrix34f tranNodeTransform = extension.Object.NodeTransform.Transpose();
            Matrix34f tranParentTransform = new Matrix34f();
            Matrix34f inverseParentTransform = new Matrix34f();
            if (extension.Object.HasParent())
            {
                tranParentTransform = extension.Object.Parent.NodeTransform.Transpose();
                inverseParentTransform = tranParentTransform.Inverse();
            }
            Matrix34f inertialTransform = tranNodeTransform * inverseParentTransform;

            // Convert inertial transform into quaternion
            Quaternionf interiorQuad = new Quaternionf(inertialTransform);
            // direction is the negated C axis and tangent the negated A axis of the inertial
            // transform. Each is normalised before it is written.
            Vector3f direction = -inertialTransform.C;
            direction.Normalise();

            Vector3f tangent = -inertialTransform.A;
            tangent.Normalise();

            // Snarf relevant values out of the inertial transform.

            Vector4f cull_plane = ParamHelpers.GetLightParam<Vector4f>(extension.Object, ParamNames.TWODFX_LIGHT_CULLPLANE, ParamDefaults.TWODFX_LIGHT_CULLPLANE);
            // Only the plane normal's X, Y and Z are rotated into the light's frame and
            // renormalised. W is kept as read, or replaced by the falloff distance when the cull
            // plane is off.
            Vector3f inverseCullPlane = new Vector3f(cull_plane.X, cull_plane.Y, cull_plane.Z);

            // Inverse, rotate untranslate the inertial transform so that inverseCullPlane can be projected into its frame
            Matrix34f inertialInverse = new Matrix34f(inertialTransform);
            // Translation is cleared so that only the rotation is inverted for the cull-plane
            // normal; the W distance is not transformed.
            inertialInverse.Translation = new Vector3f(0, 0, 0);
            inertialInverse = inertialInverse.Inverse();

            // Do the projection, normalise, stick back into vector4
            inertialInverse.Transform(inverseCullPlane);
            inverseCullPlane.Normalise();
            cull_plane.X = inverseCullPlane.X;
            cull_plane.Y = inverseCullPlane.Y;
            cull_plane.Z = inverseCullPlane.Z;

            bool use_cullplane = ParamHelpers.GetLightParam<bool>(extension.Object, ParamNames.TWODFX_LIGHT_USE_CULLPLANE, AttrDefaults.TWODFX_LIGHT_USE_CULLPLANE);
            if (!use_cullplane)
            {   // If we're not actually using the cullplane value, replace with falloff
                // With the cull plane disabled, W holds the falloff distance instead.
                cull_plane.W = falloffDistance;
            }

            // Create a pseudo-random byte for the light.
            Byte lightHash = extension.Object.AttributeGuid.ToByteArray()[0];

            // Create the inertial matrix node
            XElement inertial = new XElement("posn");
            // posn holds the inertial transform's translation and is written in addition to the
            // common offsetPosition. lightHash, just above, is the first byte of the object's
            // attribute Guid, so it is the same on every export of the same object.
            Xml.CreateElementWithValueAttribute<float>(inertial, "x", inertialTransform.Translation.X);
            Xml.CreateElementWithValueAttribute<float>(inertial, "y", inertialTransform.Translation.Y);
            Xml.CreateElementWithValueAttribute<float>(inertial, "z", inertialTransform.Translation.Z);
            parent.Add(inertial);

            // Convert colour to XML-ifiable colour
            XElement colourElem = new XElement("colour");
            Xml.CreateElementWithValueAttribute<int>(colourElem, "r", color.X);
            Xml.CreateElementWithValueAttribute<int>(colourElem, "g", color.Y);
            Xml.CreateElementWithValueAttribute<int>(colourElem, "b", color.Z);
            parent.Add(colourElem);

            // Create the intensity element
            Xml.CreateElementWithValueAttribute<float>(parent, "intensity", intensity);

            // Create the flashiness element
            Xml.CreateElementWithValueAttribute<int>(parent, "flashiness", flashiness);

            // Create the flags element
            Xml.CreateElementWithValueAttribute<uint>(parent, "flags", lightFlags);

            // Create the boneTag element
            Xml.CreateElementWithValueAttribute<int>(parent, "boneTag", boneTag);

            // Create the light type element
            Xml.CreateElementWithValueAttribute<uint>(parent, "lightType", (uint)lType);

            // groupId attribute
            Xml.CreateElementWithValueAttribute<int>(parent, "groupId", 0);

            // Create the timeflags attribute
            Xml.CreateElementWithValueAttribute<uint>(parent, "timeFlags", timeFlags);

            // Create the cullplane attribute
            XElement cull_plane_element = new XElement("cullingPlane");
            Xml.CreateElementWithValueAttribute<float>(cull_plane_element, "x", cull_plane.X);
            Xml.CreateElementWithValueAttribute<float>(cull_plane_element, "y", cull_plane.Y);
            Xml.CreateElementWithValueAttribute<float>(cull_plane_element, "z", cull_plane.Z);
            Xml.CreateElementWithValueAttribute<float>(cull_plane_element, "w", cull_plane.W);
            parent.Add(cull_plane_element);

            // Create falloff element
            Xml.CreateElementWithValueAttribute(parent, "falloff", falloffDistance);

            // Create falloffExponent element
            Xml.CreateElementWithValueAttribute(parent, "falloffExponent", exponentialFalloff);

            // Create volIntensity element
            Xml.CreateElementWithValueAttribute(parent, "volIntensity", volIntensity);

            // Create volSizeScale element                
            Xml.CreateElementWithValueAttribute(parent, "volSizeScale", volSizeScale);

            // Create the volOuterColour element
            XElement volOuterColourElem = new XElement("volOuterColour");
            Xml.CreateElementWithValueAttribute<int>(volOuterColourElem, "r", volOuterColourI.X);
            Xml.CreateElementWithValueAttribute<int>(volOuterColourElem, "g", volOuterColourI.Y);
            Xml.CreateElementWithValueAttribute<int>(volOuterColourElem, "b", volOuterColourI.Z);
            parent.Add(volOuterColourElem);

            // Create volOuterColourIntensity element
            Xml.CreateElementWithValueAttribute<float>(parent, "volOuterColourIntensity", volOuterIntensity);

            // Create volOuterExponent
            Xml.CreateElementWithValueAttribute<float>(parent, "volOuterExponent", volOuterExponent);

            // Create lightHash
            Xml.CreateElementWithValueAttribute<byte>(parent, "lightHash", lightHash);

            // Create volOuterIntensity 
            Xml.CreateElementWithValueAttribute<int>(parent, "volOuterIntensity", 0);

            // Create coronaSize
            Xml.CreateElementWithValueAttribute<float>(parent, "coronaSize", coronaSize);

            // Create all the corona size adjust nonsense, currently being unused      
            Xml.CreateElementWithValueAttribute<float>(parent, "coronaSizeAdjustNear", 0);
            Xml.CreateElementWithValueAttribute<float>(parent, "coronaSizeAdjustFar", 0);      
            Xml.CreateElementWithValueAttribute<float>(parent, "coronaSizeAdjustDistance", 0);           

            // Create coronaIntensity
            Xml.CreateElementWithValueAttribute<float>(parent, "coronaIntensity", coronaIntensity);

            // Create coronaZBias
            Xml.CreateElementWithValueAttribute<float>(parent, "coronaZBias", coronaZBias);

            // Create projectTextureKey
            Xml.CreateElementWithValueAttribute<uint>(parent, "projectedTextureKey", projectedTextureKey);

            // Create direction
            XElement directionElement = new XElement("direction");
            Xml.CreateElementWithValueAttribute<float>(directionElement, "x", direction.X);
            Xml.CreateElementWithValueAttribute<float>(directionElement, "y", direction.Y);
            Xml.CreateElementWithValueAttribute<float>(directionElement, "z", direction.Z);
            parent.Add(directionElement);

            // Create coneInnerAngle
            Xml.CreateElementWithValueAttribute<float>(parent, "coneInnerAngle", hotspot);

            // Create tangent
            XElement tangentElement = new XElement("tangent");
            Xml.CreateElementWithValueAttribute<float>(tangentElement, "x", tangent.X);
            Xml.CreateElementWithValueAttribute<float>(tangentElement, "y", tangent.Y);
            Xml.CreateElementWithValueAttribute<float>(tangentElement, "z", tangent.Z);
            parent.Add(tangentElement);

            // Create coneOuterAngle
            Xml.CreateElementWithValueAttribute<float>(parent, "coneOuterAngle", falloff);

            // Create extents element
            XElement extentElement = new XElement("extents");
            // extents carries the capsule width in X, with Y and Z always 0. groupId and
            // volOuterIntensity are likewise always written as 0.
            Xml.CreateElementWithValueAttribute<float>(extentElement, "x", capRange);
            Xml.CreateElementWithValueAttribute<float>(extentElement, "y", 0);
            Xml.CreateElementWithValueAttribute<float>(extentElement, "z", 0);
            parent.Add(extentElement);

            return (parent);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="extension"></param>
        /// <returns></returns>
        protected static XElement AsCExtensionDefLightShaft(Extension extension)
        {
            XElement parent = AsCExtensionDefCommon(extension, true);
            parent.SetAttributeValue("type", "CExtensionDefLightShaft");
            
            // The inertial transform uses the transposed form. The corners are the shaft's
            // half-size rectangle in its local XY plane, mapped through that transform.
            Matrix34f tranNodeTransform = extension.Object.NodeTransform.Transpose();
            Matrix34f tranParentTransform = new Matrix34f();
            Matrix34f inverseParentTransform = new Matrix34f();
            if (extension.Object.HasParent())
            {
                tranParentTransform = extension.Object.Parent.NodeTransform.Transpose();
                inverseParentTransform = tranParentTransform.Inverse();
            }
            tranNodeTransform.Inverse();
            Matrix34f inertialTransform = tranNodeTransform * inverseParentTransform;

            // We only need this baked orientation.
            Matrix34f inertialOrientation = new Matrix34f(inertialTransform);
            inertialOrientation.Translation = new Vector3f();
            inertialOrientation = inertialOrientation.Inverse();

            // Calculate rotation
            Matrix34f relativeTransform = new Matrix34f(tranNodeTransform);
            // With its translation zeroed, relativeTransform only rotates, so it turns the
            // direction attributes into a direction without moving them.
            relativeTransform.Translation = new Vector3f(0.0f, 0.0f, 0.0f);

            // offsetRotation here comes from the inertial transform, not from the untransposed
            // product that most other extensions use.
            Quaternionf offsetOrientation = new Quaternionf(inertialTransform);
            Xml.CreateElementWithVectorAttributes(parent, "offsetRotation", offsetOrientation);

            // The parameters hold full sizes, so they are halved into half-extents for the corner
            // offsets.
            float length = (extension.Object.GetParameter<float>(ParamNames.TWODFX_LIGHTSHAFT_LENGTH, ParamDefaults.TWODFX_LIGHTSHAFT_LENGTH) / 2.0f);
            float width = (extension.Object.GetParameter<float>(ParamNames.TWODFX_LIGHTSHAFT_WIDTH, ParamDefaults.TWODFX_LIGHTSHAFT_WIDTH) / 2.0f);
            // With a length of 4 and a width of 2, the half-sizes are 2 and 1, so the local
            // corners are (1,-2), (1,2), (-1,2) and (-1,-2) in XY, with Z at 0.
            Vector3f[] corners = new Vector3f[]{new Vector3f(width, -length, 0.0f), 
                                                    new Vector3f(width, length, 0.0f),
                                                    new Vector3f(-width, length, 0.0f),
                                                    new Vector3f(-width, -length, 0.0f),
                                                    };

            // The corners are emitted in reverse array order: A is (-w,-l), B is (-w,l), C is
            // (w,l), and D is (w,-l).
            Vector3f cornerA = (inertialTransform * corners[3]);
            Vector3f cornerB = (inertialTransform * corners[2]);
            Vector3f cornerC = (inertialTransform * corners[1]);
            Vector3f cornerD = (inertialTransform * corners[0]);

            // The length written to the file is the length attribute, kept apart from the length
            // parameter used for the corners above.
            float length_attr = extension.Object.GetAttribute<float>(AttrNames.TWODFX_LIGHTSHAFT_LENGTH, AttrDefaults.TWODFX_LIGHTSHAFT_LENGTH);
            float intensity = extension.Object.GetAttribute<float>(AttrNames.TWODFX_LIGHTSHAFT_INTENSITY, AttrDefaults.TWODFX_LIGHTSHAFT_INTENSITY);
            uint flags = Flags.GetLightShaftFlags(extension.Object);

            // Calculate the direction.
            float dir_x = extension.Object.GetAttribute<float>(AttrNames.TWODFX_LIGHTSHAFT_DIRECTION_X, AttrDefaults.TWODFX_LIGHTSHAFT_DIRECTION_X);
            float dir_y = extension.Object.GetAttribute<float>(AttrNames.TWODFX_LIGHTSHAFT_DIRECTION_Y, AttrDefaults.TWODFX_LIGHTSHAFT_DIRECTION_Y);
            float dir_z = extension.Object.GetAttribute<float>(AttrNames.TWODFX_LIGHTSHAFT_DIRECTION_Z, AttrDefaults.TWODFX_LIGHTSHAFT_DIRECTION_Z);

            Vector3f direction = new Vector3f(dir_x, dir_y, dir_z);
            relativeTransform.Transform(direction);
            direction.Normalise();

            // Calculate the colour.
            int col_r = extension.Object.GetAttribute<int>(AttrNames.TWODFX_LIGHTSHAFT_COLOUR_R, AttrDefaults.TWODFX_LIGHTSHAFT_COLOUR_R);
            int col_g = extension.Object.GetAttribute<int>(AttrNames.TWODFX_LIGHTSHAFT_COLOUR_G, AttrDefaults.TWODFX_LIGHTSHAFT_COLOUR_G);
            int col_b = extension.Object.GetAttribute<int>(AttrNames.TWODFX_LIGHTSHAFT_COLOUR_B, AttrDefaults.TWODFX_LIGHTSHAFT_COLOUR_B);

            float directionAmt = extension.Object.GetAttribute<float>(AttrNames.TWODFX_LIGHTSHAFT_DIRECTION_AMOUNT, AttrDefaults.TWODFX_LIGHTSHAFT_DIRECTION_AMOUNT);
            float softness = extension.Object.GetAttribute<float>(AttrNames.TWODFX_LIGHTSHAFT_SOFTNESS, AttrDefaults.TWODFX_LIGHTSHAFT_SOFTNESS);
            int densityType = extension.Object.GetAttribute<int>(AttrNames.TWODFX_LIGHTSHAFT_DENSITY_TYPE, AttrDefaults.TWODFX_LIGHTSHAFT_DENSITY_TYPE);
            int volumeType = extension.Object.GetAttribute<int>(AttrNames.TWODFX_LIGHTSHAFT_VOLUME_TYPE, AttrDefaults.TWODFX_LIGHTSHAFT_VOLUME_TYPE);
            float fadeInStart = extension.Object.GetAttribute<float>(AttrNames.TWODFX_LIGHTSHAFT_FADE_IN_TIME_START, AttrDefaults.TWODFX_LIGHTSHAFT_FADE_IN_TIME_START);
            float fadeInEnd = extension.Object.GetAttribute<float>(AttrNames.TWODFX_LIGHTSHAFT_FADE_IN_TIME_END, AttrDefaults.TWODFX_LIGHTSHAFT_FADE_IN_TIME_END);
            float fadeOutStart = extension.Object.GetAttribute<float>(AttrNames.TWODFX_LIGHTSHAFT_FADE_OUT_TIME_START, AttrDefaults.TWODFX_LIGHTSHAFT_FADE_OUT_TIME_START);
            float fadeOutEnd = extension.Object.GetAttribute<float>(AttrNames.TWODFX_LIGHTSHAFT_FADE_OUT_TIME_END, AttrDefaults.TWODFX_LIGHTSHAFT_FADE_OUT_TIME_END);
            float fadeDistanceStart = extension.Object.GetAttribute<float>(AttrNames.TWODFX_LIGHTSHAFT_FADE_DISTANCE_START, AttrDefaults.TWODFX_LIGHTSHAFT_FADE_DISTANCE_START);
            float fadeDistanceEnd = extension.Object.GetAttribute<float>(AttrNames.TWODFX_LIGHTSHAFT_FADE_DISTANCE_END, AttrDefaults.TWODFX_LIGHTSHAFT_FADE_DISTANCE_END);
            int flashiness = extension.Object.GetAttribute<int>(AttrNames.TWODFX_LIGHTSHAFT_FLASHINESS, AttrDefaults.TWODFX_LIGHTSHAFT_FLASHINESS);

            Xml.CreateElementWithVectorAttributes(parent, "cornerA", cornerA);
            Xml.CreateElementWithVectorAttributes(parent, "cornerB", cornerB);
            Xml.CreateElementWithVectorAttributes(parent, "cornerC", cornerC);
            Xml.CreateElementWithVectorAttributes(parent, "cornerD", cornerD);
            Xml.CreateElementWithVectorAttributes(parent, "direction", direction);
            Xml.CreateElementWithValueAttribute<float>(parent, "length", length_attr);
            Xml.CreateElementWithValueAttribute<float>(parent, "intensity", intensity);
            Xml.CreateElementWithValueAttribute<uint>(parent, "flags", flags);
            Xml.CreateElementWithValueAttribute<float>(parent, "softness", softness);
            Xml.CreateElementWithValueAttribute<float>(parent, "directionAmount", directionAmt);
            Xml.CreateElementWithValueAttribute<int>(parent, "densityType", densityType);
            Xml.CreateElementWithValueAttribute<int>(parent, "volumeType", volumeType);
            // The colour channels are divided by 255 here, so 255 becomes 1.0. This is the reverse
            // of the particle tint, which passes raw values.
            Xml.CreateColor32Element(parent, "color", new Vector3f(col_r/255.0f, col_g/255.0f, col_b/255.0f), true);
            Xml.CreateElementWithValueAttribute<float>(parent, "fadeInTimeStart", fadeInStart);
            Xml.CreateElementWithValueAttribute<float>(parent, "fadeInTimeEnd", fadeInEnd);
            Xml.CreateElementWithValueAttribute<float>(parent, "fadeOutTimeStart", fadeOutStart);
            Xml.CreateElementWithValueAttribute<float>(parent, "fadeOutTimeEnd", fadeOutEnd);
            Xml.CreateElementWithValueAttribute<float>(parent, "fadeDistanceStart", fadeDistanceStart);
            Xml.CreateElementWithValueAttribute<float>(parent, "fadeDistanceEnd", fadeDistanceEnd);
            Xml.CreateElementWithValueAttribute<int>(parent, "flashiness", flashiness);

            return (parent);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="extension"></param>
        /// <returns></returns>
        protected static XElement AsCExtensionDefScrollbars(Extension extension)
        {
            XElement parent = AsCExtensionDefCommon(extension, true);
            parent.SetAttributeValue("type", "CExtensionDefScrollbars");
            
            // Height, type and point count come from parameters rather than attributes.
            float height = extension.Object.GetParameter<float>(ParamNames.TWODFX_SCROLLBARS_HEIGHT, ParamDefaults.TWODFX_SCROLLBARS_HEIGHT);
            int type = extension.Object.GetParameter<int>(ParamNames.TWODFX_SCROLLBARS_TYPE, ParamDefaults.TWODFX_SCROLLBARS_TYPE);
            int numPoints = extension.Object.GetParameter<int>(ParamNames.TWODFX_SCROLLBARS_NUMPOINTS, ParamDefaults.TWODFX_SCROLLBARS_NUMPOINTS);

            Xml.CreateElementWithValueAttribute<float>(parent, "height", height);
            Xml.CreateElementWithValueAttribute<int>(parent, "scrollbarsType", type);

            XElement pointsElement = new XElement("points");
            parent.Add(pointsElement);

            // The first sub-object is skipped, so at most numPoints-1 points are written. When
            // numPoints is 1 or less, the points element stays empty.
            if ((numPoints - 1) > 0)
            {
                // Each point is a child's translation in the extension's own frame: the inverse
                // node transform times the child's node transform. numPoints only decides whether
                // the loop runs at all; inside it, every sub-object after the first is written.
                Matrix34f inverseNodeTransform = extension.Object.NodeTransform.Inverse();
                int childCounter = 0;
                foreach (TargetObjectDef child in extension.Object.SubObjects)
                {
                    if (0 != childCounter)
                    {
                        Matrix34f relativeTransform = inverseNodeTransform * child.NodeTransform;
                        Vector3f pos = relativeTransform.Translation;

                        Xml.CreateElementWithVectorAttributes(pointsElement, "Item", pos);
                    }
                    childCounter++;
                }
            }

            return (parent);
        }

        /// <summary>
        /// This is different because it's actually a simple helper, but needs to be built
        /// in a way that makes it translationally invariant in the game.
        /// </summary>
        /// <param name="extension"></param>
        /// <returns></returns>
        protected static XElement AsCExtensionDefSpawnPoint(Extension extension)
        {
            XElement parent = AsCExtensionDefCommon(extension, true);
            parent.SetAttributeValue("type", "CExtensionDefSpawnPoint");
            
            // The spawn point rotation uses the transposed form relative to the parent, as the
            // audio emitter does.
            Matrix34f tranNodeTransform = extension.Object.NodeTransform.Transpose();
            Matrix34f tranParentTransform = new Matrix34f();
            Matrix34f inverseParentTransform = new Matrix34f();
            if (extension.Object.HasParent())
            {
                tranParentTransform = extension.Object.Parent.NodeTransform.Transpose();
                inverseParentTransform = tranParentTransform.Inverse();
            }

            Matrix34f relativeTransform = tranNodeTransform * inverseParentTransform;
            Quaternionf offsetOrientation = new Quaternionf(relativeTransform);
            Xml.CreateElementWithVectorAttributes(parent, "offsetRotation", offsetOrientation);

            // spawnType and groupType come from parameters. The ped model set, start and end
            // times, availability, leave time and radius come from attributes.
            String spawnType = extension.Object.GetParameter<String>(ParamNames.TWODFX_SPAWNPOINT_SPAWNTYPE, ParamDefaults.TWODFX_SPAWNPOINT_SPAWNTYPE);
            String spawnGroupType = extension.Object.GetParameter<String>(ParamNames.TWODFX_SPAWNPOINT_GROUPTYPE, ParamDefaults.TWODFX_SPAWNPOINT_GROUPTYPE);

            String spawnModel = extension.Object.GetAttribute(AttrNames.TWODFX_SPAWNPOINT_MODEL_SET, AttrDefaults.TWODFX_SPAWNPOINT_MODEL_SET);

            int startTime = extension.Object.GetAttribute(AttrNames.TWODFX_SPAWNPOINT_START_TIME, AttrDefaults.TWODFX_SPAWNPOINT_START_TIME);
            int endTime = extension.Object.GetAttribute(AttrNames.TWODFX_SPAWNPOINT_END_TIME, AttrDefaults.TWODFX_SPAWNPOINT_END_TIME);

            int intAvailability = extension.Object.GetAttribute(AttrNames.TWODFX_SPAWNPOINT_AVAILABILITY, AttrDefaults.TWODFX_SPAWNPOINT_AVAILABILITY);
            // The availability integer is cast to the enum and written as its name. A value with
            // no named member is written as its number, because that is what the enum's ToString
            // gives.
            SpawnPointAvailability availability = (SpawnPointAvailability)intAvailability;

            float timeTillPedLeaves = extension.Object.GetAttribute(AttrNames.TWODFX_SPAWNPOINT_TIME_TILL_PED_LEAVES, AttrDefaults.TWODFX_SPAWNPOINT_TIME_TILL_PED_LEAVES);
            float radius = extension.Object.GetAttribute(AttrNames.TWODFX_SPAWNPOINT_RADIUS, AttrDefaults.TWODFX_SPAWNPOINT_RADIUS);

            Xml.CreateElementWithText(parent, "spawnType", spawnType);
            Xml.CreateElementWithText(parent, "pedType", spawnModel);
            Xml.CreateElementWithText(parent, "groupType", spawnGroupType);

            Xml.CreateElementWithValueAttribute<int>(parent, "start", startTime);
            Xml.CreateElementWithValueAttribute<int>(parent, "end", endTime);
            Xml.CreateElementWithText(parent, "AvailabilityInMpSp", availability.ToString());
            Xml.CreateElementWithValueAttribute<float>(parent, "TimeTillPedLeaves", timeTillPedLeaves);
            Xml.CreateElementWithValueAttribute<float>(parent, "Radius", radius);

            // Spawn flags are written as an enum string rather than as a number.
            Xml.CreateElementWithText(parent, "flags", SpawnPointFlags.GetEnumString(extension.Object));

            return (parent);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="extension"></param>
        /// <returns></returns>
        protected static XElement AsCExtensionDefSwayableEffect(Extension extension)
        {
            XElement parent = AsCExtensionDefCommon(extension, true);
            parent.SetAttributeValue("type", "CExtensionDefSwayableEffect");
            
            Matrix34f parentTransform = new Matrix34f();
            if (extension.Object.HasParent())
                parentTransform = extension.Object.Parent.NodeTransform.Inverse();

            Matrix34f relativeTransform = extension.Object.NodeTransform * parentTransform;

            // Explicit calculation because the side-effects within ToRadians are causing a merge conflict.
            Quaternionf offsetOrientation = new Quaternionf(relativeTransform);
            Xml.CreateElementWithVectorAttributes(parent, "offsetRotation", offsetOrientation);

            int boneId = extension.Object.GetAttribute(AttrNames.TWODFX_SWAYABLE_BONEID, AttrDefaults.TWODFX_SWAYABLE_BONEID);
            float lowWindSpeed = extension.Object.GetAttribute(AttrNames.TWODFX_SWAYABLE_LOW_WIND_SPEED, AttrDefaults.TWODFX_SWAYABLE_LOW_WIND_SPEED);
            float lowWindAmplitude = extension.Object.GetAttribute(AttrNames.TWODFX_SWAYABLE_LOW_WIND_AMPLITUDE, AttrDefaults.TWODFX_SWAYABLE_LOW_WIND_AMPLITUDE);
            float highWindSpeed = extension.Object.GetAttribute(AttrNames.TWODFX_SWAYABLE_HIGH_WIND_SPEED, AttrDefaults.TWODFX_SWAYABLE_HIGH_WIND_SPEED);
            float highWindAmplitude = extension.Object.GetAttribute(AttrNames.TWODFX_SWAYABLE_HIGH_WIND_AMPLITUDE, AttrDefaults.TWODFX_SWAYABLE_HIGH_WIND_AMPLITUDE);

            Xml.CreateElementWithValueAttribute<int>(parent, "boneTag", boneId);
            Xml.CreateElementWithValueAttribute<float>(parent, "lowWindSpeed", lowWindSpeed);
            Xml.CreateElementWithValueAttribute<float>(parent, "lowWindAmplitude", lowWindAmplitude);
            Xml.CreateElementWithValueAttribute<float>(parent, "highWindSpeed", highWindSpeed);
            Xml.CreateElementWithValueAttribute<float>(parent, "highWindAmplitude", highWindAmplitude);

            return (parent);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="extension"></param>
        /// <returns></returns>
        protected static XElement AsCExtensionDefProcObject(Extension extension)
        {
            XElement parent = AsCExtensionDefCommon(extension, true);
            parent.SetAttributeValue("type", "CExtensionDefProcObject");
            
            Matrix34f parentTransform = new Matrix34f();
            if (extension.Object.HasParent())
                parentTransform = extension.Object.Parent.NodeTransform.Inverse();

            Matrix34f relativeTransform = extension.Object.NodeTransform * parentTransform;

            // Explicit calculation because the side-effects within ToRadians are causing a merge conflict.
            Quaternionf offsetOrientation = new Quaternionf(relativeTransform);
            Xml.CreateElementWithVectorAttributes(parent, "offsetRotation", offsetOrientation);

            // Only the hash of the object name is written, as objectHash; the name itself is not
            // stored.
            String objectName = extension.Object.GetAttribute<string>(AttrNames.TWODFX_PROC_OBJECT, AttrDefaults.TWODFX_PROC_OBJECT);
            uint objectHashcode = LORVIVIO.ManagedRage.StringHashUtil.atStringHash(objectName);

            // The radii are read by literal parameter name, with 0 as the default. The spacing,
            // scale and Z-offset ranges come from attributes and are cast to float.
            float radiusInner = extension.Object.GetParameter<float>("radiusInner", 0.0f);
            float radiusOuter = extension.Object.GetParameter<float>("radiusOuter", 0.0f);

            float spacing = (float)extension.Object.GetAttribute(AttrNames.TWODFX_PROC_SPACING, AttrDefaults.TWODFX_PROC_SPACING);

            float minScale = (float)extension.Object.GetAttribute(AttrNames.TWODFX_PROC_MIN_SCALE, AttrDefaults.TWODFX_PROC_MIN_SCALE);
            float maxScale = (float)extension.Object.GetAttribute(AttrNames.TWODFX_PROC_MAX_SCALE, AttrDefaults.TWODFX_PROC_MAX_SCALE);
            float minScaleZ = (float)extension.Object.GetAttribute(AttrNames.TWODFX_PROC_MIN_SCALE_Z, AttrDefaults.TWODFX_PROC_MIN_SCALE_Z);
            float maxScaleZ = (float)extension.Object.GetAttribute(AttrNames.TWODFX_PROC_MAX_SCALE_Z, AttrDefaults.TWODFX_PROC_MAX_SCALE_Z);

            float minZOffset = (float)extension.Object.GetAttribute(AttrNames.TWODFX_PROC_MIN_Z_OFFSET, AttrDefaults.TWODFX_PROC_MIN_Z_OFFSET);
            float maxZOffset = (float)extension.Object.GetAttribute(AttrNames.TWODFX_PROC_MAX_Z_OFFSET, AttrDefaults.TWODFX_PROC_MAX_Z_OFFSET);

            uint flags = Flags.GetProcObjectFlags(extension.Object);

            Xml.CreateElementWithValueAttribute<float>(parent, "radiusInner", radiusInner);
            Xml.CreateElementWithValueAttribute<float>(parent, "radiusOuter", radiusOuter);
            Xml.CreateElementWithValueAttribute<float>(parent, "spacing", spacing);
            Xml.CreateElementWithValueAttribute<float>(parent, "minScale", minScale);
            Xml.CreateElementWithValueAttribute<float>(parent, "maxScale", maxScale);
            Xml.CreateElementWithValueAttribute<float>(parent, "minScaleZ", minScaleZ);
            Xml.CreateElementWithValueAttribute<float>(parent, "maxScaleZ", maxScaleZ);
            Xml.CreateElementWithValueAttribute<float>(parent, "minZOffset", minZOffset);
            Xml.CreateElementWithValueAttribute<float>(parent, "maxZOffset", maxZOffset);
            Xml.CreateElementWithValueAttribute<uint>(parent, "objectHash", objectHashcode);
            Xml.CreateElementWithValueAttribute<uint>(parent, "flags", flags);

            return (parent);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="extension"></param>
        /// <returns></returns>
        protected static XElement AsCExtensionDefWalkDontWalk(Extension extension)
        {
            XElement parent = AsCExtensionDefCommon(extension, true);
            parent.SetAttributeValue("type", "CExtensionDefWalkDontWalk");
            return (parent);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="extension"></param>
        /// <returns></returns>
        protected static XElement AsCExtensionDefScriptChild(Extension extension)
        {
            XElement parent = new XElement("Item");
            parent.Add(new XAttribute("type", "CExtensionDefScriptChild"));

            // Calculate local transform
            Matrix34f parentTransform = extension.Object.Parent.NodeTransform.Inverse();
            Matrix34f relativeTransform = extension.Object.NodeTransform * parentTransform;
            // Only the Z Euler angle is kept, so each child records its position and heading in
            // its parent's frame.
            Vector3f rotation = relativeTransform.ToEulers();

            Xml.CreateElementWithVectorAttributes(parent, "position", relativeTransform.Translation);
            Xml.CreateElementWithValueAttribute<float>(parent, "rotationZ", rotation.Z);

            return (parent);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="extension"></param>
        /// <returns></returns>
        protected static XElement AsCExtensionDefScript(Extension extension)
        {
            XElement parent = AsCExtensionDefCommon(extension, true);
            parent.SetAttributeValue("type", "CExtensionDefScript");

            // Set scriptName
            String name = extension.Object.GetAttribute<string>(AttrNames.SCRIPT_NAME, AttrDefaults.SCRIPT_NAME);
            // scriptName is the script name attribute, or its default when that attribute is not
            // set.
            Xml.CreateElementWithText(parent, "scriptName", name);

            XElement children = new XElement("children");
            parent.Add(children);

            List<TargetObjectDef> positions = new List<TargetObjectDef>();
            // Only direct children that are script 2dfx become child Items, each in its own
            // parent's frame. Deeper descendants are not visited.
            foreach (TargetObjectDef obj in extension.Object.Children)
            {
                // Add the child nodes
                if (obj.Is2dfxScript())
                {
                    XElement element = SceneSerialiserITYP.AsCExtensionDefScriptChild(new Extension(obj, extension.Object));
                    children.Add(element);
                }
            }

            return (parent);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="extension"></param>
        /// <returns></returns>
        protected static XElement AsCExtensionDefLadder(Extension extension)
        {
            XElement parent = AsCExtensionDefCommon(extension, true);
            parent.SetAttributeValue("type", "CExtensionDefLadder");

            // RS ladders take this branch, which writes a template, exit flags at both ends and a
            // material. Other ladders build bottom, top and normal from three sub-objects and
            // write only the top exit flag.
            if (extension.Object.Is2dfxRSLadder())
            {
                float height = extension.Object.GetParameter<float>(ParamNames.TWODFX_RSLADDER_HEIGHT, ParamDefaults.TWODFX_RSLADDER_HEIGHT);

                Matrix34f tranNodeTransform = extension.Object.NodeTransform.Transpose();
                Matrix34f tranParentTransform = new Matrix34f();
                Matrix34f inverseParentTransform = new Matrix34f();
                if (extension.Object.HasParent())
                {
                    tranParentTransform = extension.Object.Parent.NodeTransform.Transpose();
                    inverseParentTransform = tranParentTransform.Inverse();
                }
                Matrix34f relativeTransform = tranNodeTransform * inverseParentTransform;
                Quaternionf offsetOrientation = new Quaternionf(relativeTransform);

                // top is the ladder's own world translation, and bottom copies it before the Z
                // offset is added. Both are then moved into parent space by the same matrix.
                Vector3f topPosition = new Vector3f(extension.Object.NodeTransform.Translation);
                Vector3f bottomPosition = new Vector3f(topPosition);
                // The bottom node sits straight below or above the top in world Z by the offset
                // parameter, before both are moved into parent space.
                bottomPosition.Z += extension.Object.GetParameter<float>(ParamNames.TWODFX_RSLADDER_BOTTOM_NODE_Z_OFFSET,
                    ParamDefaults.TWODFX_RSLADDER_BOTTOM_NODE_Z_OFFSET);

                Vector3f top = inverseParentTransform * topPosition;
                Vector3f bottom = inverseParentTransform * bottomPosition;
                // The normal starts as local -Y and is rotated by the ladder's orientation before
                // being normalised, so it points along the ladder's rotated -Y axis.
                Vector3f normal = new Vector3f(0.0f, -1.0f, 0.0f);
                Matrix34f orientationMatrix = new Matrix34f(offsetOrientation);
                orientationMatrix.Transform(normal);
                normal.Normalise();

                String temporaryExtensionName = extension.Object.GetParameter<string>(ParamNames.TWODFX_RSLADDER_TEMPLATE, ParamDefaults.TWODFX_RSLADDER_TEMPLATE);

                bool canGetOffAtBottom = extension.Object.GetAttribute<bool>(AttrNames.TWODFX_RSLADDER_CAN_GET_OFF_AT_BOTTOM, AttrDefaults.TWODFX_RSLADDER_CAN_GET_OFF_AT_BOTTOM);
                bool canGetOffAtTop = extension.Object.GetAttribute<bool>(AttrNames.TWODFX_RSLADDER_CAN_GET_OFF_AT_TOP, AttrDefaults.TWODFX_RSLADDER_CAN_GET_OFF_AT_TOP);

                int materialType = extension.Object.GetParameter<int>(ParamNames.TWODFX_RSLADDER_MATERIAL_TYPE, ParamDefaults.TWODFX_RSLADDER_MATERIAL_TYPE);
                // The material integer is cast to the enum and written as its name, or as its
                // number when no named member matches.
                LadderMaterialTypes materialTypeEnum = (LadderMaterialTypes)materialType;

                Xml.CreateElementWithVectorAttributes(parent, "bottom", bottom);
                Xml.CreateElementWithVectorAttributes(parent, "top", top);
                Xml.CreateElementWithVectorAttributes(parent, "normal", normal);
                Xml.CreateElementWithText(parent, "template", temporaryExtensionName);
                Xml.CreateElementWithValueAttribute<bool>(parent, "canGetOffAtTop", canGetOffAtTop);
                Xml.CreateElementWithValueAttribute<bool>(parent, "canGetOffAtBottom", canGetOffAtBottom);
                Xml.CreateElementWithText(parent, "materialType", materialTypeEnum.ToString());
            }
            else
            {
                Matrix34f parentTransform = new Matrix34f();
                Vector3f translation = new Vector3f();

                // Only the parent's rotation is kept in parentTransform; the parent's translation
                // is kept apart and subtracted from each point first.
                if (extension.Object.HasParent())
                {
                    parentTransform = new Matrix34f(extension.Object.Parent.NodeTransform);
                    translation = new Vector3f(parentTransform.Translation);
                    parentTransform.Translation = new Vector3f();
                }

                bool canGetOffAtTop = extension.Object.GetAttribute<bool>(AttrNames.TWODFX_LADDER_CAN_GET_OFF_AT_TOP, AttrDefaults.TWODFX_LADDER_CAN_GET_OFF_AT_TOP);

                // Generate BOTTOM, TOP, and NORMAL
                Vector3f bottom = new Vector3f(extension.Object.SubObjects[Subobjects.TWODFX_LADDER_BOTTOM].NodeTransform.Translation);
                Vector3f top = new Vector3f(extension.Object.SubObjects[Subobjects.TWODFX_LADDER_TOP].NodeTransform.Translation);
                Vector3f normal = new Vector3f(extension.Object.SubObjects[Subobjects.TWODFX_LADDER_NORMAL].NodeTransform.Translation);

                // Translate the coordinates, relocating them into local space of the Pni extension.
                bottom -= translation;
                top -= translation;
                normal -= translation;

                // Transform the coordinates into filespace.
                parentTransform.Transform(bottom);
                parentTransform.Transform(top);
                parentTransform.Transform(normal);

                // This is the final step, we need to normalise the normal.
                normal -= bottom;
                // This turns the normal point into a direction from bottom. With bottom at (0,0,0)
                // and the normal point at (0,-2,0) after the transform, the result is (0,-1,0).
                normal.Normalise();

                Xml.CreateElementWithVectorAttributes(parent, "bottom", bottom);
                Xml.CreateElementWithVectorAttributes(parent, "top", top);
                Xml.CreateElementWithVectorAttributes(parent, "normal", normal);
                Xml.CreateElementWithValueAttribute<bool>(parent, "canGetOffAtTop", canGetOffAtTop);

            }
            
            return (parent);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="extension"></param>
        /// <returns></returns>
        protected static XElement AsCExtensionDefWindDisturbance(Extension extension)
        {
            // The offset position is written below from the transposed transform, not the common
            // one.
            XElement parent = AsCExtensionDefCommon(extension, false);
            parent.SetAttributeValue("type", "CExtensionDefWindDisturbance");

            Matrix34f tranNodeTransform = extension.Object.NodeTransform.Transpose();

            Matrix34f tranParentTransform = new Matrix34f();
            Matrix34f inverseParentTransform = new Matrix34f();

            if (extension.Object.HasParent())
            {
                tranParentTransform = extension.Object.Parent.NodeTransform.Transpose();
                inverseParentTransform = tranParentTransform.Inverse();
            }

            // relativeTransform supplies both offsetPosition and offsetRotation, so the two are
            // written in the same transposed form.
            Matrix34f relativeTransform = tranNodeTransform * inverseParentTransform;

            Xml.CreateElementWithVectorAttributes(parent, "offsetPosition", relativeTransform.Translation);

            Quaternionf offsetOrientation = new Quaternionf(relativeTransform);
            Xml.CreateElementWithVectorAttributes(parent, "offsetRotation", offsetOrientation);

            int disturbanceType = extension.Object.GetAttribute<int>(AttrNames.TWODFX_WIND_TYPE, AttrDefaults.TWODFX_WIND_TYPE);
            Xml.CreateElementWithValueAttribute<int>(parent, "disturbanceType", disturbanceType);

            int boneTag;
            // A boneTag of -1 again stands for attaching to every bone; otherwise the wind attach
            // attribute supplies the tag.
            bool attachToAll = extension.Object.GetAttribute(AttrNames.TWODFX_WIND_ATTACH_TO_ALL, AttrDefaults.TWODFX_WIND_ATTACH_TO_ALL);
            if (attachToAll)
            {
                boneTag = -1;
            }
            else
            {
                boneTag = extension.Object.GetAttribute(AttrNames.TWODFX_WIND_ATTACH, AttrDefaults.TWODFX_WIND_ATTACH);
            }

            Xml.CreateElementWithValueAttribute<int>(parent, "boneTag", boneTag);

            Vector4f size = new Vector4f();
            // Only type 0 fills size, with the radius in X. Every other type writes a zero vector.
            if (disturbanceType == 0)
                size.X = extension.Object.GetParameter<float>(ParamNames.TWODFX_WIND_SIZE_RADIUS, ParamDefaults.TWODFX_WIND_SIZE_RADIUS);
            Xml.CreateElementWithVectorAttributes(parent, "size", size);

            float strength = extension.Object.GetAttribute<float>(AttrNames.TWODFX_WIND_STRENGTH, AttrDefaults.TWODFX_WIND_STRENGTH);
            Xml.CreateElementWithValueAttribute<float>(parent, "strength", strength);

            // Wind disturbance flags are computed from the object and written last, after
            // strength.
            uint flags = Flags.GetWindDisturbanceFlags(extension.Object);
            Xml.CreateElementWithValueAttribute<uint>(parent, "flags", flags);

            return (parent);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="extension"></param>
        /// <returns></returns>
        protected static XElement AsCExtensionDefDoor(Extension extension)
        {
            XElement parent = AsCExtensionDefCommon(extension, true);
            parent.SetAttributeValue("type", "CExtensionDefDoor");

            Matrix34f parentTransform = new Matrix34f();
            if (extension.Object.HasParent())
                parentTransform = extension.Object.Parent.NodeTransform.Inverse();

            Matrix34f relativeTransform = extension.Object.NodeTransform * parentTransform;

            // Explicit calculation because the side-effects within ToRadians are causing a merge conflict.
            Quaternionf offsetOrientation = new Quaternionf(relativeTransform);
            Xml.CreateElementWithVectorAttributes(parent, "offsetRotation", offsetOrientation);

            bool enableLimitAngle = extension.Object.GetAttribute<bool>(AttrNames.TWODFX_DOOR_ENABLE_LIMIT_ANGLE, AttrDefaults.TWODFX_DOOR_ENABLE_LIMIT_ANGLE);
            bool startsLocked = extension.Object.GetAttribute<bool>(AttrNames.TWODFX_DOOR_STARTS_LOCKED, AttrDefaults.TWODFX_DOOR_STARTS_LOCKED);
            bool canBreak = extension.Object.GetAttribute<bool>(AttrNames.TWODFX_DOOR_CAN_BREAK, AttrDefaults.TWODFX_DOOR_CAN_BREAK);
            // The door settings all come from attributes. The limit angle is read in degrees and
            // converted below; the other values are written as read.
            float limitAngle = extension.Object.GetAttribute<float>(AttrNames.TWODFX_DOOR_LIMIT_ANGLE, AttrDefaults.TWODFX_DOOR_LIMIT_ANGLE);
            float doorTargetRatio = extension.Object.GetAttribute<float>(AttrNames.TWODFX_DOOR_DOOR_TARGET_RATIO, AttrDefaults.TWODFX_DOOR_DOOR_TARGET_RATIO);

            // Pass the float in as radians to save useless conversion time in ITYP->CDoor marshalling.
            float degreesToRadians = (float)Math.PI / 180.0f;

            Xml.CreateElementWithValueAttribute<bool>(parent, "enableLimitAngle", enableLimitAngle);
            Xml.CreateElementWithValueAttribute<bool>(parent, "startsLocked", startsLocked);
            Xml.CreateElementWithValueAttribute<bool>(parent, "canBreak", canBreak);
            // The limit is converted from degrees to radians, so 90 degrees is written as about
            // 1.5708.
            Xml.CreateElementWithValueAttribute<float>(parent, "limitAngle", limitAngle * degreesToRadians);
            // The target ratio is unitless, so it is written as set, without the angle conversion.
            Xml.CreateElementWithValueAttribute<float>(parent, "doorTargetRatio", doorTargetRatio);

            return (parent);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="extension"></param>
        /// <returns></returns>
        protected static XElement AsCExtensionDefExpression(Extension extension)
        {
            XElement parent = AsCExtensionDefCommon(extension, true);
            parent.SetAttributeValue("type", "CExtensionDefExpression");

            Matrix34f parentTransform = new Matrix34f();
            if (extension.Object.HasParent())
                parentTransform = extension.Object.Parent.NodeTransform.Inverse();

            Matrix34f relativeTransform = extension.Object.NodeTransform * parentTransform;

            // Explicit calculation because the side-effects within ToRadians are causing a merge conflict.
            Quaternionf offsetOrientation = new Quaternionf(relativeTransform);
            Xml.CreateElementWithVectorAttributes(parent, "offsetRotation", offsetOrientation);

            // The dictionary, expression and creature metadata names are written as text and fall
            // back to their defaults when unset; the collision flag is written as a value.
            String expressionDictionaryName = extension.Object.GetAttribute<string>(AttrNames.TWODFX_EXPRESSION_DICTIONARY_NAME, AttrDefaults.TWODFX_EXPRESSION_DICTIONARY_NAME);
            String expressionName = extension.Object.GetAttribute<string>(AttrNames.TWODFX_EXPRESSION_NAME, AttrDefaults.TWODFX_EXPRESSION_NAME);
            String creatureMetadataName = extension.Object.GetAttribute<string>(AttrNames.TWODFX_EXPRESSION_CREATURE_METADATA_NAME, AttrDefaults.TWODFX_EXPRESSION_CREATURE_METADATA_NAME);
            bool initialiseOnCollision = extension.Object.GetAttribute<bool>(AttrNames.TWODFX_EXPRESSION_INIT_ON_COLLISION, AttrDefaults.TWODFX_EXPRESSION_INIT_ON_COLLISION);

            Xml.CreateElementWithText(parent, "expressionDictionaryName", expressionDictionaryName);
            Xml.CreateElementWithText(parent, "expressionName", expressionName);
            Xml.CreateElementWithText(parent, "creatureMetadataName", creatureMetadataName);
            Xml.CreateElementWithValueAttribute<bool>(parent, "initialiseOnCollision", initialiseOnCollision);

            return (parent);
        }
        #endregion // Extensions (Definition)

        #region MiloPortal/MiloRoom Specific Functions
        /// <summary>
        /// 
        /// </summary>
        /// <param name="portal"></param>
        /// <param name="room_list"></param>
        /// <param name="entries"></param>
        /// <returns></returns>
        internal static XElement AsCMloPortalDef(XElement parent, MiloPortal portal, String[] room_list, List<TargetObjectDef> entries)
        {
            // Builds one CMloPortalDef: room indices, flags, opacity, audio occlusion hash, mirror
            // priority, four corners in interior space and the positions of attached objects in
            // the entities list.
            Scene scene = portal.Portal.MyScene;
            float oct_off = 0.1f;

            List<String> lst = new List<String>(room_list);

            int room_a = 0;
            int room_b = 0;

            // 0 is written when a side has no room, which is the same value used for limbo.
            if (null != portal.RoomA)
                room_a = lst.IndexOf(portal.RoomA.Name) + 1;

            if (null!= portal.RoomB)
                room_b = lst.IndexOf(portal.RoomB.Name) + 1;

            // The mirror type decides only the corner padding below and is not written itself;
            // mirror priority is written as read.
            int mirror_type = portal.Portal.GetAttribute<int>(AttrNames.MLOPORTAL_MIRROR_TYPE, AttrDefaults.MLOPORTAL_MIRROR_TYPE);
            int mirror_priority = portal.Portal.GetAttribute<int>(AttrNames.MLOPORTAL_MIRROR_PRIORITY, AttrDefaults.MLOPORTAL_MIRROR_PRIORITY);

            Flags.MLOPortalMirrorType mType = (Flags.MLOPortalMirrorType)mirror_type;

            // Flag values are written as decimal strings.
            uint flags = Flags.GetMloPortalFlags(portal.Portal);
            // The attached objects arrive as an object array. Only Guid entries are resolved;
            // other slots stay null in attached_objectDefs, as do Guids that do not resolve.
            Object[] attached_objects = portal.Portal.GetParameter<Object[]>(ParamNames.MLOPORTAL_ATTACHED_OBJECTS, ParamDefaults.MLOPORTAL_ATTACHED_OBJECTS);

            TargetObjectDef[] attached_objectDefs = new TargetObjectDef[attached_objects.Length];
            string audio_hash_str = portal.Portal.GetParameter<string>(ParamNames.MLOPORTAL_AUDIO_OCCL_HASH, ParamDefaults.MLOPORTAL_AUDIO_OCCL_HASH);
            // The audio occlusion name is written only as its hash.
            uint audio_hash = LORVIVIO.ManagedRage.StringHashUtil.atStringHash(audio_hash_str);
            int count = 0;
            foreach (object obj in attached_objects)
            {
                if (obj is Guid)
                    attached_objectDefs[count] = scene.FindObject((Guid)obj);

                count++;
            }

            // Mirror portals use the exact rectangle. Other portals grow by 0.1 on each side, so a
            // width of 2 gives a half-width of 1.1.
            if (mType != Flags.MLOPortalMirrorType.TYPE_NONE)
                oct_off = 0.0f; 

            float length = portal.Portal.GetParameter<float>(ParamNames.MLOPORTAL_LENGTH, ParamDefaults.MLOPORTAL_LENGTH) / 2.0f;
            float width = portal.Portal.GetParameter<float>(ParamNames.MLOPORTAL_WIDTH, ParamDefaults.MLOPORTAL_WIDTH) / 2.0f;

            // The corners use the inverted node rotation with the node translation, then move into
            // the parent's space. The portal's parent is the interior, because portals are read
            // from the interior's direct children.
            Matrix34f inverseParentNodeTransform = portal.Portal.Parent.NodeTransform.Inverse();

            Quaternionf offsetRotation = new Quaternionf(portal.Portal.NodeTransform);
            offsetRotation.Invert();

            Matrix34f mInert = new Matrix34f(offsetRotation);
            mInert.Translation = portal.Portal.NodeTransform.Translation;
            mInert *= inverseParentNodeTransform;

            // The corner order is (+w,-l), (+w,+l), (-w,+l), (-w,-l) in the portal's XY plane. A
            // non-mirror portal 2 wide and 4 long gives X of ±1.1 and Y of ±2.1.
            Vector3f c0 = mInert * new Vector3f(width + oct_off, -length - oct_off, 0.0f);
            Vector3f c1 = mInert * new Vector3f(width + oct_off, length + oct_off, 0.0f);
            Vector3f c2 = mInert * new Vector3f(-width - oct_off, length + oct_off, 0.0f);
            Vector3f c3 = mInert * new Vector3f(-width - oct_off, -length - oct_off, 0.0f);

            float opacity = portal.Portal.GetAttribute<float>(AttrNames.MLOPORTAL_OPACITY, AttrDefaults.MLOPORTAL_OPACITY);
            // This converts an opacity percentage to a byte: 50 becomes 50*255/100 = 127.5, which
            // is cast to 127. Values over 100 wrap around when cast.
            byte opacity_i = (byte)(opacity * 255/100);

            XElement parentXml = new XElement("Item");
            parentXml.Add(new XAttribute("type", "CMloPortalDef"));

            Xml.CreateElementWithValueAttribute<String>(parentXml, "flags", flags.ToString("d"));
            Xml.CreateElementWithValueAttribute<int>(parentXml, "roomFrom", room_a);
            Xml.CreateElementWithValueAttribute<int>(parentXml, "roomTo", room_b);
            Xml.CreateElementWithValueAttribute<byte>(parentXml, "opacity", opacity_i);
            Xml.CreateElementWithValueAttribute<uint>(parentXml, "audioOcclusion", audio_hash);
            Xml.CreateElementWithValueAttribute<int>(parentXml, "mirrorPriority", mirror_priority);

            XElement cornerElement = new XElement("corners");
            parentXml.Add(cornerElement);
            Xml.CreateElementWithVectorAttributes(cornerElement, "Item", c0);
            Xml.CreateElementWithVectorAttributes(cornerElement, "Item", c1);
            Xml.CreateElementWithVectorAttributes(cornerElement, "Item", c2);
            Xml.CreateElementWithVectorAttributes(cornerElement, "Item", c3);

            StringBuilder attached_objs = new StringBuilder();
            {
                count = 0;
                // Each index found is followed by a space, so matches at 0, 4 and 7 give "0 4 7 ".
                for (; count < attached_objectDefs.Length; count++)
                {
                    // Attached objects that are not in entries, such as entity-set members, nulls
                    // or filtered objects, are skipped, so the list can be shorter than the
                    // parameter array.
                    int index = entries.IndexOf(attached_objectDefs[count]);
                    if (index > -1)
                        attached_objs.AppendFormat("{0} ", index);
                }
            }
            XElement attachObjectsElement = Xml.CreateElementWithText(parentXml, "attachedObjects", attached_objs.ToString());
            XAttribute intArray = new XAttribute("content", "int_array");
            attachObjectsElement.Add(intArray);
            return parentXml;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="room"></param>
        /// <returns></returns>
        internal static XElement AsCMloRoomDef(XElement parent, MiloRoom room, List<TargetObjectDef> entries)
        {
            // Get the room's bounding box (from all its children).
            BoundingBox3f bb = room.CalcRoomBounds();

            // Blend, timecycle names, floor and depth are room attributes; flags are computed from
            // the room object.
            float blend = room.Room.GetAttribute<float>(AttrNames.MLOROOM_BLEND, AttrDefaults.MLOROOM_BLEND);
            string timecycle = room.Room.GetAttribute<string>(AttrNames.MLOROOM_TIMECYCLE, AttrDefaults.MLOROOM_TIMECYCLE);
            string secondaryTimecycle = room.Room.GetAttribute<string>(AttrNames.MLOROOM_SECONDARY_TIMECYCLE, AttrDefaults.MLOROOM_SECONDARY_TIMECYCLE);
            uint timecycleHash = 0;
            uint flags = Flags.GetMloRoomFlags(room.Room);
            // The hash is left at 0 when the timecycle is the default name. The name itself is
            // written either way.
            if (timecycle.CompareTo(AttrDefaults.MLOROOM_TIMECYCLE) != 0)
            {
                timecycleHash = LORVIVIO.ManagedRage.StringHashUtil.atStringHash(timecycle);
            }
            int floorId = room.Room.GetAttribute<int>(AttrNames.MLOROOM_ROOM_FLOOR, AttrDefaults.MLOROOM_ROOM_FLOOR);
            int depth = room.Room.GetAttribute<int>(AttrNames.MLOROOM_DEPTH, AttrDefaults.MLOROOM_DEPTH);

            XElement parentXml = new XElement("Item");
            parentXml.Add(new XAttribute("type", "CMloRoomDef"));
            Xml.CreateElementWithText(parentXml, "name", room.Room.GetObjectName());
            Xml.CreateElementWithVectorAttributes(parentXml, "bbMin", bb.Min);
            Xml.CreateElementWithVectorAttributes(parentXml, "bbMax", bb.Max);
            Xml.CreateElementWithValueAttribute<float>(parentXml, "blend", blend);
            Xml.CreateElementWithValueAttribute<uint>(parentXml, "timecycle", timecycleHash);
            Xml.CreateElementWithText(parentXml, "timecycleName", timecycle);
            Xml.CreateElementWithText(parentXml, "secondaryTimecycleName", secondaryTimecycle);
            Xml.CreateElementWithValueAttribute<uint>(parentXml, "flags", flags);
            // portalCount is the size of this room's Portals list. For limbo, that list gains a
            // portal once for each portal side that has no room.
            Xml.CreateElementWithValueAttribute<int>(parentXml, "portalCount", room.Portals.Count);
            Xml.CreateElementWithValueAttribute<int>(parentXml, "floorId", floorId);
            Xml.CreateElementWithValueAttribute<int>(parentXml, "depth", depth);

            StringBuilder attached_objectsBuilder = new StringBuilder();
            // By now Children no longer holds objects that were moved into entity sets. Each
            // remaining child is written as its index, one per line.
            foreach (TargetObjectDef attachedobj in room.Children)
            {
                // Children missing from entries are written as -1.
                attached_objectsBuilder.AppendFormat("{0}{1}", entries.IndexOf(attachedobj), Environment.NewLine);
            }
            XElement attachObjectsElement = Xml.CreateElementWithText(parentXml, "attachedObjects", attached_objectsBuilder.ToString());
            XAttribute intArray = new XAttribute("content", "int_array");
            attachObjectsElement.Add(intArray);

            return parentXml;
        }
        #endregion // MiloPortal/MiloRoom Specific Functions

        #region 2dfx Specific Functions
        /// <summary>
        /// 
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public XElement ToMETA2dfx(XElement parent, TargetObjectDef obj, TargetObjectDef rootObject)
        {
            // Only particle-effect objects are handled; any other kind logs an error and returns
            // null.
            if (obj.Is2dfxParticleEffect())
            {
                return this.ToMETA2dfxParticleEffect(parent, obj, rootObject);
            }
            else
            {
                Log.Log__Error("Unhandled 2dfx type: {0}.", obj.Name);
                return null;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        private XElement ToMETA2dfxCommon(TargetObjectDef obj, int type)
        {
            // The Item names the 2dfx parent, then gives the offset from the relative transform's
            // D vector, the numeric type and the rotation, all relative to the parent in
            // transposed form.
            Matrix34f tranNodeTransform = obj.NodeTransform.Transpose();

            Matrix34f tranParentTransform = new Matrix34f();
            Matrix34f inverseParentTransform = new Matrix34f();
            if (obj.HasParent())
            {
                tranParentTransform = obj.Parent.NodeTransform.Transpose();
                inverseParentTransform = tranParentTransform.Inverse();
            }
            Matrix34f relativeTransform = tranNodeTransform * inverseParentTransform;

            Quaternionf quad = new Quaternionf(relativeTransform);


            // For object name
            XElement parent = new XElement("Item");
            Xml.CreateElementWithText(parent, "fxObjName", obj.Parent.Name);

            // For offset
            Vector3f offset = relativeTransform.D;
            Xml.CreateElementWithVectorAttributes(parent, "fxOffsetPos", offset);

            // For type
            Xml.CreateElementWithValueAttribute<int>(parent, "fxType", type);

            // For quaternion calculation
            Xml.CreateElementWithVectorAttributes(parent, "fxOffsetRot", quad);

            return (parent);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="obj"></param>
        /// <param name="rootObj"></param>
        /// <returns></returns>
        private XElement ToMETA2dfxParticleEffect(XElement parent, TargetObjectDef obj, TargetObjectDef rootObj)
        {
            // Don't-export particle helpers yield null here, as they do in the extension builder.
            if (obj.GetAttribute<bool>(AttrNames.TWODFX_PARTICLE_DONTEXPORT, AttrDefaults.TWODFX_PARTICLE_DONTEXPORT))
                return null;

            string name = obj.GetAttribute<string>(AttrNames.TWODFX_PARTICLE_NAME, AttrDefaults.TWODFX_PARTICLE_NAME);
            bool trigger = obj.GetAttribute<bool>(AttrNames.TWODFX_PARTICLE_IS_TRIGGERED, AttrDefaults.TWODFX_PARTICLE_IS_TRIGGERED);
            int attachment = obj.GetAttribute<int>(AttrNames.TWODFX_PARTICLE_ATTACH, AttrDefaults.TWODFX_PARTICLE_ATTACH);
            float prob = (float)obj.GetAttribute<int>(AttrNames.TWODFX_PARTICLE_PROBABILITY, AttrDefaults.TWODFX_PARTICLE_PROBABILITY);
            float scale = obj.GetAttribute<float>(AttrNames.TWODFX_PARTICLE_SCALE, AttrDefaults.TWODFX_PARTICLE_SCALE);
            uint flags = Flags.GetParticleFlags(obj);
            int tint_r = obj.GetAttribute<int>(AttrNames.TWODFX_PARTICLE_COLOUR_R, AttrDefaults.TWODFX_PARTICLE_COLOUR_R);
            int tint_g = obj.GetAttribute<int>(AttrNames.TWODFX_PARTICLE_COLOUR_G, AttrDefaults.TWODFX_PARTICLE_COLOUR_G);
            int tint_b = obj.GetAttribute<int>(AttrNames.TWODFX_PARTICLE_COLOUR_B, AttrDefaults.TWODFX_PARTICLE_COLOUR_B);
            float size_x = obj.GetAttribute<float>(AttrNames.TWODFX_PARTICLE_SIZE_X, AttrDefaults.TWODFX_PARTICLE_SIZE_X);
            float size_y = obj.GetAttribute<float>(AttrNames.TWODFX_PARTICLE_SIZE_Y, AttrDefaults.TWODFX_PARTICLE_SIZE_Y);
            float size_z = obj.GetAttribute<float>(AttrNames.TWODFX_PARTICLE_SIZE_Z, AttrDefaults.TWODFX_PARTICLE_SIZE_Z);
            // has_tint is true when any of R, G or B differs from its default, so changing red
            // alone is enough to set it.
            bool has_tint = (tint_r != AttrDefaults.TWODFX_PARTICLE_COLOUR_R ||
                tint_g != AttrDefaults.TWODFX_PARTICLE_COLOUR_G ||
                tint_b != AttrDefaults.TWODFX_PARTICLE_COLOUR_B);
            float startTime = 0.0f;
            float endTime = 1.0f;

            List<sKeyFrame> keyFrames;
            if (obj.KeyedProperties.TryGetValue("active", out keyFrames))
            {
                // We've got keyframes. Calculate start and end times.
                if (keyFrames.Count > 0)
                {
                    int animLength = rootObj.AnimLength;

                    // 999999 stands in for "no start key yet". If no key turns the effect on, the
                    // start phase becomes 999999/animLength and endTime is then clamped to 1.
                    int startFrame = 999999;
                    int endFrame = 0;

                    foreach (sKeyFrame keyFrame in keyFrames)
                    {
                        // The earliest key in state 1 gives the start frame, and the latest key in
                        // state 0 gives the end frame.
                        if (keyFrame.m_nState == 1 && keyFrame.m_nTime < startFrame)
                            startFrame = keyFrame.m_nTime;

                        if (keyFrame.m_nState == 0 && keyFrame.m_nTime > endFrame)
                            endFrame = keyFrame.m_nTime;
                    }

                    // This divides by the root's AnimLength. A length of 0 gives infinity or NaN;
                    // only endTime is clamped afterwards. With on at 10, off at 30 and length 60,
                    // the phases are 0.1667 and 0.5.
                    startTime = ((float)startFrame) / ((float)animLength);
                    endTime = ((float)endFrame) / ((float)animLength);
                    
                    // If it's never turned off we just set it to 1. The
                    // object will be turned off when the animation ends.
                    if (endTime > 1.0f || endTime < startTime)
                        endTime = 1.0f;
                }
            }
            else
            {
                // Without "active" keys, the phases stay 0 and 1.
                Log.Log__MessageCtx(obj.Name, "Object {0} doesn't have \"active\" keyframes.", obj.Name);
            }

            // The common part fixes the item type as a particle effect; the particle fields are
            // appended after it in a fixed order.
            XElement element = ToMETA2dfxCommon(obj, META2dfxTypes.TWODFX_PARTICLE_EFFECT);

            // boneTag
            Xml.CreateElementWithValueAttribute<int>(element, "boneTag", attachment);

            // startPhase
            Xml.CreateElementWithValueAttribute<float>(element, "startPhase", startTime);
            
            // endPhase
            Xml.CreateElementWithValueAttribute<float>(element, "endPhase", endTime);

            // ptFxIsTriggered
            Xml.CreateElementWithValueAttribute<bool>(element, "ptFxIsTriggered", trigger);

            // ptFxTag
            Xml.CreateElementWithText(element, "ptFxTag", name);

            // ptFxScale
            Xml.CreateElementWithValueAttribute<float>(element, "ptFxScale", scale);

            // ptFxProbability
            Xml.CreateElementWithValueAttribute<float>(element, "ptFxProbability", prob);

            // ptFxHasTint
            Xml.CreateElementWithValueAttribute<bool>(element, "ptFxHasTint", has_tint);

            // ptFxTintR
            Xml.CreateElementWithValueAttribute<int>(element, "ptFxTintR", tint_r);

            // ptFxTintG
            Xml.CreateElementWithValueAttribute<int>(element, "ptFxTintG", tint_g);

            // ptFxTintB
            Xml.CreateElementWithValueAttribute<int>(element, "ptFxTintB", tint_b);

            // ptFxSize
            Xml.CreateElementWithVectorAttributes(element, "ptFxSize", new Vector3f(size_x, size_y, size_z));

            return (element);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="scene"></param>
        /// <param name="l2dfx"></param>
        /// <param name="obj"></param>
        /// <param name="isSkeleton">Added for exporting skeletonAttached subrig proxies.</param>
        private static void ProcessScene2DFX(Scene scene, List<Definition> l2dfx, TargetObjectDef obj, bool isSkeleton = false)
        {
            if (!isSkeleton)
            {
                // Skeleton traversal ignores export and active flags for the root and every
                // descendant.
                if (obj.DontExport() || obj.DontExportIDE() || !obj.IsActive())
                    return;
            }

            // Only 2dfx with a parent are collected, because the META element names the parent.
            if (obj.Is2dfx() && obj.HasParent())
            {
                // Definitions are collected depth-first, each object before its children and
                // children in order, so the effects are written in hierarchy order.
                l2dfx.Add(new Definition(scene, obj));
            }
            
            foreach (TargetObjectDef child in obj.Children)
            {
                ProcessScene2DFX(scene, l2dfx, child, isSkeleton);
            }
        }
        #endregion // 2dfx Specific Functions

        #region Overridden (protected) Methods

        /// <summary>
        /// 
        /// </summary>
        /// <param name="relationship"></param>
        /// <returns></returns>
        protected XElement AsCTxdRelationship(KeyValuePair<string, string> relationship)
        {
            // The pair's value becomes the parent element and its key becomes the child element.
            XElement xtxdRelationship = new XElement("Item");
            XElement parent = new XElement("parent");
            parent.Add(new XText(relationship.Value));

            XElement child = new XElement("child");
            child.Add(new XText(relationship.Key));

            xtxdRelationship.Add(parent);
            xtxdRelationship.Add(child);

            return (xtxdRelationship);
        }

        /// <summary>
        /// Serialise ITYPDependency2 node for manifest
        /// </summary>
        /// <returns>ITYPDependency element, or null if no dependency</returns>
        public static XElement AsManifestITYPDependency2(ITYPContainer container, IEnumerable<String> forceDependency = null)
        {
            // Any interior marks the dependency as an interior even without listed dependencies.
            // With neither, no element is written.
            bool anyMilos = container.Archetypes.Any(archetype => archetype.Object.IsMilo());
            // The container's dependencies count even if every one is blank. Blanks are filtered
            // out only when the name list is built, so such a container still writes an itypNames
            // attribute, but empty.
            bool hasDependencies = (container.Dependencies.Length > 0) || (forceDependency != null && forceDependency.Any());

            // it doesn't really matter what the data is from this node, but it needs to be there
            // for the vast majority of ITYP's that are referencing another model (TXD)
            if (anyMilos || hasDependencies)
            {
                XElement itypDependency = new XElement("ITYPDependency2");
                // isInterior is the bool's ToString, so it reads "True" or "False".
                itypDependency.Add(new XAttribute("isInterior", anyMilos.ToString()));
                itypDependency.Add(new XAttribute("itypName", container.Name));

                // We have to list all dependencies for checking in the cache but not in the manifest.
                if (hasDependencies)
                {
                    // Copy this to another list we can alter.
                    List<String> ourList = container.Dependencies.Where(dependency => !String.IsNullOrWhiteSpace(dependency)).ToList();

                    // Some DLCs that don't have any new ITYP files with these dependencies now need to add new attributes referencing their parent.
                    if (forceDependency != null && forceDependency.Any())
                        ourList.AddRange(forceDependency);

                    // Sorting keeps the itypNames order stable between runs, so manifest output
                    // does not change spuriously.
                    ourList.Sort();

                    // Names are joined with semicolons. Container dependencies "b" and "a" plus a
                    // forced "c" give "a;b;c". Duplicates are not removed.
                    itypDependency.Add(new XAttribute("itypNames", String.Join(";", ourList)));
                }
                else
                {
                    // With only interiors and no dependencies, itypNames is still written, as an
                    // empty string.
                    itypDependency.Add(new XAttribute("itypNames", ""));
                }

                return (itypDependency);
            }

            return (null);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="scene"></param>
        protected override void ProcessScene(Scene scene)
        {
            // The base pass runs first. Composite entity types are then generated for the whole
            // scene and always go into the main Container, even when splitting.
            base.ProcessScene(scene);

            // Generate CompositeEntityTypes we need.
            CompositeEntityType[] types = CompositeEntityType.CreateAll(scene, this.effectCollection);
            Container.AddCompositeEntityTypeRange(types);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="obj"></param>
        protected override void ProcessSceneObject(TargetObjectDef obj)
        {
           // Objects marked don't-export, or marked for deletion by scene overrides, are dropped
           // with their whole subtree, before any type test.
           if (obj.DontExport() || obj.DontExportIDE() || SceneOverrideIntegrator.Instance.IsObjectMarkedForDeletion(obj))
                return;

            // Objects with drawable LOD children, a render-sim parent or a shadow mesh link are
            // also skipped with their subtree, before any type test.
            if (obj.HasDrawableLODChildren() || obj.HasRenderSimParent() || obj.HasShadowMeshLink())
                return;

            // Tri objects and IMAP group definitions only contribute their children.
            if (obj.IsMiloTri())
            {
                // Traverse the children of the tri obj...
                foreach (TargetObjectDef child in obj.Children)
                    ProcessSceneObject(child);
            }
            else if (obj.IsXRef())
                return;
            else if (obj.IsRefObject())
                return;
            else if (obj.IsInternalRef())
                return;
            else if (obj.IsContainerLODRefObject())
                return;
            else if (obj.IsRefInternalObject())
                return;
            else if (obj.IsBlock())
                return;
            else if (obj.Is2dfx())
                return;
            else if (obj.IsCarGen())
                return;
            else if (obj.IsCollision())
                return;
            else if (obj.IsAnimProxy())
                return;
            else if (obj.IsIMAPGroupDefinition())
            {
                foreach (TargetObjectDef def in obj.Children)
                {
                    ProcessSceneObject(def);
                }
            }
            else if (obj.IsObject())
            {
                // A plain object becomes an archetype through the base AddArchetype.
                // ProcessSceneExtensions then gathers that object's extensions for the archetype.
                Archetype archetype = new Archetype(obj);
                this.AddArchetype(archetype);

                ProcessSceneExtensions(obj, archetype, obj);
            }
            else if (obj.IsMilo())
            {
                // This is a normal container.  Create as expected
                if (this.InteriorContainerMap == null)
                {
                    // Fill the container and Output Version and Specific interior counts if required...
                    this.Container.AddArchetype(new Archetype(obj));

                    // Parse our milos and output the result.
                    foreach (TargetObjectDef child in obj.Children)
                    {
                        // The interior's children are walked so their objects become archetypes as
                        // well, in the same traversal.
                        ProcessSceneObject(child);
                    }
                }
                else
                {
                    // This is a split container. 
                    String fileSafeName = this.InteriorNameMap.GetContainerNameFromObject(obj);

                    // Create a new container for this interior
                    this.InteriorContainerMap.Add(fileSafeName, CreateITYPContainer());
                    // The interior archetype goes into its own new container, not the main one.
                    // The Add just above throws ArgumentException if two interiors map to the same
                    // container name.
                    this.InteriorContainerMap[fileSafeName].AddArchetype(new Archetype(obj));

                    // Set the current interior ITYP along with the file safe interior name...
                    this.CurrentInteriorITYPContainer = this.InteriorContainerMap[fileSafeName];

                    // Parse our milos and output the result.
                    foreach (TargetObjectDef child in obj.Children)
                    {
                        // While the children are walked, CurrentInteriorITYPContainer points at
                        // this interior's container. It is cleared afterwards, so objects outside
                        // the interior do not see it.
                        ProcessSceneObject(child);
                    }

                    // Clear out our interior name
                    this.CurrentInteriorITYPContainer = null;
                }
            }
            else if (obj.IsMloPortal() || obj.IsMloRoom())
            {
                // Portals, rooms, containers and prop groups are only traversed; each of their
                // children is judged on its own.
                foreach (TargetObjectDef child in obj.Children)
                {
                    ProcessSceneObject(child);
                }
            }
            else if (obj.IsContainer())
            {
                foreach (TargetObjectDef child in obj.Children)
                {
                    ProcessSceneObject(child);
                }
            }
            else if (obj.IsPropGroup())
            {
                foreach (TargetObjectDef child in obj.Children)
                {
                    ProcessSceneObject(child);
                }
            }
            else if (obj.IsIMAPGroupDummy())
            {
            }
            else if (obj.IsDummy())
            {
                // Dummies are logged as a warning, and their children are not visited.
                Log.Log__Warning("Ignoring Dummy {0} as this is how 3dsmax represents Groups.", obj);
            }
            else if (obj.IsTimeCycleBox() || obj.IsTimeCycleSphere())
            {
                // Timecycle hacker helpers are not to be exported into the ityp.
            }
            else if (obj.IsEditableSpline() || obj.IsText() || obj.IsLine())
            {
                // ignore these - spline is for CShapeTest Bounds in Extensions, we dont export those
            }
            else if (obj.IsStreamingExtentsOverrideBox())
            {
                // ignore these - they get exported to a separate cut scene
            }
            else if (obj.IsPointHelper())
            {
                // ignore these - GPS points etc
            }
            else if (obj.IsCableProxy())
            {
                // ignore these - electrical cable definitions for path find proxies
            }
            else
            {
                // Objects of unknown class are warned about by name and class and skipped with
                // their children.
                Log.Log__WarningCtx(obj.Name, "Ignoring {0} {1} as type not recognised by ITYP serialiser.", obj.Name, obj.Class);
            }
        }
        #endregion // Overridden (protected) Methods

        #region Present for compatibility with the Arcade Serialiser
        /// <summary>
        /// This function prepares an array of "Room" TargetObjectDefs that can be exported to the Serialiser
        /// and appropriately exported by the serialiser so that the Room appears as Top Level to the engine.
        /// </summary>
        internal static void MiloPreParseRooms(Archetype archetype, out Dictionary<TargetObjectDef, MiloRoom> rooms, out String[] room_list, out TargetObjectDef limbo, out List<Archetype> entries)
        {
            // room_list records real rooms in the order they appear among the interior's children,
            // and this scene owns the synthetic limbo room.
            Scene scene = archetype.Object.MyScene;
            List<String> lst = new List<String>();

            rooms = new Dictionary<TargetObjectDef, MiloRoom>();
            entries = new List<Archetype>();

            // Limbo is a synthetic room that holds direct interior children which are not in any
            // room. It is inserted first so that it takes room index 0.
            limbo = new TargetObjectDef(LIMBO, "", AttrClass.MLOROOM, scene);
            limbo.NodeTransform = new Matrix34f(archetype.Object.NodeTransform);
            rooms.Add(limbo, new MiloRoom(limbo));

            // Only direct children are scanned. Rooms add their qualifying children, and loose
            // objects go to limbo. entries grows in the same child order, which fixes each
            // object's later index.
            foreach (TargetObjectDef obj in archetype.Object.Children)
            {
                if (!obj.DontExport())
                {
                    if (obj.IsMloRoom())
                    {
                        // room_list omits limbo. AsCMloPortalDef therefore adds 1 to the list
                        // index, so room 0 still means limbo, and a room missing from the list
                        // (IndexOf returns -1) also maps to 0.
                        lst.Add(obj.Name);
                        rooms.Add(obj, new MiloRoom(obj));

                        foreach (TargetObjectDef child in obj.Children)
                        {
                            // Room children must be xrefs or objects and pass the export and
                            // shadow-mesh checks; other kinds inside a room are ignored here.
                            if (child.IsXRef() || child.IsObject())
                            {
                                if (!child.DontExport() && !child.DontExportIDE() && !child.DontExportIPL() && !child.HasShadowMeshLink())
                                {
                                    rooms[obj].Children.Add(child);
                                    entries.Add(new Archetype(child));
                                }
                            }
                        }
                    }
                    else if (obj.IsXRef() || obj.IsObject())
                    {
                        // Unlike room children, a direct child here is not checked for DontExport
                        // but is checked for LOD children. The outer test already rejects
                        // DontExport objects.
                        if (!obj.DontExportIDE() && !obj.DontExportIPL() && !obj.HasShadowMeshLink() && !obj.HasLODChildren())
                        {
                            rooms[limbo].Children.Add(obj);
                            entries.Add(new Archetype(obj));
                        }
                    }
                }
            }

            room_list = lst.ToArray();
        }

        /// <summary>
        /// 
        /// </summary>
        internal static void MiloPreParsePortals(Archetype archetype, TargetObjectDef limbo, ref Dictionary<TargetObjectDef, MiloRoom> rooms, out Dictionary<TargetObjectDef, MiloPortal> portals)
        {
            Scene scene = archetype.Object.MyScene;
            portals = new Dictionary<TargetObjectDef, MiloPortal>();

            // Portals are read from the interior's direct children in order, which fixes their
            // index in the portals element. The portal itself is not given a don't-export test.
            foreach (TargetObjectDef obj in archetype.Object.Children)
            {
                if (obj.IsMloPortal())
                {
                    portals.Add(obj, new MiloPortal(obj));

                    // Each side's Guid names a room. An empty Guid attaches that side to limbo
                    // instead, so a portal with no room on either side appears twice in limbo's
                    // Portals.
                    Guid guid_a = obj.GetParameter<Guid>(ParamNames.MLOPORTAL_FIRST_ROOM, ParamDefaults.MLOPORTAL_FIRST_ROOM);
                    Guid guid_b = obj.GetParameter<Guid>(ParamNames.MLOPORTAL_SECOND_ROOM, ParamDefaults.MLOPORTAL_SECOND_ROOM);

                    // If we have a room at slot a remove it and re-associate it with the portal.
                    if (guid_a != Guid.Empty)
                    {
                        TargetObjectDef room = scene.FindObject(guid_a);
                        portals[obj].RoomA = room;
                        // rooms[room] throws KeyNotFoundException if the Guid resolves to an
                        // object that is not a non-DontExport room child of this interior, or
                        // resolves to null.
                        rooms[room].Portals.Add(obj);
                    }
                    else
                        rooms[limbo].Portals.Add(obj);

                    // If we have a room at slot b remove it and re-associate it with the portal.
                    if (guid_b != Guid.Empty)
                    {
                        TargetObjectDef room = scene.FindObject(guid_b);
                        portals[obj].RoomB = room;
                        rooms[room].Portals.Add(obj);
                    }
                    else
                        rooms[limbo].Portals.Add(obj);

                    // Now go through it's children and process both in a similar way to the rooms
                    // and remove them from the rooms. We don't need to bother with re-associating the
                    // child's with the portals because portal search is random access.
                    foreach (TargetObjectDef child in obj.Children)
                    {
                        // Portal children skip the xref-or-object test and the IPL check that room
                        // children get, but keep the other export checks and the shadow-mesh
                        // check.
                        if (!child.DontExport() && !child.DontExportIDE() && !child.HasShadowMeshLink())
                        {
                            portals[obj].Children.Add(child);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="archetype"></param>
        /// <param name="limbo"></param>
        /// <param name="portals"></param>
        internal static void MiloPortParseLimbo(Archetype archetype, MiloRoom limbo, Dictionary<TargetObjectDef, MiloPortal> portals)
        {
            Scene scene = archetype.Object.MyScene;

            foreach (KeyValuePair<TargetObjectDef, MiloPortal> portal in portals)
            {
                // This is the same attached-objects parameter that AsCMloPortalDef reads; non-Guid
                // entries are ignored.
                Object[] attached_objects = portal.Value.Portal.GetParameter<Object[]>(ParamNames.MLOPORTAL_ATTACHED_OBJECTS, ParamDefaults.MLOPORTAL_ATTACHED_OBJECTS);

                if (attached_objects.Length != 0)
                {
                    foreach (Object obj in attached_objects)
                    {
                        if (obj is Guid)
                        {
                            TargetObjectDef child = scene.FindObject((Guid)obj);
                            // Objects attached to a portal are removed from limbo only. Attached
                            // objects that live inside real rooms stay in those rooms.
                            limbo.Children.Remove(child);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="archetype"></param>
        /// <param name="entrySets"></param>
        /// <param name="entries"></param>
        internal static void MiloPortParseEntrySets(Archetype archetype, out Dictionary<String, List<TargetObjectDef>> entrySets, ref List<Archetype> entries)
        {
            entrySets = new Dictionary<String, List<TargetObjectDef>>();
            
            foreach (TargetObjectDef obj in archetype.Object.Children)
            {
                // Only direct interior-group children are read. The group name parameter is the
                // set key, so two groups with the same name merge into one set.
                if (obj.IsInteriorGroup())
                {
                    String groupName = obj.GetParameter<String>(ParamNames.OBJECT_GROUP_NAME, ParamDefaults.OBJECT_GROUP_NAME);
                    Object[] objectRefs = obj.GetParameter<Object[]>(ParamNames.INTERIOR_GROUP_OBJECTS, ParamDefaults.INTERIOR_GROUP_OBJECTS);

                    // The foreach casts every element to Guid, so any non-Guid entry in objectRefs
                    // throws InvalidCastException. Unresolved Guids are skipped.
                    foreach (Guid objectRef in objectRefs)
                    {
                        TargetObjectDef child = archetype.Object.MyScene.FindObject(objectRef);
                        if (null != child)
                        {
                            if (!entrySets.ContainsKey(groupName))
                                entrySets[groupName] = new List<TargetObjectDef>();

                            entrySets[groupName].Add(child);
                            // Entity-set members are removed from entries, so their indices are
                            // absent from room and portal attachedObjects. An object listed in
                            // several groups is added to each of them.
                            entries.RemoveAll(at => (at.Object == child));
                        }
                    }
                }
            }
        }
        #endregion // Present for compatibility with the Arcade Serialiser

        #region Private Methods

        /// <summary>
        /// 
        /// </summary>
        /// <param name="mloArchetypeObjectDef"></param>
        /// <param name="parentElement"></param>
        private static void SerialiseTimecycleSpheres(TargetObjectDef mloArchetypeObjectDef, XElement parentElement)
        {
            // Get all timecycle spheres
            List<TargetObjectDef> timecycleObjectDefs = new List<TargetObjectDef>();
            // The search starts at the interior itself and visits every descendant, not only its
            // direct children.
            GetTimecycleSpheresRecursive(mloArchetypeObjectDef, timecycleObjectDefs);

            // timeCycleModifiers is appended even when no sphere is found, and is then left empty.
            XElement timecycleElements = new XElement("timeCycleModifiers");

            foreach (TargetObjectDef timecycleObjectDef in timecycleObjectDefs)
            {
                XElement itemElement = new XElement("Item");
                itemElement.Add(new XAttribute("type", "CMloTimeCycleModifier"));

                String timecycleName = timecycleObjectDef.GetAttribute(AttrNames.TWODFX_TCYC_SPHERE_NAME, AttrDefaults.TWODFX_TCYC_SPHERE_NAME);
                float range = (float)timecycleObjectDef.GetAttribute(AttrNames.TWODFX_TCYC_SPHERE_RANGE, AttrDefaults.TWODFX_TCYC_SPHERE_RANGE);
                float percentage = (float)timecycleObjectDef.GetAttribute(AttrNames.TWODFX_TCYC_SPHERE_PERCENTAGE, AttrDefaults.TWODFX_TCYC_SPHERE_PERCENTAGE);
                int startHour = timecycleObjectDef.GetAttribute(AttrNames.TWODFX_TCYC_SPHERE_START_HOUR, AttrDefaults.TWODFX_TCYC_SPHERE_START_HOUR);
                int endHour = timecycleObjectDef.GetAttribute(AttrNames.TWODFX_TCYC_SPHERE_END_HOUR, AttrDefaults.TWODFX_TCYC_SPHERE_END_HOUR);

                // The interior transform is used without inversion of the sphere; radius defaults
                // to 1 when the object has no parameter blocks.
                Matrix34f parentTransform = mloArchetypeObjectDef.NodeTransform.Transpose();
                Matrix34f inverseParentTransform = parentTransform.Inverse();

                Matrix34f sphereTransform = timecycleObjectDef.NodeTransform.Transpose();
                Matrix34f relativeTransform = sphereTransform * inverseParentTransform;

                float radius = 1.0f;
                if (null != timecycleObjectDef.ParamBlocks)
                    radius = timecycleObjectDef.GetParameter<float>("radius", 1.0f);

                Xml.CreateElementWithText(itemElement, "name", timecycleName);
                // The centre is the D vector of the sphere's transposed transform times the
                // inverse of the interior's transposed transform; the radius goes in W.
                Vector4f sphere = new Vector4f(relativeTransform.D.X, relativeTransform.D.Y, relativeTransform.D.Z, radius);
                Xml.CreateElementWithVectorAttributes(itemElement, "sphere", sphere);
                Xml.CreateElementWithValueAttribute<float>(itemElement, "range", range);
                Xml.CreateElementWithValueAttribute<float>(itemElement, "percentage", percentage);
                Xml.CreateElementWithValueAttribute<int>(itemElement, "start_hour", startHour);
                Xml.CreateElementWithValueAttribute<int>(itemElement, "end_hour", endHour);

                timecycleElements.Add(itemElement);
            }

            parentElement.Add(timecycleElements);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="objectDef"></param>
        /// <param name="timecycleSphereObjectDefs"></param>
        private static void GetTimecycleSpheresRecursive(TargetObjectDef objectDef, ICollection<TargetObjectDef> timecycleSphereObjectDefs)
        {
            // Depth-first, each parent before its children, so spheres are written in hierarchy
            // order.
            if (objectDef.IsTimeCycleSphere())
            {
                timecycleSphereObjectDefs.Add(objectDef);
            }

            // For Code's sanity, Children should always be output in order
            foreach (TargetObjectDef child in objectDef.Children)
            {
                GetTimecycleSpheresRecursive(child, timecycleSphereObjectDefs);
            }
        }
        #endregion
    }

} // LORVIVIO.SceneXml.MapExport.Project.GTA5_NG namespace
