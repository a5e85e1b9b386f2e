/*
 * Walks scene object trees and map entities and sorts the parts that matter for collision baking
 * into CollisionData. GetCollisionData recurses through every scene's objects with
 * ProcessObjectDefRecursive, then turns each IMAP entity into a RefObject with ProcessMapEntity;
 * all of these calls append to three lists shared across them. Collision objects get their
 * collision-type flags from GetObjectRefCollisionType, and all three kinds of record take the
 * nearest milo ancestor's name from GetMiloParentName. Collision objects are ordered by composite
 * order before the lists are wrapped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Math;
using LORVIVIO.Bounds;
using LORVIVIO.Pipeline.Content;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.SceneXml;
using LORVIVIO.SceneXml.MapExport;
using LORVIVIO.SceneXml.MapExport.Project.GTA5_NG;

namespace LORVIVIO.Pipeline.BoundsProcessor.SceneXml
{
    internal static class SceneXmlUtilities
    {
        /// <summary>
        /// Scenes are processed before IMAP files, so ref objects from scenes come first in
        /// RSRefObjectsToBake, in tree order.
        /// </summary>
        internal static CollisionData GetCollisionData(
            IEnumerable<LORVIVIO.SceneXml.Scene> scenes,
            IEnumerable<IMAPFile> imapFiles,
            ContentTreeHelper contentTreeHelper)
        {
            List<CollisionObject> collisionObjects = new List<CollisionObject>();
            List<RefObject> rsRefObjectsToBake = new List<RefObject>();
            List<MiloObject> miloObjects = new List<MiloObject>();

            foreach (LORVIVIO.SceneXml.Scene scene in scenes)
            {
                String sceneFilename = scene.Filename;
                foreach (TargetObjectDef objectDef in scene.Objects)
                {
                    ProcessObjectDefRecursive(sceneFilename, objectDef, collisionObjects,
                        rsRefObjectsToBake, miloObjects, contentTreeHelper);
                }
            }

            foreach (LORVIVIO.SceneXml.MapExport.Project.GTA5_NG.IMAPFile imapFile in imapFiles)
            {
                foreach (LORVIVIO.SceneXml.MapExport.Entity entity  in imapFile.Entities)
                {
                    ProcessMapEntity(entity, rsRefObjectsToBake, contentTreeHelper);
                }
            }

            // OrderBy is stable: objects without a composite order attribute carry Int32.MaxValue,
            // sort last and keep their discovery order. The query itself runs when CollisionData
            // copies it.
            IEnumerable<CollisionObject> orderedCollisionObjects = collisionObjects.OrderBy(
                collisionObject => collisionObject.CompositeOrder);

            return new CollisionData(orderedCollisionObjects,
                rsRefObjectsToBake, miloObjects);
        }

        /// <summary>
        /// Builds a RefObject from an IMAP entity's object definition, taking scale and world
        /// transform from the entity's overrides rather than from the object's node.
        /// </summary>
        private static void ProcessMapEntity(
            Entity entity,
            ICollection<RefObject> rsRefObjectsToBake,
            ContentTreeHelper contentTreeHelper)
        {
            TargetObjectDef targetDef = entity.Object;
            String objectName = targetDef.Name.ToLower();
            string replacementCollisionGroup = null;

            string manualCollisionGroup = targetDef.GetAttribute<String>(
                AttrNames.OBJ_COLLISION_GROUP, AttrDefaults.OBJ_COLLISION_GROUP);
            // A group is used only when the attribute is non-blank and differs from its default;
            // otherwise null is passed on.
            if (!String.IsNullOrWhiteSpace(manualCollisionGroup) &&
                (manualCollisionGroup != AttrDefaults.OBJ_COLLISION_GROUP))
            {
                replacementCollisionGroup = manualCollisionGroup;
            }

            // Grab a reference to the metadata file
            IContentNode refSceneFile = contentTreeHelper.CreateFile(targetDef.MyScene.Filename);
            // The scene file is mapped to its export zip and then to the processed zip. Both nodes
            // must be Content.File, because the as casts below yield null otherwise and reading
            // AbsolutePath would throw.
            IContentNode refSceneExportZip = contentTreeHelper.GetExportZipNodeFromSceneXmlNode(refSceneFile);
            IContentNode processedZip = contentTreeHelper.GetProcessedZipNodeFromExportZipNode(refSceneExportZip);

            string exportZipPathname = (refSceneExportZip as LORVIVIO.Pipeline.Content.File).AbsolutePath;
            String processedZipPathname = (processedZip as LORVIVIO.Pipeline.Content.File).AbsolutePath;

            // The IPL group is lowercased, and the map prefix is applied only when a group is set,
            // so an empty group stays empty.
            string iplGroupName = targetDef.GetAttribute<String>(LORVIVIO.SceneXml.AttrNames.OBJ_IPL_GROUP, "").ToLower();
            if (!String.IsNullOrEmpty(iplGroupName))
            {
                iplGroupName = MapAsset.AppendMapPrefixIfRequired(contentTreeHelper.ContentTree.Branch.Project, iplGroupName);
            }

            string parentMiloName = GetMiloParentName(targetDef);

            bool isDynamic = targetDef.IsDynObject();
            bool isLodWithParent = targetDef.GetAttribute<bool>(
                AttrNames.OBJ_USE_FULL_MATRIX, AttrDefaults.OBJ_USE_FULL_MATRIX);

            bool isNewDLCObject = targetDef.IsNewDLCObject();

            // The first argument is the lowercased name, and the second keeps the name's original
            // case.
            rsRefObjectsToBake.Add(new RefObject(objectName, targetDef.Name, isDynamic,
                exportZipPathname, processedZipPathname, entity.ScaleOverride, entity.WorldTransformOverride, isLodWithParent,
                replacementCollisionGroup, iplGroupName, parentMiloName, isNewDLCObject));
        }

        /// <summary>
        /// Each definition falls into at most one of the three branches, and its children are
        /// always visited afterwards, so a collision mesh under a ref object or milo is still
        /// found.
        /// </summary>
        private static void ProcessObjectDefRecursive(
            String sceneFilename,
            TargetObjectDef objectDef,
            ICollection<CollisionObject> collisionObjects,
            ICollection<RefObject> rsRefObjectsToBake,
            ICollection<MiloObject> miloObjects,
            ContentTreeHelper contentTreeHelper)
        {
            // Process any object that can create orphaned or unrooted triangles
            if (objectDef.IsEntity() && !objectDef.DontExport() && objectDef.WillHaveCollisionBaked() &&
                (objectDef.IsRefObject() || objectDef.IsXRef()))
            {
                // Check for broken external refs
                if (objectDef.RefObject == null)
                {
                    // An unresolved reference only logs a warning: no RefObject is added, and
                    // recursion into the children still continues below.
                    Log.Log__WarningCtx(objectDef.Name, "External reference '{0}' for object '{1}' is unresolved for baking collision.",
                        objectDef.RefName, objectDef.Name);
                }
                else
                {
                    String objName = objectDef.Name.ToLower();
                    string replacementCollisionGroup = null;

                    // The collision group and dynamic flag come from the referenced definition,
                    // while the IPL group, full-matrix flag and transform come from this instance.
                    string manualCollisionGroup = objectDef.RefObject.GetAttribute<String>(
                        AttrNames.OBJ_COLLISION_GROUP, AttrDefaults.OBJ_COLLISION_GROUP);
                    if (!String.IsNullOrWhiteSpace(manualCollisionGroup) && 
                        (manualCollisionGroup != AttrDefaults.OBJ_COLLISION_GROUP))
                    {
                        replacementCollisionGroup = manualCollisionGroup;
                    }

                    // Grab a reference to the metadata file
                    IContentNode refSceneFile = contentTreeHelper.CreateFile(objectDef.RefObject.MyScene.Filename);
                    IContentNode refSceneExportZip = contentTreeHelper.GetExportZipNodeFromSceneXmlNode(refSceneFile);
                    IContentNode processedZip = contentTreeHelper.GetProcessedZipNodeFromExportZipNode(refSceneExportZip);

                    string exportZipPathname = (refSceneExportZip as LORVIVIO.Pipeline.Content.File).AbsolutePath;
                    String processedZipPathname = (processedZip as LORVIVIO.Pipeline.Content.File).AbsolutePath;

                    string iplGroupName = objectDef.GetAttribute<String>(LORVIVIO.SceneXml.AttrNames.OBJ_IPL_GROUP, "").ToLower();
                    if (!String.IsNullOrEmpty(iplGroupName))
                    {
                        iplGroupName = MapAsset.AppendMapPrefixIfRequired(contentTreeHelper.ContentTree.Branch.Project, iplGroupName);
                    }

                    string parentMiloName = GetMiloParentName(objectDef);

                    bool isDynamic = objectDef.RefObject.IsDynObject();
                    bool lodWithParent = objectDef.GetAttribute<bool>(
                        AttrNames.OBJ_USE_FULL_MATRIX, AttrDefaults.OBJ_USE_FULL_MATRIX);

                    bool isNewDLCObject = objectDef.IsNewDLCObject();

                    // Unlike ProcessMapEntity, the second argument is the reference name and the
                    // transform is the node's own scale and transform.
                    RefObject refObject = new RefObject(objName, objectDef.RefName, isDynamic,
                        exportZipPathname, processedZipPathname, objectDef.NodeScale, objectDef.NodeTransform, 
                        lodWithParent, replacementCollisionGroup, iplGroupName, parentMiloName, isNewDLCObject);
                    rsRefObjectsToBake.Add(refObject);
                }
            }
            else if (objectDef.IsCollision())
            {
                String objName = objectDef.Name.ToLower();
                BNDFile.CollisionType collisionFlags = GetObjectRefCollisionType(objectDef);
                // Without the attribute the order is Int32.MaxValue, so such objects sort after
                // every ordered one.
                int compositeOrder = objectDef.GetAttribute<int>(AttrNames.COLL_COMPOSTIE_ORDER, Int32.MaxValue);
                // These defaults stand when there is no parent or the parent is not an object;
                // parent2CollisionMatrix then stays a default-constructed Matrix34f.
                String parentName = "";
                bool parentIsObject = false;
                bool parentIsDynamic = false;
                bool isPartOfFragmentHierarchy = false;
                bool partOfEntitySet = false;
                bool parentHasHDLODChildren = false;
                bool isNewDLCObject = objectDef.IsNewDLCObject();
                String collisionGroup = "";
                String iplGroupName = "";
                Matrix34f parent2CollisionMatrix = new Matrix34f();
                
                if (objectDef.Parent != null)
                {
                    parentName = objectDef.Parent.Name.ToLower();
                    if (objectDef.Parent.IsObject())
                    {
                        parentIsObject = true;
                        parentIsDynamic = objectDef.Parent.GetAttribute<bool>(
                            AttrNames.OBJ_IS_DYNAMIC, AttrDefaults.OBJ_IS_DYNAMIC);
                        isPartOfFragmentHierarchy = IsPartOfFragmentHierarchy(objectDef);
                        partOfEntitySet = objectDef.Parent.IsPartOfAnEntitySet();
                        parentHasHDLODChildren = objectDef.Parent.HasDrawableLODChildren();
                        // Here the collision group is read from the parent with an empty default
                        // and lowercased, with no comparison against the attribute default.
                        collisionGroup = objectDef.Parent.GetAttribute<String>(LORVIVIO.SceneXml.AttrNames.OBJ_COLLISION_GROUP, "").ToLower();
                        iplGroupName = objectDef.Parent.GetAttribute<string>(LORVIVIO.SceneXml.AttrNames.OBJ_IPL_GROUP, "").ToLower();
                        if (!String.IsNullOrEmpty(iplGroupName))
                        {
                            iplGroupName = MapAsset.AppendMapPrefixIfRequired(contentTreeHelper.ContentTree.Branch.Project, iplGroupName);
                        }
                        // The DLC flag is set if either the collision object or its parent is
                        // flagged.
                        isNewDLCObject |= objectDef.Parent.IsNewDLCObject();
                        // Much of the code assumes matrix normalization, which is why we're transposing 
                        // the nodeMatrixes.
                        objectDef.NodeTransform.Transpose();
                        Matrix34f myMatrix = objectDef.Parent.NodeTransform.Transpose();
                        // The parent transform is transposed and then inverted, and the result is
                        // stored as parent2CollisionMatrix.
                        parent2CollisionMatrix = myMatrix.Inverse();
                    }
                }

                // We append the parent name
                string parentMiloName = GetMiloParentName(objectDef);

                CollisionObject collisionObj = new CollisionObject(objName, sceneFilename, collisionFlags,
                    compositeOrder, parentName, parentIsObject, parentIsDynamic, isPartOfFragmentHierarchy,
                    partOfEntitySet, parentHasHDLODChildren, isNewDLCObject, parent2CollisionMatrix, collisionGroup, iplGroupName,
                    parentMiloName);
                collisionObjects.Add(collisionObj);
            }
            else if (objectDef.IsMilo())
            {
                IBranch branch = contentTreeHelper.ContentTree.Branch;
                String objName = objectDef.Name.ToLower();
                // For Milos we store the miloToWorld matrix.
                Matrix34f myMatrix = objectDef.NodeTransform.Transpose();
                // Inverting the transposed node transform gives the matrix passed to MiloObject.
                Matrix34f worldToMilo = myMatrix.Inverse();
                // Flag so we can convert the MiloTriMesh's into the new archetype
                // format, whilst keeping the mesh data intact.
                bool newDlcObject = branch.Project.ForceFlags.AllNewContent || objectDef.IsNewDLCObject();
                // newDlcObject is true when the project forces all content to be treated as new or
                // when the milo itself is flagged.
                miloObjects.Add(new MiloObject(objName, worldToMilo, newDlcObject));
            }

            foreach (TargetObjectDef childDef in objectDef.Children)
            {
                ProcessObjectDefRecursive(sceneFilename, childDef, collisionObjects, rsRefObjectsToBake, miloObjects, contentTreeHelper);
            }
        } // ProcessObjectDefRecursive
        
        /// <summary>
        /// Determines whether a specified object is part of a fragment hierarchy by walking up the
        /// tree until it hits a fragment or an object that does not have a parent.
        /// </summary>
        private static bool IsPartOfFragmentHierarchy(TargetObjectDef objectDef)
        {
            // The walk stops at the first ancestor that is not an object, so a fragment is found
            // only when it and every ancestor below it pass IsObject. Example: collision, object,
            // fragment gives true, but if the middle ancestor fails IsObject the result is false.
            while (objectDef != null && objectDef.Parent != null && objectDef.Parent.IsObject())
            {
                if (objectDef.Parent.IsFragment())
                {
                    return true;
                }

                objectDef = objectDef.Parent;
            }

            return false;
        }

        /// <summary>
        /// Weapons and Mover are on unless their property exists and is not exactly "true". River,
        /// DeepMaterialSurface, Foliage, StairSlope and MaterialOnly are on only when their
        /// property is exactly "true". The comparison is case-sensitive, so "True" counts as false.
        /// </summary>
        public static BNDFile.CollisionType GetObjectRefCollisionType(TargetObjectDef objectDef)
        {
            BNDFile.CollisionType type = (BNDFile.CollisionType)0;
            if (!(objectDef.Properties.ContainsKey("weapons")) || (String)(objectDef.Properties["weapons"]) == "true")
                type |= BNDFile.CollisionType.Weapons;
            if (!(objectDef.Properties.ContainsKey("mover")) || (String)(objectDef.Properties["mover"]) == "true")
                type |= BNDFile.CollisionType.Mover;
            if (objectDef.Properties.ContainsKey("river") && (String)(objectDef.Properties["river"]) == "true")
                type |= BNDFile.CollisionType.River;
            if (objectDef.Properties.ContainsKey("deep_material_surface") && (String)(objectDef.Properties["deep_material_surface"]) == "true")
                type |= BNDFile.CollisionType.DeepMaterialSurface;
            if (objectDef.Properties.ContainsKey("foliage") && (String)(objectDef.Properties["foliage"]) == "true")
                type |= BNDFile.CollisionType.Foliage;
            if (objectDef.Properties.ContainsKey("stair_slope") && (String)(objectDef.Properties["stair_slope"]) == "true")
                type |= BNDFile.CollisionType.StairSlope;
            if (objectDef.Properties.ContainsKey("material") && (String)(objectDef.Properties["material"]) == "true")
                type |= BNDFile.CollisionType.MaterialOnly;

            // Extra types for MAP_TYPE_MOVER and MAP_TYPE_WEAPON
            if (type.HasFlag(BNDFile.CollisionType.Mover))
            {
                // With Mover set, Horse, Cover and Vehicle default to on unless their property
                // exists and is not "true"; the else branch below needs each one set to exactly
                // "true".
                if (!(objectDef.Properties.ContainsKey("horse")) || (String)(objectDef.Properties["horse"]) == "true")
                    type |= BNDFile.CollisionType.Horse;
                if (!(objectDef.Properties.ContainsKey("cover")) || (String)(objectDef.Properties["cover"]) == "true")
                    type |= BNDFile.CollisionType.Cover;
                if (!(objectDef.Properties.ContainsKey("vehicle")) || (String)(objectDef.Properties["vehicle"]) == "true")
                    type |= BNDFile.CollisionType.Vehicle;
            }
            else
            {
                if (objectDef.Properties.ContainsKey("horse") && (String)(objectDef.Properties["horse"]) == "true")
                    type |= BNDFile.CollisionType.Horse;
                if (objectDef.Properties.ContainsKey("cover") && (String)(objectDef.Properties["cover"]) == "true")
                    type |= BNDFile.CollisionType.Cover;
                if (objectDef.Properties.ContainsKey("vehicle") && (String)(objectDef.Properties["vehicle"]) == "true")
                    type |= BNDFile.CollisionType.Vehicle;
            }
            // Example: no properties gives Weapons, Mover, Horse, Cover and Vehicle, while mover
            // set to "false" alone gives just Weapons.
            return type;
        }

        /// <summary>
        /// Checks ancestors only, not the object itself, and returns the nearest milo's lowercased
        /// name, or null when no ancestor is a milo.
        /// </summary>
        private static string GetMiloParentName(TargetObjectDef objectDef)
        {
            while (objectDef.HasParent())
            {
                objectDef = objectDef.Parent;
                // If we find a parent milo, we'll return it's name.
                if (objectDef.IsMilo())
                {
                    return objectDef.Name.ToLower();
                }
            }

            return null;
        }
    }
}
