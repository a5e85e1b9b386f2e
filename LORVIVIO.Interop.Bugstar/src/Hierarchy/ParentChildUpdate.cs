using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace LORVIVIO.Interop.Bugstar.Hierarchy
{
    public class ParentChildUpdate
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public ParentChildUpdate()
        {
            Children = new List<Bug>();
        }

        /// <summary>
        /// Children to update
        /// </summary>
        public List<Bug> Children { get; set; }

        /// <summary>
        /// Comment
        /// </summary>
        public String Comment { get; set; }

        /// <summary>
        /// Parent bug to update
        /// </summary>
        public Bug Parent { get; set; }

        /// <summary>
        /// Uid of the parent bug
        /// </summary>
        public UInt32 Uid { get; set; }

        /// <summary>
        /// Action we are trying to perform
        /// </summary>
        public ParentChildUpdateAction ParentChildUpdateAction { get; set; }

        /// <summary>
        /// Email notification must be explicitly set true (default is false).
        /// </summary>
        public bool EmailNotification { get; set; }

        /// <summary>
        /// Serialize the update to XML.
        /// </summary>
        /// <returns></returns>
        public String Serialize()
        {
            // Each child becomes one <id> element under <children>, in list order; an empty list
            // still writes an empty <children> element.
            XElement childrenNode = new XElement("children");
            foreach (Bug c in Children)
            {
                childrenNode.Add(new XElement("id", c.Id));
            }

            // Parent must be set before calling, since Parent.Id is read directly.
            // ParentChildUpdateAction is not written into this XML.
            XElement node = new XElement("UpdateSubAsset",
                new XElement("uid", Uid),
                childrenNode,
                new XElement("parent", Parent.Id),
                new XElement("comment", Comment),
                new XElement("doNotEmail", (!EmailNotification).ToString().ToLower()));
            return node.ToString();
        }
    }
} // LORVIVIO.Interop.Bugstar.Hierarchy namespace
