/*
 * Collects per-archetype placement statistics for one container and region, to be written out
 * alongside a preview image. The constructor fixes the container stat and world extents.
 * AddBatchList may be called repeatedly, adding one archetype stat per batch into the same
 * container stat. SaveStats then writes everything collected so far.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LORVIVIO.Pipeline.Services.Metadata;
using LORVIVIO.SceneXml;
using LORVIVIO.SceneXml.MapExport;
using LORVIVIO.Pipeline.Services.InstancePlacement;
using LORVIVIO.Base.Math;

namespace LORVIVIO.Pipeline.InstancePlacementProcessor
{
    /// <summary>
    /// Class responsible for setting up archetype statistics to use with the image preview
    /// </summary>
    public class InstanceStats
    {
        InstancePlacementContainerStat containerStats;
        InstancePlacementSerialiserOptions placementOptions;
        BoundingBox3f worldExtents;

        public InstanceStats(BoundingBox3f extents, InstancePlacementSerialiserOptions options,
            String container, String region)
        {
            containerStats = new InstancePlacementContainerStat(container, region);
            worldExtents = extents;
            placementOptions = options;
        }

        public void AddBatchList(List<InstancedEntityList> batchList)
        {
            String archetypeName;
            Int32 entityCount;
            Vector3f archetypeBBoxSize;
            Single archetypeBBoxArea;
            Single archetypeDensity;
            BoundingBox3f bbox;
            InstancePlacementArchetypeStat archetypeStat;
            foreach (InstancedEntityList instanceList in batchList)
            {
                // The name comes from the first entity only, so each batch must hold at least one
                // entity.
                archetypeName = instanceList[0].ArchetypeName;
                entityCount = instanceList.Count;
                bbox = instanceList.BoundingBox;
                archetypeBBoxSize = (instanceList.BoundingBox.Max - instanceList.BoundingBox.Min);
                // Despite the name, this is the box volume, e.g. extents 2, 3 and 4 give 24. A box
                // with zero extent on any axis gives 0.
                archetypeBBoxArea = (archetypeBBoxSize.X * archetypeBBoxSize.Y * archetypeBBoxSize.Z);
                // Entities per unit of volume, e.g. 48 entities in a volume of 24 give 2. A zero
                // volume makes this float division return infinity.
                archetypeDensity = ((float)entityCount / (float)archetypeBBoxArea);

                archetypeStat = new InstancePlacementArchetypeStat(archetypeName);

                archetypeStat.ListColour = instanceList.ListColour;
                archetypeStat.AddInstanceBatch(entityCount, archetypeDensity, archetypeBBoxArea, bbox, -1);
                // Each batch is filed under its archetype name in the shared container stat that
                // SaveStats writes.
                containerStats.AddBatchStats(archetypeName, archetypeStat);
            }
        }

        public void SaveStats(String statsFilename, String imageFilename)
        {
            InstancePlacementStatsUtil.SaveContainerStatsFile(statsFilename, imageFilename, worldExtents, containerStats);
        }
    }
}
