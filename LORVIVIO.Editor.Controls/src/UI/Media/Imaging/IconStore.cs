/*
 * Produces icon frames for a source URI and a set of parameters through a chain of cached
 * asynchronous stages. A size stage picks and resizes a frame from the loaded image. An optional
 * inversion stage recolours it for a non-transparent theme background, and an optional disabled
 * stage turns it greyscale. Each stage stores its finished frame in _cache under its own key. The
 * stage loaders are kept in _loaderCache, so repeat requests share one task per stage. Each URI's
 * image is loaded by one IconLoader held in _imageLoaders.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace LORVIVIO.Editor.UI.Media.Imaging
{
    public partial class IconStore
    {
        private partial class IconFrameKey : IEquatable<IconFrameKey>
        {
            #region Fields

            /// <summary>
            /// Holds size, enabled state and theme background; the key's properties read through to
            /// it.
            /// </summary>
            private readonly IconParameters _parameters;
            #endregion Fields

            #region Constructors

            public IconFrameKey(Uri source, IconParameters parameters)
            {
                Source = source;
                _parameters = parameters;
            }

            #endregion Constructors

            #region Properties

            public Boolean Enabled => _parameters.Enabled;
            public Int32 Size => _parameters.Size;
            public Uri Source { get; }
            public IconThemeBackground ThemeBackground => _parameters.ThemeBackground;

            #endregion Properties

            #region Methods

            /// <summary>
            /// Builds the key an inversion result is cached under: same source, size and
            /// background, with the enabled state left to the two-argument IconParameters
            /// constructor.
            /// </summary>
            public IconFrameKey AsInversionKey()
            {
                IconParameters parameters = new IconParameters(Size, ThemeBackground);
                return new IconFrameKey(Source, parameters);
            }

            /// <summary>
            /// Builds the key a size-stage result is cached under, keeping only source and size.
            /// </summary>
            public IconFrameKey AsSizeKey()
            {
                IconParameters parameters = new IconParameters(Size);
                return new IconFrameKey(Source, parameters);
            }

            public override Boolean Equals(Object obj)
            {
                // Anything that is not an IconFrameKey, including null, compares unequal.
                // Otherwise the comparison goes to the IEquatable overload.
                if (!(obj is IconFrameKey other))
                {
                    return false;
                }

                return Equals(other);
            }
            #endregion Methods

            public override Int32 GetHashCode()
            {
                // Mixes every field that distinguishes a requested frame, so it has to agree with
                // the typed equality check.
                return Source.GetHashCode() ^ Size.GetHashCode() ^ ThemeBackground.GetHashCode() ^ Enabled.GetHashCode();
            }
        }

        #region Private Classes

        /// <summary>
        /// Final optional stage. It waits for the previous stage's frame, converts it to greyscale
        /// and caches it under the full requested key. A repeat request for the same disabled icon
        /// is then answered straight from _cache.
        /// </summary>
        private class DisabledFrameLoader : FrameLoader
        {
            #region Fields

            private readonly IconFrameKey _key;
            private readonly FrameLoader _loader;
            private readonly IconStore _store;

            #endregion Fields

            #region Constructors

            public DisabledFrameLoader(FrameLoader loader, IconStore store, FrameLoaderKey key)
            {
                _key = key.FrameKey;
                _loader = loader;
                _store = store;
                // The task starts here, in the constructor, so creating a loader begins its work.
                // Because the store caches loaders, this runs once per stage key.
                LoadingTask = CreateImageFrameAsync();
            }

            #endregion Constructors

            #region Properties

            public override Task<IconFrame> LoadingTask { get; }

            #endregion Properties

            #region Methods

            private async Task<IconFrame> CreateImageFrameAsync()
            {
                IconFrame frame = (await _loader.LoadingTask).AsGreyScale();
                _store.Cache(_key, frame);
                return frame;
            }

            #endregion Methods
        }

        private partial class DisabledKey : FrameLoaderKey
        {
            public DisabledKey(IconFrameKey key)
                : base(key)
            {
            }

            /// <summary>
            /// Keys of any other stage type never compare equal, so stages with the same FrameKey
            /// still get separate loaders.
            /// </summary>
            public override bool Equals(FrameLoaderKey other)
            {
                if (!(other is DisabledKey key))
                {
                    return false;
                }

                return Equals(key);
            }

            /// <summary>
            /// Hashes all four fields, since a disabled frame depends on source, size, background
            /// and enabled state.
            /// </summary>
            protected override int GetHashCodeOverride()
            {
                return FrameKey.Source.GetHashCode() ^ FrameKey.Size.GetHashCode() ^ FrameKey.ThemeBackground.GetHashCode() ^ FrameKey.Enabled.GetHashCode();
            }
        }

        /// <summary>
        /// One pipeline stage. Its LoadingTask yields that stage's frame, and each later stage
        /// wraps the loader before it.
        /// </summary>
        private abstract class FrameLoader
        {
            #region Properties

            public abstract Task<IconFrame> LoadingTask { get; }

            #endregion Properties
        }

        /// <summary>
        /// Identifies one stage in _loaderCache. Each subclass chooses which parts of FrameKey
        /// matter, so requests that differ only in fields a stage ignores share that stage's
        /// loader.
        /// </summary>
        private abstract class FrameLoaderKey : IEquatable<FrameLoaderKey>
        {
            #region Constructors

            protected FrameLoaderKey(IconFrameKey frameKey)
            {
                FrameKey = frameKey;
            }

            #endregion Constructors

            #region Properties

            public IconFrameKey FrameKey { get; }

            #endregion Properties

            #region Methods

            public abstract bool Equals(FrameLoaderKey other);

            public override bool Equals(object obj)
            {
                if (!(obj is FrameLoaderKey other))
                {
                    return false;
                }

                return Equals(other);
            }

            /// <summary>
            /// Defers to the subclass so that dictionary hashing uses only the fields that stage
            /// compares.
            /// </summary>
            public override int GetHashCode()
            {
                return GetHashCodeOverride();
            }
            protected abstract Int32 GetHashCodeOverride();
            #endregion Methods
        }

        /// <summary>
        /// Middle stage, added only for non-transparent backgrounds. It recolours the size stage's
        /// frame for the theme background and caches it under the inversion key, which leaves out
        /// the enabled state.
        /// </summary>
        private class InversionFrameLoader : FrameLoader
        {
            #region Fields

            private readonly IconFrameKey _key;
            private readonly FrameLoader _loader;
            private readonly IconStore _store;
            #endregion Fields

            #region Constructors

            public InversionFrameLoader(FrameLoader loader, IconStore store, FrameLoaderKey key)
            {
                _key = key.FrameKey;
                _loader = loader;
                _store = store;
                LoadingTask = CreateImageFrameAsync();
            }

            #endregion Constructors

            #region Properties

            public override Task<IconFrame> LoadingTask { get; }

            #endregion Properties

            #region Methods

            private async Task<IconFrame> CreateImageFrameAsync()
            {
                IconFrame sizedFrame = await _loader.LoadingTask;
                IconFrame frame = sizedFrame.WithColourInversion(_key.ThemeBackground);
                _store.Cache(_key.AsInversionKey(), frame);
                return frame;
            }

            #endregion Methods
        }

        private partial class InversionKey : FrameLoaderKey
        {
            public InversionKey(IconFrameKey key)
                : base(key)
            {
            }

            public override bool Equals(FrameLoaderKey other)
            {
                if (!(other is InversionKey key))
                {
                    return false;
                }

                return Equals(key);
            }

            protected override int GetHashCodeOverride()
            {
                // Leaves out Enabled, so enabled and disabled requests with the same background
                // share one inversion loader.
                return FrameKey.Source.GetHashCode() ^ FrameKey.Size.GetHashCode() ^ FrameKey.ThemeBackground.GetHashCode();
            }
        }

        /// <summary>
        /// First stage. It waits for the URI's shared IconLoader and asks the loaded icon for the
        /// frame best suited to the requested size. It then resizes that frame to exactly that size
        /// and caches it under the size-only key.
        /// </summary>
        private class SizeFrameLoader : FrameLoader
        {
            #region Fields

            private readonly IconFrameKey _key;
            private readonly IconLoader _loader;
            private readonly IconStore _store;

            #endregion Fields

            #region Constructors

            public SizeFrameLoader(IconLoader loader, IconStore store, FrameLoaderKey key)
            {
                _key = key.FrameKey;
                _loader = loader;
                _store = store;
                LoadingTask = CreateImageFrameAsync();
            }
            #endregion Constructors

            #region Properties

            public override Task<IconFrame> LoadingTask { get; }

            #endregion Properties

            #region Methods

            private async Task<IconFrame> CreateImageFrameAsync()
            {
                LoadedIcon icon = await _loader.LoadingTask;
                IconFrame frame = await icon.GetOptimalFrameForSizeAsync(_key.Size);
                frame = frame.WithSize(_key.Size);
                _store.Cache(_key.AsSizeKey(), frame);
                return frame;
            }

            #endregion Methods
        }

        private class SizeKey : FrameLoaderKey
        {
            #region Constructors

            public SizeKey(IconFrameKey key)
                : base(key)
            {
            }

            #endregion Constructors

            #region Methods

            public override Boolean Equals(FrameLoaderKey other)
            {
                if (!(other is SizeKey key))
                {
                    return false;
                }

                return Equals(key);
            }

            protected override Int32 GetHashCodeOverride()
            {
                // Uses only source and size, matching Equals below. Every background and enabled
                // state for one source and size therefore reuses one size loader.
                return FrameKey.Source.GetHashCode() ^ FrameKey.Size.GetHashCode();
            }

            private Boolean Equals(SizeKey other)
            {
                return FrameKey.Source == other.FrameKey.Source && FrameKey.Size == other.FrameKey.Size;
            }

            #endregion Methods
        }

        #endregion Private Classes

        #region Fields

        /// <summary>
        /// Finished frames, written by each stage when its task completes and checked first by
        /// GetIconAsync.
        /// </summary>
        private readonly Dictionary<IconFrameKey, IconFrame> _cache;
        /// <summary>
        /// One IconLoader per source URI, so an image is fetched and decoded once for every size
        /// requested from it.
        /// </summary>
        private readonly Dictionary<Uri, IconLoader> _imageLoaders;
        /// <summary>
        /// Stage loaders keyed by stage key. Sharing them lets a second request for the same stage
        /// await the task that is already running.
        /// </summary>
        private readonly Dictionary<FrameLoaderKey, FrameLoader> _loaderCache;

        #endregion Fields

        #region Constructors

        public IconStore()
        {
            _cache = new Dictionary<IconFrameKey, IconFrame>();
            _loaderCache = new Dictionary<FrameLoaderKey, FrameLoader>();
            _imageLoaders = new Dictionary<Uri, IconLoader>();
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Returns a cached frame at once when the full key is present, without looking at the
        /// token. Otherwise it builds or reuses the stage chain and awaits the last stage's task.
        /// </summary>
        public async Task<IconFrame> GetIconAsync(Uri source, IconParameters parameters, CancellationToken cancellationToken)
        {
            IconFrameKey frameKey = new IconFrameKey(source, parameters);
            if (_cache.TryGetValue(frameKey, out IconFrame frame))
            {
                return frame;
            }

            cancellationToken.ThrowIfCancellationRequested();
            FrameLoader loader = CreateFrameLoader(frameKey);
            cancellationToken.ThrowIfCancellationRequested();
            // The token only stops Task.Run from starting if it is already cancelled. The shared
            // loader task never sees the token, so it keeps running and still fills the caches for
            // later requests.
            IconFrame result = await Task.Run(async () => await loader.LoadingTask, cancellationToken);
            // A cancellation that arrives during the wait is reported here, and the frame already
            // produced is discarded.
            cancellationToken.ThrowIfCancellationRequested();
            return result;
        }

        private void Cache(IconFrameKey key, IconFrame frame)
        {
            _cache[key] = frame;
        }

        /// <summary>
        /// Returns the existing loader for this source and size, or creates one over the URI's
        /// shared IconLoader.
        /// </summary>
        private FrameLoader CreateAndCacheLoader(SizeKey key)
        {
            if (_loaderCache.TryGetValue(key, out FrameLoader loader))
            {
                return loader;
            }

            FrameLoader sizeLoader = new SizeFrameLoader(GetImageLoader(key.FrameKey.Source), this, key);
            _loaderCache[key] = sizeLoader;
            return sizeLoader;
        }

        /// <summary>
        /// previousLoader is used only when no inversion loader exists yet for this key; an
        /// existing one already wraps its own earlier stage.
        /// </summary>
        private FrameLoader CreateAndCacheLoader(InversionKey key, FrameLoader previousLoader)
        {
            if (_loaderCache.TryGetValue(key, out FrameLoader loader))
            {
                return loader;
            }

            FrameLoader inversionLoader = new InversionFrameLoader(previousLoader, this, key);
            _loaderCache[key] = inversionLoader;
            return inversionLoader;
        }

        private FrameLoader CreateAndCacheLoader(DisabledKey key, FrameLoader previousLoader)
        {
            if (_loaderCache.TryGetValue(key, out FrameLoader loader))
            {
                return loader;
            }

            FrameLoader inversionLoader = new DisabledFrameLoader(previousLoader, this, key);
            _loaderCache[key] = inversionLoader;
            return inversionLoader;
        }

        /// <summary>
        /// Builds the chain in a fixed order: size, then inversion, then disabled, each wrapping
        /// the loader before it. A disabled request with a non-transparent background gets SizeKey,
        /// then InversionKey, then DisabledKey. A later enabled request for the same source and
        /// size with a transparent background reuses only the size loader.
        /// </summary>
        private FrameLoader CreateFrameLoader(IconFrameKey frameKey)
        {
            SizeKey sizeKey = new SizeKey(frameKey);
            FrameLoader sizeLoader = CreateAndCacheLoader(sizeKey);
            if (!frameKey.ThemeBackground.IsTransparent)
            {
                InversionKey inversionKey = new InversionKey(frameKey);
                sizeLoader = CreateAndCacheLoader(inversionKey, sizeLoader);
            }

            if (!frameKey.Enabled)
            {
                DisabledKey sizeKey2 = new DisabledKey(frameKey);
                sizeLoader = CreateAndCacheLoader(sizeKey2, sizeLoader);
            }

            return sizeLoader;
        }

        /// <summary>
        /// Creates and remembers an IconLoader the first time a URI is seen; its load starts in its
        /// constructor.
        /// </summary>
        private IconLoader GetImageLoader(Uri source)
        {
            if (!_imageLoaders.TryGetValue(source, out IconLoader loader))
            {
                loader = new IconLoader(source);
                _imageLoaders[source] = loader;
            }

            return loader;
        }

        #endregion Methods
    }
}
