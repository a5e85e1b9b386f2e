/*
 * Converts SceneXml scenes into ITYP XML. Scene objects are collected as archetypes into
 * containers, and each container is written as a CMapTypes document holding archetype, extension,
 * interior and composite entity definitions. The constructor and Process both call Reset. Process
 * then fills the containers through the ProcessScene and ProcessSceneObject overrides and names
 * them from the output path; Serialise and WriteManifestData build paths and manifest entries from
 * those names, so Process must run first. In split mode each interior gets its own container and
 * streamed archetypes get a separate one. Interiors are expanded into rooms, portals, entity sets
 * and timecycle spheres.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Math;
using LORVIVIO.Metadata.Util;
using LORVIVIO.SceneXml.MapExport.AssetCombine;
using LORVIVIO.SceneXml.MapExport.Framework;
using LORVIVIO.SceneXml.MapExport.Project.GTA5.Collections;
using LORVIVIO.SceneXml.MapExport.Util;
using LORVIVIO.ManagedRage;
using LORVIVIO.SceneXml.Utils;
using System.Collections;

namespace LORVIVIO.SceneXml.MapExport.Project.GTA5
{
    /// <summary>
    /// Serialises out scenexml files into gta5 ITYP file format;
    /// </summary>
    public sealed class SceneSerialiserITYP :
        Framework.SceneSerialiserITYP<ITYPContainer>
    {
        #region Constants
        /// <summary>
        /// serialiser version written into the map types element.
        /// </summary>
        protected const int ITYP_VERSION = 2;
        /// <summary>
        /// Name given to the room object that MiloPreParseRooms creates for each interior. The room
        /// is built in code, not taken from the scene, and collects the objects placed directly
        /// under the interior rather than inside a named room.
        /// </summary>
        private static readonly string LIMBO = "limbo";
        /// <summary>
        /// This text appears only inside the empty-container warning logged by Serialise. It does
        /// not change how anything is written.
        /// </summary>
        private const string URL_EMPTY_ITYP = "https://wiki.example/index.php/Map_Export_Errors#Empty_ITYP_File";
        /// <summary>
        /// Evaluates to (15 * 2) + 1 = 31. AsCMloArchetypeDef compares rooms.Count against it, and
        /// that count includes the limbo room, so 30 named rooms plus limbo is the most that
        /// passes. Exceeding it only logs an error; the interior is still written.
        /// </summary>
        private static readonly int MAX_MILO_ROOMS = (15 * 2) + 1;
        /// <summary>
        /// AsCMloArchetypeDef compares portals.Count against this. Going over it logs an error but
        /// does not stop the interior from being serialised.
        /// </summary>
        private static readonly int MAX_MILO_PORTALS = 255;
        #endregion // Constants

        #region Member Data
        /// <summary>
        /// Whether streamed and interior archetypes are split into their own ITYP files.
        /// </summary>
        private bool splitITYP_;

        /// <summary>
        /// Model audio collision collection.
        /// </summary>
        public ModelAudioCollisionCollection ModelAudioCollision;

        /// <summary>
        /// Built once in the constructor from the branch and handed to
        /// CompositeEntityType.CreateAll in ProcessScene. The static XML builders do not use this
        /// field; AsCMapTypes makes its own EffectCollection for each container it writes.
        /// </summary>
        private EffectCollection effectCollection;

        #endregion // Member Data

        #region Constructor
        /// <summary>
        /// Creates the serialiser for the given scenes.
        /// </summary>
        /// <param name="branch"></param>
        /// <param name="scenes"></param>
        /// <param name="splitITYP"></param>
        /// <param name="af"></param>
        /// <param name="interiorNameMap"></param>
        /// <param name="audioCollisionFilename"></param>
        /// <param name="coreArchetypeObjects"></param>
        public SceneSerialiserITYP(IBranch branch, Scene[] scenes, bool splitITYP, AssetFile af, InteriorContainerNameMap interiorNameMap, String audioCollisionFilename, IDictionary<String, IEnumerable<ArchetypeLite>> coreArchetypeObjects)
            : base(branch, scenes, af, interiorNameMap, audioCollisionFilename, coreArchetypeObjects)
        {
            // Must be assigned before the Reset call below, because Reset reads splitITYP_ to
            // decide whether to create the streamed container and the interior container map.
            this.splitITYP_ = splitITYP;
            // Needs the branch passed in; it is the collection later used to create composite
            // entity types while scenes are processed.
            effectCollection = new EffectCollection(branch);

            
            // Calling Reset here means the main and permanent containers exist, and
            // ModelAudioCollision is loaded, as soon as the object is built, even before Process
            // runs.
            Reset();
        }
        #endregion // Constructor

        #region IProcessor Interface Methods
        /// <summary>
        /// Process the metadata list adding extra information where 
        /// needed.
        /// </summary>
        public override bool Process(String pathname)
        {
            Log.Log__Message("Starting ITYP processing:");

            // Only the scene count and file names are logged here; nothing about the scenes is
            // checked at this point.
            Log.Log__Message("\tScenes ({0}):", Scenes.Length);
            foreach (Scene scene in Scenes)
            {
                Log.Log__Message("\t\t{0}", scene.Filename);
            }

            // Reset comes first so that running Process again rebuilds the containers instead of
            // adding to them.
            Reset();
            // ProcessScenes comes from the base class. It leads to the ProcessScene override
            // below, which in turn adds composite entity types to the main container, while the
            // ProcessSceneObject override decides which objects become archetypes.
            ProcessScenes(Scenes);

            // The container name is the output path's file name without extension. For example,
            // "maps/foo.xml" gives "foo". Every file name written by Serialise and every itypName
            // in the manifest is built from this value.
            Container.Name = Path.GetFileNameWithoutExtension(pathname);
            if (splitITYP_)
            {
                // The streamed and interior container names come from the main container name set
                // just above, and Serialise uses them for file paths.
                StreamedContainer.Name = Container.Name + "_strm";

                // The interior containers were created and keyed while scenes were processed; here
                // only their names are set. Renaming them does not change the dictionary keys.
                foreach (KeyValuePair<String, ITYPContainer> interiorContainerEntry in this.InteriorContainerMap)
                {
                    // Each interior container is named from the main name and its map key. For
                    // example, main name "foo" and key "bar" give "foo_bar", which later becomes
                    // foo_bar.ityp.
                    interiorContainerEntry.Value.Name = String.Format("{0}_{1}", Container.Name, interiorContainerEntry.Key);
                }
            }

            // Always returns true. Problems during processing show up as logged errors or as
            // exceptions from the calls above, not through this return value.
            return (true);
        }
        #endregion // IProcessor Interface Methods

        #region ISerialiser Interface Methods
        /// <summary>
        /// Serialise the collection to the desired location.
        /// </summary>
        /// <param name="pathname"></param>
        /// <returns></returns>
        public override bool Serialise(String pathname)
        {
            Log.Log__Message("Starting ITYP serialisation:");

            // Create our root xml document
            if (null != this.Container && 0 == this.Container.ArchetypeCount &&
                null != this.StreamedContainer && 0 == this.StreamedContainer.ArchetypeCount)
            {
                // The warning needs both containers to be non-null and empty; if StreamedContainer
                // is null the condition is false and nothing is logged. The warning does not stop
                // serialisation, and WriteContainerToDisc then skips the empty containers anyway.
                Log.Log__Warning("Container {0} has an empty ITYP file.  This should be disabled in the content tree and game metadata files as it causes seeks.  See {1} for more information.",
                    this.Container.Name, URL_EMPTY_ITYP);
            }

            // Only the directory of pathname is used. The files are written next to it under names
            // built from the container names, not under pathname's own file name.
            String parentPath = Path.GetDirectoryName(pathname);
            // With Container.Name "foo" this gives "<dir>/foo.ityp". If Process was given the same
            // pathname, this is that path with its extension replaced by .ityp.
            String frag_pathname = Path.Combine(parentPath, this.Container.Name + ".ityp");
            // With Container.Name "foo" the permanent container goes to
            // "<dir>/foo_permanent.ityp".
            String permanent_pathname = Path.Combine(parentPath, String.Format("{0}_permanent.ityp", this.Container.Name));

            // Each write is skipped when its container holds no archetypes, so this pair can
            // produce zero, one or two files.
            WriteContainerToDisc(this.Container, frag_pathname);
            WriteContainerToDisc(this.PermanentContainer, permanent_pathname);

            if (splitITYP_)
            {
                // Uses the "_strm" name set in Process, so for main name "foo" this writes
                // "<dir>/foo_strm.ityp".
                String strm_pathname = Path.Combine(parentPath, this.StreamedContainer.Name + ".ityp");
                WriteContainerToDisc(this.StreamedContainer, strm_pathname);

                foreach (KeyValuePair<String, ITYPContainer> interiorContainerEntry in this.InteriorContainerMap)
                {
                    // Each interior gets its own file named after the container name assigned in
                    // Process, for example "<dir>/foo_bar.ityp".
                    String interior_pathname = Path.Combine(parentPath, interiorContainerEntry.Value.Name + ".ityp");
                    WriteContainerToDisc(interiorContainerEntry.Value, interior_pathname);
                }
            }
            // Always returns true; a file that cannot be saved surfaces as an exception from
            // XDocument.Save, not through this value.
            return (true);
        }

        /// <summary>
        /// Serialise the processed data out so that we can do a 
        /// manifest concatenation later on.
        /// </summary>
        /// <returns></returns>
        public override bool WriteManifestData(XDocument xmlDoc)
        {
            // Add the read data into its relative branch
            XElement itypDependencyElem = SceneSerialiserITYP.AsManifestITYPDependency2(this.Container);
            // AsManifestITYPDependency2 returns null for a container with no interior archetype
            // and no dependencies, so such a container adds nothing to the manifest. xmlDoc must
            // already have a root element.
            if (itypDependencyElem != null)
                xmlDoc.Root.Add(itypDependencyElem);

            // Only the main container and the interior containers are written to the manifest; the
            // streamed and permanent containers never are.
            if (splitITYP_)
            {
                foreach (KeyValuePair<String, ITYPContainer> interiorContainerEntry in this.InteriorContainerMap)
                {
                    itypDependencyElem = SceneSerialiserITYP.AsManifestITYPDependency2(interiorContainerEntry.Value);
                    if (itypDependencyElem != null)
                        xmlDoc.Root.Add(itypDependencyElem);
                }
            }

            return (true);
        }

        /// <summary>
        /// Serialise the processed data out so that we can do a 
        /// manifest concatenation later on.
        /// </summary>
        /// <param name="xmlDoc"></param>
        /// <param name="forceDependency">Forced ITYP file dependency for content tree processing dependencies.</param>
        /// <returns></returns>
        public bool WriteManifestData(XDocument xmlDoc, IEnumerable<String> forceDependency)
        {
            // An empty forced list falls back to the plain overload, so the output is the same as
            // without it.
            if (!forceDependency.Any())
                return (WriteManifestData(xmlDoc));

            // Add the read data into its relative branch
            XElement itypDependencyElem = SceneSerialiserITYP.AsManifestITYPDependency2(this.Container, forceDependency);
            // forceDependency must not be null, because Any() is called on it above before this
            // point. Here the forced names are merged into the main container's itypNames and also
            // count as dependencies, so the element is produced even for a container with no
            // interior and no dependencies of its own.
            if (itypDependencyElem != null)
                xmlDoc.Root.Add(itypDependencyElem);

            if (splitITYP_)
            {
                foreach (KeyValuePair<String, ITYPContainer> interiorContainerEntry in this.InteriorContainerMap)
                {
                    // The forced dependencies are added only to the main container, not to
                    // interior containers.
                    itypDependencyElem = SceneSerialiserITYP.AsManifestITYPDependency2(interiorContainerEntry.Value);
                    if (itypDependencyElem != null)
                        xmlDoc.Root.Add(itypDependencyElem);
                }
            }

            return (true);
        }

        /// <summary>
        /// Merges the data of source serialiser to this serialiser.
        /// </summary>
        /// <param name="sourceSerialiser"></param>
        public void MergeWith(SceneSerialiserITYP sourceSerialiser)
        {
            // Containers are merged only when both sides exist; interior containers and the
            // permanent container are not merged.
            if (null != this.Container && null != sourceSerialiser.Container)
                this.Container.MergeWith(sourceSerialiser.Container);

            // Same rule as for the main container: if either streamed container is null, as it can
            // be outside split mode, nothing is merged.
            if (null != this.StreamedContainer && null != sourceSerialiser.StreamedContainer)
                this.StreamedContainer.MergeWith(sourceSerialiser.StreamedContainer);
        }
#endregion // ISerialiser Interface Methods

        #region Static Controller Methods
        /// <summary>
        /// Writes one container as a standalone XML file: a declaration, a comment listing the
        /// source scenes, then the CMapTypes root. It is static so it can be called without a
        /// serialiser instance, as long as every dependency is passed in.
        /// </summary>
        public static void WriteContainerToDisc(ITYPContainer container, String pathname, 
            Scene[] scenes, IBranch branch, AssetFile assetFile, ModelAudioCollisionCollection modelAudioCollisionCollection,
            IDictionary<String, IEnumerable<ArchetypeLite>> coreArchetypeObjects)
        {
            // An empty container writes no file at all, so an earlier file at that path is left
            // untouched.
            if (0 == container.ArchetypeCount)
            {
                // Returning here also means XDocument.Save is never reached, so no empty CMapTypes
                // document is ever created.
                return;
            }
            // The declaration asks for version 1.0 and UTF-8. The null standalone value means no
            // standalone attribute is written.
            XDocument xmlDoc = new XDocument(new XDeclaration("1.0", "utf-8", null));
            StringBuilder scenes_desc = new StringBuilder();
            scenes_desc.Append("ITYP file generated from SceneXml files:\n");
            // The comment lists every scene passed in, not only the scenes that contributed
            // archetypes to this particular container.
            foreach (Scene scene in scenes)
            {
                // Each scene name sits on its own line, prefixed by two tabs.
                scenes_desc.AppendFormat("\t\t{0}{1}", scene.Filename, Environment.NewLine);
            }
            XComment comment = new XComment(scenes_desc.ToString());
            
            
            xmlDoc.Add( comment );
            
            // The root element is named "CMapTypes". AsCMapTypes builds the whole archetype,
            // composite entity and relationship content beneath it.
            XElement cmapTypes = SceneSerialiserITYP.AsCMapTypes("CMapTypes", container, branch, assetFile, modelAudioCollisionCollection, coreArchetypeObjects);
            xmlDoc.Add(cmapTypes);

            // XDocument.Save replaces any existing file at pathname.
            xmlDoc.Save(pathname);
        }

        private void WriteContainerToDisc(ITYPContainer container, String pathname)
        {
            // Fills in the static overload's extra arguments from this serialiser's own state:
            // scenes, branch, asset file, audio collision data and core archetype lists.
            WriteContainerToDisc(container, pathname, Scenes, Branch, AssetFile, ModelAudioCollision, CoreArchetyopeObjects);
        }

        #endregion // Static Controller Methods

        #region Protected Override Methods

        /// <summary>
        /// Resets any internal variables that are being used.
        /// </summary>
        protected override void Reset()
        {
            // Fresh containers throw away any archetypes gathered before, which is why Process can
            // be run more than once without adding to earlier results.
            Container = new ITYPContainer();
            // The permanent container is recreated here but nothing in the shown code adds
            // archetypes to it directly. Serialise still writes it when it is non-empty.
            PermanentContainer = new ITYPContainer();
            // The audio collision collection is created once and kept across resets.
            if (null == ModelAudioCollision)
            {
                ModelAudioCollision = 
                    new ModelAudioCollisionCollection(Branch, AudioCollisionFilename );
            }

            // The streamed and interior containers exist only in split mode. Elsewhere
            // InteriorContainerMap stays null, which sends interiors into the main container.
            if (splitITYP_)
            {
                // Outside split mode StreamedContainer keeps whatever value it already had, and
                // Serialise only touches it when splitITYP_ is set.
                StreamedContainer = new ITYPContainer();
                InteriorContainerMap = new Dictionary<String, ITYPContainer>();
            }

        }

        /// <summary>
        /// ProcessSceneObject calls this once for each interior it finds in split mode. Each call
        /// must return a new, empty container.
        /// </summary>
        protected override ITYPContainer CreateITYPContainer()
        {
            return new ITYPContainer();
        }
        #endregion //Protected Override Methods

        #region Protected Static Methods

        #region AsXml Methods

        /// <summary>
        /// Builds the map types element for a container.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="container"></param>
        /// <returns></returns>
        protected static XElement AsCMapTypes(String name, ITYPContainer container, IBranch branch, AssetFile assetFile, ModelAudioCollisionCollection modelAudioCollisionCollection, IDictionary<String, IEnumerable<ArchetypeLite>> coreArchetypeObjects)
        {
            // AsFwMapTypes comes from the base class. The lookup a few lines down depends on the
            // element it returns already having an "archetypes" child.
            XElement cmapTypes = AsFwMapTypes(name, container);
            // Adds serialiserVersion with value ITYP_VERSION, which is 2.
            Xml.CreateElementWithValueAttribute<int>(cmapTypes, "serialiserVersion", ITYP_VERSION);
            // A new EffectCollection is built for every container written, and it is shared by all
            // the archetypes of that container while their particle effects are built.
            EffectCollection effectCollection = new EffectCollection(branch);
            // This throws if the map types element has no archetypes child.
            XElement archetypes = cmapTypes.Elements().First(element => element.Name.LocalName == "archetypes");
            // Archetypes are written in the order container.Archetypes yields them, and each one
            // goes through exactly one of the three builders below.
            foreach (Archetype archetype in container.Archetypes)
            {
                XElement entryElem = null;
                // The time-object check comes first, so a time object is never treated as an
                // interior.
                if ( archetype.Object.IsTimeObject() )
                    entryElem = SceneSerialiserITYP.AsCTimeArchetypeDef(archetype, assetFile, modelAudioCollisionCollection, effectCollection, coreArchetypeObjects);
                else if (archetype.Object.IsMilo())
                    entryElem = SceneSerialiserITYP.AsCMloArchetypeDef(archetype, container, branch, coreArchetypeObjects);
                else
                    entryElem = SceneSerialiserITYP.AsCBaseArchetypeDef(archetype, assetFile, modelAudioCollisionCollection, effectCollection, coreArchetypeObjects);

                // Only a non-null element is appended, so a builder can leave an archetype out
                // simply by returning null.
                if (null != entryElem)
                    archetypes.Add(entryElem);
            }
            
            // The txdRelationships element is always added, and in this method it is given no
            // children.
            XElement txdRelationships = new XElement("txdRelationships");
            cmapTypes.Add(txdRelationships);

            XElement compositeEntityTypes = new XElement("compositeEntityTypes");
            // Writes one Item per composite entity type, in dictionary enumeration order. The
            // dictionary keys themselves are not written; each element takes its name from the
            // type object.
            foreach (KeyValuePair<String, CompositeEntityType> current in container.CompositeEntityTypes)
            {
                XElement element = SceneSerialiserITYP.AsCCompositeEntityType(current.Value);
                compositeEntityTypes.Add(element);
            }
            // The compositeEntityTypes element is added even when the container has no composite
            // types.
            cmapTypes.Add(compositeEntityTypes);

            return cmapTypes;
        }

        /// <summary>
        /// Builds a base archetype definition element.
        /// </summary>
        /// <returns></returns>
        protected static XElement AsCBaseArchetypeDef(Archetype archetype, AssetFile assetFile, ModelAudioCollisionCollection modelAudioCollisionCollection, EffectCollection effectCollection,
            IDictionary<String, IEnumerable<ArchetypeLite>> coreArchetypeObjects)
        {
            // Stays null unless the DLC lookup below finds a match. The asset file lookup and the
            // asset type lookup both receive it, so they can fall back to the core project's data.
            ArchetypeLite coreArchetype = null;
            // In DLC, content that is not new looks up its core archetype by name, ignoring case;
            // the first match across all core lists is used.
            bool allowStreamingRefs = (Archetype.Branch.Project.ForceFlags.AllNewContent) || archetype.Object.IsNewDLCObject();
            if (Archetype.Branch.Project.IsDLC && !allowStreamingRefs)
            {
                // Extract core project object.
                coreArchetype = coreArchetypeObjects.Values
                    .SelectMany(l => l.Where(a => a.Name.Equals(archetype.Name, StringComparison.OrdinalIgnoreCase))).FirstOrDefault();
            }

            // AsFwArchetypeDef, from the base class, builds the shared archetype fields. The type
            // attribute is then overwritten so the element reads as CBaseArchetypeDef.
            XElement elem = SceneSerialiserITYP.AsFwArchetypeDef(archetype, assetFile, coreArchetype);
            elem.SetAttributeValue("type", "CBaseArchetypeDef");

            // The asset type is chosen from the archetype, the asset file and the optional core
            // archetype, then written as the enum's name.
            fwArchetypeDef_eAssetType assetType = AssetType.GetAssetType(archetype, assetFile, coreArchetype);
            Xml.CreateElementWithText(elem, "assetType", assetType.ToString());

            // The flags are computed from the archetype and written through ArchetypeFlags.AsXml.
            CBaseArchetype_Flags flags = ArchetypeFlags.Get(archetype);
            XElement xml_flags = ArchetypeFlags.AsXml(flags);
            elem.Add(xml_flags);

            // The extensions element is added even when the archetype has no extensions. Children
            // are appended to it afterwards, which works because the element is held by reference.
            XElement extensions = new XElement("extensions");
            elem.Add(extensions);
            foreach (Extension extension in archetype.Extensions)
            {
                // AsCExtensionDef returns null for anything that is not a 2dfx object, for
                // unsupported types and for skipped effects, so those extensions are left out.
                XElement extension_elem = SceneSerialiserITYP.AsCExtensionDef(extension, effectCollection);

                if (null != extension_elem)
                    extensions.Add(extension_elem);
            }
            
            // The RAVE name is looked up by archetype name in the audio collision collection that
            // was loaded in Reset.
            String archetypeRaveName = modelAudioCollisionCollection.GetRAVEName(archetype.Name);
            // An empty RAVE name means no audio collision setting, so no extension is added.
            if (archetypeRaveName != String.Empty)
            {
                XElement cextensionDef = SceneSerialiserITYP.CExtensionDefAudioCollisionSettings(archetype, archetypeRaveName);
                // CExtensionDefAudioCollisionSettings always returns an element, so in practice
                // this check only protects against a future change.
                if (cextensionDef != null)
                {
                    extensions.Add(cextensionDef);
                }
            }

            return elem;
        }

        /// <summary>
        /// Builds a time archetype definition element.
        /// </summary>
        /// <param name="archetype"></param>
        /// <returns></returns>
        protected static XElement AsCTimeArchetypeDef(Archetype archetype, AssetFile assetFile, ModelAudioCollisionCollection modelAudioCollisionCollection, EffectCollection effectCollection, IDictionary<String, IEnumerable<ArchetypeLite>> coreArchetypeObjects)
        {
            // Time flags are read from the object, with 0 as the default value, before the base
            // element is built.
            UInt32 timeFlags = Flags.GetTimeFlags(archetype.Object, 0);

            // A time archetype is a base archetype with its type attribute changed and a timeFlags
            // element appended at the end. This means it also carries the flags, extensions and
            // audio collision extension of the base definition.
            XElement elem = SceneSerialiserITYP.AsCBaseArchetypeDef(archetype, assetFile, modelAudioCollisionCollection, effectCollection, coreArchetypeObjects);
            elem.SetAttributeValue("type", "CTimeArchetypeDef");

            LORVIVIO.Metadata.Util.Xml.CreateElementWithValueAttribute<UInt32>(elem, "timeFlags", timeFlags);
            
            return elem;
        }

        /// <summary>
        /// Builds an interior archetype definition element.
        /// </summary>
        /// <param name="archetype"></param>
        /// <param name="container"></param>
        /// <param name="branch"></param>
        /// <returns></returns>
        protected static XElement AsCMloArchetypeDef(Archetype archetype, ITYPContainer container, IBranch branch, IDictionary<String, IEnumerable<ArchetypeLite>> coreArchetypeObjects)
        {
            // The scene is used only for the interior name that appears in the room and portal
            // limit errors below.
            Scene scene = archetype.Object.MyScene;

            String[] room_list;
            Dictionary<TargetObjectDef, MiloRoom> rooms;
            Dictionary<TargetObjectDef, MiloPortal> portals;
            TargetObjectDef limbo;
            List<Archetype> entries;
            // The order of the parse steps matters. Rooms come first because they create limbo and
            // the entry list. Portals need the rooms dictionary to link to. The limbo pass needs
            // the portals. The entity set pass then removes set members from entries.
            MiloPreParseRooms(archetype, out rooms, out room_list, out limbo, out entries);
            MiloPreParsePortals(archetype, limbo, ref rooms, out portals);
            // rooms[limbo] is always present, because MiloPreParseRooms adds limbo before any
            // other room.
            MiloPortParseLimbo(archetype, rooms[limbo], portals);

            Dictionary<String, List<TargetObjectDef>> entrySets;
            MiloPortParseEntrySets(archetype, out entrySets, ref entries);

            // Both limits are checked after all parsing. An error is logged but the interior is
            // still written.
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

            // The interior flags are written further down as the mloFlags value attribute.
            UInt32 mloFlags = Flags.GetMiloFlags(archetype.Object);
            // The lodDist value comes from the MILO_DETAIL attribute and falls back to its default
            // when the attribute is not set.
            float miloDetail = archetype.Object.GetAttribute<float>(AttrNames.MILO_DETAIL, AttrDefaults.MILO_DETAIL);

            XElement elem = new XElement("Item");
            elem.Add(new XAttribute("type", "CMloArchetypeDef"));
            Xml.CreateElementWithText(elem, "name", archetype.Name);
            Xml.CreateElementWithText(elem, "assetName", archetype.Name);
            // Interiors are always written as assetless, whatever asset file is in use, and both
            // the name and assetName are the archetype's name.
            Xml.CreateElementWithText(elem, "assetType", fwArchetypeDef_eAssetType.ASSET_TYPE_ASSETLESS.ToString());
            Xml.CreateElementWithValueAttribute<UInt32>(elem, "mloFlags", mloFlags);
            Xml.CreateElementWithValueAttribute<float>(elem, "lodDist", miloDetail);
            // The physicsDictionary value is the interior object's own name.
            Xml.CreateElementWithText(elem, "physicsDictionary", archetype.Object.GetObjectName());
            
            // These dictionaries collect entity-set members per room and per portal while the sets
            // are written, so that they can be removed from those rooms and portals in one pass
            // afterwards.
            Dictionary<MiloRoom, List<TargetObjectDef>> re_Room = new Dictionary<MiloRoom, List<TargetObjectDef>>();
            Dictionary<MiloPortal, List<TargetObjectDef>> re_Portal = new Dictionary<MiloPortal, List<TargetObjectDef>>();
            
            // Filled one Item per entity set. It is attached to the interior only if at least one
            // set exists.
            XElement _entitySets = new XElement("entitySets");
            foreach (KeyValuePair<String, List<TargetObjectDef>> entrySet in entrySets)
            {
                // Each entity set becomes an Item typed CMloEntitySet, named after the group name
                // under which MiloPortParseEntrySets merged it.
                XElement Item = Xml.CreateElementWithAttribute<String>(_entitySets, "Item", "type", "CMloEntitySet");
                Xml.CreateElementWithText(Item, "name", entrySet.Key);

                XElement _entities = new XElement("entities");

                // Holds one location per member, kept parallel to the entities added to _entities,
                // so the nth location belongs to the nth entity of the set.
                List<int> _indexes = new List<int>();
                foreach (TargetObjectDef current in entrySet.Value)
                {
                    // A room location is the room's position in the enumeration of rooms.Values.
                    // Limbo was added first, so it is room 0, and the named rooms follow in the
                    // order they were collected.
                    int idx = 0, idx_incr = 0;
                    // The break stops at the first room containing the object. idx therefore stays
                    // 0 both when the object is in limbo and when it is in no room at all.
                    foreach (MiloRoom room in rooms.Values)
                    {
                        if (room.Children.Contains(current))
                        {
                            if (!re_Room.ContainsKey(room))
                                re_Room.Add(room, new List<TargetObjectDef>());
                            re_Room[room].Add(current);
                            idx = idx_incr;
                            break;
                        }
                        idx_incr++;
                    }

                    // The portal search runs after the room search and overwrites idx when it
                    // matches, so an object that is both in a room and on a portal ends up with
                    // the portal location.
                    idx_incr = 0;
                    foreach (MiloPortal portal in portals.Values)
                    {
                        // Only Guid entries in the attached-objects parameter are resolved, and
                        // any other element type is dropped. A Guid that isn't found resolves to
                        // null.
                        Guid[] attached_objects = portal.Portal.GetParameter<Object[]>(ParamNames.MLOPORTAL_ATTACHED_OBJECTS, ParamDefaults.MLOPORTAL_ATTACHED_OBJECTS).OfType<Guid>().ToArray();
                        // The portal's attached objects are resolved again for every set member.
                        // Guids that are not found become null entries, which never match a real
                        // object.
                        TargetObjectDef[] attached_objdefs = attached_objects.Select(attachedObjectGuid => current.MyScene.FindObject(attachedObjectGuid, false)).ToArray();
                        // A direct child of the portal is matched before the attached-objects list
                        // is checked. Either kind of match gives the same location value.
                        if (portal.Children.Contains(current))
                        {
                            if (!re_Portal.ContainsKey(portal))
                                re_Portal.Add(portal, new List<TargetObjectDef>());
                            re_Portal[portal].Add(current);
                            idx = idx_incr;
                            // Setting the sign bit marks the location as a portal rather than a
                            // room, keeping the portal's position in the low bits. For example,
                            // portal 2 becomes 0x80000002, which is -2147483646 in the output.
                            idx |= Int32.MinValue;
                            break;
                        }
                        else if (attached_objdefs.Contains(current))
                        {
                            idx = idx_incr;
                            idx |= Int32.MinValue;
                            break;
                        }
                        idx_incr++;
                    }
                    if (idx == 0)
                    {
                        Log.Log__ErrorCtx(current.Name, "The interior group {0} has object {1} listed that is neither in a room nor attached to a portal!",
                            entrySet.Key, current.Name);
                    }
                    // The location is added whether or not a room or portal was found, so the
                    // locations and entities stay the same length.
                    _indexes.Add(idx);

                    // A set member's entity is built with parent index -1, unlike the main entity
                    // list below, which numbers its entities with max_idx.
                    _entities.Add(SceneSerialiserIMAP._AsCEntityDef(branch, new Entity(current), new Entity(archetype.Object), -1));
                    
                    // Add ref dependencies.
                    if (current.IsRefObject() && !String.IsNullOrEmpty(current.RefFile))
                    {
                        String refCname = Path.GetFileNameWithoutExtension(current.RefFile);
                        // In DLC projects a map prefix may be added when the referenced object is
                        // new DLC content. A missing referenced object only logs an error; the
                        // dependency is still added under the unprefixed name.
                        if (Entity.Branch.Project.IsDLC)
                        {
                            // Strip Prefix if required.
                            if (current.RefObject != null && current.RefObject.IsNewDLCObject())
                                refCname = MapAsset.AppendMapPrefixIfRequired(Entity.Branch.Project, refCname);
                            if (current.RefObject == null)
                                Log.Log__ErrorCtx(current.Name, "Reference to a prop '{0}' that is required for ITYP dependency but it cannot be found in prop SceneXml files.",
                                    current.RefName);
                        }
                        // The dependency goes to the container that is being written, so the
                        // manifest entry for that container's ITYP lists it.
                        container.AddDependency(refCname);
                    }
                }

                // The locations are written one per line, with a newline before and after the
                // list. For example, locations 0, 3 and portal 1 give "\n0\n3\n-2147483647\n".
                String locationsText = String.Join("\n", _indexes);
                // The extra newlines wrap the list, so even an empty set produces the text "\n\n".
                locationsText = "\n" + locationsText + "\n";

                XElement _locations = Xml.CreateElementWithText(Item, "locations", locationsText);
                // Marks the element's text as an integer array.
                XAttribute _innerAttrib = new XAttribute("content", "int_array");
                _locations.Add(_innerAttrib);

                Item.Add(_locations);
                Item.Add(_entities);
            }

            // Entity-set members are taken out of their rooms and portals only after every set has
            // been located. Until then each lookup sees the full child lists, and afterwards the
            // room and portal attachedObjects lists no longer include set members.
            foreach (KeyValuePair<MiloRoom, List<TargetObjectDef>> set_defs in re_Room) {
                foreach (TargetObjectDef set_def in set_defs.Value) {
                    set_defs.Key.Children.Remove(set_def);
                }
            }

            foreach (KeyValuePair<MiloPortal, List<TargetObjectDef>> set_defs in re_Portal)
            {
                foreach (TargetObjectDef set_def in set_defs.Value)
                {
                    set_defs.Key.Children.Remove(set_def);
                }
            }

            {
                // The braces only limit the scope of _entities and entryObjs; they do not change
                // control flow.
                XElement _entities = new XElement("entities");
                // max_idx only advances for entries outside an entity set, so the entity indices
                // match the positions in entryObjs built below.
                int max_idx = 0;
                foreach (Archetype entry in entries)
                {
                    if (!entry.Object.IsPartOfAnEntitySet())
                    {
                        // max_idx is post-incremented, so the first non-set entry gets index 0,
                        // the next 1, and so on.
                        XElement _entity = SceneSerialiserIMAP._AsCEntityDef(branch, new Entity(entry.Object), new Entity(archetype.Object), max_idx++);
                        _entities.Add(_entity);
                    }

                    // Ref dependencies are recorded for every entry, including entity-set members
                    // that get no entity here.
                    if (entry.Object.IsRefObject() && !String.IsNullOrEmpty(entry.Object.RefFile))
                    {
                        // Same dependency rule as for entity-set members, but in this loop a
                        // missing referenced object in DLC is not reported.
                        String refCname = Path.GetFileNameWithoutExtension(entry.Object.RefFile);
                        if (Entity.Branch.Project.IsDLC)
                        {
                            // Strip Prefix if required.
                            TargetObjectDef refObj = entry.Object.RefObject;
                            if (refObj != null && refObj.IsNewDLCObject())
                                refCname = MapAsset.AppendMapPrefixIfRequired(Entity.Branch.Project, refCname);
                        }
                        container.AddDependency(refCname);
                    }
                }
                // Added before the rooms and portals, whose attachedObjects lists hold positions
                // in this list.
                elem.Add(_entities);
                
                // This list must stay in the same order and use the same filter as the entities
                // loop above. Rooms and portals refer to entities by their position in this list.
                List<TargetObjectDef> entryObjs = entries.Where(entry => !entry.Object.IsPartOfAnEntitySet()).Select(entry => entry.Object).ToList<TargetObjectDef>();

                XElement _rooms = new XElement("rooms");
                foreach (KeyValuePair<TargetObjectDef, MiloRoom> kvp in rooms)
                {
                    // Each room, including limbo first, is written with its attached objects
                    // mapped to positions in entryObjs. Room children that were moved into entity
                    // sets have already been removed above.
                    XElement _room = AsCMloRoomDef(_rooms, kvp.Value, entryObjs);
                    _rooms.Add(_room);
                }
                elem.Add(_rooms);

                XElement _portals = new XElement("portals");
                foreach (KeyValuePair<TargetObjectDef, MiloPortal> kvp in portals)
                {
                    // room_list holds only the named rooms, without limbo; AsCMloPortalDef relies
                    // on that to compute room numbers.
                    XElement _portal = SceneSerialiserITYP.AsCMloPortalDef(_portals, kvp.Value, room_list, entryObjs);
                    _portals.Add(_portal);
                }
                elem.Add(_portals);

                // Interiors without any entity set get no entitySets element at all.
                if (_entitySets.Elements().Any())
                {
                    elem.Add(_entitySets);
                }

                // Timecycle spheres are searched for in the whole subtree of the interior object
                // and appended last.
                SerialiseTimecycleSpheres(archetype.Object, elem);
                return (elem);
            }
        }

        /// <summary>
        /// Builds a composite entity type element.
        /// </summary>
        /// <param name="compositeEntityType"></param>
        /// <returns></returns>
        protected static XElement AsCCompositeEntityType(CompositeEntityType compositeEntityType)
        {
            // Builds the composite type from its start, end, proxy and animation objects. The
            // start object provides the LOD distance, flags and special attribute.
            XElement element = new XElement("Item");
            BoundingBox3f bbox = new BoundingBox3f();
            Scene scene = compositeEntityType.StartObject.MyScene;
            // The LOD distance comes from SceneOverrideIntegrator, so scene overrides apply to it
            // rather than only the raw attribute.
            float lodDistance = SceneOverrideIntegrator.Instance.GetObjectLODDistance(compositeEntityType.StartObject);
            uint flags = Flags.GetFlags(compositeEntityType.StartObject);
            int specialAttribute = compositeEntityType.StartObject.GetAttribute<int>(AttrNames.OBJ_ATTRIBUTE, AttrDefaults.OBJ_ATTRIBUTE);

            // This clears bit 17 (0x00020000) of the start object's flags and leaves the other
            // bits unchanged.
            flags &= 0xFFFDFFFFu;

            Xml.CreateElementWithText(element, "Name", compositeEntityType.Name);
            // lodDist is written as the string from float.ToString(), which follows the current
            // culture's number format, not as a float value attribute.
            Xml.CreateElementWithValueAttribute<String>(element, "lodDist", lodDistance.ToString());
            // The "d" format writes the flags as a plain decimal number.
            Xml.CreateElementWithValueAttribute<String>(element, "flags", flags.ToString("d"));
            Xml.CreateElementWithValueAttribute<int>(element, "specialAttribute", specialAttribute);

            String startObjectName = compositeEntityType.StartObject.GetObjectName();
            // An imap group dummy is referenced by its imapName parameter and adds nothing to the
            // bounds; only model start and end objects expand the box.
            if (compositeEntityType.StartObject.IsIMAPGroupDummy())
            {
                // For an imap group dummy the imapName parameter replaces the object name. A null
                // result is logged, but the element is still written with that value.
                startObjectName = compositeEntityType.StartObject.GetParameter<String>("imapName", PropDefaults.IMAP_GROUP_DUMMY_NAME);
                if (startObjectName == null)
                    Log.Log__ErrorCtx(compositeEntityType.StartObject.Name,
                        "StatedAnim state object {0} is an imap group, but name property is not set!",
                        compositeEntityType.StartObject.Name);
                Xml.CreateElementWithText(element, "StartImapFile", startObjectName);
            }
            else
            {
                // The bounding box starts from a default BoundingBox3f and grows with the local
                // bounds of each model start or end object and of each animation object.
                bbox.Expand(compositeEntityType.StartObject.GetLocalBoundingBox());
                Xml.CreateElementWithText(element, "StartModel", startObjectName);
            }

            String endObjectName = compositeEntityType.EndObject.GetObjectName();
            if (compositeEntityType.EndObject.IsIMAPGroupDummy())
            {
                endObjectName = compositeEntityType.EndObject.GetParameter<String>("imapName", PropDefaults.IMAP_GROUP_DUMMY_NAME);
                if (endObjectName == null)
                    Log.Log__ErrorCtx(compositeEntityType.EndObject.Name,
                        "StatedAnim state object {0} is an imap group, but name property is not set!",
                        compositeEntityType.EndObject.Name);
                Xml.CreateElementWithText(element, "EndImapFile", endObjectName);
            }
            else
            {
                bbox.Expand(compositeEntityType.EndObject.GetLocalBoundingBox());
                Xml.CreateElementWithText(element, "EndModel", endObjectName);
            }

            Xml.CreateElementWithText(element, "PtFxAssetName", compositeEntityType.PtfxAssetName);

            XElement animationsElement = new XElement("Animations");
            // One Item is written per animation object, in array order.
            for (int i = 0; i < compositeEntityType.AnimationObjects.Length; i++)
            {
                XElement itemElement = new XElement("Item");
                animationsElement.Add(itemElement);
                TargetObjectDef animationObject = compositeEntityType.AnimationObjects[i];

                Xml.CreateElementWithText(itemElement, "AnimatedModel", animationObject.GetObjectName());
                // AnimDict comes from the object's animation attribute, while AnimName is the
                // object's own name, the same value written as AnimatedModel.
                Xml.CreateElementWithText(itemElement, "AnimDict", animationObject.GetAttribute<string>(AttrNames.OBJ_ANIM, AttrDefaults.OBJ_ANIM));

                Xml.CreateElementWithText(itemElement, "AnimName", animationObject.GetObjectName());

                float punchInPhase = 0f;
                float punchOutPhase = 1f;
                // The time range comes from the proxy object, so every animation in the composite
                // uses the same start and end.
                int timeStart = compositeEntityType.ProxyObject.GetAttribute<int>(AttrNames.STATEDANIM_ANIM_START, AttrDefaults.STATEDANIM_ANIM_START);
                int timeEnd = compositeEntityType.ProxyObject.GetAttribute<int>(AttrNames.STATEDANIM_ANIM_END, AttrDefaults.STATEDANIM_ANIM_END);
                // The punch phases are out arguments, so CalculateRelativeAnimRange always
                // replaces the 0 and 1 initial values.
                AnimationUtil.CalculateRelativeAnimRange(animationObject, "visibility", timeStart, timeEnd, out punchInPhase, out punchOutPhase);
                Xml.CreateElementWithValueAttribute<float>(itemElement, "punchInPhase", punchInPhase);
                Xml.CreateElementWithValueAttribute<float>(itemElement, "punchOutPhase", punchOutPhase);

                List<Definition> _2dfx = new List<Definition>();
                // When the animation object has a skeleton root, only 2dfx found under that
                // skeleton are collected, with the export and active checks turned off. If the
                // skeleton cannot be found, no effects are collected.
                if (animationObject.SkeletonRootGuid != Guid.Empty)
                {
                    TargetObjectDef skeleton = scene.FindObject(animationObject.SkeletonRootGuid, false);
                    if (skeleton != null)
                        ProcessScene2DFX(scene, _2dfx, skeleton, true);
                }
                else
                    ProcessScene2DFX(scene, _2dfx, animationObject);
                
                XElement _effectsData = new XElement("effectsData");
                foreach (Definition _def in _2dfx)
                {
                    // Each Definition turns itself into an effect node relative to the animation
                    // object. Null results are dropped.
                    XNode _node = _def.ToMETA2dfx(animationObject);
                    if (_node != null)
                        _effectsData.Add(_node);
                }
                itemElement.Add(_effectsData);

                bbox.Expand(animationObject.GetLocalBoundingBox());
            }
            element.Add(animationsElement);

            Xml.CreateElementWithVectorAttributes(element, "bbMin", bbox.Min);
            Xml.CreateElementWithVectorAttributes(element, "bbMax", bbox.Max);

            // The bounding sphere is derived from the finished box, after every start, end and
            // animation object has been included.
            BoundingSpheref bsphere = new BoundingSpheref(bbox);
            Xml.CreateElementWithVectorAttributes(element, "bsCentre", bsphere.Centre);
            Xml.CreateElementWithValueAttribute<float>(element, "bsRadius", bsphere.Radius);

            return (element);
        }
        #endregion // AsXml Methods

        #region Extension Methods

        /// <summary>
        /// Builds the extension definition element matching the 2dfx type.
        /// </summary>
        /// <param name="extension"></param>
        /// <returns></returns>
        protected static XElement AsCExtensionDef(Extension extension, EffectCollection effectCollection)
        {
            XElement elem = null;

            // Non-2dfx objects return null at once, and the caller leaves them out of the
            // extensions element.
            if (extension.Object.Is2dfx())
            {
                // The checks run in order and the first match wins, so an object matching two type
                // tests is built as the earlier one.
                if (extension.Object.Is2dfxAudioEmitter())
                {
                    elem = SceneSerialiserITYP.AsCExtensionDefAudioEmitter(extension);
                }
                else if (extension.Object.Is2dfxBuoyancy())
                {
                    elem = SceneSerialiserITYP.AsCExtensionDefBuoyancy(extension);
                }
                else if (extension.Object.Is2dfxDecal())
                {
                    elem = SceneSerialiserITYP.AsCExtensionDefDecal(extension);
                }
                else if (extension.Object.Is2dfxExplosionEffect())
                {
                    elem = SceneSerialiserITYP.AsCExtensionDefExplosionEffect(extension);
                }
                else if (extension.Object.Is2dfxLadderFx() || extension.Object.Is2dfxRSLadder())
                {
                    // Both ladder kinds go to the same builder, which tells them apart again using
                    // Is2dfxRSLadder.
                    elem = SceneSerialiserITYP.AsCExtensionDefLadder(extension);
                }
                else if (extension.Object.Is2dfxLightEffect())
                {
                    // Light effects never produce an element here.
                    elem = null;
                }
                else if (extension.Object.Is2dfxLightShaft())
                {
                    elem = SceneSerialiserITYP.AsCExtensionDefLightShaft(extension);
                }
                else if (extension.Object.Is2dfxProcObject())
                {
                    elem = SceneSerialiserITYP.AsCExtensionDefProcObject(extension);
                }
                else if (extension.Object.Is2dfxScript())
                {
                    elem = SceneSerialiserITYP.AsCExtensionDefScript(extension);
                }
                else if (extension.Object.Is2dfxParticleEffect())
                {
                    elem = SceneSerialiserITYP.AsCExtensionDefParticleEffect(extension, effectCollection);
                }
                else if (extension.Object.Is2dfxScrollbar())
                {
                    elem = SceneSerialiserITYP.AsCExtensionDefScrollbars(extension);
                }
                else if (extension.Object.Is2dfxSpawnPoint())
                {
                    elem = SceneSerialiserITYP.AsCExtensionDefSpawnPoint(extension);
                }
                else if (extension.Object.Is2dfxSwayableEffect())
                {
                    // Swayable and WalkDontWalk helpers only log a warning; elem stays null, so
                    // nothing is written for them.
                    Log.Log__WarningCtx(extension.Parent.Name,
                        "Swayable helpers are currently not supported.");
                }
                else if (extension.Object.Is2dfxWalkDontWalk())
                {
                    Log.Log__WarningCtx(extension.Parent.Name,
                        "WalkDontWalk helpers are currently not supported.");
                }
                else if (extension.Object.Is2dfxRsWindDisturbance())
                {
                    elem = SceneSerialiserITYP.AsCExtensionDefWindDisturbance(extension);
                }
                else if (extension.Object.Is2dfxDoor())
                {
                    elem = SceneSerialiserITYP.AsCExtensionDefDoor(extension);
                }
                else if (extension.Object.Is2dfxExpression())
                {
                    elem = SceneSerialiserITYP.AsCExtensionDefExpression(extension);
                }
                else
                {
                    // An unknown 2dfx type logs an error and leaves elem null.
                    String msg = String.Format("Unrecognised 2dfx type: the serialiser doesn't know about the CExtensionDef required for object {0}.",
                                               extension.Object.Name);
                    Log.Log__ErrorCtx(extension.Object.Name, msg);
                }

                return elem;
            }

            return (null);
        }

        /// <summary>
        /// Builds the common part of an extension definition element.
        /// </summary>
        /// <param name="extension"></param>
        /// <returns></returns>
        protected static XElement AsCExtensionDefCommon(Extension extension, bool buildOffsetPosition = true)
        {
            // AsFwExtensionDef, from the base class, builds the shared fields. The type attribute
            // is then set to CExtensionDef, and the specific builders overwrite it.
            XElement elem = SceneSerialiserITYP.AsFwExtensionDef(extension);
            elem.SetAttributeValue("type", "CExtensionDef");

            // Only AsCExtensionDefWindDisturbance passes false; every other caller gets an
            // offsetPosition from this block.
            if (buildOffsetPosition)
            {
                Matrix34f parentMatrix = new Matrix34f();
                if (extension.Object.HasParent())
                {
                    // When there is no parent, the default-constructed matrix is used instead of
                    // an inverse parent transform.
                    parentMatrix = extension.Object.Parent.NodeTransform.Inverse();
                }

                // Multiplying the object transform by the parent's inverse gives the object's
                // placement relative to its parent. Only the translation of that result is written
                // as offsetPosition.
                Matrix34f relative = extension.Object.NodeTransform * parentMatrix;
                Vector3f eulers = relative.Translation;
                Xml.CreateElementWithVectorAttributes(elem, "offsetPosition", eulers);
            }

            return elem;
        }

        /// <summary>
        /// Builds an audio emitter extension element.
        /// </summary>
        /// <param name="extension"></param>
        /// <returns></returns>
        protected static XElement AsCExtensionDefAudioEmitter(Extension extension)
        {
            XElement elem = SceneSerialiserITYP.AsCExtensionDefCommon(extension);
            elem.SetAttributeValue("type", "CExtensionDefAudioEmitter");

            // The audio emitter's rotation is built from transposed transforms. The relative
            // rotation is the transposed object transform times the inverse of the transposed
            // parent transform.
            Matrix34f invTransform = extension.Object.NodeTransform.Transpose();
            Matrix34f parentMatrix = new Matrix34f();
            Matrix34f parentTransform = new Matrix34f();
            if (extension.Object.HasParent())
            {
                parentMatrix = extension.Object.Parent.NodeTransform.Transpose();
                parentTransform = parentMatrix.Inverse();
            }

            Matrix34f relative = invTransform * parentTransform;
            Quaternionf quat = new Quaternionf(relative);
            Xml.CreateElementWithVectorAttributes(elem, "offsetRotation", quat);

            String effectName = extension.Object.GetAttribute<String>(AttrNames.TWODFX_AUDIO_EMITTER_EFFECT, AttrDefaults.TWODFX_AUDIO_EMITTER_EFFECT);
            // The effect name is stored only as its atStringHash value, not as text.
            uint hash = StringHashUtil.atStringHash(effectName);
            Xml.CreateElementWithValueAttribute<uint>(elem, "effectHash", hash);

            return elem;
        }

        /// <summary>
        /// Builds an audio collision settings extension element.
        /// </summary>
        /// <param name="archtype"></param>
        /// <param name="modelAudioCollisionRAVEName"></param>
        /// <returns></returns>
        protected static XElement CExtensionDefAudioCollisionSettings(Archetype archtype, string modelAudioCollisionRAVEName)
        {
            // The element is built with no parent, and the caller adds it to the extensions
            // element. Its offset is always the origin.
            XElement elem = LORVIVIO.Metadata.Util.Xml.CreateElementWithAttribute<String>(null, "Item", "type", "CExtensionDefAudioCollisionSettings");
            Xml.CreateElementWithText(elem, "name", archtype.Name);
            // A zero offset is written here instead of a position taken from a helper object.
            Xml.CreateElementWithVectorAttributes(elem, "offsetPosition", new Vector3f(0, 0, 0));
            Xml.CreateElementWithText(elem, "settings", modelAudioCollisionRAVEName);

            return elem;
        }

        /// <summary>
        /// Builds a buoyancy extension element.
        /// </summary>
        /// <param name="extension"></param>
        /// <returns></returns>
        protected static XElement AsCExtensionDefBuoyancy(Extension extension)
        {
            XElement elem = SceneSerialiserITYP.AsCExtensionDefCommon(extension);
            elem.SetAttributeValue("type", "CExtensionDefBuoyancy");

            return elem;
        }

        /// <summary>
        /// Builds a decal extension element.
        /// </summary>
        /// <param name="extension"></param>
        /// <returns></returns>
        protected static XElement AsCExtensionDefDecal(Extension extension)
        {
            XElement elem = SceneSerialiserITYP.AsCExtensionDefCommon(extension);
            elem.SetAttributeValue("type", "CExtensionDefDecal");

            Matrix34f parentMatrix = new Matrix34f();
            if (extension.Object.HasParent())
            {
                parentMatrix = extension.Object.Parent.NodeTransform.Inverse();
            }

            Matrix34f relative = extension.Object.NodeTransform * parentMatrix;
            Quaternionf quaternion = new Quaternionf(relative);
            Xml.CreateElementWithVectorAttributes(elem, "offsetRotation", quaternion);

            String tag = extension.Object.GetAttribute<String>(AttrNames.TWODFX_DECAL_NAME, AttrDefaults.TWODFX_DECAL_NAME);
            // An empty decal name is replaced by the attribute default, so the written decalName
            // is never empty unless the default itself is.
            if ("" == tag)
            {
                tag = AttrDefaults.TWODFX_DECAL_NAME;
            }
            Xml.CreateElementWithText(elem, "decalName", tag);

            int type = extension.Object.GetAttribute<int>(AttrNames.TWODFX_DECAL_TRIGGER, AttrDefaults.TWODFX_DECAL_TRIGGER);
            Xml.CreateElementWithValueAttribute<int>(elem, "decalType", type);

            int boneTag;
            bool attachToAll = extension.Object.GetAttribute<bool>(AttrNames.TWODFX_DECAL_ATTACH_TO_ALL, AttrDefaults.TWODFX_DECAL_ATTACH_TO_ALL);
            // With attach-to-all set, boneTag is -1 and the single bone attribute is not read at
            // all.
            if (attachToAll)
            {
                boneTag = -1;
            }
            else
            {
                boneTag = extension.Object.GetAttribute<int>(AttrNames.TWODFX_DECAL_ATTACH, AttrDefaults.TWODFX_DECAL_ATTACH);
            }
            Xml.CreateElementWithValueAttribute<int>(elem, "boneTag", boneTag);

            float scale = extension.Object.GetAttribute<float>(AttrNames.TWODFX_DECAL_SCALE, AttrDefaults.TWODFX_DECAL_SCALE);
            Xml.CreateElementWithValueAttribute<float>(elem, "scale", scale);

            // Probability is read as an integer and then stored as a float.
            float probability = extension.Object.GetAttribute<int>(AttrNames.TWODFX_PARTICLE_PROBABILITY, AttrDefaults.TWODFX_PARTICLE_PROBABILITY);
            Xml.CreateElementWithValueAttribute<float>(elem, "probability", probability);

            // Decal flags are computed from the object by Flags.GetDecalFlags and written as an
            // unsigned value.
            UInt32 flags = Flags.GetDecalFlags(extension.Object);
            Xml.CreateElementWithValueAttribute<UInt32>(elem, "flags", flags);

            return elem;
        }

        /// <summary>
        /// Builds an explosion effect extension element.
        /// </summary>
        /// <param name="extension"></param>
        /// <returns></returns>
        protected static XElement AsCExtensionDefExplosionEffect(Extension extension)
        {
            XElement elem = SceneSerialiserITYP.AsCExtensionDefCommon(extension);
            elem.SetAttributeValue("type", "CExtensionDefExplosionEffect");

            Matrix34f parentMatrix = new Matrix34f();
            if (extension.Object.HasParent())
            {
                parentMatrix = extension.Object.Parent.NodeTransform.Inverse();
            }

            Matrix34f relative = extension.Object.NodeTransform * parentMatrix;
            Quaternionf quat = new Quaternionf(relative);
            Xml.CreateElementWithVectorAttributes(elem, "offsetRotation", quat);

            // The explosion type is read from the trigger attribute and written as explosionType.
            int tag = extension.Object.GetAttribute<int>(AttrNames.TWODFX_EXPLOSION_TRIGGER ,AttrDefaults.TWODFX_EXPLOSION_TRIGGER);

            bool attachToAll = extension.Object.GetAttribute<bool>(AttrNames.TWODFX_EXPLOSION_ATTACH_TO_ALL, AttrDefaults.TWODFX_EXPLOSION_ATTACH_TO_ALL);
            int attachId;
            // As with decals, attach-to-all gives boneTag -1; otherwise the attach attribute
            // supplies the bone.
            if (attachToAll)
            {
                attachId = -1;
            }
            else
            {
                attachId = extension.Object.GetAttribute<int>(AttrNames.TWODFX_EXPLOSION_ATTACH, AttrDefaults.TWODFX_EXPLOSION_ATTACH);
            }

            UInt32 flags = Flags.GetExplosionFlags(extension.Object);

            String explosionTag = extension.Object.GetAttribute<String>(AttrNames.TWODFX_EXPLOSION_NAME, AttrDefaults.TWODFX_EXPLOSION_NAME);
            // An empty explosion name falls back to the attribute default before it is written.
            if ("" == explosionTag)
            {
                explosionTag = AttrDefaults.TWODFX_EXPLOSION_NAME;
            }
            Xml.CreateElementWithText(elem, "explosionName", explosionTag);
            Xml.CreateElementWithValueAttribute<int>(elem, "boneTag", attachId);
            Xml.CreateElementWithValueAttribute<int>(elem, "explosionType", tag);
            Xml.CreateElementWithValueAttribute<UInt32>(elem, "flags", flags);

            return elem;
        }

        /// <summary>
        /// Builds a particle effect extension element.
        /// </summary>
        /// <param name="extension"></param>
        /// <param name="effectCollection"></param>
        /// <returns></returns>
        protected static XElement AsCExtensionDefParticleEffect(Extension extension, EffectCollection effectCollection)
        {
            // Particle effects can be skipped for two reasons: the don't-export attribute or an
            // inactive object. Either way the caller leaves them out.
            if (extension.Object.GetAttribute<bool>(AttrNames.TWODFX_PARTICLE_DONTEXPORT, AttrDefaults.TWODFX_PARTICLE_DONTEXPORT))
            {
                return null;
            }

            // Inactive particle effects are skipped, just like don't-export ones.
            if (!extension.Object.IsActive())
            {
                return null;
            }

            // The common part is built only after both skip checks pass, so a skipped effect
            // writes nothing.
            XElement elem = SceneSerialiserITYP.AsCExtensionDefCommon(extension);
            elem.SetAttributeValue("type", "CExtensionDefParticleEffect");

            Matrix34f invTransform = extension.Object.NodeTransform.Transpose();
            Matrix34f parentMatrix = new Matrix34f();
            Matrix34f parentTransform = new Matrix34f();
            if (extension.Object.HasParent())
            {
                parentMatrix = extension.Object.Parent.NodeTransform.Transpose();
                parentTransform = parentMatrix.Inverse();
            }

            Matrix34f relative = invTransform * parentTransform;
            Quaternionf quat = new Quaternionf(relative);
            Xml.CreateElementWithVectorAttributes(elem, "offsetRotation", quat);

            String particleName = extension.Object.GetAttribute<String>(AttrNames.TWODFX_PARTICLE_NAME, AttrDefaults.TWODFX_PARTICLE_NAME);
            // An empty particle name is replaced by the default, and that same name is then used
            // for the trigger type lookup below.
            if ("" == particleName)
            {
                particleName = AttrDefaults.TWODFX_PARTICLE_NAME;
            }

            Xml.CreateElementWithText(elem, "fxName", particleName);

            // The effect trigger type is looked up by effect name, parent name and export file
            // name together.
            string gstaModelName = Path.GetFileNameWithoutExtension(extension.Object.MyScene.ExportFilename);
            // This reads extension.Object.Parent.Name, so a particle effect without a parent would
            // fail here. The trigger type enum is written as an integer.
            EffectCollection.PtfxTriggerType assetType = effectCollection.GetAssetTriggerTypeForEffect(particleName, extension.Object.Parent.Name, gstaModelName);
            Xml.CreateElementWithValueAttribute<int>(elem, "fxType", (int)assetType );

            // The attach attribute is always read, then replaced by -1 when attach-to-all is set.
            int attachId = extension.Object.GetAttribute<int>(AttrNames.TWODFX_PARTICLE_ATTACH, AttrDefaults.TWODFX_PARTICLE_ATTACH);
            bool attachToAll = extension.Object.GetAttribute<bool>(AttrNames.TWODFX_PARTICLE_ATTACH_TO_ALL, AttrDefaults.TWODFX_PARTICLE_ATTACH_TO_ALL);
            if (attachToAll)
            {
                attachId = -1;
            }
            Xml.CreateElementWithValueAttribute<int>(elem, "boneTag", attachId);

            float scale = extension.Object.GetAttribute<float>(AttrNames.TWODFX_PARTICLE_SCALE, AttrDefaults.TWODFX_PARTICLE_SCALE);
            Xml.CreateElementWithValueAttribute<float>(elem, "scale", scale);

            // Same integer-to-float conversion as the decal probability. For example, an attribute
            // value of 50 is written as 50.0.
            float probability = extension.Object.GetAttribute<int>(AttrNames.TWODFX_PARTICLE_PROBABILITY, AttrDefaults.TWODFX_PARTICLE_PROBABILITY);
            Xml.CreateElementWithValueAttribute<float>(elem, "probability", probability);

            UInt32 flags = Flags.GetParticleFlags(extension.Object);
            Xml.CreateElementWithValueAttribute<UInt32>(elem, "flags", flags);

            int rTint = extension.Object.GetAttribute<int>(AttrNames.TWODFX_PARTICLE_COLOUR_R, AttrDefaults.TWODFX_PARTICLE_COLOUR_R);
            int gTint = extension.Object.GetAttribute<int>(AttrNames.TWODFX_PARTICLE_COLOUR_G, AttrDefaults.TWODFX_PARTICLE_COLOUR_G);
            int bTint = extension.Object.GetAttribute<int>(AttrNames.TWODFX_PARTICLE_COLOUR_B, AttrDefaults.TWODFX_PARTICLE_COLOUR_B);
            int aTint = extension.Object.GetAttribute<int>(AttrNames.TWODFX_PARTICLE_COLOUR_A, AttrDefaults.TWODFX_PARTICLE_COLOUR_A);
            // The four tint channels are passed as floats in RGBA order, while the light shaft
            // colour below uses three channels scaled to 0..1.
            Xml.CreateColor32Element(elem, "color", new Vector4f((float)rTint, (float)gTint, (float)bTint, (float)aTint), false);

            return elem;
        }

        /// <summary>
        /// Only the don't-export check is done; otherwise an empty Item is returned.
        /// </summary>
        private XElement AsCCompositeEntityParticleEffect(Extension extension, ObjectDef rootObject, CompositeEntityType compositeEntity)
        {
            if (extension.Object.GetAttribute<bool>(AttrNames.TWODFX_PARTICLE_DONTEXPORT, AttrDefaults.TWODFX_PARTICLE_DONTEXPORT))
            {
                // Not exporting this effect.
                return null;
            }
            
            return new XElement("Item");
        }

        /// <summary>
        /// Builds a light effect extension element.
        /// </summary>
        /// <returns></returns>
        protected static XElement AsCExtensionDefLightEffect(Extension extension)
        {
            // A light marked don't-export returns null before any other attribute or parameter is
            // read.
            bool dontExport = extension.Object.GetAttribute<bool>(AttrNames.TWODFX_LIGHT_DONT_EXPORT, AttrDefaults.TWODFX_LIGHT_DONT_EXPORT);
            if (dontExport)
            {
                return null;
            }
            
            int flashiness = extension.Object.GetAttribute<int>(AttrNames.TWODFX_LIGHT_FLASHINESS, AttrDefaults.TWODFX_LIGHT_FLASHINESS);
            float volumeIntensity = extension.Object.GetAttribute<float>(AttrNames.TWODFX_LIGHT_VOLUME_INTENSITY, AttrDefaults.TWODFX_LIGHT_VOLUME_INTENSITY);
            float volumeSize = extension.Object.GetAttribute<float>(AttrNames.TWODFX_LIGHT_VOLUME_SIZE, AttrDefaults.TWODFX_LIGHT_VOLUME_SIZE);
            int attachId = extension.Object.GetAttribute<int>(AttrNames.TWODFX_LIGHT_ATTACH, AttrDefaults.TWODFX_LIGHT_ATTACH);
            float coronaSize = extension.Object.GetAttribute<float>(AttrNames.TWODFX_LIGHT_CORONA_SIZE, AttrDefaults.TWODFX_LIGHT_CORONA_SIZE);
            float coronaIntensity = extension.Object.GetAttribute<float>(AttrNames.TWODFX_LIGHT_CORONA_INTENSITY, AttrDefaults.TWODFX_LIGHT_CORONA_INTENSITY);
            float coronaZBias = extension.Object.GetAttribute<float>(AttrNames.TWODFX_LIGHT_CORONA_ZBIAS, AttrDefaults.TWODFX_LIGHT_CORONA_ZBIAS);
            // The default passed here, TWODFX_LIGHTPHOTO_SHADOW_NAME, is also the value compared
            // against later to decide whether the projection texture may replace the shadow key.
            String shadowkey = extension.Object.GetAttribute<String>(AttrNames.TWODFX_LIGHT_SHADOW_NAME, AttrDefaults.TWODFX_LIGHTPHOTO_SHADOW_NAME);

            Vector3f rawColour = ParamHelpers.GetLightParam<Vector3f>(extension.Object, ParamNames.TWODFX_LIGHT_COLOUR, ParamDefaults.TWODFX_LIGHT_COLOUR);
            // Colour channels in 0..1 are scaled to 0..255. For example, 0.5 becomes 127.5 before
            // conversion to an integer.
            Vector3i colour = (rawColour * (float)byte.MaxValue).ToVector3i();

            // Light values read through ParamHelpers.GetLightParam come from light parameters,
            // while the values above come from object attributes.
            String projTexture = ParamHelpers.GetLightParam<String>(extension.Object, ParamNames.TWODFX_LIGHT_SHADOW_MAP, ParamDefaults.TWODFX_LIGHT_SHADOW_MAP);
            float coneInnerAngle = ParamHelpers.GetLightParam<float>(extension.Object, ParamNames.TWODFX_LIGHT_HOTSPOT, ParamDefaults.TWODFX_LIGHT_HOTSPOT);
            float coneOuterAngle = ParamHelpers.GetLightParam<float>(extension.Object, ParamNames.TWODFX_LIGHT_FALLSIZE, ParamDefaults.TWODFX_LIGHT_FALLSIZE);

            // Cone angles need halving before compiling.
            coneInnerAngle = coneInnerAngle / 2;
            // For example, a fall size of 90 becomes a coneOuterAngle of 45.
            coneOuterAngle = coneOuterAngle / 2;

            float intensity = ParamHelpers.GetLightParam<float>(extension.Object, ParamNames.TWODFX_LIGHT_INTENSITY, ParamDefaults.TWODFX_LIGHT_INTENSITY);
            // The attenuation end value is written as falloff and may also fill the cull plane's W
            // component below.
            float coverage = ParamHelpers.GetLightParam<float>(extension.Object, ParamNames.TWODFX_LIGHT_ATTENUATION_END, ParamDefaults.TWODFX_LIGHT_ATTENUATION_END);

            Vector3f rawVolOuterColour = ParamHelpers.GetLightParam<Vector3f>(extension.Object, ParamNames.TWODFX_LIGHT_VOL_OUTER_COLOUR, ParamDefaults.TWODFX_LIGHT_VOL_OUTER_COLOUR);
            // Scaled in the same way as the main colour. For example, a channel of 1.0 becomes
            // 255.
            Vector3i volOuterColour = (rawVolOuterColour * (float)byte.MaxValue).ToVector3i();
            float volOuterIntensity = ParamHelpers.GetLightParam<float>(extension.Object, ParamNames.TWODFX_LIGHT_VOL_OUTER_COLOUR_INTEN, ParamDefaults.TWODFX_LIGHT_VOL_OUTER_COLOUR_INTEN);
            float volOuterExponent = ParamHelpers.GetLightParam<float>(extension.Object, ParamNames.TWODFX_LIGHT_VOL_OUTER_COLOUR_EXP, ParamDefaults.TWODFX_LIGHT_VOL_OUTER_COLOUR_EXP);

            UInt32 flags = Flags.GetLightFlags(extension.Object);
            // 0xF0003F is passed as the default time flags when none are set.
            UInt32 timeFlags = Flags.GetTimeFlags(extension.Object, 0xF0003Fu);
            // A zero result still writes the light; the warning only points out that the light
            // will not be visible.
            if (timeFlags == 0)
            {
                Log.Log__WarningCtx(extension.Object.Name, "Light object {0} has no time set. The light won't be visible.", extension.Object.Name);
            }

            int lightTypeInt = ParamHelpers.GetLightParam<int>(extension.Object, ParamNames.TWODFX_LIGHT_TYPE, ParamDefaults.TWODFX_LIGHT_TYPE);
            // The light type starts as standard, and only values above 1 change it.
            Flags.TwodfxLightTypes lightType = Flags.TwodfxLightTypes.TWODFX_LIGHT_STANDARD;

            // Light type values of 0 and 1 map to standard, 6 maps to capsule, and any other value
            // above 1 maps to spot.
            if (lightTypeInt > 1)
            {
                if (lightTypeInt == 6)
                {
                    lightType = Flags.TwodfxLightTypes.TWODFX_LIGHT_CAPSULE;
                }
                else
                {
                    lightType = Flags.TwodfxLightTypes.TWODFX_LIGHT_SPOT;
                }
            }

            float falloffExponent = ParamHelpers.GetLightParam<float>(extension.Object, ParamNames.TWODFX_LIGHT_EXP_FALLOFF, ParamDefaults.TWODFX_LIGHT_EXP_FALLOFF);

            // A projection texture that doesn't exist on disk is dropped, so only an existing file
            // can become the shadow key.
            if ((projTexture != null) && (!File.Exists(projTexture)))
            {
                Log.Log__WarningCtx(extension.Object.Name, "The light's ({0}) projection texture {1} does not exist on your machine. Won't be considered.",
                    extension.Object.Name, projTexture);
                projTexture = null;
            }

            // The projection texture replaces the shadow key only while the shadow attribute still
            // has its default value; a non-default attribute wins.
            if ((shadowkey == AttrDefaults.TWODFX_LIGHTPHOTO_SHADOW_NAME) && (projTexture != null))
            {
                shadowkey = projTexture;
            }
            else if (projTexture != null)
            {
                Log.Log__WarningCtx(extension.Object.Name, "Shadow map ATTRIBUTE on light {0} is set to non-default {1}. Overriding the artist's defined Projection map {2}!\n",
                extension.Object.Name, shadowkey, projTexture);
            }
            
            // The key is hashed from the file name without directory or extension, so the same
            // texture name gives the same key from any path.
            shadowkey = Path.GetFileNameWithoutExtension(shadowkey);
            // Only the hash of the final key is written, as projectedTextureKey.
            UInt32 texHash = StringHashUtil.atStringHash(shadowkey);

            //This parameter is currently only needed to control the extents of capsule lights.
            float capsuleWidth = ParamHelpers.GetLightParam<float>(extension.Object, ParamNames.TWODFX_LIGHT_CAPSULE_WIDTH, ParamDefaults.TWODFX_LIGHT_CAPSULE_WIDTH);

            // The element is created only after every value has been read, so the skip check above
            // leaves no partial element behind.
            XElement elem = SceneSerialiserITYP.AsCExtensionDefCommon(extension);
            elem.SetAttributeValue("type", "CExtensionDefLightEffect");


            //direction and position stuff
            Matrix34f parentMatrix = new Matrix34f();
            if (extension.Object.HasParent())
            {
                parentMatrix = extension.Object.Parent.NodeTransform.Inverse();
            }

            // offsetRotation uses the untransposed relative transform, while posn, direction and
            // tangent below come from the transposed one.
            Matrix34f relative = extension.Object.NodeTransform * parentMatrix;
            Quaternionf quat = new Quaternionf(relative);
            Xml.CreateElementWithVectorAttributes(elem, "offsetRotation", quat);

            Matrix34f invTransform = extension.Object.NodeTransform.Transpose();
            Matrix34f parentMatrixTranspose = new Matrix34f();
            Matrix34f parentTransform = new Matrix34f();
            if (extension.Object.HasParent())
            {
                parentMatrixTranspose = extension.Object.Parent.NodeTransform.Transpose();
                parentTransform = parentMatrixTranspose.Inverse();
            }

            // relativeTransposed supplies posn, the direction and tangent axes, and the rotation
            // used for the cull plane.
            Matrix34f relativeTransposed = invTransform * parentTransform;
            Quaternionf quaternion = new Quaternionf(relativeTransposed);

            // The light direction and tangent are the negated C and A axes of the relative
            // transform, normalised.
            Vector3f direction = -relativeTransposed.C;
            direction.Normalise();

            Vector3f tangent = -relativeTransposed.A;
            tangent.Normalise();

            // Only X, Y and Z of the cull plane are rotated; W keeps its parameter value unless
            // the cull plane is turned off.
            Vector4f cullPlane = ParamHelpers.GetLightParam<Vector4f>(extension.Object, ParamNames.TWODFX_LIGHT_CULLPLANE, ParamDefaults.TWODFX_LIGHT_CULLPLANE);
            Vector3f tempCullPlane = new Vector3f(cullPlane.X, cullPlane.Y, cullPlane.Z);
            Matrix34f cullPlaneRotMat34f = new Matrix34f(relativeTransposed);
            cullPlaneRotMat34f.Translation = new Vector3f();
            cullPlaneRotMat34f = cullPlaneRotMat34f.Inverse();
            // Translation is cleared before inverting so the plane normal is only rotated, then
            // renormalised.
            cullPlaneRotMat34f.Transform(tempCullPlane);
            tempCullPlane.Normalise();
            // The renormalised normal is copied back one component at a time, because the
            // transform and normalisation were done on a separate Vector3f.
            cullPlane.X = tempCullPlane.X;
            cullPlane.Y = tempCullPlane.Y;
            cullPlane.Z = tempCullPlane.Z;
            // When the cull plane is turned off, its W component carries the falloff distance
            // instead.
            if (!ParamHelpers.GetLightParam<bool>(extension.Object, ParamNames.TWODFX_LIGHT_USE_CULLPLANE, AttrDefaults.TWODFX_LIGHT_USE_CULLPLANE))
            {
                cullPlane.W = coverage;
            }


            // The light hash is the first byte of the attribute Guid, so it ranges from 0 to 255
            // and can collide between lights.
            byte lightHash = extension.Object.AttributeGuid.ToByteArray()[0];



            XElement posn = new XElement("posn");
            Xml.CreateElementWithValueAttribute<float>(posn, "x", relativeTransposed.Translation.X);
            Xml.CreateElementWithValueAttribute<float>(posn, "y", relativeTransposed.Translation.Y);
            Xml.CreateElementWithValueAttribute<float>(posn, "z", relativeTransposed.Translation.Z);
            elem.Add(posn);

            XElement colElem = new XElement("colour");
            Xml.CreateElementWithValueAttribute<int>(colElem, "r", colour.X);
            Xml.CreateElementWithValueAttribute<int>(colElem, "g", colour.Y);
            Xml.CreateElementWithValueAttribute<int>(colElem, "b", colour.Z);
            elem.Add(colElem);

            Xml.CreateElementWithValueAttribute<float>(elem, "intensity", intensity);
            Xml.CreateElementWithValueAttribute<int>(elem, "flashiness", flashiness);

            Xml.CreateElementWithValueAttribute<UInt32>(elem, "flags", flags);
            Xml.CreateElementWithValueAttribute<int>(elem, "boneTag", attachId);
            Xml.CreateElementWithValueAttribute<UInt32>(elem, "lightType", (UInt32)lightType);
            // groupId is always written as 0.
            Xml.CreateElementWithValueAttribute<int>(elem, "groupId", 0);
            Xml.CreateElementWithValueAttribute<UInt32>(elem, "timeFlags", timeFlags);

            XElement cullingPlaneElem = new XElement("cullingPlane");
            Xml.CreateElementWithValueAttribute<float>(cullingPlaneElem, "x", cullPlane.X);
            Xml.CreateElementWithValueAttribute<float>(cullingPlaneElem, "y", cullPlane.Y);
            Xml.CreateElementWithValueAttribute<float>(cullingPlaneElem, "z", cullPlane.Z);
            Xml.CreateElementWithValueAttribute<float>(cullingPlaneElem, "w", cullPlane.W);
            elem.Add(cullingPlaneElem);

            Xml.CreateElementWithValueAttribute<float>(elem, "falloff", coverage);
            Xml.CreateElementWithValueAttribute<float>(elem, "falloffExponent", falloffExponent);
            Xml.CreateElementWithValueAttribute<float>(elem, "volIntensity", volumeIntensity);
            Xml.CreateElementWithValueAttribute<float>(elem, "volSizeScale", volumeSize);

            XElement volColElem = new XElement("volOuterColour");
            Xml.CreateElementWithValueAttribute<int>(volColElem, "r", volOuterColour.X);
            Xml.CreateElementWithValueAttribute<int>(volColElem, "g", volOuterColour.Y);
            Xml.CreateElementWithValueAttribute<int>(volColElem, "b", volOuterColour.Z);
            elem.Add(volColElem);

            Xml.CreateElementWithValueAttribute<float>(elem, "volOuterColourIntensity", volOuterIntensity);
            Xml.CreateElementWithValueAttribute<float>(elem, "volOuterExponent", volOuterExponent);

            Xml.CreateElementWithValueAttribute<byte>(elem, "lightHash", lightHash);
            // volOuterIntensity is always written as 0, apart from the volOuterColourIntensity
            // value written above.
            Xml.CreateElementWithValueAttribute<int>(elem, "volOuterIntensity", 0);

            Xml.CreateElementWithValueAttribute<float>(elem, "coronaSize", coronaSize);
            // The three corona size adjustments are always written as 0.
            Xml.CreateElementWithValueAttribute<float>(elem, "coronaSizeAdjustNear", 0f);
            Xml.CreateElementWithValueAttribute<float>(elem, "coronaSizeAdjustFar", 0f);
            Xml.CreateElementWithValueAttribute<float>(elem, "coronaSizeAdjustDistance", 0f);
            Xml.CreateElementWithValueAttribute<float>(elem, "coronaIntensity", coronaIntensity);
            Xml.CreateElementWithValueAttribute<float>(elem, "coronaZBias", coronaZBias);
            Xml.CreateElementWithValueAttribute<UInt32>(elem, "projectedTextureKey", texHash);

            XElement dirElem = new XElement("direction");
            Xml.CreateElementWithValueAttribute<float>(dirElem, "x", direction.X);
            Xml.CreateElementWithValueAttribute<float>(dirElem, "y", direction.Y);
            Xml.CreateElementWithValueAttribute<float>(dirElem, "z", direction.Z);
            elem.Add(dirElem);

            Xml.CreateElementWithValueAttribute<float>(elem, "coneInnerAngle", coneInnerAngle);

            XElement tanElem = new XElement("tangent");
            Xml.CreateElementWithValueAttribute<float>(tanElem, "x", tangent.X);
            Xml.CreateElementWithValueAttribute<float>(tanElem, "y", tangent.Y);
            Xml.CreateElementWithValueAttribute<float>(tanElem, "z", tangent.Z);
            elem.Add(tanElem);

            Xml.CreateElementWithValueAttribute<float>(elem, "coneOuterAngle", coneOuterAngle);

            XElement extElem = new XElement("extents");
            // Only X of the extents carries data, the capsule width; Y and Z are always 0.
            Xml.CreateElementWithValueAttribute<float>(extElem, "x", capsuleWidth);
            Xml.CreateElementWithValueAttribute<float>(extElem, "y", 0.0f);
            Xml.CreateElementWithValueAttribute<float>(extElem, "z", 0.0f);
            elem.Add(extElem);

            return elem;
        }

        /// <summary>
        /// Builds a light shaft extension element.
        /// </summary>
        /// <param name="extension"></param>
        /// <returns></returns>
        protected static XElement AsCExtensionDefLightShaft(Extension extension)
        {
            // The light shaft is described by four corner points and a direction, each expressed
            // relative to the shaft's parent.
            XElement elem = SceneSerialiserITYP.AsCExtensionDefCommon(extension);
            elem.SetAttributeValue("type", "CExtensionDefLightShaft");

            Matrix34f invTransform = extension.Object.NodeTransform.Transpose();
            Matrix34f parentMatrix = new Matrix34f();
            Matrix34f parentTransform = new Matrix34f();
            if (extension.Object.HasParent())
            {
                parentMatrix = extension.Object.Parent.NodeTransform.Transpose();
                parentTransform = parentMatrix.Inverse();
            }

            invTransform.Inverse();
            Matrix34f relative = invTransform * parentTransform;
            Matrix34f invRelative = new Matrix34f(relative);
            invRelative.Translation = new Vector3f();
            invRelative = invRelative.Inverse();

            Matrix34f relativeNT = new Matrix34f(invTransform); // Adding the transform as we need it!
            relativeNT.Translation = new Vector3f(0f, 0f, 0f); //We just want the rotation of it!
            // The rotation is taken from relative, the transposed object transform times the
            // inverse of the transposed parent transform.
            Quaternionf quat = new Quaternionf(relative);
            Xml.CreateElementWithVectorAttributes(elem, "offsetRotation", quat);

            // The corners are built from half extents centred on the origin. For example, length 4
            // and width 2 give ±1 in X and ±2 in Y.
            float halfLength = extension.Object.GetParameter<float>(ParamNames.TWODFX_LIGHTSHAFT_LENGTH, ParamDefaults.TWODFX_LIGHTSHAFT_LENGTH) / 2.0f;
            float halfWidth = extension.Object.GetParameter<float>(ParamNames.TWODFX_LIGHTSHAFT_WIDTH, ParamDefaults.TWODFX_LIGHTSHAFT_WIDTH) / 2.0f;

            Vector3f[] corners = 
	        {	new Vector3f(halfWidth, -halfLength, 0.0f), 
                new Vector3f(halfWidth, halfLength, 0.0f), 
                new Vector3f(-halfWidth, halfLength, 0.0f), 
                new Vector3f(-halfWidth, -halfLength, 0.0f)};

            // The corners are used in reverse order. cornerA is (-halfWidth, -halfLength), cornerB
            // is (-halfWidth, halfLength), cornerC is (halfWidth, halfLength) and cornerD is
            // (halfWidth, -halfLength), each transformed by relative.
            Vector3f cornerA = relative * corners[3];
            Vector3f cornerB = relative * corners[2];
            Vector3f cornerC = relative * corners[1];
            Vector3f cornerD = relative * corners[0];

            

            // The written length comes from the attribute, while the corners above are sized from
            // the length and width parameters.
            float length = extension.Object.GetAttribute<float>(AttrNames.TWODFX_LIGHTSHAFT_LENGTH, AttrDefaults.TWODFX_LIGHTSHAFT_LENGTH);
            float intensity = extension.Object.GetAttribute<float>(AttrNames.TWODFX_LIGHTSHAFT_INTENSITY, AttrDefaults.TWODFX_LIGHTSHAFT_INTENSITY);
            UInt32 flags = Flags.GetLightShaftFlags(extension.Object);

            //direction
            float rawDirX = extension.Object.GetAttribute<float>(AttrNames.TWODFX_LIGHTSHAFT_DIRECTION_X, AttrDefaults.TWODFX_LIGHTSHAFT_DIRECTION_X);
            float rawDirY = extension.Object.GetAttribute<float>(AttrNames.TWODFX_LIGHTSHAFT_DIRECTION_Y, AttrDefaults.TWODFX_LIGHTSHAFT_DIRECTION_Y);
            float rawDirZ = extension.Object.GetAttribute<float>(AttrNames.TWODFX_LIGHTSHAFT_DIRECTION_Z, AttrDefaults.TWODFX_LIGHTSHAFT_DIRECTION_Z);

            // The raw direction is rotated by relativeNT, which has no translation, and then
            // normalised, so only its orientation matters. For example, (0, 0, 2) and (0, 0, 1)
            // give the same result.
            Vector3f rotatedDir = new Vector3f(rawDirX, rawDirY, rawDirZ);
            relativeNT.Transform(rotatedDir);
            rotatedDir.Normalise();

            //Colour
            int red = extension.Object.GetAttribute<int>(AttrNames.TWODFX_LIGHTSHAFT_COLOUR_R, AttrDefaults.TWODFX_LIGHTSHAFT_COLOUR_R);
            int green = extension.Object.GetAttribute<int>(AttrNames.TWODFX_LIGHTSHAFT_COLOUR_G, AttrDefaults.TWODFX_LIGHTSHAFT_COLOUR_G);
            int blue = extension.Object.GetAttribute<int>(AttrNames.TWODFX_LIGHTSHAFT_COLOUR_B, AttrDefaults.TWODFX_LIGHTSHAFT_COLOUR_B);

            float directionAmount = extension.Object.GetAttribute<float>(AttrNames.TWODFX_LIGHTSHAFT_DIRECTION_AMOUNT, AttrDefaults.TWODFX_LIGHTSHAFT_DIRECTION_AMOUNT);
            float softness = extension.Object.GetAttribute<float>(AttrNames.TWODFX_LIGHTSHAFT_SOFTNESS, AttrDefaults.TWODFX_LIGHTSHAFT_SOFTNESS);
            int densityType = extension.Object.GetAttribute<int>(AttrNames.TWODFX_LIGHTSHAFT_DENSITY_TYPE, AttrDefaults.TWODFX_LIGHTSHAFT_DENSITY_TYPE);
            int volumeType = extension.Object.GetAttribute<int>(AttrNames.TWODFX_LIGHTSHAFT_VOLUME_TYPE, AttrDefaults.TWODFX_LIGHTSHAFT_VOLUME_TYPE);
            float fadeInTimeStart = extension.Object.GetAttribute<float>(AttrNames.TWODFX_LIGHTSHAFT_FADE_IN_TIME_START, AttrDefaults.TWODFX_LIGHTSHAFT_FADE_IN_TIME_START);
            float fadeInTimeEnd = extension.Object.GetAttribute<float>(AttrNames.TWODFX_LIGHTSHAFT_FADE_IN_TIME_END, AttrDefaults.TWODFX_LIGHTSHAFT_FADE_IN_TIME_END);
            float fadeOutTimeStart = extension.Object.GetAttribute<float>(AttrNames.TWODFX_LIGHTSHAFT_FADE_OUT_TIME_START, AttrDefaults.TWODFX_LIGHTSHAFT_FADE_OUT_TIME_START);
            float fadeOutTimeEnd = extension.Object.GetAttribute<float>(AttrNames.TWODFX_LIGHTSHAFT_FADE_OUT_TIME_END, AttrDefaults.TWODFX_LIGHTSHAFT_FADE_OUT_TIME_END);

            float fadeDistanceStart = extension.Object.GetAttribute<float>(AttrNames.TWODFX_LIGHTSHAFT_FADE_DISTANCE_START, AttrDefaults.TWODFX_LIGHTSHAFT_FADE_DISTANCE_START);
            float fadeDistanceEnd = extension.Object.GetAttribute<float>(AttrNames.TWODFX_LIGHTSHAFT_FADE_DISTANCE_END, AttrDefaults.TWODFX_LIGHTSHAFT_FADE_DISTANCE_END);
            int flashiness = extension.Object.GetAttribute<int>(AttrNames.TWODFX_LIGHTSHAFT_FLASHINESS, AttrDefaults.TWODFX_LIGHTSHAFT_FLASHINESS);

            Xml.CreateElementWithVectorAttributes(elem, "cornerA", cornerA);
            Xml.CreateElementWithVectorAttributes(elem, "cornerB", cornerB);
            Xml.CreateElementWithVectorAttributes(elem, "cornerC", cornerC);
            Xml.CreateElementWithVectorAttributes(elem, "cornerD", cornerD);
            Xml.CreateElementWithVectorAttributes(elem, "direction", rotatedDir);
            Xml.CreateElementWithValueAttribute<float>(elem, "length", length);
            Xml.CreateElementWithValueAttribute<float>(elem, "intensity", intensity);
            Xml.CreateElementWithValueAttribute<UInt32>(elem, "flags", flags);
            Xml.CreateElementWithValueAttribute<float>(elem, "softness", softness);
            Xml.CreateElementWithValueAttribute<float>(elem, "directionAmount", directionAmount);
            Xml.CreateElementWithValueAttribute<int>(elem, "densityType", densityType);
            Xml.CreateElementWithValueAttribute<int>(elem, "volumeType", volumeType);
            // The 0..255 channels are scaled to 0..1 before writing. For example, 255 becomes 1.0
            // and 51 becomes 0.2.
            Xml.CreateColor32Element(elem, "color", new Vector3f(red / 255.0f, green / 255.0f, blue / 255.0f), true);
            Xml.CreateElementWithValueAttribute<float>(elem, "fadeInTimeStart", fadeInTimeStart);
            Xml.CreateElementWithValueAttribute<float>(elem, "fadeInTimeEnd", fadeInTimeEnd);
            Xml.CreateElementWithValueAttribute<float>(elem, "fadeOutTimeStart", fadeOutTimeStart);
            Xml.CreateElementWithValueAttribute<float>(elem, "fadeOutTimeEnd", fadeOutTimeEnd);
            Xml.CreateElementWithValueAttribute<float>(elem, "fadeDistanceStart", fadeDistanceStart);
            Xml.CreateElementWithValueAttribute<float>(elem, "fadeDistanceEnd", fadeDistanceEnd);
            Xml.CreateElementWithValueAttribute<int>(elem, "flashiness", flashiness);

            return elem;
        }

        /// <summary>
        /// Builds a scrollbars extension element.
        /// </summary>
        /// <param name="extension"></param>
        /// <returns></returns>
        protected static XElement AsCExtensionDefScrollbars(Extension extension)
        {
            XElement elem = SceneSerialiserITYP.AsCExtensionDefCommon(extension);
            elem.SetAttributeValue("type", "CExtensionDefScrollbars");

            // Height, type and point count come from parameters. The point count only decides
            // whether points are written; the number of points actually written comes from the
            // sub-object count.
            float height = extension.Object.GetParameter<float>(ParamNames.TWODFX_SCROLLBARS_HEIGHT, ParamDefaults.TWODFX_SCROLLBARS_HEIGHT);
            int scrollbarType = extension.Object.GetParameter<int>(ParamNames.TWODFX_SCROLLBARS_TYPE, ParamDefaults.TWODFX_SCROLLBARS_TYPE);
            int numPoints = extension.Object.GetParameter<int>(ParamNames.TWODFX_SCROLLBARS_NUMPOINTS, ParamDefaults.TWODFX_SCROLLBARS_NUMPOINTS);

            Xml.CreateElementWithValueAttribute<float>(elem, "height", height);
            Xml.CreateElementWithValueAttribute<int>(elem, "scrollbarsType", scrollbarType);

            XElement pointsElement = new XElement("points");
            elem.Add(pointsElement);

            // Points are written only when numPoints is above 1. The first sub-object is skipped,
            // and each remaining one is written relative to the scrollbar's transform.
            if ((numPoints - 1) > 0)
            {
                // Points are made relative by putting the inverse scrollbar transform on the left
                // of each sub-object's transform, and only the translation of the result is kept.
                Matrix34f inverseNT = extension.Object.NodeTransform.Inverse();
                int counter = 0;
                foreach (TargetObjectDef subObj in extension.Object.SubObjects)
                {
                    if (counter != 0)
                    {
                        Matrix34f relativeTransform = inverseNT * subObj.NodeTransform;
                        Vector3f pos = relativeTransform.Translation;

                        // Each point becomes an Item holding its vector, in the order of the
                        // sub-objects.
                        Xml.CreateElementWithVectorAttributes(pointsElement, "Item", pos);
                    }
                    counter++;
                }
            }

            return elem;
        }

        /// <summary>
        /// Builds a spawn point extension element.
        /// </summary>
        /// <param name="extension"></param>
        /// <returns></returns>
        protected static XElement AsCExtensionDefSpawnPoint(Extension extension)
        {
            XElement elem = SceneSerialiserITYP.AsCExtensionDefCommon(extension);
            elem.SetAttributeValue("type", "CExtensionDefSpawnPoint");

            Matrix34f invTransform = extension.Object.NodeTransform.Transpose();
            Matrix34f parentMatrix = new Matrix34f();
            Matrix34f parentTransform = new Matrix34f();
            if (extension.Object.HasParent())
            {
                parentMatrix = extension.Object.Parent.NodeTransform.Transpose();
                parentTransform = parentMatrix.Inverse();
            }

            Matrix34f relative = invTransform * parentTransform;
            Quaternionf quaternion = new Quaternionf(relative);
            Xml.CreateElementWithVectorAttributes(elem, "offsetRotation", quaternion);

            String spawnType = extension.Object.GetParameter<String>(ParamNames.TWODFX_SPAWNPOINT_SPAWNTYPE, ParamDefaults.TWODFX_SPAWNPOINT_SPAWNTYPE);
            String groupType = extension.Object.GetParameter<String>(ParamNames.TWODFX_SPAWNPOINT_GROUPTYPE, ParamDefaults.TWODFX_SPAWNPOINT_GROUPTYPE);
            String modelSet = extension.Object.GetAttribute<String>(AttrNames.TWODFX_SPAWNPOINT_MODEL_SET, AttrDefaults.TWODFX_SPAWNPOINT_MODEL_SET);
            int startTime = extension.Object.GetAttribute<int>(AttrNames.TWODFX_SPAWNPOINT_START_TIME, AttrDefaults.TWODFX_SPAWNPOINT_START_TIME);
            int endTime = extension.Object.GetAttribute<int>(AttrNames.TWODFX_SPAWNPOINT_END_TIME, AttrDefaults.TWODFX_SPAWNPOINT_END_TIME);
            int availability = extension.Object.GetAttribute<int>(AttrNames.TWODFX_SPAWNPOINT_AVAILABILITY, AttrDefaults.TWODFX_SPAWNPOINT_AVAILABILITY);
            // The integer is cast straight to the enum, and the enum's ToString is written. A
            // value with no named member is written as its number.
            SpawnPointAvailability availabilityEnum = (SpawnPointAvailability)availability;
            float timeTillPedLeaves = extension.Object.GetAttribute<float>(AttrNames.TWODFX_SPAWNPOINT_TIME_TILL_PED_LEAVES, AttrDefaults.TWODFX_SPAWNPOINT_TIME_TILL_PED_LEAVES);
            float radius = extension.Object.GetAttribute<float>(AttrNames.TWODFX_SPAWNPOINT_RADIUS, AttrDefaults.TWODFX_SPAWNPOINT_RADIUS);

            // writing custom props here
            Xml.CreateElementWithText(elem, "spawnType", spawnType);
            // The pedType element is filled from the model set attribute.
            Xml.CreateElementWithText(elem, "pedType", modelSet);
            Xml.CreateElementWithText(elem, "groupType", groupType);
            Xml.CreateElementWithValueAttribute<int>(elem, "start", startTime);
            Xml.CreateElementWithValueAttribute<int>(elem, "end", endTime);
            Xml.CreateElementWithText(elem, "AvailabilityInMpSp", availabilityEnum.ToString());
            Xml.CreateElementWithValueAttribute<float>(elem, "TimeTillPedLeaves", timeTillPedLeaves);
            Xml.CreateElementWithValueAttribute<float>(elem, "Radius", radius);
            // The flags are written as the text SpawnPointFlags.GetEnumString produces, not as a
            // number.
            Xml.CreateElementWithText(elem, "flags", SpawnPointFlags.GetEnumString(extension.Object));

            return elem;
        }

        /// <summary>
        /// Builds a swayable effect extension element.
        /// </summary>
        /// <param name="extension"></param>
        /// <returns></returns>
        protected static XElement AsCExtensionDefSwayableEffect(Extension extension)
        {
            // Builds the common part plus a rotation relative to the parent, a bone tag and low
            // and high wind speed and amplitude values.
            XElement elem = SceneSerialiserITYP.AsCExtensionDefCommon(extension);
            elem.SetAttributeValue("type", "CExtensionDefSwayableEffect");

            Matrix34f parentMatrix = new Matrix34f();
            if (extension.Object.HasParent())
            {
                parentMatrix = extension.Object.Parent.NodeTransform.Inverse();
            }

            Matrix34f relative = extension.Object.NodeTransform * parentMatrix;
            Quaternionf quat = new Quaternionf(relative);
            Xml.CreateElementWithVectorAttributes(elem, "offsetRotation", quat);

            // The bone tag comes straight from its attribute; this builder has no attach-to-all
            // option.
            int boneTag = extension.Object.GetAttribute<int>(AttrNames.TWODFX_SWAYABLE_BONEID, AttrDefaults.TWODFX_SWAYABLE_BONEID);
            float lowWindSpeed = extension.Object.GetAttribute<float>(AttrNames.TWODFX_SWAYABLE_LOW_WIND_SPEED, AttrDefaults.TWODFX_SWAYABLE_LOW_WIND_SPEED);
            float lowWindAmplitude = extension.Object.GetAttribute<float>(AttrNames.TWODFX_SWAYABLE_LOW_WIND_AMPLITUDE, AttrDefaults.TWODFX_SWAYABLE_LOW_WIND_AMPLITUDE);
            float highWindSpeed = extension.Object.GetAttribute<float>(AttrNames.TWODFX_SWAYABLE_HIGH_WIND_SPEED, AttrDefaults.TWODFX_SWAYABLE_HIGH_WIND_SPEED);
            float highWindAmplitude = extension.Object.GetAttribute<float>(AttrNames.TWODFX_SWAYABLE_HIGH_WIND_AMPLITUDE, AttrDefaults.TWODFX_SWAYABLE_HIGH_WIND_AMPLITUDE);

            Xml.CreateElementWithValueAttribute<int>(elem, "boneTag", boneTag);
            Xml.CreateElementWithValueAttribute<float>(elem, "lowWindSpeed", lowWindSpeed);
            Xml.CreateElementWithValueAttribute<float>(elem, "lowWindAmplitude", lowWindAmplitude);
            Xml.CreateElementWithValueAttribute<float>(elem, "highWindSpeed", highWindSpeed);
            Xml.CreateElementWithValueAttribute<float>(elem, "highWindAmplitude", highWindAmplitude);

            return elem;
        }

        /// <summary>
        /// Builds a procedural object extension element.
        /// </summary>
        /// <param name="extension"></param>
        /// <returns></returns>
        protected static XElement AsCExtensionDefProcObject(Extension extension)
        {
            XElement elem = SceneSerialiserITYP.AsCExtensionDefCommon(extension);
            elem.SetAttributeValue("type", "CExtensionDefProcObject");

            Matrix34f parentMatrix = new Matrix34f();
            if (extension.Object.HasParent())
            {
                parentMatrix = extension.Object.Parent.NodeTransform.Inverse();
            }

            Matrix34f relative = extension.Object.NodeTransform * parentMatrix;
            Quaternionf quat = new Quaternionf(relative);
            Xml.CreateElementWithVectorAttributes(elem, "offsetRotation", quat);

            String objectChoice = extension.Object.GetAttribute<String>(AttrNames.TWODFX_PROC_OBJECT, AttrDefaults.TWODFX_PROC_OBJECT);

            // The chosen procedural object name is stored only as its atStringHash value, written
            // as objectHash.
            uint hash = StringHashUtil.atStringHash(objectChoice);
            // The inner and outer radii are read as parameters with literal names and a default of
            // 0, unlike the other values, which are attributes.
            float innerRadius = extension.Object.GetParameter<float>("radiusInner", 0f);
            float outerRadius = extension.Object.GetParameter<float>("radiusOuter", 0f);
            float spacing = extension.Object.GetAttribute<float>(AttrNames.TWODFX_PROC_SPACING, AttrDefaults.TWODFX_PROC_SPACING);
            float minScale = extension.Object.GetAttribute<float>(AttrNames.TWODFX_PROC_MIN_SCALE, AttrDefaults.TWODFX_PROC_MIN_SCALE);
            float maxScale = extension.Object.GetAttribute<float>(AttrNames.TWODFX_PROC_MAX_SCALE, AttrDefaults.TWODFX_PROC_MAX_SCALE);
            float minScaleZ = extension.Object.GetAttribute<float>(AttrNames.TWODFX_PROC_MIN_SCALE_Z, AttrDefaults.TWODFX_PROC_MIN_SCALE_Z);
            float maxScaleZ = extension.Object.GetAttribute<float>(AttrNames.TWODFX_PROC_MAX_SCALE_Z, AttrDefaults.TWODFX_PROC_MAX_SCALE_Z);
            float zOffsetMin = extension.Object.GetAttribute<float>(AttrNames.TWODFX_PROC_MIN_Z_OFFSET, AttrDefaults.TWODFX_PROC_MIN_Z_OFFSET);
            float zOffsetMax = extension.Object.GetAttribute<float>(AttrNames.TWODFX_PROC_MAX_Z_OFFSET, AttrDefaults.TWODFX_PROC_MAX_Z_OFFSET);
            // Flags.GetProcObjectFlags computes the flags, which are written last as an unsigned
            // value.
            UInt32 flags = Flags.GetProcObjectFlags(extension.Object);

            Xml.CreateElementWithValueAttribute<float>(elem, "radiusInner", innerRadius);
            Xml.CreateElementWithValueAttribute<float>(elem, "radiusOuter", outerRadius);
            Xml.CreateElementWithValueAttribute<float>(elem, "spacing", spacing);
            Xml.CreateElementWithValueAttribute<float>(elem, "minScale", minScale);
            Xml.CreateElementWithValueAttribute<float>(elem, "maxScale", maxScale);
            Xml.CreateElementWithValueAttribute<float>(elem, "minScaleZ", minScaleZ);
            Xml.CreateElementWithValueAttribute<float>(elem, "maxScaleZ", maxScaleZ);
            Xml.CreateElementWithValueAttribute<float>(elem, "minZOffset", zOffsetMin);
            Xml.CreateElementWithValueAttribute<float>(elem, "maxZOffset", zOffsetMax);
            Xml.CreateElementWithValueAttribute<uint>(elem, "objectHash", hash);
            Xml.CreateElementWithValueAttribute<uint>(elem, "flags", flags);

            return elem;
        }

        /// <summary>
        /// Builds a walk/don't-walk extension element.
        /// </summary>
        /// <param name="extension"></param>
        /// <returns></returns>
        protected static XElement AsCExtensionDefWalkDontWalk(Extension extension)
        {
            // This element carries only the common fields and the CExtensionDefWalkDontWalk type.
            XElement elem = SceneSerialiserITYP.AsCExtensionDefCommon(extension);
            elem.SetAttributeValue("type", "CExtensionDefWalkDontWalk");
            return elem;
        }

        /// <summary>
        /// Builds a script child element.
        /// </summary>
        /// <param name="extension"></param>
        /// <returns></returns>
        protected static XElement AsCExtensionDefScriptChild(Extension extension)
        {
            XElement elem = new XElement("Item");
            elem.Add(new XAttribute("type", "CExtensionDefScriptChild"));

            // This requires a parent; the script child is always built with the script object as
            // its parent.
            Matrix34f parentMatrix = extension.Object.Parent.NodeTransform.Inverse();
            Matrix34f relative = extension.Object.NodeTransform * parentMatrix;
            // Of the Euler angles only Z is written, as rotationZ; the position is the translation
            // relative to the parent.
            Vector3f eulers = relative.ToEulers();

            Xml.CreateElementWithVectorAttributes(elem, "position", relative.Translation);
            Xml.CreateElementWithValueAttribute<float>(elem, "rotationZ", eulers.Z);
            return (elem);
        }

        /// <summary>
        /// Builds a script extension element.
        /// </summary>
        /// <param name="extension"></param>
        /// <returns></returns>
        protected static XElement AsCExtensionDefScript(Extension extension)
        {
            XElement elem = SceneSerialiserITYP.AsCExtensionDefCommon(extension);
            elem.SetAttributeValue("type", "CExtensionDefScript");

            // The script name attribute is written as scriptName.
            String scriptName = extension.Object.GetAttribute<String>(AttrNames.SCRIPT_NAME, AttrDefaults.SCRIPT_NAME);
            Xml.CreateElementWithText(elem, "scriptName", scriptName);

            XElement children = new XElement("children");
            elem.Add(children);

            List<TargetObjectDef> children_2dfx = new List<TargetObjectDef>();
            // Only direct children are checked; grandchildren of the script object are not
            // searched.
            foreach (TargetObjectDef child in extension.Object.Children)
            {
                // Only direct children that are themselves script 2dfx objects become script
                // children.
                if (child.Is2dfxScript())
                {
                    // Each child is wrapped in a new Extension with the script object as its
                    // parent, which is the parent that AsCExtensionDefScriptChild relies on.
                    XElement childElem = SceneSerialiserITYP.AsCExtensionDefScriptChild(new Extension(child, extension.Object));
                    children.Add(childElem);
                }
            }

            return elem;
        }

        /// <summary>
        /// Builds a ladder extension element.
        /// </summary>
        /// <param name="extension"></param>
        /// <returns></returns>
        protected static XElement AsCExtensionDefLadder(Extension extension)
        {
            XElement elem = SceneSerialiserITYP.AsCExtensionDefCommon(extension);
            elem.SetAttributeValue("type", "CExtensionDefLadder");

            
            // Two ladder kinds are supported. The RS ladder is described by its own transform, a
            // height offset and a template. The other kind is described by three helper
            // sub-objects: bottom, top and normal.
            if (extension.Object.Is2dfxRSLadder())
            {
                float height = extension.Object.GetParameter<float>(ParamNames.TWODFX_RSLADDER_HEIGHT, ParamDefaults.TWODFX_RSLADDER_HEIGHT);

                
                Matrix34f invTransform = extension.Object.NodeTransform.Transpose();
                Matrix34f parentMatrix = new Matrix34f();
                Matrix34f parentTransform = new Matrix34f();
                if (extension.Object.HasParent())
                {
                    parentMatrix = extension.Object.Parent.NodeTransform.Transpose();
                    parentTransform = parentMatrix.Inverse();
                }

                Matrix34f relative = invTransform * parentTransform;
                Quaternionf quaternion = new Quaternionf(relative);
                
                // The top point A is the ladder's own translation, and B is the same point shifted
                // in Z by the bottom node offset parameter.
                Vector3f A = new Vector3f(extension.Object.NodeTransform.Translation);
                Vector3f B = new Vector3f(A);
                B.Z += extension.Object.GetParameter<float>(ParamNames.TWODFX_RSLADDER_BOTTOM_NODE_Z_OFFSET, ParamDefaults.TWODFX_RSLADDER_BOTTOM_NODE_Z_OFFSET);

                // positions relative to parent
                Vector3f relativeA = parentTransform * A;
                Vector3f relativeB = parentTransform * B;

                // The SELDANOR ladder normal is local -Y rotated by the ladder's relative
                // orientation.
                Vector3f normal = new Vector3f(0f,-1f,0f);
                Matrix34f rotated = new Matrix34f( quaternion );
                rotated.Transform(normal);
                normal.Normalise();

                String ladderTemplate = extension.Object.GetParameter<String>(ParamNames.TWODFX_RSLADDER_TEMPLATE, ParamDefaults.TWODFX_RSLADDER_TEMPLATE);
                bool canGetOffAtTop = extension.Object.GetAttribute<bool>(AttrNames.TWODFX_RSLADDER_CAN_GET_OFF_AT_BOTTOM, AttrDefaults.TWODFX_RSLADDER_CAN_GET_OFF_AT_BOTTOM);
                bool canGetOffAtBottom = extension.Object.GetAttribute<bool>(AttrNames.TWODFX_RSLADDER_CAN_GET_OFF_AT_TOP, AttrDefaults.TWODFX_RSLADDER_CAN_GET_OFF_AT_TOP);

                // The material parameter is cast to LadderMaterialTypes, and the enum's ToString
                // is written as materialType.
                int materialTypeEnum = extension.Object.GetParameter<int>(ParamNames.TWODFX_RSLADDER_MATERIAL_TYPE, ParamDefaults.TWODFX_RSLADDER_MATERIAL_TYPE);
                LadderMaterialTypes materialType = (LadderMaterialTypes)materialTypeEnum;


                Xml.CreateElementWithVectorAttributes(elem, "bottom", relativeB);
                Xml.CreateElementWithVectorAttributes(elem, "top", relativeA);
                Xml.CreateElementWithVectorAttributes(elem, "normal", normal);
                Xml.CreateElementWithText(elem, "template", ladderTemplate);

                Xml.CreateElementWithValueAttribute<bool>(elem, "canGetOffAtTop", canGetOffAtBottom);
                Xml.CreateElementWithValueAttribute<bool>(elem, "canGetOffAtBottom", canGetOffAtTop);
                Xml.CreateElementWithText(elem, "materialType", materialType.ToString());

            }
            else
            {
                Matrix34f parentMatrix = new Matrix34f();
                Vector3f parentTranslation = new Vector3f();
                if (extension.Object.HasParent())
                {
                    // A copy of the parent transform is made, so clearing its translation below
                    // leaves the scene's own transform unchanged.
                    parentMatrix = new Matrix34f(extension.Object.Parent.NodeTransform);
                    parentTranslation = new Vector3f(parentMatrix.Translation);
                    parentMatrix.Translation = new Vector3f(); // flatten so we can multiply...
                }
                
                bool canGetOffAtTop = extension.Object.GetAttribute<bool>(AttrNames.TWODFX_LADDER_CAN_GET_OFF_AT_TOP, AttrDefaults.TWODFX_LADDER_CAN_GET_OFF_AT_TOP);

                // Ladder points are made relative to the parent by subtracting its translation and
                // then rotating by the parent's rotation only; the translation was cleared above.
                Vector3f bottomPos = new Vector3f(extension.Object.SubObjects[Subobjects.TWODFX_LADDER_BOTTOM].NodeTransform.Translation);
                Vector3f topPos = new Vector3f(extension.Object.SubObjects[Subobjects.TWODFX_LADDER_TOP].NodeTransform.Translation);
                Vector3f normalPos = new Vector3f(extension.Object.SubObjects[Subobjects.TWODFX_LADDER_NORMAL].NodeTransform.Translation);

                // subtract extension object parent (to make relative)
                bottomPos -= parentTranslation;
                topPos -= parentTranslation;
                normalPos -= parentTranslation;

                // transform by parent transform
                parentMatrix.Transform(bottomPos);
                parentMatrix.Transform(topPos);
                parentMatrix.Transform(normalPos);

                // find normal
                normalPos -= bottomPos;
                normalPos.Normalise();

                Xml.CreateElementWithVectorAttributes(elem, "bottom", bottomPos);
                Xml.CreateElementWithVectorAttributes(elem, "top", topPos);
                Xml.CreateElementWithVectorAttributes(elem, "normal", normalPos);
                Xml.CreateElementWithValueAttribute<bool>(elem, "canGetOffAtTop", canGetOffAtTop);
            }

            return elem;
        }

        /// <summary>
        /// Builds a wind disturbance extension element.
        /// </summary>
        /// <param name="extension"></param>
        /// <returns></returns>
        protected static XElement AsCExtensionDefWindDisturbance(Extension extension)
        {
            // Offset position is not built by the common helper here; it is written below from the
            // transposed relative transform instead.
            XElement elem = SceneSerialiserITYP.AsCExtensionDefCommon(extension, false);
            elem.SetAttributeValue("type", "CExtensionDefWindDisturbance");

            Matrix34f invTransform = extension.Object.NodeTransform.Transpose();
            Matrix34f parentMatrix = new Matrix34f();
            Matrix34f parentTransform = new Matrix34f();
            if (extension.Object.HasParent())
            {
                parentMatrix = extension.Object.Parent.NodeTransform.Transpose();
                parentTransform = parentMatrix.Inverse();
            }

            Matrix34f relative = invTransform * parentTransform;
            Quaternionf quat = new Quaternionf(relative);
            // offsetPosition here is the translation of the transposed relative transform, not the
            // untransposed relative transform the common helper uses.
            Xml.CreateElementWithVectorAttributes(elem, "offsetPosition", relative.Translation);
            Xml.CreateElementWithVectorAttributes(elem, "offsetRotation", quat);

            int disturbanceType = extension.Object.GetAttribute<int>(AttrNames.TWODFX_WIND_TYPE, AttrDefaults.TWODFX_WIND_TYPE);
            Xml.CreateElementWithValueAttribute<int>(elem, "disturbanceType", disturbanceType);

            // Attach-to-all gives -1; otherwise the wind attach attribute supplies the bone.
            int boneTag;
            bool attachToAll = extension.Object.GetAttribute<bool>(AttrNames.TWODFX_WIND_ATTACH_TO_ALL, AttrDefaults.TWODFX_WIND_ATTACH_TO_ALL);
            if (attachToAll)
            {
                boneTag = -1;
            }
            else
            {
                boneTag = extension.Object.GetAttribute<int>(AttrNames.TWODFX_WIND_ATTACH, AttrDefaults.TWODFX_WIND_ATTACH);
            }
            Xml.CreateElementWithValueAttribute<int>(elem, "boneTag", boneTag);

            Vector4f size = new Vector4f();
            if (disturbanceType == 0)
            {
                // Only disturbance type 0 fills the size, with the radius in X; every other type
                // writes a zero vector.
                size.X = extension.Object.GetParameter<float>(ParamNames.TWODFX_WIND_SIZE_RADIUS, ParamDefaults.TWODFX_WIND_SIZE_RADIUS);
            }

            Xml.CreateElementWithVectorAttributes(elem, "size", size);
            float intensity = extension.Object.GetAttribute<float>(AttrNames.TWODFX_WIND_STRENGTH, AttrDefaults.TWODFX_WIND_STRENGTH);
            Xml.CreateElementWithValueAttribute<float>(elem, "strength", intensity);

            // Flags.GetWindDisturbanceFlags computes the flags, which are written last.
            UInt32 flags = Flags.GetWindDisturbanceFlags(extension.Object);
            Xml.CreateElementWithValueAttribute<UInt32>(elem, "flags", flags);

            return elem;
        }

        /// <summary>
        /// Builds a door extension element.
        /// </summary>
        /// <param name="extension"></param>
        /// <returns></returns>
        protected static XElement AsCExtensionDefDoor(Extension extension)
        {
            XElement elem = SceneSerialiserITYP.AsCExtensionDefCommon(extension);
            elem.SetAttributeValue("type", "CExtensionDefDoor");

            Matrix34f parentMatrix = new Matrix34f();
            if (extension.Object.HasParent())
            {
                parentMatrix = extension.Object.Parent.NodeTransform.Inverse();
            }

            Matrix34f relative = extension.Object.NodeTransform * parentMatrix;
            Quaternionf quat = new Quaternionf(relative);
            Xml.CreateElementWithVectorAttributes(elem, "offsetRotation", quat);

            // read values
            bool enableLimitAngle = extension.Object.GetAttribute<bool>(AttrNames.TWODFX_DOOR_ENABLE_LIMIT_ANGLE, AttrDefaults.TWODFX_DOOR_ENABLE_LIMIT_ANGLE);
            bool startsLocked = extension.Object.GetAttribute<bool>(AttrNames.TWODFX_DOOR_STARTS_LOCKED, AttrDefaults.TWODFX_DOOR_STARTS_LOCKED);
            bool canBreak = extension.Object.GetAttribute<bool>(AttrNames.TWODFX_DOOR_CAN_BREAK, AttrDefaults.TWODFX_DOOR_CAN_BREAK);
            // The limit angle attribute is in degrees and is converted when it is written.
            float limitAngle = extension.Object.GetAttribute<float>(AttrNames.TWODFX_DOOR_LIMIT_ANGLE, AttrDefaults.TWODFX_DOOR_LIMIT_ANGLE);
            float doorTargetRatio = extension.Object.GetAttribute<float>(AttrNames.TWODFX_DOOR_DOOR_TARGET_RATIO, AttrDefaults.TWODFX_DOOR_DOOR_TARGET_RATIO); 

            // Angles are converted from degrees to radians. For example, 90 becomes about 1.5708.
            const float DEGREES_TO_RADIANS = (float)Math.PI / 180.0f;

            // write values
            Xml.CreateElementWithValueAttribute<bool>(elem, "enableLimitAngle", enableLimitAngle);
            Xml.CreateElementWithValueAttribute<bool>(elem, "startsLocked", startsLocked);
            Xml.CreateElementWithValueAttribute<bool>(elem, "canBreak", canBreak);
            Xml.CreateElementWithValueAttribute<float>(elem, "limitAngle", limitAngle * DEGREES_TO_RADIANS);
            Xml.CreateElementWithValueAttribute<float>(elem, "doorTargetRatio", doorTargetRatio);

            return elem;
        }

        /// <summary>
        /// Builds the expression extension. It holds the common fields, a rotation relative to the
        /// parent and four values read from attributes: dictionary name, expression name, creature
        /// metadata name and the initialise-on-collision switch.
        /// </summary>
        protected static XElement AsCExtensionDefExpression(Extension extension)
        {
            XElement elem = SceneSerialiserITYP.AsCExtensionDefCommon(extension);
            elem.SetAttributeValue("type", "CExtensionDefExpression");

            Matrix34f parentMatrix = new Matrix34f();
            if (extension.Object.HasParent())
            {
                parentMatrix = extension.Object.Parent.NodeTransform.Inverse();
            }

            Matrix34f relative = extension.Object.NodeTransform * parentMatrix;
            Quaternionf quat = new Quaternionf(relative);
            Xml.CreateElementWithVectorAttributes(elem, "offsetRotation", quat);

            String expressionDictionaryName = extension.Object.GetAttribute<String>(AttrNames.TWODFX_EXPRESSION_DICTIONARY_NAME, AttrDefaults.TWODFX_EXPRESSION_DICTIONARY_NAME);
            String expressionName = extension.Object.GetAttribute<String>(AttrNames.TWODFX_EXPRESSION_NAME, AttrDefaults.TWODFX_EXPRESSION_NAME);
            String creatureMetadataName = extension.Object.GetAttribute<String>(AttrNames.TWODFX_EXPRESSION_CREATURE_METADATA_NAME, AttrDefaults.TWODFX_EXPRESSION_CREATURE_METADATA_NAME);
            bool initOnCollision = extension.Object.GetAttribute<bool>(AttrNames.TWODFX_EXPRESSION_INIT_ON_COLLISION, AttrDefaults.TWODFX_EXPRESSION_INIT_ON_COLLISION);

            Xml.CreateElementWithText(elem, "expressionDictionaryName", expressionDictionaryName);
            Xml.CreateElementWithText(elem, "expressionName", expressionName);
            Xml.CreateElementWithText(elem, "creatureMetadataName", creatureMetadataName);
            Xml.CreateElementWithValueAttribute<bool>(elem, "initialiseOnCollision", initOnCollision);

            return elem;
        }
        #endregion // Extension Methods

        #region MloPortal Methods
        
        /// <summary>
        /// Create an XML element for an interior portal definition
        /// </summary>
        /// <returns></returns>
        internal static XElement AsCMloPortalDef(XElement parent, MiloPortal portal, String[] room_list, List<TargetObjectDef> entries)
        {
            Scene scene = portal.Portal.MyScene;

            // room_list holds the named rooms in the order they were collected and leaves out
            // limbo. Adding 1 to a position therefore gives the room's location, since limbo is
            // location 0.
            List<String> rooms = new List<String>(room_list);
            int roomA = 0, roomB = 0;
            if (portal.RoomA != null)
                roomA = rooms.IndexOf(portal.RoomA.Name) + 1;
            if (portal.RoomB != null)
                roomB = rooms.IndexOf(portal.RoomB.Name) + 1;

            int mirrorType = portal.Portal.GetAttribute<int>(AttrNames.MLOPORTAL_MIRROR_TYPE, AttrDefaults.MLOPORTAL_MIRROR_TYPE);
            int mirrorPriority = portal.Portal.GetAttribute<int>(AttrNames.MLOPORTAL_MIRROR_PRIORITY, AttrDefaults.MLOPORTAL_MIRROR_PRIORITY);

            Flags.MLOPortalMirrorType miroType = (Flags.MLOPortalMirrorType)mirrorType;
            UInt32 portalFlags = Flags.GetMloPortalFlags(portal.Portal);
            Object[] attached_objects = portal.Portal.GetParameter<Object[]>(ParamNames.MLOPORTAL_ATTACHED_OBJECTS, ParamDefaults.MLOPORTAL_ATTACHED_OBJECTS);
            // The array has one slot per attached entry. Slots whose entry is not a Guid stay
            // null.
            TargetObjectDef[] attached_objdefs = new TargetObjectDef[attached_objects.Length];
            String audioOcclusion = portal.Portal.GetParameter<String>(ParamNames.MLOPORTAL_AUDIO_OCCL_HASH, ParamDefaults.MLOPORTAL_AUDIO_OCCL_HASH);
            // Only the hash of the audio occlusion name is written, as audioOcclusion.
            UInt32 audioOcclusionInt = StringHashUtil.atStringHash(audioOcclusion);

            int idx = 0;
            foreach (Object attached_object in attached_objects )
            {
                if (attached_object is Guid)
                {
                    attached_objdefs[idx] = scene.FindObject((Guid)attached_object, false);
                }
                idx++;
            }
            
            //Mirror portals should not be inflated.
            float _DEFLATE_AMT = 0.1f;
            // Non-mirror portals are grown by 0.1 on every side. For example, a 2 x 3 portal has
            // half sizes 1 and 1.5, so its corners sit at ±1.6 and ±1.1.
            if ((int)miroType != 0)
            {
                _DEFLATE_AMT = 0.0f;
            }

            // The width is read from the length parameter and the height from the width parameter.
            // Both are halved below to give half extents.
            float width = portal.Portal.GetParameter<float>(ParamNames.MLOPORTAL_LENGTH, ParamDefaults.MLOPORTAL_LENGTH);
            float height = portal.Portal.GetParameter<float>(ParamNames.MLOPORTAL_WIDTH, ParamDefaults.MLOPORTAL_WIDTH); 

            width = width / 2.0f;
            height = height / 2.0f;

            
            //set up the reference transforms - this just does a flipping orientation that doesnt make our quat go off, it still results in facing the same way.
            Matrix34f parentTransform_n = portal.Portal.Parent.NodeTransform.Inverse();
            Quaternionf orientation = new Quaternionf(portal.Portal.NodeTransform);
            orientation.Invert();
            Matrix34f orientation_n = new Matrix34f(orientation);
            orientation_n.Translation = portal.Portal.NodeTransform.Translation;
            // The corner transform is the portal's inverted rotation placed at the portal's
            // translation, then multiplied by the inverse of the parent transform.
            orientation_n *= parentTransform_n;

            // The corners are written in the order a, b, c, d, going around the rectangle. X holds
            // the height and Y the width, each with the margin added.
            Vector3f a = orientation_n * new Vector3f(height + _DEFLATE_AMT, -width - _DEFLATE_AMT, 0.0f);
            Vector3f b = orientation_n * new Vector3f(height + _DEFLATE_AMT, width + _DEFLATE_AMT, 0.0f);
            Vector3f c = orientation_n * new Vector3f(-height - _DEFLATE_AMT, width + _DEFLATE_AMT, 0.0f);
            Vector3f d = orientation_n * new Vector3f(-height - _DEFLATE_AMT, -width - _DEFLATE_AMT, 0.0f);

            float _opacityOverride = portal.Portal.GetAttribute<float>(AttrNames.MLOPORTAL_OPACITY, AttrDefaults.MLOPORTAL_OPACITY);
            // Opacity is a percentage converted to a byte. For example, 50 gives (50 * 255) / 100
            // = 127.5, which truncates to 127.
            byte _opacity = (byte)((_opacityOverride * 255.0f) / 100.0f);

            XElement elem = new XElement("Item");
            elem.Add(new XAttribute("type", "CMloPortalDef"));
            Xml.CreateElementWithValueAttribute<String>(elem, "flags", portalFlags.ToString("d"));
            Xml.CreateElementWithValueAttribute<int>(elem, "roomFrom", roomA);
            Xml.CreateElementWithValueAttribute<int>(elem, "roomTo", roomB);
            Xml.CreateElementWithValueAttribute<byte>(elem, "opacity", _opacity);
            Xml.CreateElementWithValueAttribute<UInt32>(elem, "audioOcclusion", audioOcclusionInt);
            Xml.CreateElementWithValueAttribute<int>(elem, "mirrorPriority", mirrorPriority);

            XElement _corners = new XElement("corners");
            elem.Add(_corners);
            Xml.CreateElementWithVectorAttributes(_corners, "Item", a);
            Xml.CreateElementWithVectorAttributes(_corners, "Item", b);
            Xml.CreateElementWithVectorAttributes(_corners, "Item", c);
            Xml.CreateElementWithVectorAttributes(_corners, "Item", d);

            StringBuilder _indexes = new StringBuilder();
            for (idx = 0; idx < attached_objdefs.Length; idx++)
            {
                // Attached objects that aren't among the non-set entries (or that failed to
                // resolve) are left out, so the list only holds valid entity indices.
                int _incr = entries.IndexOf(attached_objdefs[idx]);
                if (_incr > -1)
                    _indexes.AppendFormat("{0} ", _incr);
            }

            XElement _attachedObjects = Xml.CreateElementWithText(elem, "attachedObjects", _indexes.ToString());
            XAttribute _innerAttrib = new XAttribute("content", "int_array");
            _attachedObjects.Add(_innerAttrib);
            return elem;
        }

        /// <summary>
        /// Create an XML element for an interior room definition
        /// </summary>
        /// <param name="room"></param>
        /// <param name="entries"></param>
        /// <returns></returns>
        internal static XElement AsCMloRoomDef(XElement parent, MiloRoom room, List<TargetObjectDef> entries)
        {
            // The room bounds come from MiloRoom.CalcRoomBounds and are written as bbMin and
            // bbMax.
            BoundingBox3f bbox = room.CalcRoomBounds();

            // Get the values of the interior room metadata field.

            float blend = room.Room.GetAttribute<float>(AttrNames.MLOROOM_BLEND, AttrDefaults.MLOROOM_BLEND);
            String timecycle = room.Room.GetAttribute<String>(AttrNames.MLOROOM_TIMECYCLE, AttrDefaults.MLOROOM_TIMECYCLE);
            String timecycle2 = room.Room.GetAttribute<String>(AttrNames.MLOROOM_SECONDARY_TIMECYCLE, AttrDefaults.MLOROOM_SECONDARY_TIMECYCLE);
            
            UInt32 timecycleInt = 0;
            UInt32 flags = Flags.GetMloRoomFlags(room.Room);

            // The timecycle hash is only computed for a non-default name; otherwise the hash stays
            // 0.
            if (timecycle.CompareTo(AttrDefaults.MLOROOM_TIMECYCLE) != 0)
            {
                // For example, a room left with the default timecycle name writes timecycle 0, but
                // still writes that default text as timecycleName.
                timecycleInt = StringHashUtil.atStringHash(timecycle);
            }

            int roomFloor = room.Room.GetAttribute<int>(AttrNames.MLOROOM_ROOM_FLOOR, AttrDefaults.MLOROOM_ROOM_FLOOR);
            int depth = room.Room.GetAttribute<int>(AttrNames.MLOROOM_DEPTH, AttrDefaults.MLOROOM_DEPTH);

            XElement elem = new XElement("Item");
            elem.Add(new XAttribute("type", "CMloRoomDef"));
            Xml.CreateElementWithText(elem, "name", room.Room.GetObjectName());
            Xml.CreateElementWithVectorAttributes(elem, "bbMin", bbox.Min);
            Xml.CreateElementWithVectorAttributes(elem, "bbMax", bbox.Max);
            Xml.CreateElementWithValueAttribute<float>(elem, "blend", blend);
            Xml.CreateElementWithValueAttribute<UInt32>(elem, "timecycle", timecycleInt);
            Xml.CreateElementWithText(elem, "timecycleName", timecycle);
            Xml.CreateElementWithText(elem, "secondaryTimecycleName", timecycle2);
            Xml.CreateElementWithValueAttribute<UInt32>(elem, "flags", flags);
            // portalCount is the number of portal sides linked to this room by
            // MiloPreParsePortals.
            Xml.CreateElementWithValueAttribute<int>(elem, "portalCount", room.Portals.Count);
            Xml.CreateElementWithValueAttribute<int>(elem, "floorId", roomFloor);
            Xml.CreateElementWithValueAttribute<int>(elem, "depth", depth);

            StringBuilder _indexes = new StringBuilder();
            foreach (TargetObjectDef current in room.Children)
            {
                // IndexOf returns -1 for a room child that isn't in entries, and that -1 is
                // written as is.
                _indexes.AppendFormat("{0}{1}", entries.IndexOf(current), Environment.NewLine);
            }

            // Each index is followed by Environment.NewLine, unlike the portal list, which
            // separates indices with spaces.
            XElement _attachedObjects = Xml.CreateElementWithText(elem, "attachedObjects", _indexes.ToString());
            XAttribute _innerAttrib = new XAttribute("content", "int_array");
            _attachedObjects.Add(_innerAttrib);

            return elem;
        }
        #endregion // MloPortal Methods

        #endregion // Protected Static Methods

        #region Two DFX Helper Methods
        /// <summary>
        /// Only particle effects are supported. Any other 2dfx type logs an error and returns null;
        /// the parent element is not used for either result.
        /// </summary>
        public XElement ToMETA2dfx(XElement parent, TargetObjectDef obj, TargetObjectDef rootObject)
        {
            if (obj.Is2dfxParticleEffect())
            {
                return ToMETA2dfxParticleEffect(parent, obj, rootObject);
            }
            else
            {
                Log.Log__Error("Unhandled 2dfx type: {0}.", obj.Name);
                return (null);
            }
        }

        private XElement ToMETA2dfxCommon(TargetObjectDef obj, int type)
        {
            // As in the other builders, the offset comes from transposed matrices, and here the D
            // row of relative is written as the position.
            Matrix34f invTransform = obj.NodeTransform.Transpose();
            Matrix34f parentMatrix = new Matrix34f();
            Matrix34f parentTransform = new Matrix34f();
            if (obj.HasParent())
            {
                parentMatrix = obj.Parent.NodeTransform.Transpose();
                parentTransform = parentMatrix.Inverse();
            }
            Matrix34f relative = invTransform * parentTransform;
            Quaternionf quat = new Quaternionf(relative);

            XElement elem = new XElement("Item");

            // This requires a parent; the fx object name is the parent's name.
            Xml.CreateElementWithText(elem, "fxObjName", obj.Parent.Name);
            // fxOffsetPos is the D row of the relative transform, and fxOffsetRot is built from
            // the same matrix.
            Xml.CreateElementWithVectorAttributes(elem, "fxOffsetPos", relative.D);
            Xml.CreateElementWithValueAttribute<int>(elem, "fxType", type);
            Xml.CreateElementWithVectorAttributes(elem, "fxOffsetRot", quat);

            return elem;
        }

        private XElement ToMETA2dfxParticleEffect(XElement parent, TargetObjectDef obj, TargetObjectDef rootObj)
        {
            // A don't-export particle effect returns null before any keyframes are read.
            if (obj.GetAttribute<Boolean>(AttrNames.TWODFX_PARTICLE_DONTEXPORT, AttrDefaults.TWODFX_PARTICLE_DONTEXPORT))
            {
                return null;
            }

            String tag = obj.GetAttribute<String>(AttrNames.TWODFX_PARTICLE_NAME, AttrDefaults.TWODFX_PARTICLE_NAME);
            Boolean trigger = obj.GetAttribute<Boolean>(AttrNames.TWODFX_PARTICLE_IS_TRIGGERED, AttrDefaults.TWODFX_PARTICLE_IS_TRIGGERED);

            int attachId = obj.GetAttribute<int>(AttrNames.TWODFX_PARTICLE_ATTACH, AttrDefaults.TWODFX_PARTICLE_ATTACH);

            // The probability is stored as an integer attribute and widened to float, as in the
            // other particle builders.
            float probability = obj.GetAttribute<int>(AttrNames.TWODFX_PARTICLE_PROBABILITY, AttrDefaults.TWODFX_PARTICLE_PROBABILITY);
            float scale = obj.GetAttribute<float>(AttrNames.TWODFX_PARTICLE_SCALE, AttrDefaults.TWODFX_PARTICLE_SCALE);

            UInt32 flags = Flags.GetParticleFlags(obj);

            int rTint = obj.GetAttribute<int>(AttrNames.TWODFX_PARTICLE_COLOUR_R, AttrDefaults.TWODFX_PARTICLE_COLOUR_R);
            int gTint = obj.GetAttribute<int>(AttrNames.TWODFX_PARTICLE_COLOUR_G, AttrDefaults.TWODFX_PARTICLE_COLOUR_G);
            int bTint = obj.GetAttribute<int>(AttrNames.TWODFX_PARTICLE_COLOUR_B, AttrDefaults.TWODFX_PARTICLE_COLOUR_B);

            float scalex = obj.GetAttribute<float>(AttrNames.TWODFX_PARTICLE_SIZE_X, AttrDefaults.TWODFX_PARTICLE_SIZE_X);
            float scaley = obj.GetAttribute<float>(AttrNames.TWODFX_PARTICLE_SIZE_Y, AttrDefaults.TWODFX_PARTICLE_SIZE_Y);
            float scalez = obj.GetAttribute<float>(AttrNames.TWODFX_PARTICLE_SIZE_Z, AttrDefaults.TWODFX_PARTICLE_SIZE_Z);

            // The tint is reported as present when any of the three channels differs from its
            // default, even if the others still hold their defaults.
            bool hasTint = (rTint != AttrDefaults.TWODFX_PARTICLE_COLOUR_R) || (gTint != AttrDefaults.TWODFX_PARTICLE_COLOUR_G) || (bTint != AttrDefaults.TWODFX_PARTICLE_COLOUR_B);

            float startPhase = 0.0f;
            float endPhase = 1.0f;
	        List<sKeyFrame> activekeyframes = new List<sKeyFrame>();
            // TryGetValue replaces the list created above, so that new List is only an initial
            // value for the out argument.
            if (obj.KeyedProperties.TryGetValue("active", out activekeyframes))
            {
                if (activekeyframes.Count > 0)
                {
                    int animLength = rootObj.AnimLength;
                    // 999999 is a sentinel for "no on-key seen". If no on-key exists, startPhase
                    // exceeds 1, and endPhase then falls back to 1 through the check below.
                    int lowestOnTime = 999999;
                    int highestOffTime = 0;
                    foreach (sKeyFrame frame in activekeyframes)
                    {
                        // Keys with state 1 set the earliest on time, and keys with state 0 set
                        // the latest off time. Keys with any other state are ignored.
                        if (frame.m_nState == 1)
                        {
                            if (frame.m_nTime < lowestOnTime)
                                lowestOnTime = frame.m_nTime;
                        }
                        if (frame.m_nState == 0)
                        {
                            if (frame.m_nTime > highestOffTime)
                                highestOffTime = frame.m_nTime;
                        }
                    }

                    // Phases are key times divided by the animation length. For example, on at 30,
                    // off at 90 and length 120 give 0.25 and 0.75.
                    startPhase = (float)lowestOnTime / (float)animLength;
                    endPhase = (float)highestOffTime / (float)animLength;
                    // An end phase that is past the animation or before the start is reset to 1,
                    // meaning active until the end.
                    if (endPhase > 1.0f || endPhase < startPhase)
                        endPhase = 1.0f;
                }
            }
            else
            {
                // Without "active" keyframes the effect still gets written, with phases 0 and 1;
                // the message is only informational.
                Log.Log__MessageCtx(obj.Name, "Object {0} doesn't have \"active\" keyframes.", obj.Name);
            }
            

            // The common element is typed as a particle effect through META2dfxTypes. The particle
            // values are then appended in a fixed order.
            XElement elem = ToMETA2dfxCommon(obj, META2dfxTypes.TWODFX_PARTICLE_EFFECT);
            Xml.CreateElementWithValueAttribute<int>(elem, "boneTag", attachId);
            Xml.CreateElementWithValueAttribute<float>(elem, "startPhase", startPhase);
            Xml.CreateElementWithValueAttribute<float>(elem, "endPhase", endPhase);
            Xml.CreateElementWithValueAttribute<bool>(elem, "ptFxIsTriggered", trigger);

            XElement tag_elem = Xml.CreateElementWithText(elem, "ptFxTag", tag);

            Xml.CreateElementWithValueAttribute<float>(elem, "ptFxScale", scale);
            Xml.CreateElementWithValueAttribute<float>(elem, "ptFxProbability", probability);
            Xml.CreateElementWithValueAttribute<bool>(elem, "ptFxHasTint", hasTint);
            Xml.CreateElementWithValueAttribute<int>(elem, "ptFxTintR", rTint);
            Xml.CreateElementWithValueAttribute<int>(elem, "ptFxTintG", gTint);
            Xml.CreateElementWithValueAttribute<int>(elem, "ptFxTintB", bTint);

            Xml.CreateElementWithVectorAttributes(elem, "ptFxSize", new Vector3f(scalex, scaley, scalez));

            return elem;
        }
        #endregion

        #region META Helper hig traffic methods
        private static void ProcessScene2DFX(Scene scene, List<Definition> l2dfx, TargetObjectDef obj, bool isSkeleton = false)
        {
            // The export and active checks prune whole subtrees, because the return also skips the
            // recursion into children.
            if (!isSkeleton)
            {
                // Skeleton traversal skips the export and active checks, so every 2dfx under the
                // skeleton is collected.
                if (obj.DontExport() || obj.DontExportIDE() || !obj.IsActive())
                {
                    return;
                }
            }

            // Only 2dfx objects with a parent are kept, since the effect offset is relative to
            // that parent.
            if ((obj.Is2dfx() == true) && (obj.HasParent() == true))
            {
                l2dfx.Add(new Definition(scene, obj));
            }

            // The skeleton setting is passed down, so once a skeleton walk starts, the whole
            // subtree is searched without export checks.
            foreach (TargetObjectDef child in obj.Children)
            {
                ProcessScene2DFX(scene, l2dfx, child, isSkeleton);
            }
        }
        #endregion // META Helper hig traffic methods

        /// <summary>
        /// Builds a texture dictionary relationship element.
        /// </summary>
        /// <param name="relationship"></param>
        /// <returns></returns>
        protected XElement AsCTxdRelationship(KeyValuePair<string, string> relationship)
        {
            // In the relationship pair the Value is written as the parent and the Key as the
            // child.
            XElement entryElem = new XElement("Item");
            XElement parentElem = new XElement("parent");
            parentElem.Add(new XText(relationship.Value));
            XElement childElem = new XElement("child");
            childElem.Add(new XText(relationship.Key));

            entryElem.Add(parentElem);
            entryElem.Add(childElem);

            return entryElem;
        }

        #region Manifest Data

        public static XElement AsManifestITYPDependency2(ITYPContainer container, IEnumerable<String> forceDependency = null)
        {
            // define interior object depends upon the archetype type (are there any MILOs?)
            bool isInterior = container.Archetypes.Any(archetype => archetype.Object.IsMilo());
            // A container is written to the manifest only if it holds an interior or has
            // dependencies.
            bool hasDependencies = (container.Dependencies.Length > 0) || (null != forceDependency && forceDependency.Any());

            if (isInterior || hasDependencies)
            {
                XElement metaFileElem = new XElement("ITYPDependency2");
                // isInterior is written through bool.ToString, so it reads "True" or "False".
                metaFileElem.Add(new XAttribute("isInterior", isInterior.ToString()));
                metaFileElem.Add(new XAttribute("itypName", container.Name));
                if (hasDependencies)
                {
                    // Blank dependency names from the container are dropped, but forced
                    // dependencies are added as given, with no blank check.
                    List<String> dependencies = 
                        container.Dependencies.Where(dependency => !String.IsNullOrWhiteSpace(dependency)).ToList();
                    if (null != forceDependency && forceDependency.Any())
                        dependencies.AddRange(forceDependency);
                    // Sorting makes the joined itypNames string independent of the order entries
                    // were added. For example, "b", "a" gives "a;b".
                    dependencies.Sort();
                    // For example, container dependencies "b" and "a" plus forced "c" give
                    // itypNames "a;b;c".
                    metaFileElem.Add(new XAttribute("itypNames", String.Join(";", dependencies as IEnumerable<String>)));
                }
                else
                    metaFileElem.Add(new XAttribute("itypNames", ""));
                return (metaFileElem);
            }

            return (null);
        }
        #endregion // Manifest Data

        #region Private Methods

        protected override void ProcessScene(Scene scene)
        {
            // The base class handles the scene's objects first; composite entity types are added
            // afterwards.
            base.ProcessScene(scene);

            // Process our composite definitions now
            CompositeEntityType[] compositeEntityTypes = CompositeEntityType.CreateAll(scene, effectCollection);
            // Composite entity types always go to the main container, even in split mode and even
            // when they come from an interior scene.
            Container.AddCompositeEntityTypeRange(compositeEntityTypes);
        }

        /// <summary>
        /// Adds the archetypes for a scene object and its children.
        /// </summary>
        /// <param name="obj"></param>
        protected override void ProcessSceneObject(TargetObjectDef obj)
        {
            // In DLC, a leaf object that isn't a container and isn't new content is skipped, while
            // parents are still walked for new children.
            bool allowStreamingRefs = (Branch.Project.ForceFlags.AllNewContent) || obj.IsNewDLCObject();

            // Skip any non-DLC content in DLC.
            if (Branch.Project.IsDLC && !obj.IsContainer() && !allowStreamingRefs && obj.Children.Length == 0)
                return;

            // Objects that are not exported, or that scene overrides mark for deletion, are
            // skipped along with all their children.
            if (obj.DontExport() || obj.DontExportIDE() || SceneOverrideIntegrator.Instance.IsObjectMarkedForDeletion(obj))
            {
                return;
            }

            // LOD objects, children of render-sim parents and shadow-mesh linked objects never get
            // an archetype of their own.
            if (obj.HasDrawableLODChildren() || obj.HasRenderSimParent() || obj.HasShadowMeshLink())
            {
                // This is a LOD object or a child of a proxy LOD.
                return;
            }

            // Interior tri objects are only walked through; their children are processed with the
            // same rules.
            if (obj.IsMiloTri())
            {
                foreach (TargetObjectDef child in obj.Children)
                {
                    ProcessSceneObject(child);
                }
                return;
            }

            // Each of these object kinds ends processing with no archetype, and their children are
            // not visited.
            if (obj.IsXRef())
            {
                return;
            }
            else if (obj.IsRefObject())
            {
                return;
            }
            else if (obj.IsInternalRef())
            {
                return;
            }
            else if (obj.IsContainerLODRefObject())
            {
                return;
            }
            else if (obj.IsRefInternalObject())
            {
                return;
            }
            else if (obj.IsBlock())
            {
                return;
            }
            else if (obj.Is2dfx())
            {
                return;
            }
            else if (obj.IsCarGen())
            {
                return;
            }
            else if (obj.IsCollision())
            {
                return;
            }
            else if (obj.IsAnimProxy())
            {
                return;
            }
            else if (obj.IsIMAPGroupDefinition())
            {
                // IMAP group definitions produce no archetype of their own, but each child goes
                // through the same rules.
                foreach (TargetObjectDef child in obj.Children)
                {
                    ProcessSceneObject(child);
                }
                return;
            }

            if (obj.IsObject())
            {
                // In DLC, an object that is not new content gets no archetype, even after passing
                // the earlier leaf check, because this check also covers objects that have
                // children.
                if (Branch.Project.IsDLC && !allowStreamingRefs)
                    return;

                // AddArchetype, from the base class, stores the archetype. ProcessSceneExtensions
                // then receives the object both as the source of its extensions and as the root.
                Archetype archetype = new Archetype(obj);
                AddArchetype(archetype);
                ProcessSceneExtensions(obj, archetype, obj);
            }
            else if (obj.IsMilo())
            {
                if (Branch.Project.IsDLC && !allowStreamingRefs)
                    return;

                if (null == this.InteriorContainerMap)
                {
                    // Without the interior map, the interior archetype goes into the main
                    // container and its children are processed as ordinary scene objects.
                    Container.AddArchetype(new Archetype(obj));

                    // Process any children
                    foreach (TargetObjectDef child in obj.Children)
                    {
                        ProcessSceneObject(child);
                    }
                }
                else
                {
                    // The container name comes from InteriorNameMap; it becomes the dictionary
                    // key, and Process later uses it to build the interior file name.
                    String containerName = this.InteriorNameMap.GetContainerNameFromObject(obj);
                    // Dictionary.Add throws if two interiors map to the same container name.
                    this.InteriorContainerMap.Add(containerName, CreateITYPContainer());
                    // The interior's own archetype is added directly to its new container, before
                    // CurrentInteriorITYPContainer is set for the children.
                    this.InteriorContainerMap[containerName].AddArchetype(new Archetype(obj));
                    // The current interior container is set only while its children are walked and
                    // is cleared afterwards, so later objects go back to the normal containers.
                    this.CurrentInteriorITYPContainer = this.InteriorContainerMap[containerName];

                    // Process any children
                    foreach (TargetObjectDef child in obj.Children)
                    {
                        ProcessSceneObject(child);
                    }

                    this.CurrentInteriorITYPContainer = null;
                }
            }
            else if (obj.IsMloPortal() || obj.IsMloRoom())
            {
                // Portals and rooms produce no archetype; each child is processed with the same
                // rules.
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
                return;
            }
            else if (obj.IsDummy())
            {
                // The warning formats the object itself, not its name, so the text comes from the
                // object's ToString.
                Log.Log__Warning("Ignoring Dummy {0} as this is how 3dsmax represents Groups.", obj);
                return;
            }
            else if (obj.IsTimeCycleBox() || obj.IsTimeCycleSphere())
            {
                return;
            }
            else if (obj.IsEditableSpline() || obj.IsText() || obj.IsLine())
            {
                return;
            }
            else if (obj.IsStreamingExtentsOverrideBox())
            {
                return;
            }
            else if (obj.IsPointHelper())
            {
                return;
            }
            else if (obj.IsCableProxy())
            {
                return;
            }
            else
            {
                // Any class not covered above is logged as a warning and skipped, along with its
                // children.
                Log.Log__WarningCtx(obj.Name, "Ignoring {0} {1} as type not recognised by ITYP serialiser.", obj.Name, obj.Class);
            }
        }

        /// <summary>
        /// Collects the rooms of an interior and the entries placed in them.
        /// </summary>
        /// <param name="archetype"></param>
        /// <param name="rooms"></param>
        /// <param name="room_list"></param>
        /// <param name="limbo"></param>
        /// <param name="entries"></param>
        internal static void MiloPreParseRooms(Archetype archetype, out Dictionary<TargetObjectDef, MiloRoom> rooms, out String[] room_list,
                                            out TargetObjectDef limbo, out List<Archetype> entries)
        {
            // The scene is where the limbo room object is created.
            Scene scene = archetype.Object.MyScene;

            // Sort out the room stuff.
            List<String> _room_list = new List<String>();
            rooms = new Dictionary<TargetObjectDef, MiloRoom>();
            entries = new List<Archetype>();

            // Limbo is a room created in the code and added first, so it holds location 0. It
            // collects entries placed directly under the interior and takes the interior's
            // transform.
            limbo = new TargetObjectDef(LIMBO, "", AttrClass.MLOROOM, scene);
            limbo.NodeTransform = new Matrix34f(archetype.Object.NodeTransform);
            rooms.Add(limbo, new MiloRoom(limbo));

            foreach (TargetObjectDef child in archetype.Object.Children)
            {
                // A don't-export child is skipped entirely. A room marked this way is not
                // collected, so MiloPreParsePortals throws if a portal points to it.
                if (child.DontExport() == false)
                {
                    if (child.IsMloRoom())
                    {
                        // room_list records rooms in the order of the interior's children, the
                        // same order in which they are added to the dictionary.
                        _room_list.Add(child.Name);
                        rooms.Add(child, new MiloRoom(child));

                        foreach (TargetObjectDef grandChild in child.Children)
                        {
                            // Room contents must be refs or objects that pass every export check
                            // and have no shadow-mesh link.
                            if ((grandChild.IsXRef() || grandChild.IsObject()) && !grandChild.DontExport() && !grandChild.DontExportIDE() && !grandChild.DontExportIPL())
                            {
                                if (!grandChild.HasShadowMeshLink())
                                {
                                    rooms[child].Children.Add(grandChild);
                                    entries.Add(new Archetype(grandChild));
                                }
                            }
                        }
                    }
                    else if (child.IsXRef() || child.IsObject())
                    {
                        // Direct children have already passed the DontExport check above, so only
                        // the IDE and IPL checks remain here.
                        if (!child.DontExportIDE() && !child.DontExportIPL())
                        {
                            if (!child.HasShadowMeshLink())
                            {
                                // Direct children with LOD children are left out of limbo; room
                                // children have no such check.
                                if (!child.HasLODChildren())
                                {
                                    rooms[limbo].Children.Add(child);
                                    entries.Add(new Archetype(child));
                                }
                            }
                        }
                    }
                }
            }
            room_list = _room_list.ToArray();
        }

        /// <summary>
        /// Collects the portals of an interior and links them to their rooms.
        /// </summary>
        /// <param name="archetype"></param>
        /// <param name="limbo"></param>
        /// <param name="rooms"></param>
        /// <param name="portals"></param>
        internal static void MiloPreParsePortals(Archetype archetype, TargetObjectDef limbo, ref Dictionary<TargetObjectDef, MiloRoom> rooms, out Dictionary<TargetObjectDef, MiloPortal> portals)
        {
            // The scene is used to resolve each portal's room Guids into objects.
            Scene scene = archetype.Object.MyScene;
            portals = new Dictionary<TargetObjectDef, MiloPortal>();

            foreach (TargetObjectDef child in archetype.Object.Children)
            {
                if (child.IsMloPortal())
                {
                    portals.Add(child, new MiloPortal(child));
                    // A room Guid equal to Guid.Empty means that side of the portal opens onto no
                    // room.
                    Guid roomAGuid = child.GetParameter<Guid>(ParamNames.MLOPORTAL_FIRST_ROOM, ParamDefaults.MLOPORTAL_FIRST_ROOM);
                    Guid roomBGuid = child.GetParameter<Guid>(ParamNames.MLOPORTAL_SECOND_ROOM, ParamDefaults.MLOPORTAL_SECOND_ROOM);

                    if (roomAGuid != Guid.Empty)
                    {
                        TargetObjectDef roomADef = scene.FindObject(roomAGuid, false);
                        // FindObject is called with false, and a null result would be stored as
                        // RoomA, after which the dictionary indexer below throws.
                        portals[child].RoomA = roomADef;
                        // The indexer throws if the portal's room was not collected, for example a
                        // room marked don't-export.
                        rooms[roomADef].Portals.Add(child);
                    }
                    else
                    {
                        // A portal side with no room is linked to limbo, so limbo's portal count
                        // includes open sides.
                        rooms[limbo].Portals.Add(child);
                    }

                    if (roomBGuid != Guid.Empty)
                    {
                        TargetObjectDef roomBDef = scene.FindObject(roomBGuid, false);
                        portals[child].RoomB = roomBDef;
                        rooms[roomBDef].Portals.Add(child);
                    }
                    else
                    {
                        rooms[limbo].Portals.Add(child);
                    }

                    // Portal children are filtered for don't-export, don't-export-IDE and
                    // shadow-mesh links, but unlike room contents they are not restricted to
                    // objects and refs.
                    foreach (TargetObjectDef grandChild in child.Children)
                    {
                        if (grandChild.DontExport())
                        {
                            continue;
                        }

                        if (grandChild.DontExportIDE())
                        {
                            continue;
                        }

                        if (grandChild.HasShadowMeshLink())
                        {
                            continue;
                        }

                        portals[child].Children.Add(grandChild);
                    }
                }
            }
        }

        /// <summary>
        /// Removes objects attached to portals from the limbo room.
        /// </summary>
        /// <param name="archetype"></param>
        /// <param name="limbo"></param>
        /// <param name="portals"></param>
        internal static void MiloPortParseLimbo(Archetype archetype, MiloRoom limbo, Dictionary<TargetObjectDef, MiloPortal> portals)
        {
            Scene scene = archetype.Object.MyScene;

            foreach (KeyValuePair<TargetObjectDef, MiloPortal> kvp in portals)
            {
                Object[] attached_objects = kvp.Value.Portal.GetParameter<Object[]>(ParamNames.MLOPORTAL_ATTACHED_OBJECTS, ParamDefaults.MLOPORTAL_ATTACHED_OBJECTS);
                // Only portals that have attached entries are walked; entries that are not Guids
                // are ignored.
                if (attached_objects.Length > 0)
                {
                    foreach (Object attached_object in attached_objects)
                    {
                        if ( attached_object is Guid )
                        {
                            TargetObjectDef attached_object_def = scene.FindObject((Guid)attached_object, false);
                            // Objects attached to a portal are taken out of limbo; List.Remove on
                            // an absent or null item does nothing.
                            limbo.Children.Remove(attached_object_def);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Collects the interior groups as entity sets and removes their objects from the entries.
        /// </summary>
        /// <param name="archetype"></param>
        /// <param name="entrySets"></param>
        /// <param name="entries"></param>
        internal static void MiloPortParseEntrySets(Archetype archetype, out Dictionary<String, List<TargetObjectDef>> entrySets, ref List<Archetype> entries)
        {
            Scene scene = archetype.Object.MyScene;

            entrySets = new Dictionary<String, List<TargetObjectDef>>();
            foreach (TargetObjectDef child in archetype.Object.Children)
            {
                if (!child.IsInteriorGroup() )
                    continue;

                String name = child.GetParameter<String>(ParamNames.OBJECT_GROUP_NAME, ParamDefaults.OBJECT_GROUP_NAME);
                Object[] objects = child.GetParameter<Object[]>(ParamNames.INTERIOR_GROUP_OBJECTS, ParamDefaults.INTERIOR_GROUP_OBJECTS);
                // The foreach casts each element to Guid, so any element that is not a Guid throws
                // InvalidCastException, unlike the portal lists, which ignore such elements.
                foreach (Guid g in objects)
                {
                    // A Guid that does not resolve is skipped, so that group member appears in
                    // neither the set nor the removal below.
                    TargetObjectDef childDef = archetype.Object.MyScene.FindObject(g, false);
                    if (childDef != null)
                    {
                        // Groups that share a name are merged into one entity set.
                        if (!entrySets.ContainsKey(name))
                        {
                            entrySets[name] = new List<TargetObjectDef>();
                        }
                        entrySets[name].Add(childDef);
                        // Group members are removed from entries so they don't also appear in the
                        // interior's main entity list.
                        entries.RemoveAll(at => at.Object == childDef);
                    }
                }
            }
        }

        /// <summary>
        /// Writes the timecycle modifier spheres of an interior.
        /// </summary>
        /// <param name="mloArchetypeObjectDef"></param>
        /// <param name="parentElement"></param>
        private static void SerialiseTimecycleSpheres(TargetObjectDef mloArchetypeObjectDef, XElement parentElement)
        {
            List<TargetObjectDef> timecycleSphereObjectDefs = new List<TargetObjectDef>();
            // The search includes the interior object itself and every object below it, in
            // depth-first order.
            GetTimecycleSpheresRecursive(mloArchetypeObjectDef, timecycleSphereObjectDefs);

            // The timeCycleModifiers element is added even when no spheres are found.
            XElement timecycleModifiersElement = new XElement("timeCycleModifiers");
            foreach (TargetObjectDef timecycleSphereDef in timecycleSphereObjectDefs)
            {
                XElement timecycleModifierElement = new XElement("Item");
                timecycleModifierElement.Add(new XAttribute("type", "CMloTimeCycleModifier"));
                String name = timecycleSphereDef.GetAttribute<String>(AttrNames.TWODFX_TCYC_SPHERE_NAME, AttrDefaults.TWODFX_TCYC_SPHERE_NAME);
                float range = timecycleSphereDef.GetAttribute<float>(AttrNames.TWODFX_TCYC_SPHERE_RANGE, AttrDefaults.TWODFX_TCYC_SPHERE_RANGE);
                float percentage = timecycleSphereDef.GetAttribute<float>(AttrNames.TWODFX_TCYC_SPHERE_PERCENTAGE, AttrDefaults.TWODFX_TCYC_SPHERE_PERCENTAGE);
                int startHour = timecycleSphereDef.GetAttribute<int>(AttrNames.TWODFX_TCYC_SPHERE_START_HOUR, AttrDefaults.TWODFX_TCYC_SPHERE_START_HOUR);
                int endHour = timecycleSphereDef.GetAttribute<int>(AttrNames.TWODFX_TCYC_SPHERE_END_HOUR, AttrDefaults.TWODFX_TCYC_SPHERE_END_HOUR);

                // Transform the timecycle box into the archetype objects space
                Matrix34f mloObjectParentTransformTransposed = mloArchetypeObjectDef.NodeTransform.Transpose();
                // The interior's transform is transposed and then inverted, as in the extension
                // builders. It is recomputed on every pass through the loop, with the same result
                // each time.
                Matrix34f mloObjectParentTransformInversed = mloObjectParentTransformTransposed.Inverse();
                Matrix34f timecycleBoxTransform = timecycleSphereDef.NodeTransform.Transpose();
                // The sphere centre is the modifier's translation in the interior's local space.
                Matrix34f timecycleBoxLocalTransform = timecycleBoxTransform * mloObjectParentTransformInversed;

                // The radius defaults to 1 when the object has no parameter blocks.
                float radius = 1.0f; //Backwards compatibility.  New attr is not present.
                if (timecycleSphereDef.ParamBlocks != null)
                {
                    radius = timecycleSphereDef.GetParameter<float>("radius", 1.0f);
                }

                Xml.CreateElementWithText(timecycleModifierElement, "name", name);
                // X, Y and Z are the D row of the local transform, and W carries the radius. For
                // example, a sphere 2 units above the interior origin with radius 3 gives roughly
                // (0, 0, 2, 3).
                Vector4f sphere = new Vector4f(timecycleBoxLocalTransform.D.X, timecycleBoxLocalTransform.D.Y, timecycleBoxLocalTransform.D.Z, radius);
                Xml.CreateElementWithVectorAttributes(timecycleModifierElement, "sphere", sphere);
                Xml.CreateElementWithValueAttribute<float>(timecycleModifierElement, "range", range);
                Xml.CreateElementWithValueAttribute<float>(timecycleModifierElement, "percentage", percentage);
                // writing custom props here
                Xml.CreateElementWithValueAttribute<int>(timecycleModifierElement, "start_hour", startHour);
                Xml.CreateElementWithValueAttribute<int>(timecycleModifierElement, "end_hour", endHour);

                timecycleModifiersElement.Add(timecycleModifierElement);
            }
            parentElement.Add(timecycleModifiersElement);
        }

        /// <summary>
        /// Gets the timecycle sphere objects parented somewhere inside the passed in object definition
        /// (recursively).
        /// </summary>
        /// <param name="objectDef"></param>
        /// <param name="timecycleSphereObjectDefs">
        /// collection to put the found object defs in    
        /// </param>
        private static void GetTimecycleSpheresRecursive(TargetObjectDef objectDef, ICollection<TargetObjectDef> timecycleSphereObjectDefs)
        {
            // The current object is added before its children, so parents come before their
            // descendants in the list.
            if (objectDef.IsTimeCycleSphere())
                timecycleSphereObjectDefs.Add(objectDef);

            foreach (TargetObjectDef childObjectDef in objectDef.Children)
            {
                GetTimecycleSpheresRecursive(childObjectDef, timecycleSphereObjectDefs);
            }
        }
        #endregion // Private Methods
    } // SceneSerialiserITYP
}
