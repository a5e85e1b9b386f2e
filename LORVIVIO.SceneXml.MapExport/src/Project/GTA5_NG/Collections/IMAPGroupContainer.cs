using System;
using System.Collections.Generic;
using System.Linq;
using LORVIVIO.SceneXml.MapExport.Framework;

namespace LORVIVIO.SceneXml.MapExport.Project.GTA5_NG.Collections
{
    /// <summary>
    /// Describes a grouping of IMAP containers for stremable and graphic portions
    /// of a map section.
    /// </summary>
    public class IMAPGroupContainer
    {
        #region Properties
        /// <summary>
        /// Name of this IMAP group.
        /// </summary>
        public String Name
        {
            get;
            set;
        }

        /// <summary>
        /// Static IMAP Container (streaming LODs).
        /// </summary>
        public IMAPContainer Static
        {
            get;
            protected set;
        }

        /// <summary>
        /// Streamed IMAP Container (streaming HDs).
        /// </summary>
        public IMAPContainer Streamed
        {
            get;
            protected set;
        }

        /// <summary>
        /// Static SLOD2 IMAP Container (non-streaming SLODs).
        /// </summary>
        public IMAPContainer StaticSLOD
        {
            get;
            protected set;
        }
        
        /// <summary>
        /// The selected interior containers.
        /// </summary>
        public Dictionary<String, IMAPContainer> InteriorContainerMap
        {
            get;
            protected set;
        }

        public String[] ActivationTypes
        {
            get;
            set;
        }
        public String[] ActiveWeather
        {
            get;
            set;
        }
        public int ActiveHours
        {
            get;
            set;
        }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Constructor.
        /// </summary>
        public IMAPGroupContainer()
        {
            // Containers are built leaf-first so each parent exists before a child points at it.
            this.StaticSLOD = new IMAPContainer();
            this.StaticSLOD.Flags = IMAP_eFlags.F_MANUAL_STREAM_ONLY;
            // The SLOD container is its own parent, marking it as the top of the chain.
            this.StaticSLOD.Parent = this.StaticSLOD;

            this.Static = new IMAPContainer();
            this.Static.Flags = IMAP_eFlags.F_MANUAL_STREAM_ONLY;
            // The chain runs Streamed to Static to StaticSLOD, matching HD, LOD and SLOD depth.
            this.Static.Parent = this.StaticSLOD;

            this.Streamed = new IMAPContainer();
            this.Streamed.Flags = IMAP_eFlags.F_MANUAL_STREAM_ONLY;
            this.Streamed.Parent = this.Static;

            this.InteriorContainerMap = new Dictionary<String, IMAPContainer>();
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="name"></param>
        public IMAPGroupContainer(String name)
            : this()
        {
            this.Name = name;

            // Names derive from the group name, e.g. "abc" gives "abc_slod", "abc_lod" and "abc".
            this.StaticSLOD.Name = String.Format("{0}_slod", this.Name);
            this.Static.Name = String.Format("{0}_lod", this.Name);
            this.Streamed.Name = this.Name;
        }
        #endregion // Constructor(s)

        #region Controller Methods

        /// <summary>
        /// Clear all containers removing any entities they contain.
        /// </summary>
        public void Clear()
        {
            // Reset keeps names, flags and parents set in the constructor only if the base Reset
            // leaves them; interiors are removed outright.
            this.StaticSLOD.Reset();
            this.Static.Reset();
            this.Streamed.Reset();
            this.InteriorContainerMap.Clear();
        }

        /// <summary>
        /// Find an entity within any of this IMAP Group using the supplied
        /// definition.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public Entity Find(ObjectDef obj)
        {
            // Search order is SLOD, then Static, then Streamed; the first match wins if an object
            // appears in several.
            Entity entity = this.FindStaticSLOD2or3(obj);
            if (null == entity)
                entity = this.FindStatic(obj);
            if (null == entity)
                entity = this.FindStreamed(obj);

            return (entity);
        }

        public Entity FindStatic(ObjectDef obj)
        {
            return (Find(obj, this.Static.Entities));
        }

        public Entity FindStaticSLOD2or3(ObjectDef obj)
        {
            return (Find(obj, this.StaticSLOD.Entities));
        }

        public Entity FindStreamed(ObjectDef obj)
        {
            return (Find(obj, this.Streamed.Entities));
        }

        /// <summary>
        /// Return number of entities in the container.
        /// </summary>
        /// <returns></returns>
        public int NumEntities()
        {
            // Interior containers are not counted.
            return (this.StaticSLOD.Entities.Count + this.Static.Entities.Count +
                this.Streamed.Entities.Count);
        }

        #region Daisy Chain Control 
        /// <summary>
        /// Add a dependency for the specified dependency container
        /// name.  For use with DLC map exports.
        /// </summary>
        /// <param name="depName"></param>
        public void AddDependency(String depName)
        {
            // Every dependency change is applied to all three containers so they stay in step.
            this.StaticSLOD.AddDependency(depName);
            this.Static.AddDependency(depName);
            this.Streamed.AddDependency(depName);
        }

        /// <summary>
        /// Replace a dependency by source name to target one.
        /// </summary>
        /// <param name="sourceName"></param>
        /// <param name="targetName"></param>
        public void ReplaceDependency(String sourceName, String targetName)
        {
            this.StaticSLOD.ReplaceDependency(sourceName, targetName);
            this.Static.ReplaceDependency(sourceName, targetName);
            this.Streamed.ReplaceDependency(sourceName, targetName);
        }

        /// <summary>
        /// Replace a dependency by source name to multiple target ones.
        /// </summary>
        /// <param name="sourceName"></param>
        /// <param name="targetNames"></param>
        public void ReplaceDependencies(String sourceName, IEnumerable<String> targetNames)
        {
            this.StaticSLOD.ReplaceDependency(sourceName, targetNames);
            this.Static.ReplaceDependency(sourceName, targetNames);
            this.Streamed.ReplaceDependency(sourceName, targetNames);
        }
        #endregion // Daisy Chain Control 

        #endregion // Controller Methods

        #region Private Methods

        /// <summary>
        /// Find an entity in a list using obj definition as the identifier.
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="instances"></param>
        /// <returns></returns>
        private Entity Find(ObjectDef obj, IEnumerable<Entity> instances)
        {
            foreach (Entity entity in instances)
            {
                // Matches on the object definition's Equals, returning the first entity found, or
                // null if none.
                if (entity.Object.Equals(obj))
                    return (entity);
            }
            return (null);
        }
        #endregion // Private Methods
    }
} // LORVIVIO.SceneXml.MapExport.Project.GTA5_NG.Collections namespace
