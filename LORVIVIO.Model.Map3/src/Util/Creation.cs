using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using LORVIVIO.Base.Editor;
using LORVIVIO.Base.Logging;
using LORVIVIO.Model.Common;
using LORVIVIO.Model.Common.Map;
using LORVIVIO.SceneXml;

namespace LORVIVIO.Model.Map3.Util
{
    /// <summary>
    /// Provides some helper methods for quickly creating categories.
    /// </summary>
    public static class Creation
    {
        /// <summary>
        /// Creates entities based of the supplied map object definition and adds them to the
        /// section.
        /// </summary>
        /// <param name="section">
        /// The parent/owner section for this object.
        /// </param>
        /// <param name="entityDef">
        /// The original object scene xml definition to create the entities with.
        /// </param>
        public static void ProcessEntity(this MapSection section, TargetObjectDef entityDef)
        {
            // ProcessEntity is a lazy iterator, so nothing is created or linked until it is
            // enumerated; this empty loop is what actually runs it.
            foreach (Entity entity in ProcessEntity(entityDef, section))
            {
                // That's it innit?
            }
        }

        /// <summary>
        /// Creates entities based of the supplied map object definition and adds them to the
        /// room.
        /// </summary>
        /// <param name="room">
        /// The parent/owner room for this object.
        /// </param>
        /// <param name="entityDef">
        /// The original object scene xml definition to create the entities with.
        /// </param>
        public static void ProcessEntity(this Room room, TargetObjectDef entityDef)
        {
            foreach (Entity entity in ProcessEntity(entityDef, room))
            {
                // That's it innit?
            }
        }

        /// <summary>
        /// Creates entities based of the supplied map object definition and adds them to the
        /// interior.
        /// </summary>
        /// <param name="interior">
        /// The parent/owner interior for this object.
        /// </param>
        /// <param name="entityDef">
        /// The original object scene xml definition to create the entities with.
        /// </param>
        public static void ProcessEntity(this InteriorArchetype interior, TargetObjectDef entityDef)
        {
            foreach (Entity entity in ProcessEntity(entityDef, interior))
            {
                // That's it innit?
            }
        }

        /// <summary>
        /// Common logic code which processses a map object definition to create the entities it
        /// represents and adds them to the parent.
        /// </summary>
        /// <param name="entityDef"></param>
        /// <param name="parent"></param>
        private static IEnumerable<Entity> ProcessEntity(TargetObjectDef entityDef, IHasEntityChildren parent)
        {
            // Keys are scene definitions, so each definition yields at most one entity; a second
            // Add for the same key would throw.
            Dictionary<TargetObjectDef, Entity> entityPairs = new Dictionary<TargetObjectDef, Entity>();
            // Guards against a definition reached twice in the hierarchy walk, which would
            // otherwise make the Add below throw.
            List<TargetObjectDef> processedObjects = new List<TargetObjectDef>();

            // Create a entity for every object in the hierarchy.
            foreach (TargetObjectDef currentObject in GetLodHierarchy(entityDef))
            {
                // Objects flagged as not exported are skipped, so their LOD neighbours get no link
                // to them below.
                if (currentObject.DontExportIPL() || processedObjects.Contains(currentObject))
                {
                    continue;
                }
                processedObjects.Add(currentObject);

                Entity entity = null;
                // XRefs and ref objects resolve their archetype by RefName; everything else goes
                // through the internal path.
                if (currentObject.IsXRef() || currentObject.IsRefObject())
                {
                    entity = ProcessExternalEntity(currentObject, parent);
                }
                else
                {
                    entity = ProcessInternalEntity(currentObject, parent);
                }

                // We're not creating an entity for just 'any object'
                if (entity != null)
                {
                    entity.LoadStatsFromExportData(currentObject);
                    entityPairs.Add(currentObject, entity);
                }
            }

            // Linking runs for any created entity, since even a single one may need its SLOD2 link flag.
            if (entityPairs.Count > 0)
            {
                // Link them all up together
                IEnumerable<KeyValuePair<TargetObjectDef, Entity>> lodObjs = entityPairs.Where(item => item.Key.LOD != null);
                foreach (KeyValuePair<TargetObjectDef, Entity> entityPairEntry in lodObjs)
                {
                    // A LOD parent that was itself skipped or not created gets no link, except for
                    // container LOD ref objects, which only set a flag.
                    if (entityPairEntry.Key.LOD.Parent != null)
                    {
                        if (entityPairs.ContainsKey(entityPairEntry.Key.LOD.Parent))
                        {
                            if (entityPairEntry.Value != null)
                            {
                                entityPairEntry.Value.LodParent = entityPairs[entityPairEntry.Key.LOD.Parent];
                            }
                        }
                        else if (entityPairEntry.Key.LOD.Parent.IsContainerLODRefObject())
                        {
                            // The parent is outside this hierarchy, so instead of a LodParent
                            // reference only this flag records the link.
                            entityPairEntry.Value.HasSLOD2Link = true;
                        }
                    }

                    // Child links are added from the parent side while LodParent is set from the
                    // child side, so both directions get filled in the same pass.
                    if (entityPairEntry.Key.LOD.Children != null)
                    {
                        foreach (TargetObjectDef child in entityPairEntry.Key.LOD.Children)
                        {
                            if (entityPairs.ContainsKey(child))
                            {
                                if (entityPairEntry.Value != null)
                                {
                                    entityPairEntry.Value.LodChildren.Add(entityPairs[child]);
                                }
                            }
                        }        
                    }
                }
            }
            // Entities are yielded only after all links are set, so a caller sees them fully
            // linked.
            foreach (KeyValuePair<TargetObjectDef, Entity> entityPair in entityPairs)
            {
                yield return entityPair.Value;
            }
        }

        /// <summary>
        /// Returns a collection of map object definitions that starts with the root and is
        /// followed by its lod children, each child directly followed by its own descendants.
        /// </summary>
        /// <param name="root">
        /// A object definition from the heirarchy that needs to be ordered.
        /// </param>
        private static IEnumerable<TargetObjectDef> GetLodHierarchy(TargetObjectDef root)
        {
            // Pre-order walk: the root first, then each child followed straight away by its own
            // descendants, for example A, B, B1, C.
            yield return root;
            if (root.LOD != null)
            {
                // Assumes Children is not null whenever LOD is set; the linking code checks this
                // but here it is not checked.
                foreach (TargetObjectDef child in root.LOD.Children)
                {
                    foreach (TargetObjectDef current in GetLodHierarchy(child))
                    {
                        yield return current;
                    }
                }
            }
        }

        /// <summary>
        /// Create an entity from a ref objects scene definition.
        /// </summary>
        /// <param name="entityDef"></param>
        /// <param name="parent"></param>
        private static Entity ProcessExternalEntity(TargetObjectDef entityDef, IHasEntityChildren parent)
        {
            Entity entity = null;

            String refObjectName = entityDef.RefName;
            if (!String.IsNullOrEmpty(refObjectName))
            {
                // Lower-cased because archetype lookup keys are compared in lower case; a trailing
                // "_milo_" is stripped so that, for example, "room_milo_" finds "room".
                refObjectName = refObjectName.ToLower();
                if (refObjectName.EndsWith("_milo_"))
                {
                    refObjectName = Regex.Replace(refObjectName, "_milo_$", "");
                }

                IMapHierarchy hierarchy = GetMapHierarchyFromEntityParent(parent);
                // Locks the shared lookup so that concurrent entity creation across sections does
                // not read it mid-update.
                lock (hierarchy.ArchetypeLookup)
                {
                    IMapArchetype refArchetype = null;
                    if (!hierarchy.ArchetypeLookup.TryGetValue(refObjectName.ToLower(), out refArchetype))
                    {
                        String warningString = String.Format("Unable to find archetype {0} in file {1} for the object {2}",
                            refObjectName, entityDef.RefFile, entityDef.Name);
                        if (parent != null)
                        {
                            warningString += String.Format(" to be used in the container {0}", parent.Name);
                        }
                        Log.Log__Warning(warningString);
                    }
                    // The entity is still created when the archetype is missing, with a null
                    // archetype, after a warning is logged.
                    entity = new Entity(entityDef.Name, refArchetype, parent);
                }
            }
            else
            {
                String warningString = String.Format("Ref Object is null for object {0}", entityDef.Name);
                if (parent != null)
                {
                    warningString += String.Format(" in container {0}", parent.Name);
                }
                Log.Log__Warning(warningString);
            }

            return entity;
        }

        /// <summary>
        /// Create a entity from a internal objects scene definition.
        /// </summary>
        /// <param name="entityDef"></param>
        /// <param name="parent"></param>
        private static Entity ProcessInternalEntity(TargetObjectDef entityDef, IHasEntityChildren parent)
        {
            Entity entity = null;
            String model = entityDef.Name;
            // Internal refs take their model name from RefName rather than from the object's own
            // name.
            if (entityDef.IsInternalRef() || entityDef.IsRefInternalObject())
            {
                model = entityDef.RefName;
            }

            // Attach the instance to its definition
            IMapHierarchy hierarchy = GetMapHierarchyFromEntityParent(parent);
            lock (hierarchy.ArchetypeLookup)
            {
                IMapArchetype entityArchetype = null;
                if (!hierarchy.ArchetypeLookup.TryGetValue(model.ToLower(), out entityArchetype))
                {
                    Log.Log__Warning("Unable to find definition for instance {0} even though it should be " +
                        "in the same file {1}", model, entityDef.MyScene.Filename);
                }
                // As in the external path, a missing archetype still gives an entity with a null
                // archetype.
                entity = new Entity(entityDef.Name, entityArchetype, parent);
            }

            return entity;
        }

        /// <summary>
        /// Gets the map hierarchy the supplied parent belongs to.
        /// </summary>
        /// <param name="parent">
        /// The entity parent object that should be queried for it's parent hierarchy.
        /// </param>
        /// <returns></returns>
        private static IMapHierarchy GetMapHierarchyFromEntityParent(IHasEntityChildren parent)
        {
            // Rooms reach the hierarchy through their interior archetype and then its section; any
            // other parent type throws.
            if (parent is IMapSection)
            {
                return (parent as IMapSection).MapHierarchy;
            }

            if (parent is IInteriorArchetype)
            {
                return (parent as IInteriorArchetype).ParentSection.MapHierarchy;
            }

            if (parent is IRoom)
            {
                return (parent as IRoom).ParentArchetype.ParentSection.MapHierarchy;
            }

            throw new ArgumentException("Unknown parent type.");
        }
    }
} // LORVIVIO.Model.Map3.Util namespace
