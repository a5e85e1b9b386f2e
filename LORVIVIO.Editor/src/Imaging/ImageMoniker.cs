using System;
using System.Globalization;

namespace LORVIVIO.Editor.Imaging
{
    /// <summary>
    /// Identifies an image in the image manifests: the GUID of its catalogue and a local id
    /// inside it.
    /// </summary>
    public struct ImageMoniker : IEquatable<ImageMoniker>
    {
        #region Fields
        private readonly Guid _guid;
        private readonly int _id;
        #endregion

        #region Constructors
        /// <summary>
        /// Initialises a new moniker with a local id of zero.
        /// </summary>
        /// <param name="guid">The GUID of the image.</param>
        public ImageMoniker(Guid guid)
            : this(guid, 0)
        {
        }

        /// <summary>
        /// Initialises a new moniker.
        /// </summary>
        /// <param name="guid">The GUID of the image catalogue.</param>
        /// <param name="id">The local id of the image in the catalogue.</param>
        public ImageMoniker(Guid guid, int id)
        {
            _guid = guid;
            _id = id;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the GUID of the image catalogue.
        /// </summary>
        public Guid Guid
        {
            get { return _guid; }
        }

        /// <summary>
        /// Gets the local id of the image in the catalogue.
        /// </summary>
        public int Id
        {
            get { return _id; }
        }
        #endregion

        #region Operators
        public static bool operator ==(ImageMoniker moniker1, ImageMoniker moniker2)
        {
            return moniker1.Equals(moniker2);
        }

        public static bool operator !=(ImageMoniker moniker1, ImageMoniker moniker2)
        {
            return !moniker1.Equals(moniker2);
        }
        #endregion

        #region Methods
        public bool Equals(ImageMoniker other)
        {
            return _guid == other._guid && _id == other._id;
        }

        public override bool Equals(object obj)
        {
            return obj is ImageMoniker && this.Equals((ImageMoniker)obj);
        }

        public override int GetHashCode()
        {
            return _guid.GetHashCode() ^ _id;
        }

        public override string ToString()
        {
            return String.Format(CultureInfo.InvariantCulture, "{0}:{1}", _guid, _id);
        }
        #endregion
    } // LORVIVIO.Editor.Imaging.ImageMoniker {Struct}
} // LORVIVIO.Editor.Imaging {Namespace}
