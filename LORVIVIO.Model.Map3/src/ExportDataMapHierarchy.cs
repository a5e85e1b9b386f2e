using System;
using System.Linq;
using LORVIVIO.Base.ConfigParser;
using LORVIVIO.Base.Logging;
using LORVIVIO.Configuration;
using LORVIVIO.Model.Common.Map;
using ILevel = LORVIVIO.Model.Common.ILevel;

namespace LORVIVIO.Model.Map3
{
    /// <summary>
    /// A level's map hierarchy built from the content tree: the level node's groups become areas
    /// and its maps sections. Section statistics come from the export data.
    /// </summary>
    public class ExportDataMapHierarchy : MapHierarchyBase
    {
        #region Properties
        /// <summary>
        /// The game view whose content tree and export data the hierarchy reads.
        /// </summary>
        public ConfigGameView GameView { get; private set; }

        /// <summary>
        /// The tools configuration (platforms and their build folders).
        /// </summary>
        public IConfig Config { get; private set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Builds the hierarchy for the level; a level missing from the content tree gives an
        /// empty hierarchy.
        /// </summary>
        public ExportDataMapHierarchy(ILevel level, ConfigGameView gv, IConfig config, MapStatStreamingCoordinator coordinator)
            : base(level, coordinator)
        {
            this.GameView = gv;
            this.Config = config;

            ContentNodeLevel levelNode = gv.Content.Root.FindAll(level.Name, "level").OfType<ContentNodeLevel>().FirstOrDefault();
            if (levelNode == null)
            {
                Log.Log__Warning("Level '{0}' wasn't found in the content tree.", level.Name);
                return;
            }
            this.AddChildNodes(levelNode, null);
        }
        #endregion // Constructor(s)

        #region Private Methods
        /// <summary>
        /// Adds an area for each group and a section for each map under the group, to the parent
        /// area, or to the top of the hierarchy when the parent is null.
        /// </summary>
        private void AddChildNodes(ContentNodeGroup group, MapArea parent)
        {
            foreach (ContentNode child in group.Children)
            {
                IMapNode node = null;
                if (child is ContentNodeMap)
                {
                    ContentNodeMap map = (ContentNodeMap)child;
                    SectionType type = (map.MapType == ContentNodeMap.MapSubType.Interior ? SectionType.Interior : SectionType.Exported);
                    node = (parent == null ? new MapSection(map.Name, type, this) : new MapSection(map.Name, type, parent));
                }
                else if (child is ContentNodeGroup)
                {
                    MapArea area = (parent == null ? new MapArea(child.Name, this) : new MapArea(child.Name, parent));
                    this.AddChildNodes((ContentNodeGroup)child, area);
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
    } // ExportDataMapHierarchy
} // LORVIVIO.Model.Map3 namespace
