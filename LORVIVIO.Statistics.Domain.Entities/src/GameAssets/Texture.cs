/*
 * Holds a texture asset and refreshes it from a TextureDto: Update runs the base class's update
 * first, then copies the file name, alpha file name and texture type.
 */
using LORVIVIO.Statistics.Common.Dto.GameAssets;

namespace LORVIVIO.Statistics.Domain.Entities.GameAssets
{
    /// <summary>
    /// A texture.
    /// </summary>
    public class Texture : GameAssetBase<TextureDto>
    {
        #region Constructor(s)
        /// <summary>
        /// Default constructor
        /// </summary>
        public Texture()
        {
        }
        #endregion // Constructor(s)

        #region Properties
        public virtual string Filename { get; set; }

        public virtual string AlphaFilename { get; set; }

        public virtual string TextureType { get; set; }
        #endregion // Properties

        /// <summary>
        /// Each call overwrites all three texture fields, so a null value in the dto clears the
        /// stored one, and a null dto throws once its fields are read.
        /// </summary>
        public override void Update(TextureDto dto)
        {
            base.Update(dto);
            this.Filename = dto.Filename;
            this.AlphaFilename = dto.AlphaFilename;
            this.TextureType = dto.TextureType;
        } // Update
    } // Texture
} // LORVIVIO.Statistics.Domain.Entities.GameAssets namespace
