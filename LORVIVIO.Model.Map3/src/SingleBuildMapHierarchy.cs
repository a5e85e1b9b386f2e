using System;
using System.Collections.Generic;
using LORVIVIO.Model.Common.Map;
using LORVIVIO.Statistics.Client.ServiceClients;
using LORVIVIO.Statistics.Common.Dto.GameAssets.Bundles;
using ILevel = LORVIVIO.Model.Common.ILevel;

namespace LORVIVIO.Model.Map3
{
    /// <summary>
    /// A level's map hierarchy for one build, as stored by the statistics server. Section
    /// statistics come from the same build.
    /// </summary>
    public class SingleBuildMapHierarchy : MapHierarchyBase
    {
        #region Properties
        /// <summary>
        /// The build the hierarchy and its statistics come from.
        /// </summary>
        public String BuildIdentifier { get; private set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Builds the hierarchy from the server's map hierarchy bundle for the level.
        /// </summary>
        public SingleBuildMapHierarchy(ILevel level, String buildIdentifier, MapStatStreamingCoordinator coordinator)
            : base(level, coordinator)
        {
            this.BuildIdentifier = buildIdentifier;

            MapHierarchyBundleDto bundle;
            using (BuildClient client = new BuildClient())
            {
                bundle = client.GetMapHierarchy(buildIdentifier, level.Hash.ToString());
            }
            if (bundle != null)
            {
                this.AddChildNodes(bundle.ChildNodes, null);
            }
        }
        #endregion // Constructor(s)

        #region Private Methods
        /// <summary>
        /// Adds the area and section nodes to the parent area, or to the top of the hierarchy
        /// when the parent is null.
        /// </summary>
        private void AddChildNodes(IEnumerable<BasicMapNodeStatBaseDto> dtos, MapArea parent)
        {
            if (dtos == null)
                return;

            foreach (BasicMapNodeStatBaseDto dto in dtos)
            {
                IMapNode node = null;
                if (dto is BasicMapSectionStatDto)
                {
                    BasicMapSectionStatDto sectionDto = (BasicMapSectionStatDto)dto;
                    SectionType type;
                    if (!Enum.TryParse(sectionDto.Type, true, out type))
                        type = SectionType.Exported;
                    MapSection section = (parent == null ? new MapSection(dto.Name, type, this) : new MapSection(dto.Name, type, parent));
                    if (sectionDto.VectorMapPoints != null)
                        section.VectorMapPoints = sectionDto.VectorMapPoints;
                    node = section;
                }
                else if (dto is BasicMapAreaStatDto)
                {
                    MapArea area = (parent == null ? new MapArea(dto.Name, this) : new MapArea(dto.Name, parent));
                    this.AddChildNodes(((BasicMapAreaStatDto)dto).ChildNodes, area);
                    node = area;
                }

                if (node != null)
                {
                    if (parent == null)
                        this.ChildNodes.Add(node);
                    else
                        parent.ChildNodes.Add(node);
                }
            }
        }
        #endregion // Private Methods
    } // SingleBuildMapHierarchy
} // LORVIVIO.Model.Map3 namespace
