/*
 * Answers every override question from a scene object alone. The LOD and attribute groups follow a
 * check-then-read order: the Has method says whether a usable record exists, and the matching Get
 * methods read from that record with no default, so they must only be called after Has returned
 * true for the same object. The deletion check needs no prior call.
 */
using System;
using LORVIVIO.SceneXml;

namespace LORVIVIO.Model.Map.SceneOverride
{

    /// <summary>
    /// Scene overrides of map objects: LOD distance overrides, entity deletes and attribute
    /// overrides, looked up for a scene object.
    /// </summary>
    public interface ISceneOverrideManager
    {
        #region LOD Overrides
        /// <summary>
        /// True only when a record exists and its distance is zero or more, so a record with a
        /// negative distance counts as having no override.
        /// </summary>
        bool HasLODDistanceOverrideForObject(TargetObjectDef objectDef);
        float GetLODDistanceOverrideForObject(TargetObjectDef objectDef);
        bool HasChildLODDistanceOverrideForObject(TargetObjectDef objectDef);
        float GetChildLODDistanceOverrideForObject(TargetObjectDef objectDef);
        #endregion // LOD Overrides

        #region Entity Deletes
        /// <summary>
        /// Gives false both when the object can't be keyed and when no delete record exists.
        /// </summary>
        bool IsEntityMarkedForDeletion(TargetObjectDef objectDef);
        #endregion // Entity Deletes

        #region Attribute Overrides
        /// <summary>
        /// Precondition for every attribute getter below; each reads a field of the same record.
        /// </summary>
        bool HasAttributeOverridesForObject(TargetObjectDef objectDef);
        bool GetDontCastShadowsAttributeValue(TargetObjectDef objectDef);
        bool GetDontRenderInShadowsAttributeValue(TargetObjectDef objectDef);
        bool GetDontRenderInReflectionsAttributeValue(TargetObjectDef objectDef);
        bool GetOnlyRenderInReflectionsAttributeValue(TargetObjectDef objectDef);
        bool GetDontRenderInWaterReflectionsAttributeValue(TargetObjectDef objectDef);
        bool GetOnlyRenderInWaterReflectionsAttributeValue(TargetObjectDef objectDef);
        bool GetDontRenderInMirrorReflectionsAttributeValue(TargetObjectDef objectDef);
        bool GetOnlyRenderInMirrorReflectionsAttributeValue(TargetObjectDef objectDef);
        bool GetStreamingPriorityLowAttributeValue(TargetObjectDef objectDef);
        int GetPriorityAttributeValue(TargetObjectDef objectDef);
        #endregion // Attribute Overrides
    }

} // LORVIVIO.Model.Map.SceneOverride namespace
