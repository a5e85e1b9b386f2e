using System;
using System.Collections.Generic;
using LORVIVIO.Base.Collections;

namespace LORVIVIO.Model.Common
{
    /// <summary>
    /// A texture, backed by its source file.
    /// </summary>
    public interface ITexture : IFileAsset, IEquatable<ITexture>, IComparable<ITexture>
    {
        /// <summary>
        /// The object that uses this texture.
        /// </summary>
        IHasTextureChildren Parent { get; set; }

        /// <summary>
        /// The alpha channel's source file, if any.
        /// </summary>
        string AlphaFilename { get; set; }

        /// <summary>
        /// The source files the texture is built from.
        /// </summary>
        IEnumerable<String> SourceFilenames { get; }
    } // ITexture

    /// <summary>
    /// An object that uses textures.
    /// </summary>
    public interface IHasTextureChildren
    {
        ITexture[] Textures { get; }
    } // IHasTextureChildren

    /// <summary>
    /// A shader and the textures it uses.
    /// </summary>
    public interface IShader : IFileAsset, IEquatable<IShader>, IComparable<IShader>
    {
        ObservableCollection<ITexture> Textures { get; }
    } // IShader

    /// <summary>
    /// A resource's memory sizes.
    /// </summary>
    public interface IMemoryStat
    {
        uint PhysicalSize { get; set; }
        uint VirtualSize { get; set; }
    } // IMemoryStat
} // LORVIVIO.Model.Common namespace
