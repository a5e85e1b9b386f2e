using XmlSerialization = System.Xml.Serialization;

namespace LORVIVIO.Statistics.Common.Dto.GameAssets
{
    /// <summary>
    /// A DTO object that represents a TextureStat.
    /// </summary>
    public class TextureStatDto : EntityDtoBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TextureStatDto"/> class.
        /// </summary>
        public TextureStatDto()
            : base()
        {
        }
    }
}
