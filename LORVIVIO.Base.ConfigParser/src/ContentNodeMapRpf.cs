/*
 * Exposes a native file node as a managed content node that also holds a list of child nodes. The
 * constructor builds that list once through CreateChildNodes. Children hands out copies of the
 * list, and Dispose passes cleanup on to the base class for both the explicit and the finalizer
 * path.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Linq;

namespace LORVIVIO.Base.ConfigParser
{
    public class ContentNodeMapRpf : ContentNodeRpf
    {
        /// <summary>Wraps a native file node under the given parent and model.</summary>
        public unsafe ContentNodeMapRpf(configParser.ContentNodeFile* pNode, ContentNode parent, ContentModel model)
            : base(pNode, parent, model)
        {
            // The base constructor has already wrapped pNode when this line runs, so
            // CreateChildNodes works on an initialised base object.
            m_aChildren = CreateChildNodes();
        }

        /// <summary>
        /// Protected, so derived classes can read or replace the list that Children copies from.
        /// </summary>
        protected List<ContentNode> m_aChildren;

        #region Managed data management

        void ReleaseManagedData()
        {
        }
        #endregion // Managed data management
        #region Children Properties

        [Browsable(false),
        Category("MapRpf"),
        Description("Children.")]
        public ContentNode[] Children
        {
            get
            {
                // ToArray returns a new array on each call, so callers who change the returned
                // array leave m_aChildren untouched.
                return (m_aChildren.ToArray());
            }
        }
        #endregion
        #region Overrides

        #region IDisposable Implementation
        /// <summary>
        /// Clean up Cpp data (IDisposable implementation).
        /// </summary>
        /// <param name="disposing">True when called from Dispose, false when called from the finalizer.</param>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // Each branch passes its own flag on to the base, so the base sees true only from
            // Dispose and false from the finalizer.
            if (disposing)
            {
                try
                {
                }
                finally
                {
                    // Placing this in finally means base cleanup still runs even if the try block
                    // throws.
                    base.Dispose(true);
                }
            }
            else
            {
                base.Dispose(false);
            }
        }
        #endregion
        #endregion
    }


} // LORVIVIO.Base.ConfigParser namespace
