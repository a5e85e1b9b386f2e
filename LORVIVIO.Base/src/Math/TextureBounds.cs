using System;

namespace LORVIVIO.Base.Math
{
    /// <summary>
    /// World area covered by a set of data textures: the XY bounds, the size of one texture in
    /// pixels, the world size of one pixel, and the highest texture row and column index.
    /// </summary>
    [Serializable]
    public class TextureBounds
    {
        /// <summary>
        /// Minimum world XY corner.
        /// </summary>
        public Vector2f MinBounds;

        /// <summary>
        /// Maximum world XY corner.
        /// </summary>
        public Vector2f MaxBounds;

        /// <summary>
        /// Texture size in pixels (width and height).
        /// </summary>
        public float TextureSize;

        /// <summary>
        /// World size of one pixel.
        /// </summary>
        public float PixelResolution;

        /// <summary>
        /// Highest texture row index.
        /// </summary>
        public int MaxRowIndex;

        /// <summary>
        /// Highest texture column index.
        /// </summary>
        public int MaxColIndex;

        public TextureBounds()
        {
            MinBounds = new Vector2f();
            MaxBounds = new Vector2f();
            PixelResolution = 1.0f;
        }
    }
} // LORVIVIO.Base.Math namespace
