// Stand-in for the native configParser content tree: the content model and its nodes, read from and written to
// the project's content XML file. Each element is a node (its element name is the node type), its attributes are
// the node's settings, nested elements are its children, and the "inputs" attribute names the nodes it depends on.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

// Each native struct's slot (m_Object) is written through pointers by NativeHandle, never by assignment.
#pragma warning disable 0649

namespace configParser
{
    public struct ContentModel { internal IntPtr m_Object; }
    public struct ContentNode { internal IntPtr m_Object; }
    public struct ContentNodeFile { internal IntPtr m_Object; }
    public struct ContentNodeGroup { internal IntPtr m_Object; }
    public struct ContentNodeLevel { internal IntPtr m_Object; }
    public struct ContentNodeLevelImage { internal IntPtr m_Object; }
    public struct ContentNodeTemplateFileEach { internal IntPtr m_Object; }

    public struct ContentNodeMap
    {
        /// <summary>Map subtype, stored in the node's "type" attribute by name.</summary>
        public enum eMapType
        {
            Unknown = 0,
            Props = 1,
            Interior = 2,
            Container = 3,
            ContainerProps = 4,
            ContainerLod = 5,
            ContainerOccl = 6,
            AssetCombine = 7,
            Imposter = 8,
            ImposterProcessing = 9
        }

        internal IntPtr m_Object;
    }

    /// <summary>One node of the tree.</summary>
    internal sealed unsafe class NodeData
    {
        public string Type;
        public string Filename;
        public NodeData Parent;
        public int Line;
        public readonly Dictionary<string, string> Attributes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public readonly List<NodeData> Children = new List<NodeData>();
        public readonly List<NodeData> Inputs = new List<NodeData>();
        public ContentNode* Native;
        public ContentModelData Model;

        public string Get(string name)
        {
            string value;
            return Attributes.TryGetValue(name, out value) ? value : String.Empty;
        }

        public bool GetBool(string name, bool fallback)
        {
            string value = Get(name);
            return value.Length == 0 ? fallback : Boolean.Parse(value);
        }

        public void Set(string name, object value)
        {
            Attributes[name] = value is bool ? ((bool)value ? "true" : "false") : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
        }

        public static NodeData Of(void* node)
        {
            return NativeHandle.Get<NodeData>(node);
        }
    }

    /// <summary>
    /// The content model: the tree read from one content file. A node's "path" is its directory, relative to its
    /// parent's directory; the root's is relative to the base directory (the export directory).
    /// </summary>
    internal sealed unsafe class ContentModelData
    {
        public readonly string Filename;
        public readonly string BaseDirectory;
        public readonly ContentModel* Native;
        public NodeData Root;
        private readonly List<NodeData> m_AllNodes = new List<NodeData>();

        public ContentModelData(string filename, string baseDirectory)
        {
            Filename = filename;
            BaseDirectory = baseDirectory;
            Native = (ContentModel*)NativeHandle.New(this);
            Load();
        }

        /// <summary>
        /// Reads the file into a new tree. Nodes of an earlier read stay allocated until Release, so pointers
        /// handed out before stay valid.
        /// </summary>
        public void Load()
        {
            XDocument document = XDocument.Load(Filename, LoadOptions.SetLineInfo);
            Dictionary<string, NodeData> byName = new Dictionary<string, NodeData>(StringComparer.OrdinalIgnoreCase);
            List<KeyValuePair<NodeData, string>> links = new List<KeyValuePair<NodeData, string>>();
            Root = Read(document.Root, byName, links);
            foreach (KeyValuePair<NodeData, string> link in links)
            {
                foreach (string name in link.Value.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    NodeData input;
                    if (byName.TryGetValue(name.Trim(), out input))
                        link.Key.Inputs.Add(input);
                }
            }
        }

        private NodeData Read(XElement element, Dictionary<string, NodeData> byName, List<KeyValuePair<NodeData, string>> links)
        {
            NodeData node = new NodeData();
            node.Type = element.Name.LocalName;
            node.Filename = Filename;
            node.Line = ((IXmlLineInfo)element).LineNumber;
            foreach (XAttribute attribute in element.Attributes())
            {
                if (attribute.Name.LocalName == "inputs")
                    links.Add(new KeyValuePair<NodeData, string>(node, attribute.Value));
                else
                    node.Attributes[attribute.Name.LocalName] = attribute.Value;
            }
            string name = node.Get("name");
            if (name.Length > 0 && !byName.ContainsKey(name))
                byName[name] = node;
            foreach (XElement child in element.Elements())
            {
                NodeData childNode = Read(child, byName, links);
                childNode.Parent = node;
                node.Children.Add(childNode);
            }
            node.Model = this;
            node.Native = (ContentNode*)NativeHandle.New(node);
            m_AllNodes.Add(node);
            return node;
        }

        /// <summary>Writes the current tree back to the content file.</summary>
        public bool SaveXml()
        {
            try
            {
                new XDocument(Write(Root)).Save(Filename);
                return true;
            }
            catch (System.IO.IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }

        private static XElement Write(NodeData node)
        {
            XElement element = new XElement(node.Type);
            foreach (KeyValuePair<string, string> attribute in node.Attributes)
                element.SetAttributeValue(attribute.Key, attribute.Value);
            if (node.Inputs.Count > 0)
                element.SetAttributeValue("inputs", String.Join(",", node.Inputs.Select(i => i.Get("name"))));
            foreach (NodeData child in node.Children)
                element.Add(Write(child));
            return element;
        }

        /// <summary>The node's directory: its path under its ancestors' paths, under the base directory.</summary>
        public string AbsoluteDirectory(NodeData node)
        {
            string parent = node.Parent == null ? BaseDirectory : AbsoluteDirectory(node.Parent);
            return System.IO.Path.GetFullPath(System.IO.Path.Combine(parent, node.Get("path")));
        }

        public void Release()
        {
            foreach (NodeData node in m_AllNodes)
                NativeHandle.Delete(node.Native);
            m_AllNodes.Clear();
            NativeHandle.Delete(Native);
        }
    }
}
