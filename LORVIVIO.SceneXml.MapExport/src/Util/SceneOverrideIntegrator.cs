using System;
using System.Linq;
using LORVIVIO.Configuration;
using LORVIVIO.Pipeline.Content;
using LORVIVIO.Model.Map.SceneOverride;
using LORVIVIO.SceneXml.MapExport.Framework;
using LORVIVIO.SceneXml.MapExport.Framework.Collections;

namespace LORVIVIO.SceneXml.MapExport.Util
{
    /// <summary>
    /// Singleton that integrates the Scene Override System into the Scene XML Serialisers used by the Map Pipeline.
    /// </summary>
    public class SceneOverrideIntegrator
    {
        /// <summary>
        /// The singleton instance.
        /// </summary>
        private static SceneOverrideIntegrator instance_;

        /// <summary>
        /// Scene override manager.
        /// </summary>
        private ISceneOverrideManager sceneOverrideManager_;

        /// <summary>
        /// Private; only instantiable as a singleton, via Instance property.
        /// </summary>
        private SceneOverrideIntegrator()
        {
            // Starts with no manager. Until Initialise runs, the LOD getters fall back to object
            // attributes, and the flag getters throw.
            this.sceneOverrideManager_ = null;
        }

        /// <summary>
        /// Static Accessor; Creates singleton instance if doesn't already exist.
        /// </summary>
        public static SceneOverrideIntegrator Instance
        {
            get
            {
                // Lazy creation with no lock. The first caller creates the shared instance.
                if (instance_ == null)
                {
                    instance_ = new SceneOverrideIntegrator();
                }
                return instance_;
            }
        }

        /// <summary>
        /// Create the scene override manager. This must be done before the singleton can be used.
        /// </summary>
        /// <param name="branch"></param>
        /// <param name="treeHelper"></param>
        /// <param name="sceneOverridesDirectory"></param>
        public void Initialise(IBranch branch, ContentTreeHelper treeHelper, String sceneOverridesDirectory)
        {
            // Replaces any earlier manager, so calling it again rebinds every later lookup to the
            // new overrides directory.
            this.sceneOverrideManager_ = SceneOverrideManagerFactory.CreateXmlSceneOverrideManager(branch, treeHelper, sceneOverridesDirectory, false);
        }

        /// <summary>
        /// Overridden Objects version of GetAttribute<float>(AttrNames.OBJ_LOD_DISTANCE, AttrDefaults.OBJ_LOD_DISTANCE)
        /// </summary>
        /// <param name="objectDef"></param>
        /// <returns></returns>
        public float GetObjectLODDistance(TargetObjectDef objectDef)
        {
            // An override, if present, wins over every rule below, including the object-type
            // filter.
            if (this.sceneOverrideManager_ != null && this.sceneOverrideManager_.HasLODDistanceOverrideForObject(objectDef) == true)
            {
                return this.sceneOverrideManager_.GetLODDistanceOverrideForObject(objectDef);
            }
            else
            {
                // Returns -1 for any object that is none of these kinds, meaning no LOD distance
                // applies.
                if (!objectDef.IsObject() && !objectDef.IsXRef() && !objectDef.IsRefObject() && !objectDef.IsInternalRef() && !objectDef.IsRefInternalObject() && !objectDef.IsAnimProxy())
                {
                    return -1;   // Does not apply to this object type
                }

                // Anim proxies read their own attribute and ignore any drawable LOD parent.
                if (objectDef.IsAnimProxy()) // Special case for anim proxies.
                {
                    return objectDef.GetAttribute<float>(AttrNames.STATEDANIM_LOD_DISTANCE, AttrDefaults.STATEDANIM_LOD_DISTANCE);
                }

                // Recurses up the drawable LOD chain, so a child reports the distance of its
                // topmost drawable LOD parent, including that parent's override.
                if (objectDef.HasDrawableLODParent())
                {
                    return GetObjectLODDistance(objectDef.DrawableLOD.Parent);
                }

                return objectDef.GetAttribute<float>(AttrNames.OBJ_LOD_DISTANCE, AttrDefaults.OBJ_LOD_DISTANCE);
            }
        }

        /// <summary>
        /// Overridden Objects version of GetAttribute<float>(AttrNames.OBJ_CHILD_LOD_DISTANCE, AttrDefaults.OBJ_CHILD_LOD_DISTANCE);
        /// </summary>
        /// <param name="objectDef"></param>
        /// <returns></returns>
        public float GetObjectChildLODDistance(TargetObjectDef objectDef)
        {
            // An override is returned as-is. The milo check further down is skipped for it.
            if (this.sceneOverrideManager_ != null && this.sceneOverrideManager_.HasChildLODDistanceOverrideForObject(objectDef) == true)
            {
                return this.sceneOverrideManager_.GetChildLODDistanceOverrideForObject(objectDef);
            }
            else
            {
                float childLodDistance = objectDef.GetAttribute<float>(AttrNames.OBJ_CHILD_LOD_DISTANCE, AttrDefaults.OBJ_CHILD_LOD_DISTANCE);
                // Zero means unset. The distance is then derived as the largest LOD distance among
                // the children; for children at 100 and 250 it becomes 250.
                if (childLodDistance == 0)
                {
                    switch (objectDef.LODLevel)
                    {
                        case ObjectDef.LodLevel.HD:
                        case ObjectDef.LodLevel.LOD:
                        case ObjectDef.LodLevel.SLOD1:
                        case ObjectDef.LodLevel.SLOD3:
                        case ObjectDef.LodLevel.SLOD4:
                            // With no LOD node or no children, the value stays 0.
                            if (objectDef.LOD != null && objectDef.LOD.Children.Length > 0)
                            {
                                childLodDistance = objectDef.LOD.Children.Max(childObjectDef => GetObjectLODDistance(childObjectDef));
                            }
                            break;

                        // SLOD2 children are fetched from InterContainerLODManager instead of
                        // objectDef.LOD.
                        case ObjectDef.LodLevel.SLOD2:
                            {
                                TargetObjectDef[] childLodObjDefs = InterContainerLODManager.Instance.GetSLOD2ObjectLODChildren(objectDef);
                                // An empty child set leaves the value at 0.
                                if (childLodObjDefs.Length > 0)
                                {
                                    childLodDistance = childLodObjDefs.Max(childObjectDef => GetObjectLODDistance(childObjectDef));
                                }
                            }
                            break;
                    }
                }

                // Remove any child lod distance set when the children are going to be a milo
				if (objectDef.LODLevel == ObjectDef.LodLevel.LOD)
				{
					if (objectDef.LOD != null && childLodDistance > 0)
					{
						if (objectDef.LOD.Children.Count(child => child.IsMilo() || child.IsMiloTri()) > 0)
						{
							childLodDistance = 0;
						}
					}
				}

                return childLodDistance;
            }
        }

        /// <summary>
        /// Overridden Objects version of ReferencedObjects.EntityIsMarkedforDeletion(child)
        /// </summary>
        /// <param name="objectDef"></param>
        /// <returns></returns>
        public Boolean IsObjectMarkedForDeletion(TargetObjectDef objectDef)
        {
            // Only ORPHANHD objects can be deleted through overrides. Every other level returns
            // false before the manager is consulted.
            if (objectDef.LODLevel != ObjectDef.LodLevel.ORPHANHD)
            {
                return false;
            }

            // Without an initialised manager, nothing is ever marked for deletion.
            if (this.sceneOverrideManager_ != null && this.sceneOverrideManager_.IsEntityMarkedForDeletion(objectDef) == true)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Overridden Objects bool checker to see if an object has any attribute overrides.
        /// </summary>
        /// <param name="objectDef"></param>
        /// <returns></returns>
        public Boolean HasAttributeOverridesForObject(TargetObjectDef objectDef)
        {
            // Returns false, not an exception, when the manager is not initialised.
            return (this.sceneOverrideManager_ != null &&
                    this.sceneOverrideManager_.HasAttributeOverridesForObject(objectDef));
        }

        /// <summary>
        /// Overridden Objects version of FlagsAttr.HasFlag(ObjectDef.FlagsAttrIndex._3_DONTCASTSHADOWS);
        /// </summary>
        /// <param name="objectDef"></param>
        /// <returns></returns>
        public Boolean GetDontCastShadowsAttributeValue(TargetObjectDef objectDef)
        {
            // Unlike the LOD getters, these flag getters have no attribute fallback, so they
            // require Initialise to have run.
            if (this.sceneOverrideManager_ == null)
            {
                throw new InvalidOperationException("GetDontCastShadowsAttributeValue() is not valid unless the scene override system has been initialised.");
            }
            
            return this.sceneOverrideManager_.GetDontCastShadowsAttributeValue(objectDef);
        }

        /// <summary>
        /// Overridden Objects version of FlagsAttr.HasFlag(ObjectDef.FlagsAttrIndex._8_DONTRENDERINSHADOWS);
        /// </summary>
        /// <param name="objectDef"></param>
        /// <returns></returns>
        public Boolean GetDontRenderInShadowsAttributeValue(TargetObjectDef objectDef)
        {
            if (this.sceneOverrideManager_ == null)
            {
                throw new InvalidOperationException("GetDontRenderInShadowsAttributeValue() is not valid unless the scene override system has been initialised.");
            }

            return this.sceneOverrideManager_.GetDontRenderInShadowsAttributeValue(objectDef);
        }

        /// <summary>
        /// Overridden Objects version of FlagsAttr.HasFlag(ObjectDef.FlagsAttrIndex._11_DONTRENDERINREFLECTIONS);
        /// </summary>
        /// <param name="objectDef"></param>
        /// <returns></returns>
        public Boolean GetDontRenderInReflectionsAttributeValue(TargetObjectDef objectDef)
        {
            if (this.sceneOverrideManager_ == null)
            {
                throw new InvalidOperationException("GetDontRenderInReflectionsAttributeValue() is not valid unless the scene override system has been initialised.");
            }

            return this.sceneOverrideManager_.GetDontRenderInReflectionsAttributeValue(objectDef);
        }

        /// <summary>
        /// Overridden Objects version of FlagsAttr.HasFlag(ObjectDef.FlagsAttrIndex._20_RENDERONLYINREFLECTIONS);
        /// </summary>
        /// <param name="objectDef"></param>
        /// <returns></returns>
        public Boolean GetOnlyRenderInReflectionsAttributeValue(TargetObjectDef objectDef)
        {
            if (this.sceneOverrideManager_ == null)
            {
                throw new InvalidOperationException("GetOnlyRenderInReflectionsAttributeValue() is not valid unless the scene override system has been initialised.");
            }

            return this.sceneOverrideManager_.GetOnlyRenderInReflectionsAttributeValue(objectDef);
        }

        /// <summary>
        /// Overridden Objects version of FlagsAttr.HasFlag(ObjectDef.FlagsAttrIndex._14_DONTRENDERINWATERREFLECTIONS);
        /// </summary>
        /// <param name="objectDef"></param>
        /// <returns></returns>
        public Boolean GetDontRenderInWaterReflectionsAttributeValue(TargetObjectDef objectDef)
        {
            if (this.sceneOverrideManager_ == null)
            {
                throw new InvalidOperationException("GetDontRenderInWaterReflectionsAttributeValue() is not valid unless the scene override system has been initialised.");
            }

            return this.sceneOverrideManager_.GetDontRenderInWaterReflectionsAttributeValue(objectDef);
        }

        /// <summary>
        /// Overridden Objects version of FlagsAttr.HasFlag(ObjectDef.FlagsAttrIndex._23_RENDERONLYINWATERREFLECTIONS);
        /// </summary>
        /// <param name="objectDef"></param>
        /// <returns></returns>
        public Boolean GetOnlyRenderInWaterReflectionsAttributeValue(TargetObjectDef objectDef)
        {
            if (this.sceneOverrideManager_ == null)
            {
                throw new InvalidOperationException("GetOnlyRenderInWaterReflectionsAttributeValue() is not valid unless the scene override system has been initialised.");
            }

            return this.sceneOverrideManager_.GetOnlyRenderInWaterReflectionsAttributeValue(objectDef);
        }

        /// <summary>
        /// Overridden Objects version of FlagsAttr.HasFlag(ObjectDef.FlagsAttrIndex._17_DONTRENDERINMIRRORREFLECTIONS);
        /// </summary>
        /// <param name="objectDef"></param>
        /// <returns></returns>
        public Boolean GetDontRenderInMirrorReflectionsAttributeValue(TargetObjectDef objectDef)
        {
            if (this.sceneOverrideManager_ == null)
            {
                throw new InvalidOperationException("GetDontRenderInMirrorReflectionsAttributeValue() is not valid unless the scene override system has been initialised.");
            }

            return this.sceneOverrideManager_.GetDontRenderInMirrorReflectionsAttributeValue(objectDef);
        }

        /// <summary>
        /// Overridden Objects version of FlagsAttr.HasFlag(ObjectDef.FlagsAttrIndex._26_RENDERONLYINMIRRORREFLECTIONS);
        /// </summary>
        /// <param name="objectDef"></param>
        /// <returns></returns>
        public Boolean GetOnlyRenderInMirrorReflectionsAttributeValue(TargetObjectDef objectDef)
        {
            if (this.sceneOverrideManager_ == null)
            {
                throw new InvalidOperationException("GetOnlyRenderInMirrorReflectionsAttributeValue() is not valid unless the scene override system has been initialised.");
            }

            return this.sceneOverrideManager_.GetOnlyRenderInMirrorReflectionsAttributeValue(objectDef);
        }

        /// <summary>
        /// Overridden Objects version of FlagsAttr.HasFlag(ObjectDef.FlagsAttrIndex._12_STREAMINGPRIORITYLOW);
        /// </summary>
        /// <param name="objectDef"></param>
        /// <returns></returns>
        public Boolean GetStreamingPriorityLowAttributeValue(TargetObjectDef objectDef)
        {
            if (this.sceneOverrideManager_ == null)
            {
                throw new InvalidOperationException("GetStreamingPriorityLowAttributeValue() is not valid unless the scene override system has been initialised.");
            }

            return this.sceneOverrideManager_.GetStreamingPriorityLowAttributeValue(objectDef);
        }

        /// <summary>
        /// Overridden Objects version of Int Priority
        /// </summary>
        /// <param name="objectDef"></param>
        /// <returns></returns>
        public Int32 GetPriorityAttributeValue(TargetObjectDef objectDef)
        {
            // Also requires Initialise. There is no default priority.
            if (this.sceneOverrideManager_ == null)
            {
                throw new InvalidOperationException("GetPriorityAttributeValue() is not valid unless the scene override system has been initialised.");
            }

            return this.sceneOverrideManager_.GetPriorityAttributeValue(objectDef);
        }
    }

} // LORVIVIO.SceneXml.MapExport.Util namespace
