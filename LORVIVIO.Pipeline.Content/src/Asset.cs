using System;
using System.IO;
using LORVIVIO.Base.Logging;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.Platform;

namespace LORVIVIO.Pipeline.Content
{
    /// <summary>
    /// Represents a raw filesystem file with metadata linking it to a source
    /// control repository.
    /// </summary>
    public class Asset : File, IHasPlatform
    {
        #region Constants
        internal const String XML_CONTENT = "asset";
        #endregion // Constants

        #region Properties

        /// <summary>
        /// Asset type (i.e. extension converted to a Tag::FileType value)
        /// </summary>
        public FileType AssetType
        {
            get;
            private set;
        }

        /// <summary>
        /// Target platform (if applicable).
        /// </summary>
        public Platform.Platform Platform
        {
            get;
            private set;
        }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="filename"></param>
        internal Asset(IContentTree owner, String filename)
            : this(owner, Guid.NewGuid(), filename)
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="filename"></param>
        internal Asset(IContentTree owner, Guid id, String filename)
            : this(owner, id, filename, default(Platform.Platform))
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="id">Unique identifier.</param>
        /// <param name="filename"></param>
        internal Asset(IContentTree owner, Guid id, String filename, Platform.Platform platform)
            : base(owner, id, filename)
        {
            // The asset type is derived only from the filename, so two assets with the same path
            // always get the same type.
            FileType[] assetTypes = LORVIVIO.Platform.Filename.GetFileTypes(filename);
            if (1 == assetTypes.Length)
            {
                // Derived asset type.
                AssetType = assetTypes[0];
            }
            else if (assetTypes.Length > 1)
            {
                // Collection uses second return value to indicate stats file, textures, etc.
                AssetType = assetTypes[1];
            }
            else
            {
                // Fallback when no file type is recognised for the filename.
                AssetType = (FileType)28;
            }

            this.Platform = platform;
            // Parameters.Add will throw if the key already exists, so this constructor assumes the
            // base has not set Asset_RPFPath. The value is the bare file name, e.g. "c:\x\a.ydr"
            // gives "a.ydr".
            this.Parameters.Add(LORVIVIO.Pipeline.Core.Constants.Asset_RPFPath, Path.GetFileName(filename));
        }
        #endregion // Constructor(s)

        #region Object Overrides
        public override bool Equals(object obj)
        {
            if (!(obj is Asset))
                return (false);
            return (this.Equals((Asset)obj));
        }

        /// <summary>
        /// Also requires the same type and platform, so an Asset never equals a plain File with the
        /// same path (the object overload rejects non-Asset arguments).
        /// </summary>
        public bool Equals(Asset asset)
        {
            if (null == asset)
                return (false);
            if (!asset.AbsolutePath.Equals(this.AbsolutePath))
                return (false);
            if (!asset.AssetType.Equals(this.AssetType))
                return (false);
            if (!asset.Platform.Equals(this.Platform))
                return (false);
            return (true);
        }

        /// <summary>
        /// XOR of the three fields compared in Equals; equal assets therefore hash equally.
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = this.AbsolutePath.GetHashCode();
            hashCode ^= this.AssetType.GetHashCode();
            hashCode ^= this.Platform.GetHashCode();
            return (hashCode);
        }
        #endregion // Object Overrides
    }
} // LORVIVIO.Pipeline.Content namespace
