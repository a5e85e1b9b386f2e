using System;

namespace LORVIVIO.SceneXml
{
    /// <summary>
    /// What map asset combine asks of an object.
    /// </summary>
    public partial class TargetObjectDef
    {
        #region Constants
        /// <summary>
        /// 3ds Max class of fragment proxy objects (lower case, as stored).
        /// </summary>
        private static readonly String FRAGMENT_PROXY_CLASS = "rsfragproxy";
        #endregion // Constants

        #region Properties
        /// <summary>
        /// The object's definition: the object itself.
        /// </summary>
        public ObjectDef ObjectDef
        {
            get { return (this); }
        }
        #endregion // Properties

        #region Methods
        /// <summary>
        /// Whether the object exports a new (DLC) texture dictionary.
        /// </summary>
        public bool HasNewTxd()
        {
            return (GetAttribute(AttrNames.OBJ_TXD_DLC, AttrDefaults.OBJ_NEW_TXD));
        }

        /// <summary>
        /// Whether the object is a fragment proxy, which stands in for a fragment and exports no
        /// drawable of its own.
        /// </summary>
        public bool IsFragmentProxy()
        {
            return (FRAGMENT_PROXY_CLASS == this.Class);
        }
        #endregion // Methods
    }
}
