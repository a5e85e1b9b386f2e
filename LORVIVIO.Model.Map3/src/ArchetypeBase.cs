using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using LORVIVIO.Model.Common;
using LORVIVIO.Model.Common.Map;
using LORVIVIO.SceneXml;
using LORVIVIO.Base.Editor;
using LORVIVIO.Base.Logging;
using LORVIVIO.Statistics.Common.Dto.GameAssetStats;

namespace LORVIVIO.Model.Map3
{
    /// <summary>
    /// Represents an archetype definition from within an IMAP structure
    /// </summary>
    public abstract class ArchetypeBase : StreamableAssetBase, IArchetype
    {
        #region Properties

        /// <summary>
        /// Gets or sets the IEntity's that reference this IArchetype
        /// </summary>
        [Browsable(false)]
        public ICollection<IEntity> Entities
        {
            get { return m_entities; }
            private set
            {
                SetPropertyValue(ref m_entities, value, "Entities");
            }
        }

        /// <summary>
        /// Gets or sets the LOD distance of this archetype.
        /// </summary>
        [StreamableStat("09CF66AA-4398-490C-9F9C-636717A0FF76")]
        public float LodDistance
        {
            get { return m_lodDistance; }
            protected set
            {
                SetPropertyValue(ref m_lodDistance, value, "LodDistance");
                // Marks the LOD distance stat as loaded on every assignment, so a later database
                // load skips it instead of overwriting it.
                SetStatLodaded(StreamableArchetypeStat.LodDistance, true);
            }
        }

        /// <summary>
        /// The scene links that appear in the xml
        /// </summary>
        [StreamableStat("76F2D83B-06C4-40C8-A19A-3175DB718167")]
        public Dictionary<String, LODHierarchyDef> SceneLinks
        {
            get { return m_SceneLinks; }
            protected set
            {
                SetPropertyValue(ref m_SceneLinks, value, "SceneLinks");
                // Only assigning through this setter marks SceneLinks as loaded; writing
                // m_SceneLinks directly leaves the stat flag unset.
                SetStatLodaded(StreamableArchetypeStat.SceneLinks, true);
            }
        }

        #endregion

        #region Private Members

        private ICollection<IEntity> m_entities;
        private float m_lodDistance;

        /// <summary>
        /// Protected so derived archetypes can fill or replace the links while loading scene data.
        /// </summary>
        protected Dictionary<String, LODHierarchyDef> m_SceneLinks;
        #endregion

        #region Constructor(s)

        public ArchetypeBase(string name)
            : base(name)
        {
            // Starts with an empty collection, so Entities is never null after construction.
            Entities = new System.Collections.ObjectModel.Collection<IEntity>();
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Loads the archetype statistics from the exported scene data.
        /// </summary>
        /// <param name="sceneObject">The scene object configuration info that this archetype should be loaded from.</param>
        /// <param name="scene">The scene the object belongs to.</param>
        public virtual void LoadStatsFromExportData(TargetObjectDef sceneObject, Scene scene)
        {
            LodDistance = sceneObject.GetLODDistance();
            // Assigns the field, not the property, so SceneLinks gets an empty dictionary but is
            // not flagged as loaded; derived overrides fill it in.
            m_SceneLinks = new Dictionary<String, LODHierarchyDef>();
        }

        /// <summary>
        /// Initialises this archetype instance with the data from a dto item
        /// </summary>
        /// <param name="dto"></param>
        public void LoadStatsFromDatabase(ArchetypeStatDto dto, IList<StreamableStat> requestedStats)
        {
            IDictionary<StreamableStat, PropertyInfo> localPropertyInfos = StreamableStatUtils.GetPropertyInfoLookup(GetType());
            IDictionary<StreamableStat, PropertyInfo> dtoPropertyInfos = StreamableStatUtils.GetPropertyInfoLookup(dto.GetType());

            // Lazily filtered: a stat that becomes loaded while earlier stats are copied is
            // skipped when the loop reaches it.
            IEnumerable<StreamableStat> requestsStatsToLoad = requestedStats.Where(item => !IsStatLoaded(item));
            foreach (StreamableStat stat in requestsStatsToLoad)
            {
                // Both the dto and this type must mark the stat with the same attribute; otherwise
                // it is logged and skipped, not thrown.
                if (dtoPropertyInfos.ContainsKey(stat) && localPropertyInfos.ContainsKey(stat))
                {
                    // Stats whose dto shape differs from the model shape go through the virtual
                    // hook instead of a direct reflective copy.
                    if (stat.DtoToModelRequiresProcessing)
                    {
                        ProcessComplexArchetypeStat(dto, stat);
                        continue;
                    }

                    object dtoValue = dtoPropertyInfos[stat].GetValue(dto, null);
                    // The property type must accept the dto value as it is, because no conversion
                    // is done here.
                    localPropertyInfos[stat].SetValue(this, dtoValue, null);
                }
                else
                {
                    Log.Log__Error("One of the ArchetypeStat dto class or the model class doesn't have the '{0}' stat marked up.", stat);
                }
            }
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Converts the specified stat within the dto into a valid model representation
        /// </summary>
        /// <param name="dto"></param>
        /// <param name="stat"></param>
        protected virtual void ProcessComplexArchetypeStat(ArchetypeStatDto dto, StreamableStat stat)
        {
        }

        #endregion
    } // LORVIVIO.Model.Map3.ArchetypeBase {Class}
} // LORVIVIO.Model.Map3 {Namespace}
