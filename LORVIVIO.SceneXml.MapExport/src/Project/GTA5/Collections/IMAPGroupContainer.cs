using System;
using System.Collections.Generic;
using System.Linq;
using LORVIVIO.SceneXml.MapExport.Framework;

namespace LORVIVIO.SceneXml.MapExport.Project.GTA5.Collections
{
    /// <summary>
    /// Helper class containing an IMAP SLOD, IMAP LOD and Streamed IMAP container.
    /// </summary>
    public class IMAPGroupContainer
    {
        #region Member Properties
        /// <summary>
        /// Name of container.
        /// </summary>
        public String Name { get; set; }

        /// <summary>
        /// IMAP container for static entities.
        /// </summary>
        public IMAPContainer Static { get; protected set; }

        /// <summary>
        /// IMAP container for streamed entities.
        /// </summary>
        public IMAPContainer Streamed { get; protected set; }

        /// <summary>
        /// IMAP container for static slod 2 & 3 entities.
        /// </summary>
        public IMAPContainer StaticSLOD { get; protected set; }

        /// <summary>
        /// IMAP containers for interiors - non-persistent entities only.
        /// </summary>
        public Dictionary<String, IMAPContainer> InteriorContainerMap { get; protected set; }

        /// <summary>
        /// Dynamic Entity activation types.
        /// </summary>
        public String[] ActivationTypes { get; set; }

        /// <summary>
        /// Dynamic Entity active weather.
        /// </summary>
        public String[] ActiveWeather { get; set; }

        /// <summary>
        /// Dynamic Entity active hours.
        /// </summary>
        public int ActiveHours { get; set; }
        #endregion // Member Properties

        #region Constructor

        /// <summary>
        /// Default constructor. Mainly used within the merger.
        /// </summary>
        public IMAPGroupContainer()
        {
            // Builds a parent chain: Streamed points to Static, Static points to StaticSLOD, and
            // StaticSLOD points to itself as the root.
            this.StaticSLOD = new IMAPContainer();
            this.StaticSLOD.Flags = IMAP_eFlags.F_MANUAL_STREAM_ONLY;
            // StaticSLOD is its own parent, so anything that walks Parent until it reaches null
            // would never stop.
            this.StaticSLOD.Parent = this.StaticSLOD;

            this.Static = new IMAPContainer();
            this.Static.Flags = IMAP_eFlags.F_MANUAL_STREAM_ONLY;
            this.Static.Parent = this.StaticSLOD;

            this.Streamed = new IMAPContainer();
            this.Streamed.Flags = IMAP_eFlags.F_MANUAL_STREAM_ONLY;
            this.Streamed.Parent = this.Static;

            this.InteriorContainerMap = new Dictionary<String, IMAPContainer>();
        }

        /// <summary>
        /// Constructor; taking the desired name.
        /// </summary>
        /// <param name="name"></param>
        public IMAPGroupContainer( String name )
        {
            this.Name = name;

            this.StaticSLOD = new IMAPContainer();
            // Names are derived from the group name: "<name>_slod", "<name>_lod", and the bare
            // name for the streamed container.
            this.StaticSLOD.Name = String.Format("{0}_slod", this.Name);
            this.StaticSLOD.Flags = IMAP_eFlags.F_MANUAL_STREAM_ONLY;
            this.StaticSLOD.Parent = this.StaticSLOD;

            this.Static = new IMAPContainer();
            this.Static.Name = String.Format("{0}_lod", this.Name);
            this.Static.Flags = IMAP_eFlags.F_MANUAL_STREAM_ONLY;
            this.Static.Parent = this.StaticSLOD;

            this.Streamed = new IMAPContainer();
            this.Streamed.Name = this.Name;
            this.Streamed.Flags = IMAP_eFlags.F_MANUAL_STREAM_ONLY;
            this.Streamed.Parent = this.Static;

            this.InteriorContainerMap = new Dictionary<String, IMAPContainer>();
        }
        #endregion // Constructor

        #region Public Methods

        /// <summary>
        /// Clear all data from the IMAP containers.
        /// </summary>
        public void Clear()
        {
            this.StaticSLOD.Reset();
            this.Static.Reset();
            this.Streamed.Reset();
            // Reset empties each container but keeps its name, flags and parent. The interior map
            // is emptied outright.
            this.InteriorContainerMap.Clear();
        }
        
        /// <summary>
        /// Find an entity in our containers. Useful for determining if an entity already exists within the map and
        /// to return the reference to that entity (so extra data may be added).
        /// This is prioritised to return a reference in the order of static SLOD containers, static containers
        /// and then streamed containers.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public Entity Find( ObjectDef obj )
        {
            // Searches in the order SLOD, static, streamed and returns the first match.
            Entity entity = this.FindStaticSLOD2or3(obj);
            if (null == entity)
                entity = this.FindStatic(obj);
            if (null == entity)
                entity = this.FindStreamed(obj);

            return entity;
        }
        
        /// <summary>
        /// Find an entity in our static containers. Useful for determining if an entity already exists within the map and
        /// to return the reference to that entity (so extra data may be added).
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public Entity FindStatic( ObjectDef obj )
        {
            return Find( obj, this.Static.Entities );
        }
        
        /// <summary>
        /// Find an entity in our static slod containers. Useful for determining if an entity already exists within the map and
        /// to return the reference to that entity (so extra data may be added).
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public Entity FindStaticSLOD2or3( ObjectDef obj )
        {
            return Find( obj, this.StaticSLOD.Entities );
        }
        
        /// <summary>
        /// Find an entity in our streamed containers. Useful for determining if an entity already exists within the map and
        /// to return the reference to that entity (so extra data may be added).
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public Entity FindStreamed( ObjectDef obj )
        {
            return Find( obj, this.Streamed.Entities );
        }
        
        /// <summary>
        /// Count the number of entities in the containers.
        /// </summary>
        /// <returns></returns>
        public int NumEntities()
        {
            // Interior containers are not counted.
            return ( this.StaticSLOD.Entities.Count + this.Static.Entities.Count + this.Streamed.Entities.Count );
        }

        /// <summary>
        /// Add in an additional asset dependancy to each IMAP container
        /// </summary>
        /// <param name="depName"></param>
        public void AddDependency(String depName)
        {
            // Dependencies are added to the three main containers only; interior containers are
            // not changed.
            StaticSLOD.AddDependency(depName);
            Static.AddDependency(depName);
            Streamed.AddDependency(depName);
        }

        /// <summary>
        /// Replace an existing dependency with a new one for all containers.
        /// </summary>
        /// <param name="sourceName">Source name.</param>
        /// <param name="targetName">Target name.</param>
        public void ReplaceDependency( String sourceName, String targetName )
        {
            this.StaticSLOD.ReplaceDependency( sourceName, targetName );
            this.Static.ReplaceDependency( sourceName, targetName );
            this.Streamed.ReplaceDependency( sourceName, targetName );
        }

        /// <summary>
        /// Replace an existing dependency with a new one for all containers.
        /// </summary>
        /// <param name="sourceName">Source name.</param>
        /// <param name="targetNames">Target names.</param>
        public void ReplaceDependencies( String sourceName, IEnumerable<String> targetNames )
        {
            this.StaticSLOD.ReplaceDependency( sourceName, targetNames );
            this.Static.ReplaceDependency( sourceName, targetNames );
            this.Streamed.ReplaceDependency( sourceName, targetNames );
        }

        #endregion // Public Methods

        #region Private Methods

        /// <summary>
        /// Private find of instance for a given ObjectDef
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="instances"></param>
        /// <returns></returns>
        private Entity Find(ObjectDef obj, IEnumerable<Entity> instances)
        {
            foreach (Entity instance in instances)
            {
                // Linear search that compares with ObjectDef.Equals; returns null when nothing
                // matches.
                if (instance.Object.Equals(obj))
                    return instance;
            }
            return null;
        }

        #endregion // Private Methods
    }
} // LORVIVIO.SceneXml.MapExport.Project.GTA5.Collections namespace
