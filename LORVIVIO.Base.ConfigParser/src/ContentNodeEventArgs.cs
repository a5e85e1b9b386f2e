using System;
using System.ComponentModel;

namespace LORVIVIO.Base.ConfigParser
{
    /// <summary>
    /// Content ContentNode event argument.
    /// </summary>
    public class ContentNodeEventArgs : EventArgs
    {
        #region Members
        /// <summary>
        /// Node associated with the event.
        /// </summary>
        protected ContentNode m_AssociatedContentNode;
        #endregion

        #region Properties

        /// <summary>
        /// Return associated node.
        /// </summary>
        [Browsable(false)]
        public ContentNode AssociatedContentNode
        {
            // May be null if the event was raised with no node.
            get { return m_AssociatedContentNode; }
        }
        #endregion

        #region Constructor(s)
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="node"></param>
        public ContentNodeEventArgs(ContentNode node)
        {
            this.m_AssociatedContentNode = node;
        }
        #endregion
    }
}
