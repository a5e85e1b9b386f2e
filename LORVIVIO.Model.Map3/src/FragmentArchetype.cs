/*
 * Models a fragment archetype in the map hierarchy by adding a fragment count and a cloth flag to
 * the simple map archetype, with each private setter both storing the value and marking its
 * streamable stat as loaded. Values come from two places. Exported scene XML is read through the
 * overridden drawable loader and the export-data entry point, which also collects spawn points
 * from a root object. Server-side statistics are requested by handing the request to the parent
 * section's map hierarchy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LORVIVIO.Model.Common;
using LORVIVIO.Model.Common.Map;
using LORVIVIO.SceneXml;

namespace LORVIVIO.Model.Map3
{
    #region Class

    public class FragmentArchetype :
        SimpleMapArchetypeBase,
        IFragmentArchetype
    {

        #region Private Fields

        private uint m_fragmentCount;

        private bool m_isCloth;

        #endregion Private Fields

        #region Properties

        public uint FragmentCount
        {
            get { return m_fragmentCount; }
            private set
            {
                // Stores the value through SetPropertyValue under the standard property name, then
                // flags the FragmentCount stat as loaded; IsCloth below follows the same two
                // steps.
                SetPropertyValue(ref m_fragmentCount, value,
                    StandardPropertyNames.FragmentCount);
                SetStatLodaded(StreamableFragmentArchetypeStat.FragmentCount, true);
            }
        }

        public bool IsCloth
        {
            get { return m_isCloth; }
            private set
            {
                SetPropertyValue(ref m_isCloth, value,
                    StandardPropertyNames.IsCloth);
                SetStatLodaded(StreamableFragmentArchetypeStat.IsCloth, true);
            }
        }
        #endregion Properties

        #region Constructors

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="name">Fragment name.</param>
        /// <param name="parent">Parent section.</param>
        public FragmentArchetype(string name, IMapSection parent)
            : base(name, parent)
        {
        }
        #endregion Constructors

        #region Methods

        /// <summary>
        /// Base stats are read from sceneObject, but spawn points are gathered from root, which may
        /// be a different object; they are appended to the existing SpawnPoints collection rather
        /// than replacing it.
        /// </summary>
        public void LoadStatsFromExportData(TargetObjectDef sceneObject, TargetObjectDef root, Scene scene)
        {
            base.LoadStatsFromExportData(sceneObject, scene);

            IEnumerable<ISpawnPoint> spawnPoints = RetrieveChildSpawnPoints(root);
            foreach (ISpawnPoint point in spawnPoints)
            {
                SpawnPoints.Add(point);
            }
        }

        /// <summary>
        /// Requests the statistics needed to load the stats specified by groupId.
        /// </summary>
        public override void RequestStatistics(
            IEnumerable<StreamableStat> statsToLoad, bool async)
        {
            // Fragments keep no loading logic of their own here; the parent section's hierarchy
            // receives this archetype together with the requested stats and the async flag.
            ParentSection.MapHierarchy.RequestStatisticsForFragment(this, statsToLoad, async);
        }

        /// <summary>
        /// Gathers the statistics from the drawable scene xml object specified.
        /// </summary>
        protected override void LoadStatsFromDrawableObject(TargetObjectDef sceneObject, Scene scene)
        {
            base.LoadStatsFromDrawableObject(sceneObject, scene);

            // FragmentCount is set to zero here rather than read from the scene object, yet the
            // setter still marks the FragmentCount stat as loaded.
            FragmentCount = 0;
            // Falls back to the attribute default when the scene object does not carry the cloth
            // attribute.
            IsCloth = sceneObject.GetAttribute(
                AttrNames.OBJ_IS_CLOTH, AttrDefaults.OBJ_IS_CLOTH);
        }
        #endregion Methods

        #region Object Overrides

        /// <summary>
        /// Returns a string representing this archetype object.
        /// </summary>
        public override string ToString()
        {
            return String.Format("Fragment Archetype: [{0}]{1}", Name, Hash);
        }
        #endregion Object Overrides
    }
    #endregion Class
}
