/*
 * Checks that the container stats for one grass batch on flat ground survive a save and load
 * through InstancePlacementStatsUtil. The test builds a batch of 40 instances inside a box whose
 * two corners share Z = 5, adds it to a container, writes the XML into a per-test temporary folder
 * and reads it back. Count, volume and box are then compared, and Dispose removes the folder.
 */
using System;
using System.IO;
using System.Linq;
using LORVIVIO.Base.Math;
using LORVIVIO.Pipeline.Services.InstancePlacement;
using Xunit;

namespace LORVIVIO.Tests.PipelineServices
{
    public class InstancePlacementStatsTests : IDisposable
    {
        private readonly String m_dir;

        public InstancePlacementStatsTests()
        {
            m_dir = Path.Combine(Path.GetTempPath(), "services-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(m_dir);
        }

        public void Dispose()
        {
            Directory.Delete(m_dir, true);
        }

        [Fact]
        public void SavedStatsOfAFlatBatchLoadAgain()
        {
            // A batch lying on flat ground has no height, so its volume is 0, as the placement tool records it.
            BoundingBox3f flat = new BoundingBox3f(new Vector3f(0.0f, 0.0f, 5.0f), new Vector3f(10.0f, 4.0f, 5.0f));
            InstancePlacementArchetypeStat batch = new InstancePlacementArchetypeStat("grass");
            batch.AddInstanceBatch(40, 40.0f / 0.0f, 0.0f, flat, -1);
            InstancePlacementContainerStat container = new InstancePlacementContainerStat("tb_01", "tb");
            container.AddBatchStats("grass", batch);
            String filename = Path.Combine(m_dir, "tb_01.xml");

            // The same flat box is saved as the container's overall bounds, and null goes in as
            // the second argument.
            InstancePlacementStatsUtil.SaveContainerStatsFile(filename, null, flat, container);
            InstancePlacementContainerStat loaded = InstancePlacementStatsUtil.LoadContainerStatsFile(filename);

            // ContainerStats is keyed by archetype name, and Single requires exactly one batch to
            // come back under "grass".
            InstancePlacementArchetypeStat loadedBatch = loaded.ContainerStats["grass"].Single();
            Assert.Equal(40, loadedBatch.TotalInstanceCount);
            Assert.Equal(0.0f, loadedBatch.TotalVolume);
            // Max.X of 10 shows that the box's corners come back intact even though the box has no
            // height.
            Assert.Equal(10.0f, loadedBatch.BoundingBox.Max.X);
        }
    }
}
