using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using LORVIVIO.Base.Logging;

namespace LORVIVIO.SceneXml
{
    /// <summary>
    /// LOD Hierarchy definition; used for management the LOD hierarchies used
    /// by the Pipeline (such as between Asset Stats and Asset Validation).
    /// </summary>
    public class LODHierarchyDef
    {
        #region Variables
        /// <summary>
        /// Hierarchy name.
        /// </summary>
        private String m_Name;

        /// <summary>
        /// Parent target object.
        /// </summary>
        private TargetObjectDef m_Parent;

        /// <summary>
        /// Array of children target objects.
        /// </summary>
        private TargetObjectDef[] m_aChildren;

        /// <summary>
        /// Parent guid (linked resolved after loading).
        /// </summary>
        private Guid m_guidParent;

        /// <summary>
        /// Children guid's (links resolved after loading).
        /// </summary>
        private Guid[] m_guidChildren;
        #endregion // Variables

        #region Properties
        /// <summary>
        /// Hierarchy name.
        /// </summary>
        public String Name
        {
            get { return (this.m_Name); }
        }

        /// <summary>
        /// Parent target object.
        /// </summary>
        public TargetObjectDef Parent
        {
            get { return (this.m_Parent); }
        }

        /// <summary>
        /// Array of children target objects.
        /// </summary>
        public TargetObjectDef[] Children
        {
            get { return (this.m_aChildren); }
        }

        /// <summary>
        /// Array of sibling target objects (as children from our parent).
        /// </summary>
        public TargetObjectDef[] Siblings
        {
            get
            {
                // Don't forget to check for null parent!  This can occur someone
                // marks up an asset as HD but the bridge doesn't export a LOD 
                // parent/child relationship for the object.
                if (null != Parent && null != Parent.LOD && null != Parent.LOD.Children)
                    return (Parent.LOD.Children);
                else
                    return (new TargetObjectDef[]{});
            }
        }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Constructor; from parent and children guids.
        /// </summary>
        /// <param name="parent">Parent guid.</param>
        /// <param name="children">Children guids.</param>
        public LODHierarchyDef(Guid parent, Guid[] children)
        {
            // The children array is stored as passed, so a null here makes ResolveLinks throw when
            // it reads its Length.
            this.m_guidParent = parent;
            this.m_guidChildren = children;
        }

        /// <summary>
        /// Constructor; using an XPathNavigator object.
        /// </summary>
        /// <param name="navigator">XPathNavigator instance.</param>
        public LODHierarchyDef(XPathNavigator navigator)
        {
            // With XPathNavigator, a missing attribute comes back as an empty string, not null, so
            // the name becomes "" rather than staying null.
            string name = navigator.GetAttribute("name","");
            if (null != name)
                this.m_Name = name;

            // Only the parent and child paths are read here; the secondary expressions below are
            // not used by this constructor.
            ParseParent(navigator);
            ParseChildren(navigator);
        }

        /// <summary>
        /// Constructor; using an XmlTextReader object.
        /// </summary>
        /// <param name="reader">XmlTextReader instance.</param>
        public LODHierarchyDef(XmlTextReader reader)
        {
            // Start from an empty array so ResolveLinks works when no "children" element is
            // present.
            this.m_guidChildren = new Guid[] { };
            string name = reader.GetAttribute("name");
            if (null != name)
                this.m_Name = name;

            // An empty element has no end tag, so reading its start tag is enough to move past it.
            if (reader.IsEmptyElement)
            {
                reader.ReadStartElement();
                return;
            }

            // Advance past our initial element (e.g. "container" or "model")
            reader.ReadStartElement();

            // MoveToContent skips whitespace and comments; the loop ends at the end tag or at text
            // content.
            while (XmlNodeType.Element == reader.MoveToContent())
            {
                if (String.Equals("parent", reader.Name))
                {
                    ParseParent(reader);
                }
                else if (String.Equals("children", reader.Name))
                {
                    ParseChildren(reader);
                }
                else
                {
                    // Ensure we never get stuck if people are adding
                    // new custom nodes.
                    reader.Skip();
                }
            }

            // Trailing text is consumed before the end tag so that ReadEndElement finds the reader
            // on the end element.
            if (XmlNodeType.Text == reader.NodeType)
                reader.ReadString();
            if (XmlNodeType.EndElement == reader.NodeType)
                reader.ReadEndElement();
        }
        #endregion // Constructor(s)

        #region Public API
        /// <summary>
        /// Link scene object references after scene load.
        /// </summary>
        /// <param name="scene">Scene used to locate target object references.</param>
        public void ResolveLinks(Scene scene)
        {
            // Run only after the whole scene has loaded, since FindObject can only locate objects
            // that already exist in the scene.
            if (this.m_guidParent != Guid.Empty)
            {
                // An empty parent guid is never looked up, so m_Parent stays null; Siblings relies
                // on that null check.
                m_Parent = scene.FindObject(this.m_guidParent, false);
            }

            // The array keeps the length of the guid list, and empty guids are skipped without
            // advancing the index, so any null slots collect at the end rather than in place. For
            // example, guids {A, Empty, B} give {objA, objB, null}.
            m_aChildren = new TargetObjectDef[this.m_guidChildren.Length];
            int i = 0;
            foreach (Guid guidChild in this.m_guidChildren)
            {
                if (Guid.Empty == guidChild)
                    continue;

                m_aChildren[i] = scene.FindObject(guidChild, false);
                i++;
            }
        }
        #endregion // Public API

        #region Private Functions
        /// <summary>
        /// Parse a SceneXml element skipping all child element (recursively).
        /// </summary>
        /// <param name="reader">XmlTextReader instance.</param>
        private void ParseSkip(XmlTextReader reader)
        {
            // Consumes the current element and everything under it, leaving the reader just after
            // its end tag.
            if (reader.IsEmptyElement)
            {
                reader.ReadStartElement();
                return;
            }

            // Advance past our initial element (e.g. "material" or "node")
            reader.ReadStartElement();
            while (XmlNodeType.Element == reader.MoveToContent())
            {
                // Each nested element is consumed recursively, so nesting of any depth is passed
                // over.
                ParseSkip(reader);
            }
            if (XmlNodeType.Text == reader.NodeType)
                reader.ReadString();
            if (XmlNodeType.EndElement == reader.NodeType)
                reader.ReadEndElement();
        }

        /// <summary>
        /// Parse Guid from Xml attribute.  If it doesn't exist we return
        /// an empty Guid.
        /// </summary>
        /// <param name="reader">XmlTextReader instance.</param>
        /// <returns>Parsed Guid or an empty Guid.</returns>
        private Guid ParseAttribute(XmlTextReader reader)
        {
            string strGuid = reader.GetAttribute("guid");
            // Missing, empty or whitespace-only attributes give Guid.Empty. A malformed value
            // makes Guid.Parse throw FormatException.
            if (!String.IsNullOrWhiteSpace(strGuid) && !String.IsNullOrEmpty(strGuid))
            {
                return (Guid.Parse(strGuid));
            }
            return (new Guid());
        }

        /// <summary>
        /// Parse "parent" element.
        /// </summary>
        /// <param name="reader">XmlTextReader instance.</param>
        private void ParseParent(XmlTextReader reader)
        {
            // The attribute must be read before ParseSkip, because skipping moves the reader off
            // this element.
            Guid guidParent = ParseAttribute(reader);
            this.m_guidParent = guidParent;

            ParseSkip(reader);
        }

        /// <summary>
        /// Parse "children" element.
        /// </summary>
        /// <param name="reader">XmlTextReader instance.</param>
        private void ParseChildren(XmlTextReader reader)
        {
            // An empty "children" element leaves m_guidChildren as it was, which is the empty
            // array set by the reader constructor.
            if (reader.IsEmptyElement)
            {
                reader.ReadStartElement();
                return;
            }

            // Advance past our initial element (e.g. "children")
            reader.ReadStartElement();

            List<Guid> children = new List<Guid>();
            while (XmlNodeType.Element == reader.MoveToContent())
            {
                if (String.Equals("child", reader.Name))
                {
                    // The guid is read first, then ParseSkip moves past the child; elements with
                    // any other name are skipped without adding an entry.
                    children.Add(ParseAttribute(reader));
                }
                ParseSkip(reader);
            }
            // Duplicate and empty guids are kept in the list as they appear.
            this.m_guidChildren = children.ToArray();

            if (XmlNodeType.Text == reader.NodeType)
                reader.ReadString();
            if (XmlNodeType.EndElement == reader.NodeType)
                reader.ReadEndElement();
        }

        /// <summary>
        /// These compiled expressions are relative to the navigator's current node, the hierarchy
        /// element.
        /// </summary>
        private static readonly XPathExpression sC_s_xpath_XPathParent =
            XPathExpression.Compile("parent/@guid");
        private static readonly XPathExpression sC_s_xpath_XPathChild =
            XPathExpression.Compile("children/child/@guid");
        private static readonly XPathExpression sC_s_xpath_XPathSecondaryParent =
            XPathExpression.Compile("secondaryParent/@guid");
        private static readonly XPathExpression sC_s_xpath_XPathSecondaryChild =
            XPathExpression.Compile("secondaryChildren/child/@guid");

        /// <summary>
        /// Parse "parent" element.
        /// </summary>
        /// <param name="navigator">XPathNavigator instance.</param>
        private void ParseParent(XPathNavigator navigator)
        {
            XPathNodeIterator iter = navigator.Select(sC_s_xpath_XPathParent);
            // If several parent attributes match, the last one wins.
            while (iter.MoveNext())
            {
                if (typeof(String) == iter.Current.ValueType)
                {
                    String value = iter.Current.TypedValue as String;
                    // new Guid throws FormatException on a malformed string; the exception is not
                    // caught here.
                    this.m_guidParent = new Guid(value);
                }
            }
        }

        /// <summary>
        /// Parse "children" element.
        /// </summary>
        /// <param name="navigator">XPathNavigator instance.</param>
        private void ParseChildren(XPathNavigator navigator)
        {
            XPathNodeIterator iter = navigator.Select(sC_s_xpath_XPathChild);
            // Count is taken before iterating; a non-string match leaves its slot as Guid.Empty.
            this.m_guidChildren = new Guid[iter.Count];
            while (iter.MoveNext())
            {
                if (typeof(String) == iter.Current.ValueType)
                {
                    String value = iter.Current.TypedValue as String;
                    // CurrentPosition is 1-based, so the first match goes into index 0.
                    this.m_guidChildren[iter.CurrentPosition - 1] = new Guid(value);
                }
            }
        }
        #endregion // Private Functions
    }
} // LORVIVIO.SceneXml
