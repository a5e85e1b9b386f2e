/*
 * Matches each vertex of a target terrain mesh against the vertices of the target container and
 * its adjacent containers. A vertex snaps to a single vertex within a distance threshold; in edge
 * normalisation mode it may instead land on the segment between the two nearest vertices. Callers
 * register meshes through GetInfo and GetMesh, fill and Sort each ContainerMesh, then call
 * SetTarget, AddAdjacent, AddVertex and SetMode before Process. They read the per-vertex answers
 * with GetResultInfo. Process runs one worker thread per vertex. Each worker queries every
 * container, and each container queries every mesh except the one being processed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;
using System.IO;
using LORVIVIO.Base.Math;

namespace LORVIVIO.MaxUtils
{
    /// <summary>
    /// XML record for one container: its name, whether it receives normals, and the names of the
    /// containers next to it.
    /// </summary>
    [Serializable]
    public class ContainerEntry
    {
        [XmlAttribute("ContainerName")]
        public String ContainerName;

        [XmlAttribute("ReceivesNormals")]
        public bool ReceiveNormals;

        [XmlArray("AdjacencyContainers")]
        [XmlArrayItem("Container")]
        public List<String> AdjacentContainers;

        /// <summary>
        /// XmlSerializer needs a parameterless constructor. This one leaves AdjacentContainers
        /// null, unlike the two-argument constructor.
        /// </summary>
        public ContainerEntry()
        {
            ContainerName = null;
            ReceiveNormals = false;
            AdjacentContainers = null;
        }

        public ContainerEntry(String containerName, bool receiveNormals)
        {
            ContainerName = containerName;
            ReceiveNormals = receiveNormals;
            AdjacentContainers = new List<String>();
        }

        /// <summary>
        /// Requires AdjacentContainers to exist; the parameterless constructor does not create it.
        /// </summary>
        public void AddAdjacentContainer(String adjacentContainer)
        {
            AdjacentContainers.Add(adjacentContainer);
        }
    }

    /// <summary>
    /// Root of the adjacency XML file. Because of XmlElement, each entry is written as a flat
    /// Containers element with no wrapper element around the list.
    /// </summary>
    [Serializable]
    public class AdjacencyList
    {
        [XmlElement("Containers")]
        public List<ContainerEntry> m_Entries;

        public AdjacencyList()
        {
            m_Entries = new List<ContainerEntry>();
        }

        public ContainerEntry Add(String containerName, bool receiveNormals)
        {
            ContainerEntry entry = new ContainerEntry(containerName, receiveNormals);
            m_Entries.Add(entry);
            return entry;
        }

        /// <summary>
        /// Returns a copy, so changing the array does not change the stored entries.
        /// </summary>
        public ContainerEntry[] Entries
        {
            get
            {
                return m_Entries.ToArray();
            }
        }

        /// <summary>
        /// Uses the first entry whose name matches, ignoring case. An unknown container counts as
        /// not receiving normals.
        /// </summary>
        public bool IsReceiver(String containerName)
        {
            foreach (ContainerEntry entry in m_Entries)
            {
                if (String.Compare(entry.ContainerName, containerName, true) == 0)
                {
                    return entry.ReceiveNormals;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns null, not an empty array, for an unknown container, so callers can tell a
        /// missing container from one with no neighbours.
        /// </summary>
        public String[] GetAdjacencyList(String containerName)
        {
            foreach (ContainerEntry entry in m_Entries)
            {
                if (String.Compare(entry.ContainerName, containerName, true) == 0)
                {
                    return entry.AdjacentContainers.ToArray();
                }
            }
            return null;
        }

        /// <summary>
        /// Any failure, from a missing file to malformed XML, gives null after the reader is
        /// closed.
        /// </summary>
        public static AdjacencyList Load(String filename)
        {
            StreamReader reader = null;
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(AdjacencyList));
                reader = new StreamReader(filename);
                AdjacencyList list = (AdjacencyList)serializer.Deserialize(reader);
                reader.Close();
                return list;
            }
            catch (Exception)
            {
                if (reader != null)
                    reader.Close();
                return null;
            }
        }

        /// <summary>
        /// Errors are written to the console and not rethrown, so the caller gets no sign that a
        /// save failed.
        /// </summary>
        public static void Save(AdjacencyList list, String filename)
        {
            StreamWriter writer = null;
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(AdjacencyList));
                writer = new StreamWriter(filename);
                serializer.Serialize(writer, list);
                writer.Close();
            }
            catch (Exception ex)
            {
                if (writer != null)
                    writer.Close();
                System.Console.WriteLine(ex.Message);
            }
        }
    }

    /// <summary>
    /// Vertex tagged with its index in the source mesh. It sorts by X and then Y, so a sorted list
    /// can be scanned along X.
    /// </summary>
    public class VertexInfo : IComparable<VertexInfo>
    {
        public Vector3f m_Vertex;
        public int m_Index;

        public VertexInfo(int index, Vector3f vertex)
        {
            m_Index = index;
            m_Vertex = vertex;
        }

        /// <summary>
        /// Z is ignored, and comparing with null puts this vertex first. For example, (1,5) against
        /// (1,3) returns 1, because the X values tie and Y decides.
        /// </summary>
        public int CompareTo(VertexInfo other)
        {
            if (other == null)
            {
                return -1;
            }
            if (other.m_Vertex.X < this.m_Vertex.X)
            {
                return 1;
            }
            else if (other.m_Vertex.X == this.m_Vertex.X)
            {
                if (other.m_Vertex.Y < this.m_Vertex.Y)
                {
                    return 1;
                }
                else if (other.m_Vertex.Y == this.m_Vertex.Y)
                {
                    return 0;
                }
                else
                {
                    return -1;
                }
            }
            return -1;
        }
    }

    /// <summary>
    /// Outcome of one search. A distance of float.MaxValue and indices of -1 mean no match.
    /// BestSecondVertexIndex holds the runner-up vertex when one was measured, except for an
    /// edge-mode match within the threshold, where it is cleared.
    /// </summary>
    public class ResultInfo
    {
        public String BestContainer;
        public float BestDistance;
        public String BestMesh;
        public int BestVertexIndex;
        public int BestSecondVertexIndex;

        public ResultInfo()
        {
            BestContainer = null;
            BestMesh = null;
            BestDistance = float.MaxValue;
            BestVertexIndex = -1;
            BestSecondVertexIndex = -1;
        }

        public String GetBestContainer() { return BestContainer; }
        public String GetBestMesh() { return BestMesh; }
        public int GetBestVertexIndex() { return BestVertexIndex; }
        public int GetBestSecondVertexIndex() { return BestSecondVertexIndex; }
    }

    /// <summary>
    /// Vertices of one named mesh, unique by index. The nearest-vertex scan walks the list in X
    /// order, so Sort must run after the last AddVertex.
    /// </summary>
    public class ContainerMesh
    {
        public List<VertexInfo> m_Vertices;

        public ContainerMesh()
        {
            m_Vertices = new List<VertexInfo>();
        }

        /// <summary>
        /// The linear scan keeps the first vertex added for an index and silently drops any later
        /// vertex with the same index.
        /// </summary>
        public void AddVertex(int index, Vector3f vertex)
        {
            foreach (VertexInfo info in m_Vertices)
            {
                if (info.m_Index == index)
                {
                    return;
                }
            }
            m_Vertices.Add(new VertexInfo(index, vertex));
        }

        public void Sort()
        {
            m_Vertices.Sort();
        }

        /// <summary>
        /// Scans the X-sorted list and stops once a vertex is more than deltaThreshold and the
        /// second-closest distance to the right in X, since later ones cannot be closer. Returns a
        /// list position, not a vertex index; secondClosestIndex is the runner-up by distance, or
        /// -1 if only one vertex was measured.
        /// </summary>
        private int FindClosestVertexIndex(Vector3f vertex, float deltaThreshold, out float closestDistance, out int secondClosestIndex)
        {
            closestDistance = float.MaxValue;
            int closestIndex = -1;
            secondClosestIndex = -1;
            float secondClosestDistance = float.MaxValue;
            for (int count = 0; count < m_Vertices.Count; count++)
            {
                VertexInfo info = m_Vertices[count];
                if (((info.m_Vertex.X - vertex.X) > deltaThreshold) && ((info.m_Vertex.X - vertex.X) > secondClosestDistance))
                {
                    break;
                }
                float tempDist = (float)vertex.Dist(info.m_Vertex);
                if (tempDist < closestDistance)
                {
                    // The previous closest becomes the runner-up, and its distance and list
                    // position move together.
                    secondClosestDistance = closestDistance;
                    closestDistance = tempDist;
                    secondClosestIndex = closestIndex;
                    closestIndex = count;
                }
                else if (tempDist < secondClosestDistance)
                {
                    secondClosestDistance = tempDist;
                    secondClosestIndex = count;
                }

                // Stops as soon as any measured vertex is within the threshold, so vertices later
                // in X order are not measured.
                if (tempDist < deltaThreshold)
                {
                    break;
                }
            }
            return closestIndex;
        }

        // Match the closest vertex if it lies within the threshold; otherwise accept the closest pair
        // only when the vertex lies on the segment between them.
        public ResultInfo Process_EdgeNormalisation(Vector3f vertex)
        {
            ResultInfo info = new ResultInfo();
            float closestDistance = float.MaxValue;
            int secondClosestIndex = -1;
            int closestIndex = FindClosestVertexIndex(vertex, TerrainProcessing.EdgeNormalisation_DistanceThreshold, out closestDistance, out secondClosestIndex);
            if (closestIndex >= 0)
            {
                info.BestDistance = closestDistance;
                info.BestVertexIndex = m_Vertices[closestIndex].m_Index;
                if (secondClosestIndex >= 0)
                {
                    info.BestSecondVertexIndex = m_Vertices[secondClosestIndex].m_Index;
                }
            }
            // A vertex within the threshold is a plain vertex match, so the runner-up is dropped.
            if (closestDistance < TerrainProcessing.EdgeNormalisation_DistanceThreshold)
            {
                info.BestSecondVertexIndex = -1;
            }
            else
            {
                bool closestIsLerpedCorrectly = false;
                if (secondClosestIndex >= 0)
                {
                    // Given two points on a line (P0 and P1) and one arbitrary point (P), P lies on the segment
                    // if it is collinear with P0 and P1 and its projection falls between them.
                    Vector3f P0 = m_Vertices[closestIndex].m_Vertex;
                    Vector3f P1 = m_Vertices[secondClosestIndex].m_Vertex;
                    closestIsLerpedCorrectly = true;

                    // 2D cross product of P-P0 and P1-P0, using only X and Y. The collinearity
                    // tolerance of 0.0001 is absolute and is not scaled by the segment length.
                    float cross = ((vertex.Y - P0.Y) * (P1.X - P0.X)) - ((vertex.X - P0.X) * (P1.Y - P0.Y));

                    if (Math.Abs(cross) > 0.0001f)
                    {
                        closestIsLerpedCorrectly = false;
                    }

                    // Dot product of P-P0 with P1-P0. A negative value means P projects before P0,
                    // and a value above the squared length d21 means it projects past P1. For
                    // P0=(0,0), P1=(2,0) and P=(1,0), this gives 2 against 4, so P is on the
                    // segment; P=(3,0) gives 6 and is rejected.
                    float p21 = ((vertex.X - P0.X) * (P1.X - P0.X)) + ((vertex.Y - P0.Y) * (P1.Y - P0.Y));

                    if (p21 < 0.0f)
                    {
                        closestIsLerpedCorrectly = false;
                    }

                    float d21 = (P1.X - P0.X) * (P1.X - P0.X) + (P1.Y - P0.Y) * (P1.Y - P0.Y);

                    if (p21 > d21)
                    {
                        closestIsLerpedCorrectly = false;
                    }
                }
                // An off-segment result, or one with no runner-up, is reset to no match, so the
                // caller's distance comparison passes over this mesh.
                if (!closestIsLerpedCorrectly)
                {
                    info.BestDistance = float.MaxValue;
                    info.BestVertexIndex = -1;
                    info.BestSecondVertexIndex = -1;
                }
            }
            return info;
        }

        /// <summary>
        /// Reports the nearest vertex the scan found, however far away it is. The threshold is
        /// applied afterwards by ContainerInfo and by the worker thread. An empty mesh gives the
        /// default no-match result.
        /// </summary>
        public ResultInfo Process_VertexMatching(Vector3f vertex)
        {
            ResultInfo info = new ResultInfo();
            if (m_Vertices.Count > 0)
            {
                float closestDistance = float.MaxValue;
                int secondClosestIndex = -1;
                int closestIndex = FindClosestVertexIndex(vertex, TerrainProcessing.VertexMatching_DistanceThreshold, out closestDistance, out secondClosestIndex);
                if (closestIndex >= 0)
                {
                    info.BestDistance = closestDistance;
                    info.BestVertexIndex = m_Vertices[closestIndex].m_Index;
                    if (secondClosestIndex >= 0)
                    {
                        info.BestSecondVertexIndex = m_Vertices[secondClosestIndex].m_Index;
                    }
                }
            }
            return info;
        }
    }

    /// <summary>
    /// One container's meshes by name. GetMesh creates an empty mesh the first time a name is
    /// requested.
    /// </summary>
    public class ContainerInfo
    {
        public String ContainerName;
        public Dictionary<String, ContainerMesh> m_MeshDictionary;

        public ContainerInfo(String name)
        {
            ContainerName = name;
            m_MeshDictionary = new Dictionary<String, ContainerMesh>();
        }

        public ContainerMesh GetMesh(String meshName)
        {
            if (!m_MeshDictionary.ContainsKey(meshName))
            {
                m_MeshDictionary.Add(meshName, new ContainerMesh());
            }
            return m_MeshDictionary[meshName];
        }

        public ResultInfo Process_EdgeNormalisation(Vector3f vertex)
        {
            ResultInfo overallInfo = new ResultInfo();
            foreach (KeyValuePair<String, ContainerMesh> pair in m_MeshDictionary)
            {
                // Skips the mesh named CurrentMeshName, which Process sets to the mesh being
                // processed. The comparison is case-sensitive, and a null name means every mesh is
                // searched.
                if ((TerrainProcessing.CurrentMeshName == null) || (String.Compare(pair.Key, TerrainProcessing.CurrentMeshName) != 0))
                {
                    ResultInfo info = pair.Value.Process_EdgeNormalisation(vertex);
                    // Keeps the mesh with the smallest distance. On a tie, the mesh met first in
                    // enumeration order stays.
                    if (info.BestDistance < overallInfo.BestDistance)
                    {
                        overallInfo.BestMesh = pair.Key;
                        overallInfo.BestDistance = info.BestDistance;
                        overallInfo.BestVertexIndex = info.BestVertexIndex;
                        overallInfo.BestSecondVertexIndex = info.BestSecondVertexIndex;
                    }
                }
            }
            return overallInfo;           
        }

        public ResultInfo Process_VertexMatching(Vector3f vertex)
        {
            ResultInfo overallInfo = new ResultInfo();
            foreach (KeyValuePair<String, ContainerMesh> pair in m_MeshDictionary)
            {
                if ((TerrainProcessing.CurrentMeshName == null) || (String.Compare(pair.Key, TerrainProcessing.CurrentMeshName) != 0))
                {
                    ResultInfo info = pair.Value.Process_VertexMatching(vertex);
                    // Any mesh under the threshold replaces the one recorded before it, so the
                    // result is the last qualifying mesh in enumeration order, not the closest.
                    if( info.BestDistance < TerrainProcessing.VertexMatching_DistanceThreshold )
                    {
                        overallInfo.BestMesh = pair.Key;
                        overallInfo.BestDistance = info.BestDistance;
                        overallInfo.BestVertexIndex = info.BestVertexIndex;
                        overallInfo.BestSecondVertexIndex = info.BestSecondVertexIndex;
                    }
                }
            }
            return overallInfo;
        }
    }

    public class TerrainProcessing
    {
        /// <summary>
        /// These statics are read by every worker thread and shared by all instances, so they
        /// should only change between calls to Process.
        /// </summary>
        public static float EdgeNormalisation_DistanceThreshold = 0.01f;
        public static float VertexMatching_DistanceThreshold = 0.01f;
        /// <summary>
        /// Set by Process so that each container skips the mesh whose vertices are being matched.
        /// </summary>
        public static String CurrentMeshName = null;
        /// <summary>
        /// When true, the target container is searched as well as its neighbours.
        /// </summary>
        public static bool ProcessOnSelf = true;
        
        public Dictionary<String, ContainerInfo> m_Info;
        public ContainerInfo m_CurrentTarget;
        public String m_CurrentTargetName;
        public List<ContainerInfo> m_TargetAdjacentList;
        /// <summary>
        /// Vertices to match, keyed by their index in the target mesh. AddVertex throws on a
        /// repeated index because it uses Dictionary.Add.
        /// </summary>
        public Dictionary<int, Vector3f> m_VertexList;
        /// <summary>
        /// One result list per vertex index, written by the worker threads under a lock on this
        /// dictionary.
        /// </summary>
        public Dictionary<int, List<ResultInfo>> m_Results;
        public int m_MaxThreads;
        public List<Thread> m_ActiveThreads;
        
        private Dictionary<ProcessingMode, ParameterizedThreadStart> m_ProcessorDelegates;
        private ProcessingMode m_ProcessorMode;

        public TerrainProcessing()
        {
            m_CurrentTarget = null;
            m_Info = new Dictionary<string, ContainerInfo>();
            m_TargetAdjacentList = new List<ContainerInfo>();
            m_VertexList = new Dictionary<int, Vector3f>();
            m_Results = new Dictionary<int, List<ResultInfo>>();
            m_ActiveThreads = new List<Thread>();

            m_ProcessorMode = ProcessingMode.EdgeNormalisation;
            m_ProcessorDelegates = new Dictionary<ProcessingMode, ParameterizedThreadStart>();
            m_ProcessorDelegates.Add(ProcessingMode.EdgeNormalisation, ProcessThread_EdgeNormalisation);
            m_ProcessorDelegates.Add(ProcessingMode.VertexMatching, ProcessThread_VertexMatching);
            
            // Cap on concurrent worker threads: two more than the logical processor count, for
            // example 10 on an 8-processor machine.
            m_MaxThreads = Environment.ProcessorCount + 2;
        }

        public void SetMode(ProcessingMode mode)
        {
            m_ProcessorMode = mode;
        }

        /// <summary>
        /// Creates an empty ContainerInfo on first use, so asking for a name also registers it.
        /// </summary>
        public ContainerInfo GetInfo(String containerName)
        {
            if (!m_Info.ContainsKey(containerName))
            {
                m_Info.Add(containerName, new ContainerInfo(containerName));
            }
            return m_Info[containerName];
        }

        public bool IsRegistered(String name)
        {
            return m_Info.ContainsKey(name);
        }

        /// <summary>
        /// Forgets every registered container but leaves the target, neighbours, vertices and
        /// results in place.
        /// </summary>
        public void Clear()
        {
            m_Info.Clear();
        }

        public void ClearVertexList()
        {
            m_VertexList.Clear();
            m_Results.Clear();
        }

        /// <summary>
        /// Resets the neighbours, vertices and results for a new target. The name is not checked
        /// here, only later in Process, and the call returns true whatever the input.
        /// </summary>
        public bool SetTarget(String containerName)
        {
            m_TargetAdjacentList.Clear();
            ClearVertexList();
            m_CurrentTargetName = containerName;
            return true;
        }

        public bool AddAdjacent(String adjacentContainerName)
        {
            if (!m_Info.ContainsKey(adjacentContainerName))
            {
                m_Info.Add(adjacentContainerName, new ContainerInfo(adjacentContainerName));
            }
            // Adding the same name twice lists the container twice, so it is searched twice for
            // each vertex.
            m_TargetAdjacentList.Add(m_Info[adjacentContainerName]);
            return true;
        }

        public void AddVertex(int vertexIndex, Vector3f vertex)
        {
            m_VertexList.Add(vertexIndex, vertex);
        }

        /// <summary>
        /// Worker for one vertex. The argument is the boxed KeyValuePair of vertex index and
        /// position that Process passes to Thread.Start.
        /// </summary>
        public void ProcessThread_EdgeNormalisation(Object vertexObject)
        {
            KeyValuePair<int, Vector3f> pair = (KeyValuePair<int, Vector3f>)vertexObject;
            List<ResultInfo> info = new List<ResultInfo>();

            // info[0] is always overallBestInfo. A strictly closer result clears the list and
            // rewrites that entry, while an equal, real distance from another container is
            // appended as an extra entry.
            ResultInfo overallBestInfo = new ResultInfo();
            info.Add(overallBestInfo);
            
            List<ContainerInfo> containers = new List<ContainerInfo>();
            containers.AddRange(m_TargetAdjacentList);
            // When included, the target is searched last, after all the neighbours.
            if (ProcessOnSelf && (m_CurrentTarget != null))
            {
                containers.Add(m_CurrentTarget);
            }

            foreach (ContainerInfo container in containers)
            {
                ResultInfo result = container.Process_EdgeNormalisation(pair.Value);
                if (result != null)
                {
                    if (result.BestDistance < info[0].BestDistance)
                    {
                        info.Clear();
                        overallBestInfo.BestContainer = container.ContainerName;
                        overallBestInfo.BestMesh = result.BestMesh;
                        overallBestInfo.BestDistance = result.BestDistance;
                        overallBestInfo.BestVertexIndex = result.BestVertexIndex;
                        overallBestInfo.BestSecondVertexIndex = result.BestSecondVertexIndex;
                        info.Add(overallBestInfo);
                    }
                    else if (result.BestDistance != float.MaxValue && result.BestDistance == info[0].BestDistance)
                    {
                        ResultInfo validInfo = new ResultInfo();
                        validInfo.BestContainer = container.ContainerName;
                        validInfo.BestMesh = result.BestMesh;
                        validInfo.BestDistance = result.BestDistance;
                        validInfo.BestVertexIndex = result.BestVertexIndex;
                        validInfo.BestSecondVertexIndex = result.BestSecondVertexIndex;
                        info.Add(validInfo);
                    }
                }
            }

            // Dictionary is not thread-safe, so concurrent workers take turns writing here. Each
            // vertex index is written once, because the index keys are unique in m_VertexList.
            lock (m_Results)
            {
                m_Results.Add(pair.Key, info);
            }
        }

        /// <summary>
        /// Unlike edge mode, ties add no extra entries, so the list always holds exactly one
        /// ResultInfo.
        /// </summary>
        public void ProcessThread_VertexMatching(Object vertexObject)
        {
            KeyValuePair<int, Vector3f> pair = (KeyValuePair<int, Vector3f>)vertexObject;
            List<ResultInfo> info = new List<ResultInfo>();

            ResultInfo overallBestInfo = new ResultInfo();
            info.Add(overallBestInfo);

            List<ContainerInfo> containers = new List<ContainerInfo>();

            containers.AddRange(m_TargetAdjacentList);
            if (ProcessOnSelf && (m_CurrentTarget != null))
            {
                containers.Add(m_CurrentTarget);
            }

            foreach (ContainerInfo container in containers)
            {
                ResultInfo result = container.Process_VertexMatching(pair.Value);
                if (result != null)
                {
                    // Each container under the threshold overwrites the single entry. The last
                    // qualifying container in list order therefore wins, and the target comes last
                    // when it is included.
                    if (result.BestDistance < VertexMatching_DistanceThreshold)
                    {
                        info.Clear();
                        overallBestInfo.BestContainer = container.ContainerName;
                        overallBestInfo.BestMesh = result.BestMesh;
                        overallBestInfo.BestDistance = result.BestDistance;
                        overallBestInfo.BestVertexIndex = result.BestVertexIndex;
                        overallBestInfo.BestSecondVertexIndex = result.BestSecondVertexIndex;
                        info.Add(overallBestInfo);
                    }
                }
            }
            lock (m_Results)
            {
                m_Results.Add(pair.Key, info);
            }
        }

        /// <summary>
        /// Blocks until every vertex has a result. It dispatches one thread per vertex, at most
        /// m_MaxThreads at a time, and then joins the threads still running.
        /// </summary>
        public void Process(String meshName)
        {
            CurrentMeshName = meshName;
            // An unregistered target name ends the call without processing anything or clearing
            // earlier results.
            if (m_CurrentTargetName != null)
            {
                if (!m_Info.ContainsKey(m_CurrentTargetName))
                {
                    return;
                }
            }
            m_CurrentTarget = m_Info[m_CurrentTargetName];
            if (m_CurrentTarget == null)
            {
                return;
            }

            int index = 0;
            // The mode chosen by SetMode decides which worker method every thread runs.
            ParameterizedThreadStart currentDelegate = m_ProcessorDelegates[m_ProcessorMode];

            while (index < m_VertexList.Count)
            {
                // Drops finished threads. The loop counter steps back after RemoveAt so the thread
                // that moved into this slot is not skipped.
                for (int count = 0; count < m_ActiveThreads.Count; count++)
                {
                    Thread thread = m_ActiveThreads[count];
                    if (!thread.IsAlive)
                    {
                        m_ActiveThreads.RemoveAt(count);
                        count--;
                    }
                }

                // Starts workers until the cap is reached or every vertex has been dispatched.
                // ElementAt walks the vertex dictionary in its enumeration order.
                while (m_ActiveThreads.Count < m_MaxThreads)
                {
                    if (index >= m_VertexList.Count)
                    {
                        break;
                    }
                    Thread thread = new Thread(currentDelegate);
                    thread.Name = "Vertex Index " + index + " Processing Thread";
                    thread.Start(m_VertexList.ElementAt(index));
                    m_ActiveThreads.Add(thread);
                    index++;
                }
                // The short sleep keeps the dispatch loop from spinning while every slot is busy.
                Thread.Sleep(1);
            }

            // Waits for the threads still running after the last dispatch, so all results are
            // complete when Process returns.
            foreach (Thread thread in m_ActiveThreads)
            {
                thread.Join();
            }
        }

        /// <summary>
        /// Returns null for a vertex with no results, and otherwise a copy of its list. In edge
        /// mode the list may hold several tied entries.
        /// </summary>
        public ResultInfo[] GetResultInfo(int vertexIndex)
        {
            if (!m_Results.ContainsKey(vertexIndex))
            {
                return null;
            }

            return m_Results[vertexIndex].ToArray();
        }

        /// <summary>
        /// These setters write the static thresholds and the self-processing flag, so they affect
        /// every instance.
        /// </summary>
        public void SetVertexMatchingThreshold(float distance)
        {
            VertexMatching_DistanceThreshold = distance;
        }

        public void SetEdgeNormalisationThreshold(float distance)
        {
            EdgeNormalisation_DistanceThreshold = distance;
        }

        public void SetProcessSourceContainer(bool set)
        {
            ProcessOnSelf = set;
        }
    }
}
