using System;
using System.Collections.Generic;
using System.Linq;
using LORVIVIO.Base.Math;
using LORVIVIO.SceneXml.MapExport.Occlusion;

namespace LORVIVIO.SceneXml.MapExport.Framework.Collections
{
    /// <summary>
    /// Map data (IMAP) container: the entities of one map data file, its extents, flags,
    /// dependencies (ITYP names) and physics dictionaries.
    /// </summary>
    public class IMAPContainer
    {
        #region Properties
        /// <summary>Container (map data) name.</summary>
        public String Name { get; set; }

        /// <summary>Parent container (the LOD container of a streamed one); null at the top.</summary>
        public IMAPContainer Parent { get; set; }

        /// <summary>Name written as the parent instead of Parent's name, when set.</summary>
        public String ParentImapOverride { get; set; }

        /// <summary>Entities of the container.</summary>
        public List<Entity> Entities { get; private set; }

        /// <summary>Streaming extents: the entities' streaming extents.</summary>
        public BoundingBox3f StreamingBoundingBox { get; set; }

        /// <summary>Entity extents: the entities' world bounds.</summary>
        public BoundingBox3f EntityBoundingBox { get; set; }

        /// <summary>Container flags.</summary>
        public IMAP_eFlags Flags { get; set; }

        /// <summary>Content flags.</summary>
        public IMAP_eContentFlags ContentFlags { get; set; }

        /// <summary>Names of the type (ITYP) files the container depends on.</summary>
        public String[] Dependencies
        {
            get { return (m_Dependencies.ToArray()); }
        }

        /// <summary>Physics dictionaries the container's entities need.</summary>
        public String[] PhysicsDictionaries
        {
            get { return (m_PhysicsDictionaries.ToArray()); }
        }

        /// <summary>Occlusion tree node of the container's occluders (null when none).</summary>
        public Node OcclusionNode { get; set; }

        /// <summary>AddEntity adds without looking for the entity first (for large generated containers).</summary>
        public bool DisableEntityDuplicationCheck { get; set; }
        #endregion // Properties

        #region Member Data
        private List<String> m_Dependencies;
        private List<String> m_PhysicsDictionaries;
        #endregion // Member Data

        #region Constructor(s)
        public IMAPContainer()
        {
            this.Reset();
        }

        public IMAPContainer(String name)
        {
            this.Reset();
            this.Name = name;
        }
        #endregion // Constructor(s)

        #region Controller Methods
        /// <summary>
        /// Empties the container: no entities, dependencies or flags, empty extents. The name
        /// and parent stay.
        /// </summary>
        public virtual void Reset()
        {
            this.Entities = new List<Entity>();
            this.StreamingBoundingBox = new BoundingBox3f();
            this.EntityBoundingBox = new BoundingBox3f();
            this.Flags = 0;
            this.ContentFlags = 0;
            this.m_Dependencies = new List<String>();
            this.m_PhysicsDictionaries = new List<String>();
            this.OcclusionNode = null;
        }

        /// <summary>
        /// Adds an entity and grows the extents by it.
        /// </summary>
        public void AddEntity(Entity entity)
        {
            if (!this.DisableEntityDuplicationCheck && this.Entities.Contains(entity))
                return;
            this.Entities.Add(entity);
            this.EntityBoundingBox.Expand(entity.WorldBoundingBox);
            this.StreamingBoundingBox.Expand(entity.GetStreamingExtents());
        }

        /// <summary>Whether the entity is in the container.</summary>
        public bool ContainsEntity(Entity entity)
        {
            return (this.Entities.Contains(entity));
        }

        /// <summary>The container's entity for the scene object, or null.</summary>
        public Entity FindEntity(TargetObjectDef obj)
        {
            return (this.Entities.FirstOrDefault(e => e.Object == obj));
        }

        /// <summary>Adds a dependency once (names compare case-insensitively).</summary>
        public void AddDependency(String name)
        {
            if (String.IsNullOrEmpty(name))
                return;
            if (!m_Dependencies.Contains(name, StringComparer.OrdinalIgnoreCase))
                m_Dependencies.Add(name);
        }

        /// <summary>Replaces a dependency with another, keeping its place.</summary>
        public void ReplaceDependency(String sourceName, String targetName)
        {
            ReplaceDependency(sourceName, new String[] { targetName });
        }

        /// <summary>Replaces a dependency with several, at its place (without repeats).</summary>
        public void ReplaceDependency(String sourceName, IEnumerable<String> targetNames)
        {
            int index = m_Dependencies.FindIndex(d => String.Equals(d, sourceName, StringComparison.OrdinalIgnoreCase));
            if (index < 0)
                return;
            m_Dependencies.RemoveAt(index);
            foreach (String target in targetNames)
            {
                if (!m_Dependencies.Contains(target, StringComparer.OrdinalIgnoreCase))
                    m_Dependencies.Insert(index++, target);
            }
        }

        /// <summary>Adds a physics dictionary once (names compare case-insensitively).</summary>
        public void AddPhysicsDictionary(String name)
        {
            if (!String.IsNullOrEmpty(name) && !m_PhysicsDictionaries.Contains(name, StringComparer.OrdinalIgnoreCase))
                m_PhysicsDictionaries.Add(name);
        }

        /// <summary>Adds physics dictionaries, each once.</summary>
        public void AddPhysicsDictionaryRange(IEnumerable<String> names)
        {
            foreach (String name in names)
                AddPhysicsDictionary(name);
        }

        /// <summary>
        /// Collects the physics dictionaries of the entities whose collision is baked.
        /// </summary>
        public void AddPhysicsDictionariesForEntities()
        {
            foreach (Entity entity in this.Entities)
            {
                if (!entity.Object.WillHaveCollisionBaked() || null == Archetype.Branch)
                    continue;
                String dictionary = new Archetype(entity.Object).PhysicsDictionary;
                if (!String.IsNullOrEmpty(dictionary) &&
                    !m_PhysicsDictionaries.Contains(dictionary, StringComparer.OrdinalIgnoreCase))
                    m_PhysicsDictionaries.Add(dictionary);
            }
        }

        /// <summary>
        /// Makes the streaming extents hold the entity extents: the game streams a container
        /// in before any of its entities can be seen.
        /// </summary>
        public void CheckExtentsConsistency()
        {
            if (!this.EntityBoundingBox.IsEmpty)
                this.StreamingBoundingBox.Expand(this.EntityBoundingBox);
        }
        #endregion // Controller Methods
    }

} // LORVIVIO.SceneXml.MapExport.Framework.Collections namespace
