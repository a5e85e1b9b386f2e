using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace LORVIVIO.Editor.Imaging
{
    /// <summary>
    /// The sources defined in a manifest for one image moniker, from which the image for a given
    /// size and background is loaded.
    /// </summary>
    public abstract class ImageSourcePack
    {
        #region Fields
        private readonly LoadedImageCollection _loadedImages = new LoadedImageCollection();
        private readonly ImageMoniker _moniker;
        #endregion

        #region Constructors
        /// <summary>
        /// Initialises a new instance of the <see cref="ImageSourcePack"/> class.
        /// </summary>
        /// <param name="moniker">The moniker the sources are defined for.</param>
        protected ImageSourcePack(ImageMoniker moniker)
        {
            _moniker = moniker;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the moniker the sources are defined for.
        /// </summary>
        public ImageMoniker Moniker
        {
            get { return _moniker; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Gets the image for the specified attributes, loading it the first time it is asked
        /// for; null if no source fits.
        /// </summary>
        public ImageSource GetImage(ImageAttributes attributes)
        {
            ImageSource image = _loadedImages.FindImage(attributes);
            if (image != null)
            {
                return image;
            }

            image = this.LoadImage(attributes);
            if (image != null)
            {
                _loadedImages.SetImage(attributes, image);
            }

            return image;
        }

        /// <summary>
        /// When overridden loads the image for the specified attributes.
        /// </summary>
        internal abstract BitmapSource LoadImage(ImageAttributes attributes);
        #endregion
    } // LORVIVIO.Editor.Imaging.ImageSourcePack {Class}

    /// <summary>
    /// The sources of one image: the one that best fits the size and background asked for is
    /// used.
    /// </summary>
    internal class SingleImageSourcePack : ImageSourcePack
    {
        #region Fields
        private readonly bool _allowColourInversion;
        private readonly List<ImageSourceDefinition> _sources;
        #endregion

        #region Constructors
        public SingleImageSourcePack(ImageMoniker moniker, ICollection<ImageSourceDefinition> sources, bool allowColourInversion)
            : base(moniker)
        {
            _sources = new List<ImageSourceDefinition>(sources);
            _allowColourInversion = allowColourInversion;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Picks the source whose size is closest to the one asked for among those that fit it,
        /// preferring one drawn for the background asked for, then loads it.
        /// </summary>
        internal override BitmapSource LoadImage(ImageAttributes attributes)
        {
            DeviceSize size = attributes.DeviceSize;
            ImageSourceDefinition source = _sources
                .Where(s => s.MatchesSize(size))
                .OrderBy(s => BackgroundRank(s, attributes))
                .ThenBy(s => Math.Abs(s.SizeDifference(size)))
                .FirstOrDefault();
            if (source == null)
            {
                return null;
            }

            return source.LoadImage(attributes, _allowColourInversion);
        }

        private static int BackgroundRank(ImageSourceDefinition source, ImageAttributes attributes)
        {
            if (attributes.HasDarkBackground)
            {
                return source.IsDarkBackground ? 0 : (source.IsAnyBackground ? 1 : 2);
            }

            if (attributes.HasLightBackground)
            {
                return source.IsLightBackground ? 0 : (source.IsAnyBackground ? 1 : 2);
            }

            return source.IsAnyBackground ? 0 : 1;
        }
        #endregion
    } // LORVIVIO.Editor.Imaging.SingleImageSourcePack {Class}

    /// <summary>
    /// The image source packs of a manifest, one for each moniker.
    /// </summary>
    public class ImageSourcePackCollection : IEnumerable<ImageSourcePack>
    {
        #region Fields
        private readonly Dictionary<ImageMoniker, ImageSourcePack> _packs = new Dictionary<ImageMoniker, ImageSourcePack>();
        #endregion

        #region Properties
        /// <summary>
        /// Gets the number of packs.
        /// </summary>
        public int Count
        {
            get { return _packs.Count; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Adds the packs whose monikers are not in the collection yet.
        /// </summary>
        /// <returns>The packs that were not added because their moniker was already there.</returns>
        public IEnumerable<ImageSourcePack> AddRange(IEnumerable<ImageSourcePack> packs)
        {
            List<ImageSourcePack> duplicates = new List<ImageSourcePack>();
            foreach (ImageSourcePack pack in packs)
            {
                if (_packs.ContainsKey(pack.Moniker))
                {
                    duplicates.Add(pack);
                    continue;
                }

                _packs.Add(pack.Moniker, pack);
            }

            return duplicates;
        }

        public IEnumerator<ImageSourcePack> GetEnumerator()
        {
            return _packs.Values.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        /// <summary>
        /// Gets the pack for the specified moniker.
        /// </summary>
        public bool TryGetPack(ImageMoniker moniker, out ImageSourcePack pack)
        {
            return _packs.TryGetValue(moniker, out pack);
        }
        #endregion
    } // LORVIVIO.Editor.Imaging.ImageSourcePackCollection {Class}
} // LORVIVIO.Editor.Imaging {Namespace}
