/*
 * Exercises the two ways TerrainProcessing matches the vertices of a target container against the
 * meshes of its adjacent containers. Each test registers containers and meshes through GetInfo and
 * GetMesh, sorts the mesh, names the target and its neighbour, adds the target's vertices, then
 * runs Process. It then reads one ResultInfo per added vertex. Edge normalisation reports either
 * the nearest vertex, or the two ends of the edge a vertex lies on. Vertex matching reports only
 * vertices close enough.
 */
using LORVIVIO.Base.Math;
using LORVIVIO.MaxUtils;
using Xunit;

namespace LORVIVIO.Tests.MaxUtils
{
    /// <summary>
    /// Normal stitching between containers: the target container's vertices are matched against
    /// the meshes of its adjacent container "b", whose edge runs from (1,0,0) (index 10) to
    /// (1,2,0) (index 11).
    /// </summary>
    public class TerrainProcessingTests
    {
        /// <summary>
        /// Builds the shared setup. Container b gets one mesh whose vertices are added with index
        /// 11 first and then sorted. Container a is registered through GetInfo before SetTarget
        /// names it.
        /// </summary>
        private static TerrainProcessing Terrain(ProcessingMode mode)
        {
            TerrainProcessing terrain = new TerrainProcessing();
            terrain.SetMode(mode);
            ContainerMesh mesh = terrain.GetInfo("b").GetMesh("b_mesh");
            mesh.AddVertex(11, new Vector3f(1, 2, 0));
            mesh.AddVertex(10, new Vector3f(1, 0, 0));
            mesh.Sort();
            terrain.GetInfo("a");
            terrain.SetTarget("a");
            terrain.AddAdjacent("b");
            return terrain;
        }

        [Fact]
        public void EdgeNormalisationMatchesAVertexOrTheEdgeAVertexLiesOn()
        {
            TerrainProcessing terrain = Terrain(ProcessingMode.EdgeNormalisation);
            // This vertex sits exactly on index 11 at (1,2,0).
            terrain.AddVertex(0, new Vector3f(1, 2, 0));
            // (1,1.2,0) lies on the edge between index 10 at y=0 and index 11 at y=2. It is 1.2
            // from index 10 and 0.8 from index 11.
            terrain.AddVertex(1, new Vector3f(1, 1.2f, 0));
            // (5,5,0) is far from container b, so it is expected to get a result with no
            // container.
            terrain.AddVertex(2, new Vector3f(5, 5, 0));
            terrain.Process("a_mesh");

            ResultInfo onVertex = terrain.GetResultInfo(0)[0];
            Assert.Equal("b", onVertex.GetBestContainer());
            Assert.Equal("b_mesh", onVertex.GetBestMesh());
            Assert.Equal(11, onVertex.GetBestVertexIndex());
            // A second index of -1 means the vertex matched a single mesh vertex rather than an
            // edge.
            Assert.Equal(-1, onVertex.GetBestSecondVertexIndex());

            ResultInfo onEdge = terrain.GetResultInfo(1)[0];
            Assert.Equal(11, onEdge.GetBestVertexIndex());
            Assert.Equal(10, onEdge.GetBestSecondVertexIndex());
            // 0.8 is the gap to the nearer end, index 11 (2 - 1.2), which is why 11 is the best
            // index and 10 the second.
            Assert.Equal(0.8f, onEdge.BestDistance, 4);

            ResultInfo off = terrain.GetResultInfo(2)[0];
            Assert.Null(off.GetBestContainer());
            Assert.Equal(-1, off.GetBestVertexIndex());
        }

        [Fact]
        public void EdgeNormalisationFindsTheFarEndOfAnEdgeAlongX()
        {
            // The edge runs along X from (0,0,0) (index 20) to (2,0,0) (index 21); the vertex lies
            // on it, nearer the lower-X end.
            TerrainProcessing terrain = new TerrainProcessing();
            terrain.SetMode(ProcessingMode.EdgeNormalisation);
            ContainerMesh mesh = terrain.GetInfo("b").GetMesh("b_mesh");
            mesh.AddVertex(21, new Vector3f(2, 0, 0));
            mesh.AddVertex(20, new Vector3f(0, 0, 0));
            mesh.Sort();
            terrain.GetInfo("a");
            terrain.SetTarget("a");
            terrain.AddAdjacent("b");
            // At x=0.5 the vertex is 0.5 from index 20 and 1.5 from index 21. So 20 is expected as
            // the best index even though 21 was added first.
            terrain.AddVertex(0, new Vector3f(0.5f, 0, 0));
            terrain.Process("a_mesh");

            ResultInfo onEdge = terrain.GetResultInfo(0)[0];
            Assert.Equal("b", onEdge.GetBestContainer());
            Assert.Equal(20, onEdge.GetBestVertexIndex());
            Assert.Equal(21, onEdge.GetBestSecondVertexIndex());
        }

        [Fact]
        public void VertexMatchingTakesOnlyVerticesWithinTheThreshold()
        {
            TerrainProcessing terrain = Terrain(ProcessingMode.VertexMatching);
            // (1,0.005,0) is only 0.005 from index 10, so it matches that vertex.
            terrain.AddVertex(0, new Vector3f(1, 0.005f, 0));
            // (1,1.2,0) is 1.2 from index 10 and 0.8 from index 11. Both are too far for vertex
            // matching, so this vertex gets a result with no container.
            terrain.AddVertex(1, new Vector3f(1, 1.2f, 0));
            terrain.Process("a_mesh");

            Assert.Equal(10, terrain.GetResultInfo(0)[0].GetBestVertexIndex());
            Assert.Equal("b", terrain.GetResultInfo(0)[0].GetBestContainer());
            Assert.Null(terrain.GetResultInfo(1)[0].GetBestContainer());
            // Only vertices 0 and 1 were added, so there is no result list for index 2 and
            // GetResultInfo returns null.
            Assert.Null(terrain.GetResultInfo(2));
        }
    }
}
