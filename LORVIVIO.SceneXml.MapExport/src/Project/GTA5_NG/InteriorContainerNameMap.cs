using System;
using System.Collections.Generic;

namespace LORVIVIO.SceneXml.MapExport.Project.GTA5_NG
{
    /// <summary>
    /// Map for exported interior container names.
    /// </summary>
    public class InteriorContainerNameMap : Framework.InteriorContainerNameMap
    {
        #region Member Data

        /// <summary>
        /// Object to container name map.
        /// </summary>
        private Dictionary<TargetObjectDef, String> m_objectNameMap;

        /// <summary>
        /// Interior name counter; used to append postfix when it exists
        /// </summary>
        private Dictionary<String, int> m_interiorNameCounter;

        #endregion // Member Data

        #region Constructor

        /// <summary>
        /// Constructor; default (empty) map.
        /// </summary>
        public InteriorContainerNameMap()
            : base()
        {
            // An object keeps one cached name, so repeated calls always return the same string.
            this.m_objectNameMap = new Dictionary<TargetObjectDef, string>();
            this.m_interiorNameCounter = new Dictionary<string, int>();
        }

        #endregion // Constructor

        #region Controller Methods

        /// <summary>
        /// Return container name for specified interior objectDef.
        /// </summary>
        public override String GetContainerNameFromObject(TargetObjectDef objectDef)
        {
            // If we already have it return it
            if (this.m_objectNameMap.ContainsKey(objectDef))
                return (this.m_objectNameMap[objectDef]);

            // Otherwise we need to generate one!
            String sContainerName = "";
            // Milo objects use their own name and MiloTri objects use their reference name. Any
            // other object gets an empty base name, which takes part in the counting like any
            // other name.
            if (objectDef.IsMilo())
            {
                sContainerName = String.Format("interior_{0}", objectDef.Name).ToLower();
            }
            else if (objectDef.IsMiloTri())
            {
                sContainerName = String.Format("interior_{0}", objectDef.RefName).ToLower();
            }

            // Check its not there already
            if (this.m_interiorNameCounter.ContainsKey(sContainerName))
            {
                // The first use of a name keeps it bare; later uses get suffixes. For example,
                // "interior_a" is followed by "interior_a_1" and then "interior_a_2".
                this.m_interiorNameCounter[sContainerName]++;
                // A suffixed result is not itself checked against the counter. If a base name
                // already ends in "_1", it can still collide with another interior's suffixed
                // name.
                sContainerName = sContainerName + "_" + this.m_interiorNameCounter[sContainerName];
            }
            else
            {
                this.m_interiorNameCounter.Add(sContainerName, 0);
            }

            this.m_objectNameMap.Add(objectDef, sContainerName);
            return (sContainerName);
        }

        #endregion // Controller Methods
    }

} // LORVIVIO.SceneXml.MapExport.Project.GTA5_NG namespace
