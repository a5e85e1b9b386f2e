/*
 * Writes an XML file of composite entity types built from stated-animation objects across one or
 * more scenes. Write clears its lists and sends each scene's top-level objects through
 * ProcessSceneObject. That method files objects much as the IDE serialiser does, but catches
 * stated anims and IMAP group dummies before the other kinds. Write then builds a CMapTypes root
 * whose compositeEntityTypes child holds one element per Start-state definition. The file is saved
 * only when at least one element was produced.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Logging;
using LORVIVIO.SceneXml;

namespace LORVIVIO.SceneXml.MapExport
{

    /// <summary>
    /// IDE File Serialiser for XGE Map Export: top level handling.
    /// </summary>
    [Obsolete]
    public class SceneSerialiserMETA : MultipleSceneSerialiserMap
    {
        #region Private Member Data
        private List<Definition> m_lObjects;
        private List<Definition> m_lTimeObjects;
        private List<Definition> m_lAnimObjects;
        private List<Definition> m_lTimeAnimObjects;
        private List<Definition> m_lMilos;
        private List<Definition> m_l2dfx;
        private List<Definition> m_lAudioMaterials;
        /// <summary>
        /// Holds every stated-anim definition found in the scenes, whatever its state; the whole
        /// list is passed to ToMETAStatedAnimObject for each Start entry.
        /// </summary>
        private List<Definition> m_statedAnimObjects;
        #endregion // Private Member Data

        #region Constructor(s)
        public SceneSerialiserMETA(IBranch branch, Scene[] scenes)
            : base(branch, scenes)
        {
            m_lObjects = new List<Definition>();
            m_lTimeObjects = new List<Definition>();
            m_lAnimObjects = new List<Definition>();
            m_lTimeAnimObjects = new List<Definition>();
            m_lMilos = new List<Definition>();
            m_l2dfx = new List<Definition>();
            m_lAudioMaterials = new List<Definition>();
            m_statedAnimObjects = new List<Definition>();
        }
        #endregion // Constructor(s)

        #region ISceneSerialiser Interface Methods
        public override bool Write(String filename)
        {
            return (Write(filename, new Dictionary<String, Object>()));
        }

        public override bool Write(String filename, Dictionary<String, Object> options)
        {
            Log.Log__Message("Starting META serialisation:");
            Log.Log__Message("\tDestination: {0}", filename);
            Log.Log__Message("\tScenes ({0}):", Scenes.Length);
            foreach (Scene scene in Scenes)
                Log.Log__Message("\t\t{0}", scene.Filename);

            // The lists are fields, so this stops a repeat Write from carrying over the previous
            // run's objects.
            Reset();

            // Process each scene.  Do not include XRefs here as we may end up with
            // duplicate entries.
            foreach (Scene scene in Scenes)
            {
                foreach (TargetObjectDef obj in scene.Objects)
                {
                    // The top-level filter checks only export flags; unlike the IDE serialiser,
                    // there is no LOD or render-sim test here or in ProcessSceneObject.
                    if (obj.DontExport() || obj.DontExportIDE())
                        continue;

                    ProcessSceneObject(obj);
                }
            }

            SortLists();

            Log.Log__Message("Writing {0}...", filename);
            {
                // The document is built in memory first, so nothing touches disk unless there is
                // output.
                XDocument xmlDoc = new XDocument(new XDeclaration("1.0", "utf-8", null));

                {
                    XElement compositeMap = new XElement("CMapTypes");
                    xmlDoc.Add(compositeMap);

                    XElement statedAnimGroup = new XElement("compositeEntityTypes");
                    foreach (Definition o in m_statedAnimObjects)
                    {
                        // HACK:
                        // We only take Start nodes because the other nodes are usually end nodes and 
                        // even if the start node doesn't have a scene override, the end node probably has one.
                        // Since these "End" nodes don't produce meta output we don't know if they have a scene override
                        // They also may not be in the scene-override list, so we need to filter by the right node type.
                        String animState = o.Object.GetAttribute(AttrNames.OBJ_ANIM_STATE, AttrDefaults.OBJ_ANIM_STATE);
                        // An exact, case-sensitive match against "Start"; any other state string
                        // is skipped.
                        if (animState != "Start")
                            continue;

                        // Null results are dropped, so a group can produce nothing without an
                        // error as long as another group produced an element.
                        XNode metaAnimObject = o.ToMETAStatedAnimObject(m_statedAnimObjects, o.Object.MyScene, o.Object);
                        if (metaAnimObject != null)
                            statedAnimGroup.Add(metaAnimObject);
                    }
                    // The group element is attached only when it has children; otherwise an error
                    // is logged if stated anims were collected but none gave output, for example
                    // when none were in the Start state.
                    if (statedAnimGroup.Elements().Any())
                        compositeMap.Add(statedAnimGroup);
                    else
                    {
                        // If we have statedAnim definitions in the list, something went wrong!
                        if (m_statedAnimObjects.Count > 0)
                            Log.Log__Error("Scene outputs no stated anims, but groups were found. Are animated objects dynamic?");
                    }


                    // save to disk only if there are any stated animations.
                    if (compositeMap.Elements().Any())
                        xmlDoc.Save(filename);
                    // Returns true whether or not a file was saved; an empty result leaves any
                    // existing file at that path untouched.
                    Log.Log__Message("XML meta file created.");
                    return (true);
                }
            }
        }
        /// <summary>
        /// There are no manifest relationships in the ide file so we don't need to do anything.
        /// </summary>
        public override bool WriteManifestData(XDocument xmlDoc)
        {
            return (true);
        }
        #endregion // ISceneSerialiser Interface Methods

        #region Private Methods
        private void Reset()
        {
            m_lObjects.Clear();
            m_lTimeObjects.Clear();
            m_lAnimObjects.Clear();
            m_lTimeAnimObjects.Clear();
            m_lMilos.Clear();
            m_l2dfx.Clear();
            m_lAudioMaterials.Clear();
            m_statedAnimObjects.Clear();
        }

        private void ProcessSceneObject(TargetObjectDef obj)
        {
            // This runs again for children reached by recursion, which never passed Write's
            // top-level check.
            if (obj.DontExport() || obj.DontExportIDE())
                return;

            if (obj.IsXRef())
                return;
            if (obj.IsInternalRef())
                return;
            if (obj.IsRefInternalObject())
                return;

            if (obj.IsBlock())
                return;

            if (obj.Is2dfx())
                return;

            if (obj.IsCarGen())
                return;

            if (obj.IsCollision())
                return;

            if (obj.IsAnimProxy())
                return;

            // Stated anims are caught before the IMAP dummy and object-kind tests, so they never
            // enter the time or anim lists, and their children are not visited.
            if (obj.IsStatedAnim())
            {
                m_statedAnimObjects.Add(new Definition(obj.MyScene, obj));
                return;
            }

            // IMAP group dummies are dropped here before they can reach IsDummy, so they raise no
            // warning.
            if (obj.IsIMAPGroupDummy())
                return;

            // Same priority as the IDE serialiser: time-and-anim first, then time, then anim, then
            // plain object.
            if (obj.IsTimeObject() && obj.IsAnimObject())
            {
                m_lTimeAnimObjects.Add(new Definition(obj.MyScene, obj));
                return;
            }
            else if (obj.IsTimeObject())
            {
                m_lTimeObjects.Add(new Definition(obj.MyScene, obj));
                return;
            }
            else if (obj.IsAnimObject())
            {
                m_lAnimObjects.Add(new Definition(obj.MyScene, obj));
                return;
            }
            else if (obj.IsObject())
            {
                m_lObjects.Add(new Definition(obj.MyScene, obj));
                return;
            }
            else if (obj.IsMilo())
            {
                m_lMilos.Add(new Definition(obj.MyScene, obj));
                foreach (TargetObjectDef child in obj.Children)
                    ProcessSceneObject(child);
                return;
            }
            else if (obj.IsMloPortal() || obj.IsMloRoom())
            {
                foreach (TargetObjectDef child in obj.Children)
                    ProcessSceneObject(child);
                return;
            }
            else if (obj.HasAudioMaterial())
            {
                m_lAudioMaterials.Add(new Definition(obj.MyScene, obj));
                return;
            }
            else if (obj.IsContainer())
            {
                foreach (TargetObjectDef child in obj.Children)
                    ProcessSceneObject(child);
                return;
            }
            else if (obj.IsPropGroup())
            {
                foreach (TargetObjectDef child in obj.Children)
                    ProcessSceneObject(child);
                return;
            }
            else if (obj.IsDummy())
            {
                Log.Log__Warning("Ignoring Dummy {0} as this is how 3dsmax represents Groups.", obj);
                return;
            }
            else if (obj.IsEditableSpline() || obj.IsText() || obj.IsLine())
            {
                return;
            }
            else
            {
                // This warning carries no object context, unlike the context warning the IDE
                // serialiser logs.
                Log.Log__Warning("Ignoring {0} {1} as type not recognised by IDE serialiser.", obj.Name, obj.Class);
                return;
            }
        }

        /// <summary>
        /// Sort the lists on object definition full path names.
        /// </summary>
        private void SortLists()
        {
            IComparer<Definition> comparer = new DefinitionIDEComparer();

            m_lObjects.Sort(comparer);
            m_lTimeObjects.Sort(comparer);
            m_lAnimObjects.Sort(comparer);
            m_lTimeAnimObjects.Sort(comparer);
            m_lMilos.Sort(comparer);
            m_lAudioMaterials.Sort(comparer);
        }
        #endregion // Private Methods
    }

} // LORVIVIO.SceneXml.MapExport namespace
