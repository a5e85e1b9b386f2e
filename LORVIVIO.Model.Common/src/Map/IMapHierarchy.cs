using System;
using System.Collections.Generic;
using LORVIVIO.Base.Collections;

namespace LORVIVIO.Model.Common.Map
{
    /// <summary>
    /// A level's map: its areas, sections and archetypes, and the requests that load their
    /// statistics.
    /// </summary>
    public interface IMapHierarchy : IAsset
    {
        #region Properties
        /// <summary>
        /// The level this map belongs to.
        /// </summary>
        ILevel OwningLevel { get; }

        /// <summary>
        /// The top-level areas and sections.
        /// </summary>
        ObservableCollection<IMapNode> ChildNodes { get; }

        /// <summary>
        /// Every area, at any depth.
        /// </summary>
        IEnumerable<IMapArea> AllAreas { get; }

        /// <summary>
        /// Every section, at any depth.
        /// </summary>
        IEnumerable<IMapSection> AllSections { get; }

        /// <summary>
        /// Archetypes by name.
        /// </summary>
        IDictionary<String, IMapArchetype> ArchetypeLookup { get; }
        #endregion // Properties

        #region Methods
        void AddArchetypeToLookup(IMapArchetype archetype);
        void RequestStatisticsForSection(IMapSection section, IEnumerable<StreamableStat> statsToLoad, bool async);
        void RequestStatisticsForSections(IEnumerable<IMapSection> sections, IEnumerable<StreamableStat> statsToLoad, bool async);
        void RequestStatisticsForMapArchetypes(IEnumerable<IMapArchetype> archetypes, IEnumerable<StreamableStat> statsToLoad, bool async);
        void RequestStatisticsForDrawable(IDrawableArchetype drawable, IEnumerable<StreamableStat> statsToLoad, bool async);
        void RequestStatisticsForFragment(IFragmentArchetype fragment, IEnumerable<StreamableStat> statsToLoad, bool async);
        void RequestStatisticsForInterior(IInteriorArchetype interior, IEnumerable<StreamableStat> statsToLoad, bool async);
        void RequestStatisticsForStatedAnim(IStatedAnimArchetype statedAnim, IEnumerable<StreamableStat> statsToLoad, bool async);
        void RequestStatisticsForRoom(IRoom room, IEnumerable<StreamableStat> statsToLoad, bool async);
        void RequestStatisticsForEntity(IEntity entity, IEnumerable<StreamableStat> statsToLoad, bool async);
        void RequestStatisticsForEntities(IEnumerable<IEntity> entities, IEnumerable<StreamableStat> statsToLoad, bool async);
        #endregion // Methods
    } // IMapHierarchy
} // LORVIVIO.Model.Common.Map namespace
