using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace LORVIVIO.Base.ConfigParser
{
    public partial class ContentNodeGroup
    {
        #region Properties

        [Category("Group")]
        [Description("Group absolute directory.")]
        public unsafe string AbsolutePath
        {
            get
            {
                return new string(Module1.ContentNodeGroup_GetAbsoluteDirectory(this.CastPtr()));
            }
        }
        #endregion

        #region Constructor(s)

        /// <summary>
        /// Construct a managed group node and its child nodes.
        /// </summary>
        /// <param name="pNode">Native ConfigParser::ContentNodeGroup*.</param>
        /// <param name="parent">Managed ContentNode parent.</param>
        /// <param name="model">Managed content model.</param>
        public unsafe ContentNodeGroup(configParser.ContentNodeGroup* pNode, ContentNode parent, ContentModel model)
            : base((configParser.ContentNode*)pNode, parent, model)
        {
            this.m_aChildren = CreateChildNodes();
        }
        #endregion

        #region Public Functions

        /// <summary>
        /// Remove child node at index.
        /// </summary>
        public unsafe void RemoveChildAt(int index)
        {
            Module1.ContentNodeGroup_RemoveChild(this.CastPtr(), this.m_aChildren[index].GetPtr());
            this.m_aChildren.RemoveAt(index);
            this.RaiseModelChangedEvent();
        }
        #endregion

        #region Protected Functions

        /// <summary>
        /// Return the native group node pointer.
        /// </summary>
        protected unsafe configParser.ContentNodeGroup* CastPtr()
        {
            return (configParser.ContentNodeGroup*)m_pNode;
        }
        #endregion
    }
}
