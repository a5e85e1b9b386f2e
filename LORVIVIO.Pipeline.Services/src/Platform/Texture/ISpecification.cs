using System;
using System.Collections.Generic;

namespace LORVIVIO.Pipeline.Services.Platform.Texture
{
    /// <summary>
    /// A texture conversion specification (.tcs) with the templates it inherits from.
    /// </summary>
    public interface ISpecification
    {
        #region Properties
        /// <summary>
        /// Specification and template files the specification is made of.
        /// </summary>
        IEnumerable<String> Filenames { get; }

        /// <summary>
        /// Source image files.
        /// </summary>
        IEnumerable<String> ImageFiles { get; }

        /// <summary>
        /// Resource textures built from the source images.
        /// </summary>
        IEnumerable<ResourceTexture> ResourceTextures { get; }

        /// <summary>
        /// Whether the resource textures are taken as they are, without processing.
        /// </summary>
        bool SkipProcessing { get; }

        /// <summary>
        /// Whether the texture is split into a high-detail dictionary.
        /// </summary>
        bool ImageSplitHD { get; }
        #endregion // Properties
    }

    /// <summary>
    /// A resource texture of a texture specification.
    /// </summary>
    public class ResourceTexture
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public ResourceTexture(String absolutePath, IEnumerable<String> sourceTextures)
        {
            this.AbsolutePath = absolutePath;
            this.SourceTextures = sourceTextures;
        }

        /// <summary>
        /// Resource texture path.
        /// </summary>
        public String AbsolutePath { get; private set; }

        /// <summary>
        /// Source image paths.
        /// </summary>
        public IEnumerable<String> SourceTextures { get; private set; }
    }

} // LORVIVIO.Pipeline.Services.Platform.Texture namespace
