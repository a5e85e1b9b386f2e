/*
 * Supplies the shared identity of every asset: a name, a hash computed from that name at
 * construction, a regex search over assets, and name-based ordering. After construction, Name and
 * Hash are written through the ModelBase SetPropertyValue helper, while the constructors write the
 * backing fields directly. Subclasses that hold children override Find to carry the search past
 * this single asset.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using LORVIVIO.Base.Editor;
using LORVIVIO.Base.Security.Cryptography;

namespace LORVIVIO.Model.Common
{

    /// <summary>
    /// Base class for IAsset implementations; this primarily takes care of the IModelProperty
    /// and IComparable interface requirements.
    /// </summary>
    [Serializable]
    [System.Runtime.Serialization.DataContract]
    public abstract class AssetBase : ModelBase, IAsset
    {
        #region Member Data
        /// <summary>
        /// Backing field for the asset name.
        /// </summary>
        protected String m_name;

        /// <summary>
        /// Backing field for the asset hash.
        /// </summary>
        protected UInt32 m_hash;
        #endregion // Member Data

        #region Properties
        /// <summary>
        /// Public field for the asset name.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public String Name
        {
            get { return m_name; }
            protected set
            {
                // Changing Name here does not recompute Hash; the two are tied together only by
                // the named constructor.
                SetPropertyValue(
                    ref m_name,
                    value, "Name");
            }
        }

        /// <summary>
        /// Public field for the asset hash.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        [System.ComponentModel.Browsable(false)]
        public UInt32 Hash
        {
            get { return m_hash; }
            protected set
            {
                SetPropertyValue(
                    ref this.m_hash,
                    value, "Hash");
            }
        }
        #endregion // Properties

        #region Constructor(s)
        public AssetBase()
        {
            // The fields are written directly, not through the setters, and the default asset gets
            // hash 0.
            this.m_name = "Unknown Asset";
            this.m_hash = 0U;
        }

        public AssetBase(String name)
        {
            this.m_name = name;
            // The hash is derived once from the name passed in, by OneAtATime.ComputeHash.
            this.m_hash = OneAtATime.ComputeHash(this.m_name);
        }
        #endregion // Constructor(s)

        #region Virtual methods
        public virtual List<IAsset> Find(Regex expression)
        {
            // A null or empty name never matches, so such an asset yields an empty list. Each call
            // returns a new list, never null.
            if (!String.IsNullOrEmpty(this.Name) && expression.IsMatch(this.Name))
            {
                List<IAsset> matchedAssets = new List<IAsset>();
                matchedAssets.Add(this);
                return matchedAssets;
            }
            return new List<IAsset>();
        }
        #endregion // Virtual methods

        #region IComparable Method Implementations
        public int CompareTo(IAsset other)
        {
            return (this.Name.CompareTo(other.Name));
        }

        public int CompareTo(object obj)
        {
            if (obj == null)
                return 1;
            IAsset other = obj as IAsset;
            if (other != null)
                return this.CompareTo(other);
            // Anything that is not an IAsset cannot be ordered against an asset, so it throws
            // ArgumentException.
            throw new ArgumentException("Object is not a IAsset");
        }
        #endregion // IComparable Method Implementations

        #region System.Object Method Overrides
        public override String ToString()
        {
            // Gives the name in brackets followed by the hash; for example, the default
            // constructor gives "Asset: [Unknown Asset]0".
            return (String.Format("Asset: [{0}]{1}",
                this.m_name, this.m_hash));
        }
        #endregion // System.Object Method Overrides
    }

} // LORVIVIO.Model.Common namespace
