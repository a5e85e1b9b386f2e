/*
 * Assigns each scene object a container name for interior export and caches it, so repeated
 * requests for one object return the same string. Interior objects first try a supplied table of
 * core-game names keyed by name and position. Failing that, they get a name built from a running
 * count and the object's name, and all other objects map to an empty string.
 */
using System;
using System.Collections.Generic;
using LORVIVIO.Base.Math;

namespace LORVIVIO.SceneXml.MapExport.Project.GTA5
{
    public class InteriorContainerNameMap : LORVIVIO.SceneXml.MapExport.Framework.InteriorContainerNameMap
    {
        private Dictionary<TargetObjectDef, String> m_objectNameMap;
        private Dictionary<InteriorKey, string> m_coregameMetadataNames = null;

        public InteriorContainerNameMap( Dictionary<InteriorKey, string> coregameMetadataNames = null)
        {
            this.m_objectNameMap = new Dictionary<TargetObjectDef, String>();
            // A null argument becomes an empty table, so the lookups below never need a null
            // check.
            this.m_coregameMetadataNames = coregameMetadataNames ?? new Dictionary<InteriorKey, string>();
        }

        /// <summary>
        /// Key that matches core-game interiors by name, ignoring case, and by position, allowing
        /// each axis to differ by less than 0.1.
        /// </summary>
        public sealed class InteriorKey
        {
            private const float PositionTolerance = 0.1f;

            private readonly string Name;
            private readonly float X;
            private readonly float Y;
            private readonly float Z;

            public InteriorKey(string name, float x, float y, float z)
            {
                this.Name = name;
                this.X = x;
                this.Y = y;
                this.Z = z;
            }

            public override bool Equals(object obj)
            {
                InteriorKey other = obj as InteriorKey;
                if(other == null)
                {
                    return false;
                }

                bool nameCompare = Name.Equals(other.Name, StringComparison.OrdinalIgnoreCase);
                // For example, a key at (10.0, 5.0, 2.0) equals one at (10.05, 5.0, 2.0) because
                // 0.05 is under the tolerance, but not one at (10.2, 5.0, 2.0).
                bool xCompare = Math.Abs(X - other.X) < PositionTolerance;
                bool yCompare = Math.Abs(Y - other.Y) < PositionTolerance;
                bool zCompare = Math.Abs(Z - other.Z) < PositionTolerance;

                return nameCompare && xCompare && yCompare && zCompare;
            }

            public override int GetHashCode()
            {
                // Positions are compared with a tolerance, so only the name can take part in the hash.
                return (Name ?? String.Empty).ToLowerInvariant().GetHashCode();
            }
        }

        #region Methods
        public override string GetContainerNameFromObject(TargetObjectDef objectDef)
        {
            // Cached names are returned first, so an object's name is fixed by the first call.
            if (this.m_objectNameMap.ContainsKey(objectDef))
                return (this.m_objectNameMap[objectDef]);

            String containerName = "";

            // If this is a milo then we want to default it to the objects name with an incremental count
            LORVIVIO.Base.Math.Vector3f position = objectDef.ObjectTransform.Translation;
            if (objectDef.IsMilo())
            {
                InteriorKey key = new InteriorKey(objectDef.Name.ToLower(), position.X, position.Y, position.Z);
                if (m_coregameMetadataNames.TryGetValue(key, out containerName))
                {
                    this.m_objectNameMap.Add(objectDef, containerName);
                    return containerName;
                }

                // The count is the number of objects mapped so far, including non-interior objects
                // and core-name matches, taken before this object is added; the third object
                // mapped, named "Bank", becomes "interior_2_bank".
                containerName = String.Format("interior_{0}_{1}", this.m_objectNameMap.Count, objectDef.Name).ToLower();
            }
            // If this is a minorMilo then we want to default it to the objects name refname with an incremental count
            else if (objectDef.IsMiloTri())
            {
                // This branch keys on the reference name, not the object name.
                InteriorKey key = new InteriorKey(objectDef.RefName.ToLower(), position.X, position.Y, position.Z);
                if (m_coregameMetadataNames.TryGetValue(key, out containerName))
                {
                    this.m_objectNameMap.Add(objectDef, containerName);
                    return containerName;
                }

                containerName = String.Format("interior_{0}_{1}", this.m_objectNameMap.Count, objectDef.RefName).ToLower();
            }

            // Objects of neither kind fall through with an empty name, which is cached and also
            // raises the count used for later generated names.
            this.m_objectNameMap.Add(objectDef, containerName);
            return (containerName);
        }
        #endregion // Methods
    }
}
