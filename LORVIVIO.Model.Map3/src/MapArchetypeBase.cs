/*
 * Holds the drawable statistics of a map archetype: bounds, geometry and texture-dictionary sizes,
 * polygon and collision counts, shaders with their textures, and flags such as attached lights or
 * explosive effects. Values come from one of two sources: scene export data, through
 * LoadStatsFromExportData and then LoadStatsFromDrawableObject, or streamed statistic DTOs,
 * through ProcessComplexArchetypeStat. Every property setter also calls SetStatLodaded, so the
 * loaded state of each statistic follows its assignments. Assigning Shaders rebuilds Textures from
 * the shaders' textures, so textures are never set on their own. The export path walks the scene
 * object tree recursively, both to add up counts and to collect materials.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using LORVIVIO.Base.ConfigParser;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Base.Math;
using LORVIVIO.Base.Tasks;
using LORVIVIO.Model.Common;
using LORVIVIO.Model.Common.Map;
using LORVIVIO.Model.Asset;
using LORVIVIO.Model.Map3.Util;
using LORVIVIO.SceneXml;
using LORVIVIO.SceneXml.Material;
using LORVIVIO.SceneXml.Statistics;
using LORVIVIO.Statistics.Common.Dto.GameAssetStats;
using LORVIVIO.Statistics.Common.Dto.GameAssetStats.Bundles;

namespace LORVIVIO.Model.Map3
{
    /// <summary>
    /// Map archetype that represents a drawable object.
    /// </summary>
    public abstract class MapArchetypeBase : ArchetypeBase, IMapArchetype, IHasTextureChildren
    {
        #region Members
        /// <summary>
        /// Set to true in LoadStatsFromExportData when the object has a drawable LOD parent or
        /// children; nothing in this class sets it back to false.
        /// </summary>
        private bool _isInDrawableLodHierarchy;
        /// <summary>
        /// Set to true in LoadStatsFromExportData when a "ShadowMesh" scene link has a parent;
        /// nothing in this class sets it back to false.
        /// </summary>
        private bool _hasShadowProxies;
        
        /// <summary>
        /// Backing fields for the streamable statistics; each is written only through its property
        /// setter, so that the stat's loaded flag is updated too.
        /// </summary>
        private BoundingBox3f m_boundingBox;
        private ITexture[] m_textures;
        private IShader[] m_shaders;
        private uint m_exportGeometrySize;
        private IDictionary<string, uint> m_txdExportSizes;
        private uint m_polygonCount;
        private uint m_collisionPolygonCount;
        private IDictionary<CollisionType, uint> m_collisionTypePolygonCounts;
        private bool m_hasAttachedLight;
        private bool m_hasExplosiveEffect;

        private bool _dontAddToIpl;
        private bool _isPermanentArchetype;

        #endregion // Members

        #region IMapArchetype Implementation

        /// <summary>
        /// The parent section for this archetype (can be null for special cases).
        /// </summary>
        [Browsable(false)]
        public IMapSection ParentSection { get; protected set; }

        [StreamableStat(StreamableMapArchetypeStat.BoundingBoxString)]
        public BoundingBox3f BoundingBox
        {
            get { return this.m_boundingBox; }
            protected set
            {
                // The stat counts as loaded only for a non-null box, unlike the other setters
                // below, which always mark their stat as loaded.
                this.SetPropertyValue(ref this.m_boundingBox, value, "BoundingBox");
                SetStatLodaded(StreamableMapArchetypeStat.BoundingBox, value != null);
            }
        }

        [Browsable(false)]
        public ITexture[] Textures
        {
            get { return this.m_textures; }
            private set
            {
                // Also raises a change notice for TextureCount, which is derived from this array.
                this.SetPropertyValue(ref this.m_textures, value, "Textures", "TextureCount");
            }
        }

        public int TextureCount
        {
            // Reports 0 rather than throwing when no shaders have produced a texture array yet.
            get { return (this.Textures == null ? 0 : this.Textures.Count()); }
        }
        
        [Browsable(false)]
        [StreamableStat(StreamableMapArchetypeStat.ShadersString)]
        public IShader[] Shaders
        {
            get { return this.m_shaders; }
            protected set
            {
                // Textures is rebuilt only when SetPropertyValue returns true; the loaded flag
                // below is set whether or not it does.
                if (this.SetPropertyValue(ref this.m_shaders, value, "Shaders", "ShaderCount"))
                {
                    if (this.m_shaders != null)
                    {
                        // Flattens the textures of every shader into one array and collapses
                        // entries that share a name, so a texture used by several shaders is
                        // listed once.
                        this.Textures =
                            this.m_shaders.SelectMany(shader => shader.Textures).Distinct(item => item.Name).ToArray();
                    }
                    else
                    {
                        this.Textures = null;
                    }
                }

                // Loaded means a non-null array was assigned, even when it is empty.
                SetStatLodaded(StreamableMapArchetypeStat.Shaders, value != null);
            }
        }

        public int ShaderCount
        {
            // Null-safe count, mirroring TextureCount.
            get { return (this.Shaders == null ? 0 : this.Shaders.Count()); }
        }
        
        [StreamableStat(StreamableMapArchetypeStat.ExportGeometrySizeString)]
        public uint ExportGeometrySize
        {
            get { return this.m_exportGeometrySize; }
            protected set 
            { 
                this.SetPropertyValue(ref this.m_exportGeometrySize, value, "ExportGeometrySize");
                SetStatLodaded(StreamableMapArchetypeStat.ExportGeometrySize, true);
            }
        }

        [StreamableStat(StreamableMapArchetypeStat.TxdExportSizesString)]
        public IDictionary<String, uint> TxdExportSizes
        {
            get { return this.m_txdExportSizes; }
            protected set
            {
                this.SetPropertyValue(ref this.m_txdExportSizes, value, "TxdExportSizes");
                SetStatLodaded(StreamableMapArchetypeStat.TxdExportSizes, true);
            }
        }

        [StreamableStat(StreamableMapArchetypeStat.PolygonCountString)]
        public uint PolygonCount
        {
            get { return this.m_polygonCount; }
            protected set
            {
                this.SetPropertyValue(ref this.m_polygonCount, value, "PolygonCount");
                SetStatLodaded(StreamableMapArchetypeStat.PolygonCount, true);
            }
        }

        [StreamableStat(StreamableMapArchetypeStat.CollisionPolygonCountString)]
        public uint CollisionPolygonCount
        {
            get { return this.m_collisionPolygonCount; }
            protected set
            {
                this.SetPropertyValue(ref this.m_collisionPolygonCount, value, "CollisionPolygonCount");
                SetStatLodaded(StreamableMapArchetypeStat.CollisionPolygonCount, true);
            }
        }

        [Browsable(false)]
        [StreamableStat(StreamableMapArchetypeStat.CollisionTypePolygonCountsString)]
        public IDictionary<CollisionType, uint> CollisionTypePolygonCounts
        {
            get { return this.m_collisionTypePolygonCounts; }
            protected set
            {
                this.SetPropertyValue(ref this.m_collisionTypePolygonCounts, value, "CollisionTypePolygonCounts");
                SetStatLodaded(StreamableMapArchetypeStat.CollisionTypePolygonCounts, true);
            }
        }

        /// <summary>
        /// Flag determining whether this archetype has a light attached (using 2dfx light effects).
        /// </summary>
        [StreamableStat(StreamableMapArchetypeStat.HasAttachedLightString)]
        public bool HasAttachedLight
        {
            get { return this.m_hasAttachedLight; }
            protected set
            {
                this.SetPropertyValue(ref this.m_hasAttachedLight, value, "HasAttachedLight");
                SetStatLodaded(StreamableMapArchetypeStat.HasAttachedLight, true);
            }
        }

        /// <summary>
        /// Flag determining whether this archetype has a 2dfx explosive effect.
        /// </summary>
        [StreamableStat(StreamableMapArchetypeStat.HasExplosiveEffectString)]
        public bool HasExplosiveEffect
        {
            get { return this.m_hasExplosiveEffect; }
            protected set
            {
                this.SetPropertyValue(ref this.m_hasExplosiveEffect, value, "HasExplosiveEffect");
                SetStatLodaded(StreamableMapArchetypeStat.HasExplosiveEffect, true);
            }
        }

        /// <summary>
        /// Collection of references to entities that exist outside an interior.
        /// </summary>
        [Browsable(false)]
        public IEnumerable<IEntity> ExteriorEntities
        {
            // An entity placed directly under a map section counts as exterior; any other parent,
            // such as an interior, puts it in InteriorEntities, so the two sets never overlap.
            get { return Entities.Where(item => item.Parent is IMapSection); }
        }

        /// <summary>
        /// Collection of references to entities that exist inside an interior.
        /// </summary>
        [Browsable(false)]
        public IEnumerable<IEntity> InteriorEntities
        {
            get { return Entities.Where(item => !(item.Parent is IMapSection)); }
        }

        public bool IsInDrawableLodHierarchy
        {
            get { return _isInDrawableLodHierarchy; }
        }

        public bool HasShadowProxies
        {
            get { return _hasShadowProxies; }
        }

        public IDictionary<string, LODHierarchyDef> SceneLinks
        {
            // Exposes the scene-link table held by the base class.
            get { return m_SceneLinks; }
        }

        [StreamableStat(StreamableMapArchetypeStat.DontAddToIplString)]
        public bool DontAddToIpl
        {
            get { return _dontAddToIpl; }
            protected set
            {
                SetPropertyValue(ref _dontAddToIpl, value, "DontAddToIpl");
                SetStatLodaded(StreamableMapArchetypeStat.DontAddToIpl, true);
            }
        }

        [StreamableStat(StreamableMapArchetypeStat.IsPermanentArchetypeString)]
        public bool IsPermanentArchetype
        {
            get { return _isPermanentArchetype; }
            protected set
            {
                SetPropertyValue(ref _isPermanentArchetype, value, "IsPermanentArchetype");
                SetStatLodaded(StreamableMapArchetypeStat.IsPermanentArchetype, true);
            }
        }

        #endregion // IMapArchetype Implementation

        #region Constructor(s)
        /// <summary>
        /// Registers the archetype in the parent's map hierarchy lookup during construction; an
        /// archetype built with a null parent stays out of every lookup.
        /// </summary>
        public MapArchetypeBase(string name, IMapSection parent)
            : base(name)
        {
            this.ParentSection = parent;
            if (this.ParentSection != null)
            {
                this.ParentSection.MapHierarchy.AddArchetypeToLookup(this);
            }
        }
        #endregion // Constructor(s)

        #region IStreamableObject Implementation
        /// <summary>
        /// The base class loads its own statistics first; the drawable statistics below are then
        /// read from the top of the drawable LOD chain, not from the object passed in, whenever the
        /// object belongs to such a chain.
        /// </summary>
        public override void LoadStatsFromExportData(TargetObjectDef sceneObject, Scene scene)
        {
            base.LoadStatsFromExportData(sceneObject, scene);

            if (sceneObject.SceneLinks.Count > 0)
            {
                sSceneLinkChannel shadowLinkHierarchy;
                // A shadow proxy exists only when the "ShadowMesh" link channel is present and has
                // a parent; an empty channel does not count.
                if (sceneObject.SceneLinks.TryGetValue("ShadowMesh", out shadowLinkHierarchy))
                {
                    if (shadowLinkHierarchy.Parent != null)
                    {
                        _hasShadowProxies = true;
                    }
                }
            }

            TargetObjectDef drawableDefinition = sceneObject;
            if (sceneObject.HasDrawableLODParent() || sceneObject.HasDrawableLODChildren())
            {
                _isInDrawableLodHierarchy = true;
                // Stats are read from the object returned by GetHighestDefinition, so every
                // archetype in a drawable LOD chain reports the same geometry, shaders and counts.
                drawableDefinition = GetHighestDefinition(sceneObject);
            }
            
            this.LoadStatsFromDrawableObject(drawableDefinition, scene);
        }

        /// <summary>
        /// Assignment order matters here: the counters and the collision dictionary are reset
        /// before ComputeStatisticsForObject runs, because that method adds to them with += and
        /// Add; without the reset, a second load would add onto the old totals.
        /// </summary>
        protected virtual void LoadStatsFromDrawableObject(TargetObjectDef drawableSceneObject, Scene scene)
        {
            // Compute the bounding box for the object as well as its children
            this.BoundingBox = this.ComputeBoundingBoxForObject(drawableSceneObject);
            
            // Reset various stats
            this.ExportGeometrySize = 0;
            // Each reset assignment also marks its stat as loaded through the setter.
            this.PolygonCount = 0;
            this.CollisionPolygonCount = 0;
            this.CollisionTypePolygonCounts = new Dictionary<CollisionType, uint>();
            
            // Compute the rest of the statistics
            this.ComputeStatisticsForObject(drawableSceneObject, scene);

            // Compute the texture stats
            string textureName = this.ExtractTextureDictionaryName(drawableSceneObject);
            // Yields 0 when the scene has no stats for the name, including the empty name returned
            // for objects with no TXD attribute.
            uint textureSize = this.ComputeTxdSizeForObject(drawableSceneObject, scene, textureName);
            // The export path always stores exactly one entry, keyed by the object's lowercased
            // texture dictionary name; GetTcsFilenameForTexture reads this first key.
            this.TxdExportSizes = new Dictionary<String, uint>();
            this.TxdExportSizes.Add(textureName, textureSize);

            // Compute the attached shaders
            List<IShader> shaders = new List<IShader>();
            // Collects shaders from the object's own material and from every exportable
            // descendant; the list is filled in place.
            this.GetShadersForObject(drawableSceneObject, scene, ref shaders);
            // Assigning Shaders also rebuilds Textures from the collected shaders.
            this.Shaders = shaders.ToArray();

            // Various other properties
            this.HasAttachedLight = this.HasLightAttached(drawableSceneObject);
            this.HasExplosiveEffect = this.IsExplosive(drawableSceneObject);

            // Both flags default to false when the attribute is absent from the export data.
            this.DontAddToIpl = drawableSceneObject.GetAttribute(AttrNames.OBJ_DONT_ADD_TO_IPL, false);
            this.IsPermanentArchetype = drawableSceneObject.GetAttribute(AttrNames.OBJ_PERMANENT_ARCHTYPE, false);
        }

        /// <summary>
        /// Handles the statistics that do not map to a single scalar: shaders, TXD sizes and
        /// per-type collision counts are rebuilt from lists in the DTO, and every other stat is
        /// passed on to the base class.
        /// </summary>
        protected override void ProcessComplexArchetypeStat(ArchetypeStatDto dto, StreamableStat stat)
        {
            // The as-cast gives null for a DTO of another type; the branches below assume a
            // MapArchetypeStatDto whenever one of these three stats is requested.
            MapArchetypeStatDto mapDto = dto as MapArchetypeStatDto;

            if (stat == StreamableMapArchetypeStat.Shaders)
            {
                this.ProcessShaderStats(mapDto.Shaders);
            }
            else if (stat == StreamableMapArchetypeStat.TxdExportSizes)
            {
                this.ProcessTxdExportSizeStats(mapDto.TxdExportSizes);
            }
            else if (stat == StreamableMapArchetypeStat.CollisionTypePolygonCounts)
            {
                this.ProcessCollisionPolyCountStats(mapDto.CollisionTypePolygonCounts);
            }
            else
            {
                base.ProcessComplexArchetypeStat(dto, stat);
            }
        }
        #endregion // IStreamableObject Implementation

        #region Public Methods
        /// <summary>
        /// Fetches the polygon count for a particular collision type.
        /// </summary>
        public uint GetPolyCountForCollisionType(LORVIVIO.Model.Common.Map.CollisionType type)
        {
            // Sums every bucket whose flag set shares at least one bit with the requested type.
            // Example: buckets {A: 10, A|B: 5, B: 3} queried with A give 10 + 5 = 15; queried with
            // A|B they give 18. A polygon in a bucket with several flags counts toward each of
            // those flags.
            uint result = 0;
            foreach (var kvp in this.CollisionTypePolygonCounts)
            {
                if ((kvp.Key & type) != 0)
                {
                    result += kvp.Value;
                }
            }
            return result;
        }
        #endregion // Public Methods

        #region Private Helper Methods

        /// <summary>
        /// Finds the target object definition at the 'highest' drawable level based
        /// on a sub object. The sub object can reside at lod1, lod2, lod3 or lod4.
        /// </summary>
        /// <param name="sceneObject"></param>
        /// <returns>The target object definition at the highest drawable level in
        /// the drawable lod hierarchy.</returns>
        private TargetObjectDef GetHighestDefinition(TargetObjectDef sceneObject)
        {
            // Follows only the first child at each level of the drawable LOD chain, because the
            // loop returns on its first pass, and stops at an object with no drawable LOD
            // children. Example: lod1 → lod2 → lod3, where lod3 has no children, returns lod3.
            if (sceneObject.HasDrawableLODParent() || sceneObject.HasDrawableLODChildren())
            {
                if ((sceneObject.DrawableLOD.Children == null) ||
                    (sceneObject.DrawableLOD.Children.Count() == 0))
                {
                    return sceneObject;
                }
                else
                {
                    foreach (TargetObjectDef childDef in sceneObject.DrawableLOD.Children)
                    {
                        return GetHighestDefinition(childDef);
                    }
                }
            }

            return sceneObject;
        }

        /// <summary>
        /// With children, the box covers the object's world bounds plus those of all non-collision
        /// descendants, and is then centred on the origin; without children, the object's local box
        /// is used as it is.
        /// </summary>
        private BoundingBox3f ComputeBoundingBoxForObject(TargetObjectDef sceneObject)
        {
            BoundingBox3f box = new BoundingBox3f();
            if(sceneObject.Children != null && sceneObject.Children.Count() > 0)
            {
                box.Expand(sceneObject.WorldBoundingBox);
                // The collision test is applied to each node on its own, so descendants of a
                // collision object are still included if they are not collision objects
                // themselves.
                foreach (TargetObjectDef child in GetChildren(sceneObject).Where(item => !item.IsCollision()))
                {
                    box.Expand(child.WorldBoundingBox);
                }

                // Make sure we're symmetrical
                if (!box.IsEmpty)
                {
                    // Keeps the size of the box but moves it to the origin. Example: min (2,0,0)
                    // and max (6,4,2) give half-extents 2, 2 and 1, so the result runs from
                    // (-2,-2,-1) to (2,2,1).
                    float halfX = (box.Max.X - box.Min.X) * 0.5f;
                    float halfY = (box.Max.Y - box.Min.Y) * 0.5f;
                    float halfZ = (box.Max.Z - box.Min.Z) * 0.5f;

                    // An empty box skips this step and is returned empty.
                    box = new BoundingBox3f(
                        new Vector3f(-halfX, -halfY, -halfZ),
                        new Vector3f(halfX, halfY, halfZ));
                }
            }
            else
            {
                box.Expand(sceneObject.LocalBoundingBox);
            }
            return box;
        }

        /// <summary>
        /// Recursive function that returns all the children of a scene object.
        /// </summary>
        private IEnumerable<TargetObjectDef> GetChildren(TargetObjectDef root)
        {
            // Walks the tree depth-first and pre-order: each child is yielded before its own
            // descendants. The walk is lazy, so callers that stop early skip the rest.
            foreach (TargetObjectDef targetObjectDef in root.Children)
            {
                yield return targetObjectDef;
                foreach (TargetObjectDef childObjectDef in this.GetChildren(targetObjectDef))
                {
                    yield return childObjectDef;
                }
            }
        }

        /// <summary>
        /// Adds this object's geometry size and polygon count to the running totals, then handles
        /// its direct children: collision children add to the collision totals, and ordinary object
        /// children are recursed into, so their geometry and polygons also add up here.
        /// </summary>
        private void ComputeStatisticsForObject(TargetObjectDef sceneObject, Scene scene)
        {
            DrawableStats geometryStats = null;
            // The geometry size lookup is keyed by the object's Guid; an object with no entry adds
            // nothing.
            scene.GeometryStatsLookup.TryGetValue(sceneObject.Guid, out geometryStats);
            if (geometryStats != null)
            {
                this.ExportGeometrySize += geometryStats.Size;
            }

            // Export polygon count
            this.PolygonCount += (uint)sceneObject.PolyCount;

            // Determine collision polygon count
            IEnumerable<TargetObjectDef> collisionDefinitions =
                sceneObject.Children.Where(item => !item.DontExport() && !item.IsDummy());
            // Children marked as dont-export or dummy are left out, together with their whole
            // subtrees, because recursion only runs through the children that pass this filter.
            foreach (TargetObjectDef child in collisionDefinitions)
            {
                if (child.IsCollision())
                {
                    // Collision children with no polygons create no bucket, so the dictionary
                    // never holds zero-count entries from this path.
                    if (child.PolyCount > 0)
                    {
                        this.CollisionPolygonCount += (uint)child.PolyCount;

                        // Bucket keys are whole flag combinations; two collision meshes with the
                        // same set of flags add to the same entry.
                        CollisionType collisionType = this.GetCollisionFlagsForObject(child);
                        if (!this.CollisionTypePolygonCounts.ContainsKey(collisionType))
                        {
                            this.CollisionTypePolygonCounts.Add(collisionType, 0);
                        }
                        this.CollisionTypePolygonCounts[collisionType] += (uint)child.PolyCount;
                    }
                }
                else if(child.IsObject())
                {
                    // Collision children are not recursed into; only ordinary objects are.
                    this.ComputeStatisticsForObject(child, scene);
                }
            }
        }

        /// <summary>
        /// Builds the flag set from one user property per CollisionType value. A property that is
        /// missing falls back to the stringified default; a value that does not parse as a boolean
        /// also uses the type's default. Example: if a type is set by default and its property is
        /// absent, "True" is parsed and that flag is included.
        /// </summary>
        private CollisionType GetCollisionFlagsForObject(TargetObjectDef sceneObject)
        {
            CollisionType types = CollisionType.None;

            foreach (CollisionType type in Enum.GetValues(typeof(CollisionType)))
            {
                bool defaultValue = type.IsSetByDefault();
                bool isSet = false;
                if (!Boolean.TryParse(sceneObject.GetProperty(type.GetUserPropertyName(), defaultValue.ToString()), out isSet))
                {
                    isSet = defaultValue;
                }

                if (isSet)
                {
                    types |= type;
                }
            }
            
            return types;
        }

        /// <summary>
        /// Extracts the texture dictionary name from the scene object.
        /// </summary>
        /// <param name="sceneObject"></param>
        private string ExtractTextureDictionaryName(TargetObjectDef sceneObject)
        {
            // The name is lowercased so that TXD stat lookups and dictionary keys match regardless
            // of the casing in the export data.
            if (sceneObject.Attributes.ContainsKey(AttrNames.OBJ_TXD))
            {
                return ((sceneObject.Attributes[AttrNames.OBJ_TXD] as string).ToLower());
            }
            // The empty name is still used as the TXD key, with size 0 unless the stats lookup
            // holds an entry for it.
            return "";
        }

        private uint ComputeTxdSizeForObject(TargetObjectDef sceneObject, Scene scene, string textureDictionaryName)
        {
            TxdStats stats = null;
            // Reports 0 for a dictionary with no stats rather than failing.
            scene.TxdStatsLookup.TryGetValue(textureDictionaryName, out stats);
            if (stats != null)
            {
                return stats.Size;
            }
            return 0;
        }

        /// <summary>
        /// Gathers shaders from the object's own material and from each descendant's material.
        /// Collision, dont-export and dont-export-IDE nodes are skipped one node at a time, so
        /// their descendants are still visited by the flattened walk.
        /// </summary>
        private void GetShadersForObject(TargetObjectDef sceneObject, Scene scene, ref List<IShader> shaders)
        {
            MaterialDef material;
            if (scene.MaterialLookup.TryGetValue(sceneObject.Material, out material))
            {
                this.GetShadersForMaterial(material, ref shaders);
            }

            foreach (TargetObjectDef child in this.GetChildren(sceneObject))
            {
                if (child.IsCollision() || child.DontExport() || child.DontExportIDE())
                {
                    continue;
                }

                if (scene.MaterialLookup.TryGetValue(child.Material, out material))
                {
                    this.GetShadersForMaterial(material, ref shaders);
                }
            }
        }

        private void GetShadersForMaterial(MaterialDef material, ref List<IShader> shaders)
        {
            // Only Rage materials produce shaders directly, and multi-materials pass through to
            // their sub-materials; every other material type adds nothing.
            switch (material.MaterialType)
            {
                case MaterialTypes.Rage:
                    this.GetShadersForRageMaterial(material, ref shaders);
                    break;
                case MaterialTypes.MultiMaterial:
                    this.GetShadersForMultiMaterial(material, ref shaders);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Builds one shader per preset name and gives it textures. A diffuse, shared-diffuse or
        /// UV-anim texture is merged with its alpha partner when the two are adjacent, in either
        /// order. Example: [Diffuse a, DiffuseAlpha b, X c] gives Texture(a, b, Diffuse) and
        /// Texture(c, null, X); [DiffuseAlpha b, Diffuse a] also gives Texture(a, b, Diffuse). A
        /// material with no preset adds no shader.
        /// </summary>
        private void GetShadersForRageMaterial(MaterialDef material, ref List<IShader> shaders)
        {
            if (!String.IsNullOrEmpty(material.Preset))
            {
                Shader shader = new Shader(material.Preset);

                for (int i = 0; i < material.TextureCount; ++i)
                {
                    TextureDef texture = material.Textures[i];
                    // Null on the last slot, so a pair can only start before the last texture.
                    TextureDef nextTexture = ((i + 1) < material.TextureCount) ? material.Textures[i + 1] : null;

                    ITexture createdTexture = null;

                    #region Paired Texture Types
                    if (nextTexture != null)
                    {
                        if ((texture.Type == TextureTypes.Diffuse && nextTexture.Type == TextureTypes.DiffuseAlpha) ||
                            (texture.Type == TextureTypes.SharedDiffuse && nextTexture.Type == TextureTypes.SharedDiffuseAlpha) ||
                            (texture.Type == TextureTypes.UVAnim && nextTexture.Type == TextureTypes.UVAnimAlpha))
                        {
                            // The main texture's path comes first and the alpha path second, and
                            // the pair takes the main texture's type.
                            createdTexture = new Texture(texture.FilePath, nextTexture.FilePath, texture.Type, this);
                            
                            // Skip the next texture
                            ++i;
                        }
                        else if ((texture.Type == TextureTypes.DiffuseAlpha && nextTexture.Type == TextureTypes.Diffuse) ||
                            (texture.Type == TextureTypes.SharedDiffuseAlpha && nextTexture.Type == TextureTypes.SharedDiffuse) ||
                            (texture.Type == TextureTypes.UVAnimAlpha && nextTexture.Type == TextureTypes.UVAnim))
                        {
                            // Reversed order: the roles are swapped so that the result matches the
                            // forward case.
                            createdTexture = new Texture(nextTexture.FilePath, texture.FilePath, nextTexture.Type, this);

                            // Skip the next texture
                            ++i;
                        }
                    }

                    if (createdTexture == null &&
                        (texture.Type == TextureTypes.DiffuseAlpha ||
                         texture.Type == TextureTypes.SharedDiffuseAlpha ||
                         texture.Type == TextureTypes.UVAnimAlpha))
                    {
                        // An alpha texture with no adjacent partner is dropped instead of being
                        // added as a texture of its own.
                        continue;
                    }
                    #endregion // Paired Texture Types

                    if (createdTexture == null)
                    {
                        createdTexture = new Texture(texture.FilePath, null, texture.Type, this);
                    }

                    // Duplicate checks for both textures and shaders rely on the equality of
                    // Texture and Shader; duplicates are not added again.
                    if (!shader.Textures.Contains(createdTexture))
                    {
                        shader.Textures.Add(createdTexture);
                    }
                }

                if (!shaders.Contains(shader))
                {
                    shaders.Add(shader);
                }
            }
        }

        private void GetShadersForMultiMaterial(MaterialDef material, ref List<IShader> shaders)
        {
            // Sub-materials go back through GetShadersForMaterial, so nested multi-materials are
            // handled at any depth.
            if (material.HasSubMaterials)
            {
                foreach (MaterialDef subMaterial in material.SubMaterials)
                {
                    this.GetShadersForMaterial(subMaterial, ref shaders);
                }
            }
        }

        private bool HasLightAttached(TargetObjectDef sceneObject)
        {
            // True as soon as any descendant, at any depth, has the superclass "light", compared
            // without regard to case; the object itself is not checked.
            foreach (TargetObjectDef child in this.GetChildren(sceneObject))
            {
                if (String.Equals(child.SuperClass, "light", StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        private bool IsExplosive(TargetObjectDef sceneObject)
        {
            // Like HasLightAttached, only descendants are checked, and the first match ends the
            // walk.
            foreach (TargetObjectDef child in this.GetChildren(sceneObject))
            {
                if (child.Is2dfxExplosionEffect())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Rebuilds the shader list from streamed DTOs without removing duplicates. Assigning
        /// Shaders at the end also rebuilds Textures, as on the export path.
        /// </summary>
        private void ProcessShaderStats(List<ShaderStatDto> shaderDtos)
        {
            List<IShader> shaders = new List<IShader>();

            foreach (ShaderStatDto shaderDto in shaderDtos)
            {
                Shader shader = new Shader(shaderDto.Name);
                foreach (TextureStatDto textureDto in shaderDto.TextureStats)
                {
                    shader.Textures.Add(new Texture(textureDto));
                }
                shaders.Add(shader);
            }

            this.Shaders = shaders.ToArray();
        }

        private void ProcessTxdExportSizeStats(List<TxdExportStatDto> txdDtos)
        {
            // Replaces any earlier dictionary. A duplicate name in the DTO list makes
            // Dictionary.Add throw.
            this.TxdExportSizes = new Dictionary<string, uint>();
            foreach (TxdExportStatDto txdDto in txdDtos)
            {
                this.TxdExportSizes.Add(txdDto.Name, txdDto.Size);
            }
        }

        private void ProcessCollisionPolyCountStats(List<CollisionPolyStatDto> collisionDtos)
        {
            // The streamed integer flags are cast straight to CollisionType, so buckets keep the
            // same flag-combination keys that the export path produces; a repeated flag value
            // makes Add throw.
            this.CollisionTypePolygonCounts = new Dictionary<CollisionType, uint>();
            foreach (CollisionPolyStatDto dto in collisionDtos)
            {
                this.CollisionTypePolygonCounts.Add((CollisionType)dto.CollisionFlags, dto.PolygonCount);
            }
        }

        /// <summary>
        /// Gets the tcs (texture control specification) filename for a particular texture inside this archetype
        /// </summary>
        public string GetTcsFilenameForTexture(ITexture texture, ConfigGameView gv)
        {
            // Returns the empty string for an archetype with no parent section.
            string result = String.Empty;
            if (this.ParentSection != null)
            {
                // Takes the first TXD name in TxdExportSizes as the texture dictionary; the export
                // path stores exactly one entry, and an empty dictionary would make First throw.
                result = Metadata.GetTcsFilename(texture.Name, this.ParentSection.ExportZipFilepath, this.Name,
                    this.TxdExportSizes.First().Key, gv, true);
            }
            return result;
        }

        #endregion // Private Helper Methods
    } // MapArchetypeBase
}
