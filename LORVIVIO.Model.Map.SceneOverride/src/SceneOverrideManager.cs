/*
 * Answers override queries by turning each scene object into an entity key and looking that key up
 * in the repository it was given. Every public query rebuilds the key from scratch: file name to
 * content id, the Guid's leading bytes, and the name hash. It then fetches the record again, with
 * nothing cached, so a Has call followed by several Get calls for one object each go to the
 * repository. The public factory chooses the repository type and hands back only the interface.
 */
using System;
using System.IO;
using System.Text;
using LORVIVIO.SceneXml;

namespace LORVIVIO.Model.Map.SceneOverride
{

    /// <summary>
    /// Scene override manager over a repository. An object's entity key is the processed
    /// content of its scene (the scene file's name without extension), the first four bytes of
    /// its attribute Guid and the hash of its lower-case name. The object's own attribute is used
    /// wherever it has no override.
    /// </summary>
    internal class SceneOverrideManager : ISceneOverrideManager
    {
        #region Member Data
        /// <summary>
        /// Supplies content ids and all three kinds of record; it isn't null-checked here, so a
        /// null repository shows up only on the first query.
        /// </summary>
        private readonly ISceneOverrideRepository repository_;
        #endregion // Member Data

        #region Constructor(s)
        internal SceneOverrideManager(ISceneOverrideRepository repository)
        {
            this.repository_ = repository;
        }
        #endregion // Constructor(s)

        #region ISceneOverrideManager
        public bool HasLODDistanceOverrideForObject(TargetObjectDef objectDef)
        {
            LODOverrideRecord record = GetLODOverride(objectDef);
            // A negative distance counts as no override even when a record exists; for example
            // Distance -1 with ChildDistance 50 gives false here and true from the child check.
            return (null != record && record.Distance >= 0.0f);
        }

        public float GetLODDistanceOverrideForObject(TargetObjectDef objectDef)
        {
            // Reads the record without a null check, so it relies on
            // HasLODDistanceOverrideForObject having returned true for this object.
            return (GetLODOverride(objectDef).Distance);
        }

        public bool HasChildLODDistanceOverrideForObject(TargetObjectDef objectDef)
        {
            LODOverrideRecord record = GetLODOverride(objectDef);
            return (null != record && record.ChildDistance >= 0.0f);
        }

        public float GetChildLODDistanceOverrideForObject(TargetObjectDef objectDef)
        {
            // Same precondition as above, using HasChildLODDistanceOverrideForObject.
            return (GetLODOverride(objectDef).ChildDistance);
        }

        public bool IsEntityMarkedForDeletion(TargetObjectDef objectDef)
        {
            EntityKey key = GetEntityKey(objectDef);
            return (null != key && null != this.repository_.GetEntityDelete(key));
        }

        public bool HasAttributeOverridesForObject(TargetObjectDef objectDef)
        {
            return (null != GetAttributeOverride(objectDef));
        }

        public bool GetDontCastShadowsAttributeValue(TargetObjectDef objectDef)
        {
            // Like every attribute getter below, this fetches the record again and reads it
            // unchecked, so HasAttributeOverridesForObject must have returned true first.
            return (GetAttributeOverride(objectDef).DontCastShadows);
        }

        public bool GetDontRenderInShadowsAttributeValue(TargetObjectDef objectDef)
        {
            return (GetAttributeOverride(objectDef).DontRenderInShadows);
        }

        public bool GetDontRenderInReflectionsAttributeValue(TargetObjectDef objectDef)
        {
            return (GetAttributeOverride(objectDef).DontRenderInReflections);
        }

        public bool GetOnlyRenderInReflectionsAttributeValue(TargetObjectDef objectDef)
        {
            return (GetAttributeOverride(objectDef).OnlyRenderInReflections);
        }

        public bool GetDontRenderInWaterReflectionsAttributeValue(TargetObjectDef objectDef)
        {
            return (GetAttributeOverride(objectDef).DontRenderInWaterReflections);
        }

        public bool GetOnlyRenderInWaterReflectionsAttributeValue(TargetObjectDef objectDef)
        {
            return (GetAttributeOverride(objectDef).OnlyRenderInWaterReflections);
        }

        public bool GetDontRenderInMirrorReflectionsAttributeValue(TargetObjectDef objectDef)
        {
            return (GetAttributeOverride(objectDef).DontRenderInMirrorReflections);
        }

        public bool GetOnlyRenderInMirrorReflectionsAttributeValue(TargetObjectDef objectDef)
        {
            return (GetAttributeOverride(objectDef).OnlyRenderInMirrorReflections);
        }

        public bool GetStreamingPriorityLowAttributeValue(TargetObjectDef objectDef)
        {
            return (GetAttributeOverride(objectDef).StreamingPriorityLow);
        }

        public int GetPriorityAttributeValue(TargetObjectDef objectDef)
        {
            return (GetAttributeOverride(objectDef).Priority);
        }
        #endregion // ISceneOverrideManager

        #region Static Methods
        /// <summary>
        /// One-at-a-time hash of the lower-case name.
        /// </summary>
        internal static UInt32 NameHash(String name)
        {
            // Arithmetic runs in C#'s default unchecked context, so every addition and shift wraps
            // modulo 2^32, and the mixing depends on that.
            UInt32 hash = 0;
            // The name is lower-cased before encoding, so "Door" and "DOOR" give the same hash; a
            // null name is treated as an empty string.
            foreach (byte b in Encoding.UTF8.GetBytes((name ?? String.Empty).ToLowerInvariant()))
            {
                hash += b;
                // For each byte the hash adds the byte, adds itself shifted left 10, then xors
                // itself shifted right 6; for "a", 97 becomes 97 + 99328 = 99425, then 99425 ^
                // 1553 = 98928.
                hash += (hash << 10);
                hash ^= (hash >> 6);
            }
            // These three steps after the loop spread the last bytes' bits across the whole word
            // before the value is returned.
            hash += (hash << 3);
            hash ^= (hash >> 11);
            hash += (hash << 15);
            return (hash);
        }
        #endregion // Static Methods

        #region Private Methods
        /// <summary>
        /// Entity key of the object; null when its scene has no processed content record.
        /// </summary>
        private EntityKey GetEntityKey(TargetObjectDef objectDef)
        {
            // A null object, scene or filename yields no key, so every query treats that object as
            // having no overrides and as not deleted.
            if (null == objectDef || null == objectDef.MyScene || null == objectDef.MyScene.Filename)
                return (null);
            // Only the bare file name identifies content, so "interior.xml" in any directory looks
            // up "interior", and same-named files in different folders share one content id.
            String contentName = Path.GetFileNameWithoutExtension(objectDef.MyScene.Filename);
            int contentId = this.repository_.FindProcessedContentKey(contentName);
            // A negative id means the repository has no processed content by that name.
            if (contentId < 0)
                return (null);
            // Only the first four bytes of the Guid's byte array are kept, read in the machine's
            // byte order; two objects whose Guids share those bytes and whose names hash alike get
            // the same key.
            UInt32 guid = BitConverter.ToUInt32(objectDef.AttributeGuid.ToByteArray(), 0);
            return (new EntityKey(contentId, guid, NameHash(objectDef.Name)));
        }

        private LODOverrideRecord GetLODOverride(TargetObjectDef objectDef)
        {
            EntityKey key = GetEntityKey(objectDef);
            return ((null == key) ? null : this.repository_.GetLODOverride(key));
        }

        private AttributeOverrideRecord GetAttributeOverride(TargetObjectDef objectDef)
        {
            EntityKey key = GetEntityKey(objectDef);
            return ((null == key) ? null : this.repository_.GetAttributeOverride(key));
        }
        #endregion // Private Methods
    }

    /// <summary>
    /// Creates scene override managers.
    /// </summary>
    public static class SceneOverrideManagerFactory
    {
        /// <summary>
        /// Manager over the XML repository in the directory; readOnly takes the read-only
        /// repository, which loads every file once up front.
        /// </summary>
        public static ISceneOverrideManager CreateXmlSceneOverrideManager(LORVIVIO.Configuration.IBranch branch,
            LORVIVIO.Pipeline.Content.ContentTreeHelper treeHelper, String sceneOverridesDirectory, bool readOnly)
        {
            // The cast on the first branch gives the conditional operator a common type, since the
            // two repository classes differ.
            ISceneOverrideRepository repository = readOnly ?
                (ISceneOverrideRepository)new XmlSceneOverrideReadOnlyRepository(sceneOverridesDirectory) :
                new XmlSceneOverrideRepository(sceneOverridesDirectory);
            return (new SceneOverrideManager(repository));
        }
    }

} // LORVIVIO.Model.Map.SceneOverride namespace
