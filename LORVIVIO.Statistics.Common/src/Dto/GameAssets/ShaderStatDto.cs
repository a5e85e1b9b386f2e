using XmlSerialization = System.Xml.Serialization;

namespace LORVIVIO.Statistics.Common.Dto.GameAssets
{
    /// <summary>
    /// A DTO object that represents a ShaderStat.
    /// </summary>
    public class ShaderStatDto : EntityDtoBase
    {
        #region Constructor(s)

        /// <summary>
        /// Initializes a new instance of the <see cref="ShaderStatDto"/> class.
        /// </summary>
        public ShaderStatDto()
            : base()
        {
        }
        #endregion
    }
}
