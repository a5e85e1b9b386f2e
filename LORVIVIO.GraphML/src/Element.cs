/*
 * Abstract base for GraphML elements, holding an id and qualified id, the owner graph, the
 * element's Data list and its Ports. Both constructors call Reset first, so the collections exist
 * before anything else runs. Parsing subclasses use the internal constructor and call SetID later,
 * once the id attribute has been read.
 */
using System;
using System.Collections.Generic;

using LORVIVIO.Base.Logging;
using LORVIVIO.GraphML.Util;

namespace LORVIVIO.GraphML
{
    /// <summary>
    /// GraphML element base-class.
    /// </summary>
    public abstract class Element : IElement, IGraphOwner, IHasData
    {
        #region Member Data
        protected List<Data> m_Data;
        #endregion // Member Data

        #region Properties
        /// <summary>
        /// Unique id.
        /// </summary>
        public String ID
        {
            get;
            private set;
        }

        /// <summary>
        /// Qualified unique id.
        /// </summary>
        public String QualifiedID
        {
            get;
            private set;
        }

        /// <summary>
        /// Owner graph.
        /// </summary>
        public Graph Owner
        {
            get;
            protected set;
        }

        /// <summary>
        /// Data instances.
        /// </summary>
        public Data[] Data
        {
            // ToArray returns a new array on each call, so changing the returned array never
            // alters m_Data; subclasses add entries through the protected field.
            get { return m_Data.ToArray(); }
        }

        public Dictionary<String, Port> Ports
        {
            get;
            protected set;
        }
        #endregion // Properties

        #region Internal Constructor(s)
        /// <summary>
        /// Internal constructor.
        /// </summary>
        /// <param name="owner"></param>
        internal Element(Graph owner)
        {
            // Reset runs before the owner is stored, so m_Data and Ports are non-null for any
            // subclass code that follows.
            this.Reset();
            this.Owner = owner;
        }
        #endregion // Internal Constructor(s)

        #region Constructor(s)
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="owner"></param>
        /// <param name="id"></param>
        public Element(Graph owner, String id)
        {
            this.Reset();
            this.Owner = owner;
            this.SetID(id);
        }
        #endregion // Constructor(s)

        #region Protected Methods


        protected virtual void Reset()
        {
            this.m_Data = new List<Data>();
            this.Ports = new Dictionary<String, Port>();
        }

        /// <summary>
        /// Set element id and qualified id.
        /// </summary>
        /// <param name="id"></param>
        protected virtual void SetID(String id)
        {
            // A null or empty id leaves ID and QualifiedID untouched, so they stay null if they
            // were never set.
            if (String.IsNullOrEmpty(id))
                return;

            String[] idTokens = Util.GraphML.SplitId(id);
            // ID takes the last token from SplitId, unlike Graph, which takes the first;
            // QualifiedID keeps the whole id after TrimId.
            this.ID = idTokens[idTokens.Length - 1];
            this.QualifiedID = Util.GraphML.TrimId(id);
        }
        #endregion // Protected Methods
    }

} // LORVIVIO.GraphML namespace
