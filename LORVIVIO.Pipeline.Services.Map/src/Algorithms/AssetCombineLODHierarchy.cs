/*
 * Turns the LOD hierarchy of map scenes into combined drawable and texture dictionary content on a
 * MapAssetCollection. ProcessArea first calls BuildSLOD2ChildrenMap, which pairs each exported
 * SLOD1-level object with LOD-level objects from any input whose LOD parent is a container LOD
 * reference naming it. ProcessArea then walks each scene again and sends the matching objects to
 * one of two builders. SLOD1-level objects go to CreateOutputForInterContainerSiblings with their
 * paired list, while LOD, SLOD2 and SLOD4 objects go to CreateOutputForSiblings, which merges
 * their own LOD children. Both builders choose source zip and cache paths by DLC and newness, and
 * fill texture dictionaries through AddTextureDictionaryInputs, with the same IsDrawable and
 * don't-export filter in both walks and in each per-child loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Logging.Universal;
using LORVIVIO.SceneXml;
using LORVIVIO.SceneXml.MapExport;
using LORVIVIO.SceneXml.MapExport.AssetCombine;

namespace LORVIVIO.Pipeline.Services.Map.AssetCombine.Algorithms
{
    using DrawableDictionary = LORVIVIO.SceneXml.MapExport.AssetCombine.DrawableDictionary;
    using TextureDictionary = LORVIVIO.SceneXml.MapExport.AssetCombine.TextureDictionary;

    /// <summary>
    /// Asset combine algorithm that merges LOD children into shared dictionaries.
    /// </summary>
    internal class AssetCombineLODHierarchy : IAssetCombineAlgorithm
    {
        #region IAssetCombineAlgorithm Interface Methods
        /// <summary>
        /// Processes all of the objects in a scene dealing with the LOD hierarchy and 
        /// levels. The resultant output will be a list of asset combine outputs for each
        /// lod level that is found.
        /// </summary>
        /// <param name="log"></param>
        /// <param name="map"></param>
        /// <param name="inputs"></param>
        /// <returns></returns>
        public bool ProcessArea(IBranch branch, IUniversalLog log, ref MapAssetCollection map, IEnumerable<AssetCombineInput> inputs)
        {
            // Everything runs inside the profile context, which the using statement disposes when
            // processing ends, including when an exception escapes.
            using (ProfileContext context = new ProfileContext(log, String.Format("Processing LOD Hierarchy for {0}.", map.Name)))
            {
                // Pairs are gathered from every input before any output is made, because the
                // LOD-level objects paired with a SLOD1-level object can come from any input's
                // scene.
                Dictionary<TargetObjectDef, List<Tuple<TargetObjectDef, AssetCombineInput>>> objectSiblingMap = BuildSLOD2ChildrenMap(log, inputs);

                // inputs is enumerated here and again inside BuildSLOD2ChildrenMap, so both passes
                // must yield the same objects for the lookup in the SLOD1 case to find its key.
                foreach (AssetCombineInput input in inputs)
                {
                    foreach (TargetObjectDef obj in input.Scene.Walk(Scene.WalkMode.DepthFirst))
                    {
                        // Filter our pesky objects we don't need for this processing.
                        if (!IsDrawable(obj) || obj.DontExport() || obj.DontExportIDE())
                            continue;

                        // Objects at any other LOD level fall through the switch and produce no
                        // output.
                        switch (obj.LODLevel)
                        {
                            case ObjectDef.LodLevel.SLOD1:
                                // The indexer finds a key because BuildSLOD2ChildrenMap ran the
                                // same filter over the same walk and added a key, possibly with an
                                // empty list, for each SLOD1-level object. An empty list makes the
                                // callee add nothing.
                                CreateOutputForInterContainerSiblings(branch, log, ref map, obj, objectSiblingMap[obj]);
                                break;
                            case ObjectDef.LodLevel.LOD:
                            case ObjectDef.LodLevel.SLOD2:
                            case ObjectDef.LodLevel.SLOD4:
                                // Each of these objects is treated as a parent whose own
                                // LOD.Children are merged. A parent without children only produces
                                // a warning there.
                                CreateOutputForSiblings(branch, log, ref map, input, obj);
                                break;
                        }
                    }
                }
            } // using 

            // Always reports success, because problems found during processing are only logged as
            // warnings or errors.
            return (true);
        }
        #endregion // IAssetCombineAlgorithm Interface Methods

        #region Private Methods
        /// <summary>
        /// Builds a map of all SLOD2 objects and there associated SLOD1 children.
        /// </summary>
        /// <param name="log"></param>
        /// <param name="inputs"></param>
        /// <returns></returns>
        private Dictionary<TargetObjectDef, List<Tuple<TargetObjectDef, AssetCombineInput>>> BuildSLOD2ChildrenMap(IUniversalLog log, IEnumerable<AssetCombineInput> inputs)
        {
            // Collects LOD-level objects whose LOD parent is a container LOD reference, each
            // paired with its input so the input's zip and core paths are available when outputs
            // are built.
            List<Tuple<TargetObjectDef, AssetCombineInput>> slod1Objects = new List<Tuple<TargetObjectDef, AssetCombineInput>>();
            // Collects the SLOD1-level objects, which become the keys of the returned map.
            List<TargetObjectDef> slod2Objects = new List<TargetObjectDef>();
            foreach (AssetCombineInput input in inputs)
            {
                // Walk order here decides which same-named key the name match below finds first.
                foreach (TargetObjectDef obj in input.Scene.Walk(Scene.WalkMode.DepthFirst))
                {
                    // Filter our pesky objects we don't need for this processing.
                    if (!IsDrawable(obj) || obj.DontExport() || obj.DontExportIDE())
                        continue;

                    switch (obj.LODLevel)
                    {
                        // The null checks skip objects with no LOD link or no parent. Only
                        // container LOD reference parents qualify, since the parent's RefName is
                        // what gets matched to a key below.
                        case ObjectDef.LodLevel.LOD:
                            // Don't worry about SLOD1 objects that aren't linked to a
                            // SLOD2 instance.
                            if (obj.LOD != null && obj.LOD.Parent != null && obj.LOD.Parent.IsContainerLODRefObject())
                                slod1Objects.Add(new Tuple<TargetObjectDef, AssetCombineInput>(obj, input));
                            break;
                        case ObjectDef.LodLevel.SLOD1:
                            slod2Objects.Add(obj);
                            break;
                    }
                }
            }

            // Build a map of SLOD2 objects and their SLOD1 children
            Dictionary<TargetObjectDef, List<Tuple<TargetObjectDef, AssetCombineInput>>> slod2ChidlrenMap = new Dictionary<TargetObjectDef, List<Tuple<TargetObjectDef, AssetCombineInput>>>();
            // Each collected SLOD1-level object gets a key first, so ProcessArea can index it even
            // when no child matches. Dictionary.Add throws if an equal key is added twice.
            foreach (TargetObjectDef obj in slod2Objects)
                slod2ChidlrenMap.Add(obj, new List<Tuple<TargetObjectDef, AssetCombineInput>>());
            foreach (Tuple<TargetObjectDef, AssetCombineInput> slod1Object in slod1Objects)
            {
                // Matching is by name and ignores case, so a parent RefName of 'Block_A' pairs
                // with an object named 'block_a'. If several keys share that name, only the first
                // in walk order receives the child.
                TargetObjectDef slod2Object = slod2Objects.FirstOrDefault(slod2Object => String.Equals(slod2Object.Name, slod1Object.Item1.LOD.Parent.RefName, StringComparison.OrdinalIgnoreCase));
                if (slod2Object != null)
                {
                    slod2ChidlrenMap[slod2Object].Add(slod1Object);
                }
                else
                {
                    // An unmatched child is left out of every list and only reported.
                    log.Warning("Unable to find SLOD2 parent for '{0}'", slod1Object.Item1.Name);
                }
            }

            return slod2ChidlrenMap;
        }

        /// <summary>
        /// Creates a asset combine output for an object and its lod siblings
        /// (the parent has to be at that hierarchy level).
        /// </summary>
        /// <param name="log"></param>
        /// <param name="map"></param>
        /// <param name="input"></param>
        /// <param name="parent"></param>
        private void CreateOutputForSiblings(IBranch branch, IUniversalLog log, ref MapAssetCollection map, AssetCombineInput input, TargetObjectDef parent)
        {
            // Guards the LOD.Children accesses below; a parent without children leaves the map
            // unchanged.
            if (!parent.HasLODChildren())
            {
                log.WarningCtx(parent.Name, "Internal error: parent object {0} doesn't have LOD children.", parent.Name);
                return;
            }
            
            // Validate that if any children are new they are all new, or all no new.
            if (input.IsDLC)
            {
                // Only new DLC children are checked. With none, both All calls return true and the
                // check passes. An inconsistent mix is logged as an error, but processing still
                // continues.
                IEnumerable<TargetObjectDef> newObjects = parent.LOD.Children.Where(o => o.IsNewDLCObject());
                bool validNewObjectTxd = (newObjects.All(o => o.HasNewTxd()) ||
                                          newObjects.All(o => !o.HasNewTxd()));
                if (!validNewObjectTxd)
                {
                    log.ErrorCtx(parent.Name,
                        "Only some LOD children of '{0}' are set to export a new TXD.  Since they will be merged all need to be consistent.",
                        parent.ObjectDef.Name);
                }
            }

            // Construct list of asset combine inputs
            String zipPathname = input.ZipPathname;
            // Taken from the parent's scene file, so 'x/area_01.xml' gives 'area_01'. The result
            // is shared by every child's cache path and passed on as the texture content name.
            String mapName = System.IO.Path.GetFileNameWithoutExtension(parent.MyScene.Filename);
            // The dictionary as a whole counts as new if the force flag is set or at least one
            // child is a new DLC object, even when other children come from core.
            bool exportNewContent = (branch.Project.ForceFlags.AllNewContent ||
                                parent.LOD.Children.Any(o => o.IsNewDLCObject()));
            IProject core = branch.Project.Config.CoreProject;
            IProject project = branch.Project;
            // The drawable dictionary and the new-TXD dictionary share the prefixed
            // '<parent>_children' name, while the derived texture dictionary is named after the
            // parent alone.
            String parentContentName = MapAsset.AppendMapPrefixIfRequired(branch.Project,
                String.Format("{0}_children", parent.Name));
            DrawableDictionary drawable = new DrawableDictionary(parentContentName, exportNewContent);
            TextureDictionary derivedTextures = new TextureDictionary(parent.Name, exportNewContent);
            // Receives texture inputs only from children whose HasNewTxd is true; every other
            // child feeds derivedTextures.
            TextureDictionary newTextures = new TextureDictionary(parentContentName, exportNewContent, true);       
       
            // Children are filtered again here, so a filtered child contributes neither a drawable
            // nor textures.
            foreach (TargetObjectDef child in parent.LOD.Children)
            {
                if (!IsDrawable(child) || child.DontExport() || child.DontExportIDE())
                    continue;

                // Newness is decided per child, unlike exportNewContent, which covers the whole
                // dictionary.
                bool exportNewAsset = (project.ForceFlags.AllNewContent || child.IsNewDLCObject());

                String assetZipPathname;
                String assetFilename;
                // A DLC input takes new children from its own zip and the project cache, and other
                // children from the core input's zip and the core cache. A non-DLC input uses its
                // own zip with the core cache. For example, a DLC parent with one new child and
                // one core child yields inputs from two zips in one dictionary.
                if (input.IsDLC)
                {
                    if (exportNewAsset)
                    {
                        assetZipPathname = input.ZipPathname;
                        assetFilename = System.IO.Path.Combine(project.Cache, "maps", branch.Name, mapName);
                    }
                    else
                    {
                        assetZipPathname = input.CoreInput.ZipPathname;
                        assetFilename = System.IO.Path.Combine(core.Cache, "maps", branch.Name, mapName);
                    }
                }
                else
                {
                    assetZipPathname = zipPathname;
                    assetFilename = System.IO.Path.Combine(core.Cache, "maps", branch.Name, mapName);
                }
                bool newTXD = child.HasNewTxd();
                AssetInput assetInput = new AssetInput(child.GetObjectName(), assetFilename, assetZipPathname,
                    AssetInput.InputType.Map, exportNewAsset, newTXD);

                // We can't add this inputs reference to a list directly because it is a property that
                // copies whatever is in it and returns us the copy.
                drawable.AddInput(assetInput);
                // Each child's texture dictionary goes to exactly one of the two dictionaries,
                // chosen by that child's own new-TXD flag.
                if (newTXD)
                {
                    AddTextureDictionaryInputs(branch, child, newTextures, mapName, input);
                }
                else
                {
                    AddTextureDictionaryInputs(branch, child, derivedTextures, mapName, input);
                }
            }// foreach

            // The level is read from the first child before filtering, and stays Invalid only when
            // the child list is empty.
            DrawableDictionary.LodLevel dictLodLevel = DrawableDictionary.LodLevel.Invalid;
            if (parent.LOD.Children.Any())
            {
                dictLodLevel = DrawableDictionary.GetLodLevel(parent.LOD.Children.First());
            }
            drawable.LOD = dictLodLevel;
            // Nothing is added when every child was filtered out.
            if (drawable.Inputs.Length > 0)
            {
                map.AddContent(drawable);
                // These inputs are distinct texture dictionary names, because
                // AddTextureDictionaryInputs adds each name only once. With two or more derived
                // names, the derived dictionary is added and referenced by its name.
                if (derivedTextures.Inputs.Length > 1)
                {
                    drawable.TXD = derivedTextures.Name;
                    map.AddContent(derivedTextures);
                }
                else if (derivedTextures.Inputs.Length == 1 && newTextures.Inputs.None())
                {
                    // With one derived name and no new ones, the drawable points straight at that
                    // texture dictionary and no combined dictionary is added.
                    drawable.TXD = derivedTextures.Inputs[0].Name;
                }
                else if (newTextures.Inputs.Length == 1)
                {
                    // With exactly one new name, that name is used, prefixed when the input is
                    // flagged as a new TXD. This branch is also taken when one derived name exists
                    // alongside it, and the derived name is then not referenced.
                    String name = newTextures.Inputs[0].Name;
                    if (newTextures.Inputs[0].IsNewTXD)
                        name = MapAsset.AppendMapPrefixIfRequired(project, name);
                    drawable.TXD = name;
                }
                else if (newTextures.Inputs.Any())
                {
                    // Child has a new txd, add it to the txd dictionary.
                    drawable.TXD = newTextures.Name;
                    // Reached only with two or more new names. When both dictionaries are empty,
                    // no branch runs and TXD stays unset.
                    map.AddContent(newTextures);
                }
            }
        }

        /// <summary>
        /// Creates a asset combine output for an object and its lod siblings
        /// (the parent is a container, but the lod level of the children doesn't match
        /// up directly to the parents).
        /// </summary>
        /// <param name="log"></param>
        /// <param name="map"></param>
        /// <param name="parent"></param>
        /// <param name="children"></param>
        private void CreateOutputForInterContainerSiblings(IBranch branch, IUniversalLog log, ref MapAssetCollection map, TargetObjectDef parent, IEnumerable<Tuple<TargetObjectDef, AssetCombineInput>> children)
        {
            // Validate that if any children are new they are all new, or all no new.
            if (branch.Project.IsDLC)
            {
                // As in CreateOutputForSiblings, only new DLC children are checked. Here the DLC
                // test uses the project flag, and children that the loop below skips are still
                // checked.
                IEnumerable<TargetObjectDef> newObjects = children.Select(p => p.Item1).Where(o => o.IsNewDLCObject());
                bool validNewObjectTxd = (newObjects.All(o => o.HasNewTxd()) ||
                                          newObjects.All(o => !o.HasNewTxd()));
                if (!validNewObjectTxd)
                {
                    log.ErrorCtx(parent.Name,
                        "Only some LOD children of '{0}' are set to export a new TXD.  Since they will be merged all need to be consistent.",
                        parent.ObjectDef.Name);
                }
            }

            // Construct list of asset combine inputs
            bool exportNewContent = (branch.Project.ForceFlags.AllNewContent || children.Any(pair => pair.Item1.IsNewDLCObject()));
            IProject core = branch.Project.Config.CoreProject;
            IProject project = branch.Project;
            // The unprefixed name labels the derived texture dictionary. The prefixed form labels
            // the drawable dictionary and, when one is created, the new-TXD dictionary.
            String parentContentName = String.Format("{0}_children", parent.Name);
            String derivedTXD = parentContentName;
            String textureDictContentName = MapAsset.AppendMapPrefixIfRequired(project, parentContentName);
            // The LOD level is fixed to HD here rather than read from a child.
            DrawableDictionary drawable = new DrawableDictionary(textureDictContentName, derivedTXD,
                DrawableDictionary.LodLevel.HD, exportNewContent);

            TextureDictionary derived = new TextureDictionary(derivedTXD, exportNewContent);
            // Computed over all children before filtering, so txd may be created yet stay empty,
            // in which case it is not added.
            bool hasNewTxds = children.Any(pair => pair.Item1.HasNewTxd());
            TextureDictionary txd = null;
            if (hasNewTxds)
            {
                String txdTextureDictName = MapAsset.AppendMapPrefixIfRequired(project, parentContentName);
                txd = new TextureDictionary(txdTextureDictName, exportNewContent, hasNewTxds);
            }

            foreach (Tuple<TargetObjectDef, AssetCombineInput> pair in children)
            {
                TargetObjectDef child = pair.Item1;
                AssetCombineInput input = pair.Item2;

                if (!IsDrawable(child) || child.DontExport() || child.DontExportIDE())
                    continue;

                String zipPathname = input.ZipPathname;
                // Taken from each child's own scene, since these children can come from different
                // inputs.
                String mapName = System.IO.Path.GetFileNameWithoutExtension(child.MyScene.Filename);
                String contentPath = String.Empty;
                bool exportNewAsset = (project.ForceFlags.AllNewContent || child.IsNewDLCObject());
                // Uses the same source rules as CreateOutputForSiblings. For a non-DLC input, the
                // zip path keeps the input's own value.
                if (input.IsDLC)
                {
                    if (exportNewAsset)
                    {
                        zipPathname = input.ZipPathname;
                        contentPath = System.IO.Path.Combine(project.Cache, "maps", branch.Name, mapName);
                    }
                    else
                    {
                        zipPathname = input.CoreInput.ZipPathname;
                        contentPath = System.IO.Path.Combine(core.Cache, "maps", branch.Name, mapName);
                    }
                }
                else
                {
                    contentPath = System.IO.Path.Combine(core.Cache, "maps", branch.Name, mapName);
                }

                bool newTXD = child.HasNewTxd();
                if (newTXD)
                {
                    // txd is non-null here because any child with HasNewTxd made hasNewTxds true.
                    // Such a child also points drawable.TXD at the new-TXD dictionary, overriding
                    // any earlier value.
                    AddTextureDictionaryInputs(branch, child, txd, mapName, input);
                    drawable.TXD = txd.Name;
                } 
                else
                {
                    AddTextureDictionaryInputs(branch, child, derived, mapName, input);
                }

                AssetInput assetInput = new AssetInput(child.GetObjectName(), contentPath, zipPathname,
                    AssetInput.InputType.Map, exportNewAsset, newTXD);

                // We can't add this inputs reference to a list directly because it is a property that
                // copies whatever is in it and returns us the copy.
                drawable.AddInput(assetInput);
            }// foreach

            // Each dictionary is added only if it received inputs. Here even a single derived
            // texture name yields an added dictionary, unlike the count-based choice in
            // CreateOutputForSiblings.
            if (drawable.Inputs.Any())
                map.AddContent(drawable);
            if (derived.Inputs.Any())
                map.AddContent(derived);
            if (txd != null && txd.Inputs.Any())
                map.AddContent(txd);
        }
        #endregion // Private Methods

        #region Static Methods
        /// <summary>
        /// Adds a inputs to a texture dictionary, with all there dependant textures if a new one is
        /// necessary.
        /// </summary>
        private static void AddTextureDictionaryInputs(IBranch branch, TargetObjectDef objectDef, TextureDictionary textureDictionary,
            String contentName, AssetCombineInput input)
        {
            // The attribute default means the object has no real texture dictionary, and then
            // nothing is added at all.
            String textureDictName = objectDef.GetAttribute<String>(AttrNames.OBJ_REAL_TXD, AttrDefaults.OBJ_REAL_TXD);
            if (textureDictName != AttrDefaults.OBJ_REAL_TXD)
            {
                bool exportNewContent = (branch.Project.ForceFlags.AllNewContent || objectDef.IsNewDLCObject());

                IProject project = branch.Project;
                IProject core = branch.Project.Config.CoreProject;
                // contentName is the map name passed by both callers, and the DLC and newness
                // rules match theirs, so texture inputs point at the same cache folder and zip as
                // that child's drawable input.
                String textureZipPathname = input.ZipPathname;
                String textureFilename;
                if (input.IsDLC)
                {
                    if (exportNewContent)
                    {
                        textureZipPathname = input.ZipPathname;
                        textureFilename = System.IO.Path.Combine(project.Cache, "maps", branch.Name, contentName);
                    }
                    else
                    {
                        textureZipPathname = input.CoreInput.ZipPathname;
                        textureFilename = System.IO.Path.Combine(core.Cache, "maps", branch.Name, contentName);
                    }
                }
                else
                {
                    textureFilename = System.IO.Path.Combine(core.Cache, "maps", branch.Name, contentName);
                }

                // Each texture dictionary name is added once. When several children share a name,
                // the first child's paths and flags are kept.
                if (!textureDictionary.HasInput(textureDictName))
                {
                    bool newTXD = objectDef.HasNewTxd();
                    textureDictionary.AddInput(new AssetInput(textureDictName, textureFilename, textureZipPathname,
                        AssetInput.InputType.TextureDictionary, exportNewContent, newTXD));
                }

                // An empty material GUID means the object has no material, so no texture
                // requirements are recorded.
                if (objectDef.Material != System.Guid.Empty)
                {
                    SceneXml.Material.MaterialDef mtl = objectDef.MyScene.MaterialLookup[objectDef.Material];
                    IEnumerable<String> textures = mtl.GetTextureBasenamesRecursive();
                    foreach (String texture in textures)
                    {
                        // The input is looked up by name on every pass, so textures from all
                        // children that share a dictionary accumulate on that one input.
                        textureDictionary.GetInput(textureDictName).AddRequiredItem(texture);
                    }
                }
            }
        }

        /// <summary>
        /// Returns whether an object is a drawable asset.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        private bool IsDrawable(TargetObjectDef obj)
        {
            // Non-objects, references of every kind, and fragment or animation proxies are
            // rejected; anything else counts as a drawable.
            if (!obj.IsObject())
                return (false);
            if (obj.IsRefObject() || obj.IsXRef())
                return (false);
            if (obj.IsRefInternalObject() || obj.IsInternalRef())
                return (false);
            if (obj.IsFragmentProxy())
                return (false);
            if (obj.IsAnimProxy())
                return (false);
            return (true);
        }
        #endregion // Static Methods
    } // AssetCombineLODHierarchy
}
