using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using LORVIVIO.Base.Math;
using LORVIVIO.Model.Common.Map;

namespace LORVIVIO.Model.Asset
{
    /// <summary>
    /// 
    /// </summary>
    public class ChainingGraphNode : IChainingGraphNode
    {
        #region Constants
        /// <summary>
        /// Element name for this nodes position (x,y,z).
        /// </summary>
        private const String c_positionElement = "Position";

        /// <summary>
        /// Element name for which type of Entity this Node is attached to.
        /// </summary>
        private const String c_attachedToEntityTypeElement = "AttachedToEntityType";

        /// <summary>
        /// Element name for which ScenarioType is is attached to.
        /// </summary>
        private const String c_scenarioTypeElement = "ScenarioType";

        /// <summary>
        /// Element name for if the node has any incoming edges
        /// </summary>
        private const String c_hasIncomingEdgesElement = "HasIncomingEdges";

        /// <summary>
        /// Element name for if the node has any outgoing edges
        /// </summary>
        private const String c_hasOutgoingEdgesElement = @"HasOutgoingEdges";

        /// <summary>
        /// Position x attribute.
        /// </summary>
        private const String c_xAttribute = @"x";

        /// <summary>
        /// Position y attribute.
        /// </summary>
        private const String c_yAttribute = @"y";

        /// <summary>
        /// Position z attribute.
        /// </summary>
        private const String c_zAttribute = @"z";
        #endregion // Constants

        #region Properites
        /// <summary>
        /// Return the nodes position
        /// </summary>
        public Vector3f Position { get; private set; }

        /// <summary>
        /// Return the name of the type of entity that this node is attached to
        /// </summary>
        public String AttachedEntity { get; private set; }

        /// <summary>
        /// Return the name of the type of scenario type that this node is attached to
        /// </summary>
        public String ScenarioType { get; private set; }

        /// <summary>
        /// Return if this node is nodeIndexTo for any edges
        /// </summary>
        public bool HasIncomingEdges { get; private set; }

        /// <summary>
        /// Return if this node is nodeIndexFrom for any edges
        /// </summary>
        public bool HasOutgoingEdges { get; private set; }
        #endregion // Properites

        #region Constructor(s) / Destructor
        /// <summary>
        /// 
        /// </summary>
        /// <param name="xmlElem"></param>
        public ChainingGraphNode(XElement xmlElem)
        {
            // Every child element is optional; a node missing Position keeps the default Vector3f,
            // and missing text elements leave AttachedEntity and ScenarioType null.
            XElement positionElem = xmlElem.Element(c_positionElement);
            if (positionElem != null)
            {
                XAttribute posX = positionElem.Attribute(c_xAttribute);
                XAttribute posY = positionElem.Attribute(c_yAttribute);
                XAttribute posZ = positionElem.Attribute(c_zAttribute);
                // Position is set only when all three of x, y and z are present; a partial set is
                // ignored rather than filling the missing axes.
                if (posX != null && posY != null && posZ != null)
                {
                    // double.Parse uses the invariant culture and throws on malformed text, so a bad
                    // coordinate fails the whole node; the value is narrowed to float after
                    // parsing.
                    this.Position = new Vector3f((float)double.Parse(posX.Value, CultureInfo.InvariantCulture), (float)double.Parse(posY.Value, CultureInfo.InvariantCulture), (float)double.Parse(posZ.Value, CultureInfo.InvariantCulture));
                }
            }

            XElement aTypeElem = xmlElem.Element(c_attachedToEntityTypeElement);
            if (aTypeElem != null)
            {
                this.AttachedEntity = aTypeElem.Value;
            }

            XElement sTypeElem = xmlElem.Element(c_scenarioTypeElement);
            if (sTypeElem != null)
            {
                this.ScenarioType = sTypeElem.Value;
            }

            // The edge flags come from a "value" attribute, not element text; a missing or
            // unparsable attribute leaves the flag false.
            XElement heElem = xmlElem.Element(c_hasIncomingEdgesElement);
            if (heElem != null)
            {
                bool hasIncoming = false;
                XAttribute valueAtt = heElem.Attribute("value");
                if (valueAtt != null && bool.TryParse(valueAtt.Value, out hasIncoming))
                {
                    this.HasIncomingEdges = hasIncoming;
                }
            }

            XElement hfElem = xmlElem.Element(c_hasOutgoingEdgesElement);
            if (hfElem != null)
            {
                bool hasOutgoing = false;
                XAttribute valueAtt = hfElem.Attribute("value");
                if (valueAtt != null && bool.TryParse(valueAtt.Value, out hasOutgoing))
                {
                    this.HasOutgoingEdges = hasOutgoing;
                }
            }
        }
        #endregion // Constructor(s) / Destructor
    }

    /// <summary>
    /// 
    /// </summary>
    public class ChainingGraphEdge : IChainingGraphEdge
    {
        #region Constants
        /// <summary>
        /// Element name for this edges nodeIndexFrom
        /// </summary>
        private const String c_fromElement = "NodeIndexFrom";

        /// <summary>
        /// Element name for this edges nodeIndexTo
        /// </summary>
        private const String c_toElement = "NodeIndexTo";

        /// <summary>
        /// Element name for this edges NavMode
        /// </summary>
        private const String c_navModeElement = "NavMode";

        /// <summary>
        /// Element name for this edges NavSpeed
        /// </summary>
        private const String c_navSpeedElement = "NavSpeed";
        #endregion // Constants

        #region Properites
        /// <summary>
        /// Return the index for the node in the graph that this edge describes the from point for
        /// </summary>
        public int NodeIndexFrom { get; private set; }

        /// <summary>
        /// Return the index for the node in the graph that this edge describes the to point for
        /// </summary>
        public int NodeIndexTo { get; private set; }

        /// <summary>
        /// Return the navigation mode to use to navigate along this edge
        /// </summary>
        public String NavMode { get; private set; }

        /// <summary>
        /// Return the navigation speed to use to navigate along this edge
        /// </summary>
        public String NavSpeed { get; private set; }        
        #endregion // Properites

        #region Constructor(s) / Destructor
        /// <summary>
        /// 
        /// </summary>
        /// <param name="xmlElem"></param>
        public ChainingGraphEdge(XElement xmlElem)
        {
            // -1 marks an index that was absent or not an integer; the graph builder indexes
            // ChainedNodes with it directly, so such an edge makes path building throw.
            this.NodeIndexFrom = -1;
            XElement fromElem = xmlElem.Element(c_fromElement);
            if (fromElem != null)
            {
                int positionValue = -1;
                XAttribute valueAtt = fromElem.Attribute("value");
                if (valueAtt != null && int.TryParse(valueAtt.Value, out positionValue))
                {
                    this.NodeIndexFrom = positionValue;
                }
            }

            this.NodeIndexTo = -1;
            XElement toElem = xmlElem.Element(c_toElement);
            if (toElem != null)
            {
                int positionValue = -1;
                XAttribute valueAtt = toElem.Attribute("value");
                if (valueAtt != null && int.TryParse(valueAtt.Value, out positionValue))
                {
                    this.NodeIndexTo = positionValue;
                }
            }

            XElement navModeElem = xmlElem.Element(c_navModeElement);
            if (navModeElem != null)
            {
                this.NavMode = navModeElem.Value;
            }

            XElement navSpeedElem = xmlElem.Element(c_navSpeedElement);
            if (navSpeedElem != null)
            {
                this.NavSpeed = navSpeedElem.Value;
            }
        }
        #endregion // Constructor(s) / Destructor
    }

    /// <summary>
    /// 
    /// </summary>
    public class ChainingGraph : IChainingGraph
    {
        #region Properties
        /// <summary>
        /// 
        /// </summary>
        public String SourceFile { get; private set; }

        public List<IChainingGraphNode> ChainedNodes { get; private set; }

        public List<IChainingGraphEdge> ChainedEdges { get; private set; }
    
        public List<LinkedList<IChainingGraphNode>> ChainedPaths { get; private set; }
        #endregion // Properties

        #region Constructor(s) / Destructor
        /// <summary>
        /// 
        /// </summary>
        /// <param name="xmlElem"></param>
        /// <param name="sourceFile"></param>
        public ChainingGraph(XElement xmlElem, String sourceFile)
        {
            this.SourceFile = sourceFile;
            this.ChainedNodes = new List<IChainingGraphNode>();
            this.ChainedEdges = new List<IChainingGraphEdge>();
            this.ChainedPaths = new List<LinkedList<IChainingGraphNode>>();

            // All nodes are read before any edge so edge indices can refer to nodes regardless of
            // element order in the file; the "Nodes" and "Edges" names match case-insensitively.
            foreach (XElement elem in xmlElem.Elements())
            {
                if (String.Compare(elem.Name.LocalName, "Nodes", true) == 0)
                {
                    foreach (XElement scenarioElem in elem.Elements())
                    {
                        // A node's list position is its index, which is what NodeIndexFrom and
                        // NodeIndexTo refer to; reordering this list would re-point every edge.
                        this.ChainedNodes.Add(new ChainingGraphNode(scenarioElem));
                    }
                }
            }

            foreach (XElement elem in xmlElem.Elements())
            {
                if (String.Compare(elem.Name.LocalName, "Edges", true) == 0)
                {
                    foreach (XElement scenarioElem in elem.Elements())
                    {
                        this.ChainedEdges.Add(new ChainingGraphEdge(scenarioElem));
                    }
                }
            }

            // With no edges, ChainedPaths stays empty even when nodes exist, so unconnected nodes
            // never appear in a path.
            if (this.ChainedEdges.Count > 0)
            {
                // edgeRead[i] and nodeUsed[n] run parallel to ChainedEdges and ChainedNodes; both
                // start all false.
                List<bool> edgeRead = new List<bool>(new bool[this.ChainedEdges.Count]);
                List<bool> nodeUsed = new List<bool>(new bool[this.ChainedNodes.Count]);

                int index = 0;
                IChainingGraphEdge edge = this.ChainedEdges[0];
                // The loop ends only when every edge has been marked read; each pass marks exactly
                // one edge, so it runs once per edge.
                while (true)
                {
                    int clearCount = 0;
                    foreach (bool item in edgeRead.Where(item => item))
                    {
                        clearCount++;
                    }

                    if (clearCount >= edgeRead.Count)
                    {
                        break;
                    }

                    // Out-of-range indices, including -1 from a missing element, throw
                    // ArgumentOutOfRangeException here.
                    IChainingGraphNode startNode = this.ChainedNodes[edge.NodeIndexFrom];
                    IChainingGraphNode endNode = this.ChainedNodes[edge.NodeIndexTo];
                    LinkedList<IChainingGraphNode> path = null;
                    LinkedListNode<IChainingGraphNode> startInPath = null;
                    // The start node is sought by reference in existing paths so an edge
                    // continuing a chain extends it rather than starting a new one; only the first
                    // path holding the node is used.
                    foreach (LinkedList<IChainingGraphNode> chainedPath in this.ChainedPaths)
                    {
                        if (chainedPath.Contains(startNode))
                        {
                            path = chainedPath;
                            startInPath = path.Find(startNode);
                            break;                            
                        }
                    }

                    if (path != null && startInPath.Next == null)
                    {
                        // Appending after the start node keeps the chain ordered; a branch from a
                        // node that already has a successor opens a new path instead.
                        path.AddAfter(startInPath, endNode);
                    }
                    else
                    {
                        // A new path is opened with both ends when the start node belongs to no
                        // existing path, e.g. edges 0→1 then 5→6 give paths [0,1] and [5,6].
                        path = new LinkedList<IChainingGraphNode>();
                        LinkedListNode<IChainingGraphNode> first = path.AddFirst(startNode);
                        path.AddAfter(first, endNode);
                        this.ChainedPaths.Add(path);
                    }

                    edgeRead[index] = true;
                    nodeUsed[edge.NodeIndexFrom] = true;
                    bool found = false;
                    // Following the chain stops once the target node has already been a start,
                    // which keeps a cycle from being walked forever.
                    if (nodeUsed[edge.NodeIndexTo] == false)
                    {
                        for (int i = 0; i < this.ChainedEdges.Count; ++i)
                        {
                            // The first edge leaving the target node is taken even if it was
                            // already read; it is then processed again, and the loop still ends
                            // because it counts read edges.
                            if (this.ChainedEdges[i].NodeIndexFrom == edge.NodeIndexTo)
                            {
                                edge = this.ChainedEdges[i];
                                index = i;
                                found = true;
                                break;
                            }
                        }
                    }

                    // When the chain cannot continue, the lowest-indexed unread edge starts the
                    // next pass; if none remain, the check at the loop top exits.
                    if (found == false)
                    {
                        for (int i = 0; i < edgeRead.Count; ++i)
                        {
                            if (edgeRead[i] == false)
                            {
                                edge = this.ChainedEdges[i];
                                index = i;
                                break;
                            }
                        }
                    }
                }
            }
        }
        #endregion // Constructor(s) / Destructor
    }
} // LORVIVIO.Model.Asset namespace
