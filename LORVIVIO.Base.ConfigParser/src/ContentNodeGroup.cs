/*
 * A content node that holds an ordered list of child nodes and adds recursive tree operations to
 * the base node. Searches walk the children depth first, by name and optionally by type, and
 * return either the first hit or every hit. ResolveInputNodes runs on the children before the
 * group resolves itself. AddChild updates the native group first, then the managed list, then
 * notifies the model.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.ExceptionServices;

namespace LORVIVIO.Base.ConfigParser
{
    /// <summary>
    /// Group content node.
    /// </summary>
    public partial class ContentNodeGroup : ContentNode
    {
        #region Members

        /// <summary>
        /// Children appear in the order they were added. Children and the searches work on array
        /// copies, so callers cannot modify this list through them.
        /// </summary>
        protected List<ContentNode> m_aChildren;
        #endregion

        #region Properties

        [Category("Group")]
        [Description("Group raw relative directory.")]
        public unsafe string RawRelativePath
        {
            get
            {
                sbyte* dir = Module1.ContentNodeGroup_GetRawRelativeDirectory(this.CastPtr());
                return new string(dir);
            }
        }

        [Browsable(false)]
        [Category("Group")]
        [Description("Children.")]
        public ContentNode[] Children
        {
            get
            {
                return this.m_aChildren.ToArray();
            }
        }
        #endregion

        #region Constructor(s)

        public ContentNodeGroup(ContentNodeGroup group)
          : base(group)
        {
            // base(group) has already copied parent, native pointer, model, inputs and outputs.
            // The children list is copied shallowly, so both groups share the same child objects.
            bool success = false;
            try
            {
                this.m_aChildren = new List<ContentNode>();
                this.m_aChildren.AddRange(group.m_aChildren.ToArray());
                success = true;
            }
            finally
            {
                // If copying the children throws, base.Dispose(true) clears the partly built
                // node's native pointer before the exception propagates.
                if (!success)
                    base.Dispose(true);
            }
        }


        private void dispose_Unmanaged()
        {
        }
        #endregion

        #region Public Functions

        /// <summary>
        /// For a root holding group G, which holds leaf L, the resolve order is L, G, root.
        /// </summary>
        public override void ResolveInputNodes()
        {
            foreach (ContentNode contentNode in this.m_aChildren)
                contentNode.ResolveInputNodes();
            base.ResolveInputNodes();
        }


        /// <summary>
        /// FindFirst content node by name and type.
        /// </summary>
        /// <param name="name">Node name</param>
        /// <param name="type">Node type</param>
        /// <returns></returns>
        public unsafe ContentNode FindFirst(string name, string type)
        {
            // The group tests itself first. It matches for any type when type is empty; otherwise
            // type must equal the GetExceptionTypeName string exactly (case-sensitive), while name
            // ignores case. Neither argument may be null.
            sbyte* nodeName = Module1.ContentNode_GetName((configParser.ContentNode*)this.CastPtr());
            string groupName = new string(nodeName);
            sbyte* exceptionTypeName = Module1.GetExceptionTypeName();
            string groupType = new string(exceptionTypeName);

            if (name.Equals(groupName, StringComparison.OrdinalIgnoreCase) && type.Equals(""))
                return this;
            if (name.Equals(groupName, StringComparison.OrdinalIgnoreCase) && type.Equals(groupType))
                return this;
            ContentNode[] children = this.m_aChildren.ToArray();
            // A group child is searched in full before it is tested as a plain child. So with
            // children G (holding a node named x) followed by another x, the x inside G is
            // returned.
            foreach (ContentNode contentNode in children)
            {
                if (contentNode is ContentNodeGroup)
                {
                    ContentNode found = (contentNode as ContentNodeGroup).FindFirst(name, type);
                    if (null != found)
                        return found;
                }

                // In this direct test a child's type is its XML source type. A group child can
                // therefore match either this string or the one from its own recursive check.
                sbyte* sourceTypeName = Module1.ContentNode_GetXmlSourceType(contentNode.GetPtr());
                string sourceType = new string(sourceTypeName);
                if (name.Equals(contentNode.Name, StringComparison.OrdinalIgnoreCase) && type.Equals(""))
                    return contentNode;
                if (name.Equals(contentNode.Name, StringComparison.OrdinalIgnoreCase) && type.Equals(sourceType))
                    return contentNode;
            }
            return null;
        }


        /// <summary>
        /// FindFirst content node by name.
        /// </summary>
        /// <param name="name">Node name</param>
        public unsafe ContentNode FindFirst(string name)
        {
            // Same depth-first order as the two-argument overload, with no type test. The first
            // case-insensitive name match wins, starting with this group.
            sbyte* nodeName = Module1.ContentNode_GetName((configParser.ContentNode*)this.CastPtr());
            string groupName = new string(nodeName);
            if (name.Equals(groupName, StringComparison.OrdinalIgnoreCase))
                return this;
            ContentNode[] children = this.m_aChildren.ToArray();
            foreach (ContentNode contentNode in children)
            {
                if (contentNode is ContentNodeGroup)
                {
                    ContentNode found = (contentNode as ContentNodeGroup).FindFirst(name);
                    if (null != found)
                        return found;
                }
                if (name.Equals(contentNode.Name, StringComparison.OrdinalIgnoreCase))
                    return contentNode;
            }
            return null;
        }


        /// <summary>
        /// FindAll content nodes with matching name and type.
        /// </summary>
        /// <param name="name">Node name</param>
        /// <param name="type">Node type</param>
        public List<ContentNode> FindAll(string name, string type)
        {
            // Unlike FindFirst, this group itself is never tested, and both fields compare
            // ignoring case. An empty type matches only nodes whose XmlType is empty.
            List<ContentNode> matches = new List<ContentNode>();
            ContentNode[] children = this.m_aChildren.ToArray();
            foreach (ContentNode contentNode in children)
            {
                if (contentNode is ContentNodeGroup)
                {
                    ContentNodeGroup contentNodeGroup = contentNode as ContentNodeGroup;
                    // A group child's matches come before the child itself. If children [G holding
                    // a, b] all match, the order is a, G, b.
                    matches.AddRange(contentNodeGroup.FindAll(name, type));
                }

                if (type.Equals(contentNode.XmlType, StringComparison.OrdinalIgnoreCase) && name.Equals(contentNode.Name, StringComparison.OrdinalIgnoreCase))
                    matches.Add(contentNode);
            }
            return matches;
        }


        /// <summary>
        /// FindAll content nodes with matching type.
        /// </summary>
        /// <param name="type">Node type</param>
        public List<ContentNode> FindAll(string type)
        {
            // Same traversal and ordering as the name-and-type overload, filtering on XmlType
            // alone.
            List<ContentNode> matches = new List<ContentNode>();
            ContentNode[] children = this.m_aChildren.ToArray();
            foreach (ContentNode contentNode in children)
            {
                if (contentNode is ContentNodeGroup)
                {
                    ContentNodeGroup contentNodeGroup = contentNode as ContentNodeGroup;
                    matches.AddRange(contentNodeGroup.FindAll(type));
                }

                if (type.Equals(contentNode.XmlType, StringComparison.OrdinalIgnoreCase))
                    matches.Add(contentNode);
            }
            return matches;
        }


        /// <summary>
        /// Return index of child node in ChildNodes list; else -1.
        /// </summary>
        public int ChildIndexOf(ContentNode node)
        {
            // Compares with == and returns the first position, so a node added twice reports its
            // earlier index.
            for (int index = 0; index < this.m_aChildren.Count; ++index)
            {
                if (node == this.m_aChildren[index])
                    return index;
            }
            return -1;
        }

        /// <summary>
        /// Add child node dependency.
        /// </summary>
        public unsafe void AddChild(ContentNode node)
        {
            // If AttachGroupNode throws, the managed list and the listeners are left unchanged.
            Module1.AttachGroupNode(this.CastPtr(), node.GetPtr());
            this.m_aChildren.Add(node);
            this.RaiseModelChangedEvent();
        }


        /// <summary>
        /// Remove child node dependency.
        /// </summary>
        public void RemoveChild(ContentNode node)
        {
            // ChildIndexOf yields -1 for a node that is not a child, and that value is passed to
            // RemoveChildAt unchanged.
            RemoveChildAt(ChildIndexOf(node));
        }
        #endregion

        /// <summary>
        /// Destructor.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose(bool disposing)
        {
            // The finally block runs base.Dispose(true) even though the try returns. The base
            // therefore always nulls the node pointer after the group's own cleanup, even if that
            // cleanup throws.
            if (disposing)
            {
                try
                {
                    this.dispose_Unmanaged();
                    return;
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            // Reached only when disposing is false, where ContentNode releases nothing.
            base.Dispose(false);
        }
    }
}
