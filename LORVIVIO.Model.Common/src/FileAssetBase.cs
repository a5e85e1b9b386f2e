using System;
using LORVIVIO.Base.Security.Cryptography;

namespace LORVIVIO.Model.Common
{

    /// <summary>
    /// Base class for IAsset implementations that are backed by a file; this primarily takes care 
    /// of the IModelProperty and IComparable interface requirements.
    /// </summary>
    public abstract class FileAssetBase : AssetBase, IFileAsset, IComparable<FileAssetBase>
    {
        #region Member data
        protected String m_filename;
        #endregion // Member data

        #region Properties
        /// <summary>
        /// Asset backing filename; used to indicate modification status.
        /// </summary>
        public String Filename
        {
            get { return m_filename; }
            set
            {
                SetPropertyValue(
                    ref m_filename,
                    value, "Filename");
            }
        }
        #endregion // Properties

        #region Constructors
        public FileAssetBase()
            : base("Unknown File Asset")
        {
            // The filename is empty rather than null, so comparing filenames does not throw for
            // default instances.
            this.m_filename = "";
        }

        public FileAssetBase(String name, String filename)
            : base(name)
        {
            this.m_filename = filename;
        }
        #endregion // Constructors

        #region IComparable method implementation
        /// <summary>
        /// Anything that is not a FileAssetBase, including null, sorts before this asset.
        /// </summary>
        public int CompareTo(object other)
        {
            if (other is FileAssetBase)
                return (CompareTo(other as FileAssetBase));
            else
                return (-1);
        }

        /// <summary>
        /// Orders by filename first, then by name when filenames match. Throws if either filename
        /// is null.
        /// </summary>
        public int CompareTo(FileAssetBase other)
        {
            int result = this.Filename.CompareTo(other.Filename);
            if (result != 0)
                return (result);

            // The cast selects the name-based IAsset comparison, which avoids calling this
            // overload again and recursing.
            return (base.CompareTo((IAsset)other));
        }
        #endregion // IComparable implementation
    } // FileAssetBase

} // LORVIVIO.Model.Common namespace
