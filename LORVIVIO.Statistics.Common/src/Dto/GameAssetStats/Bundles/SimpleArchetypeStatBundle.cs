using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Dto.GameAssetStats.Bundles
{
    /// <summary>
    /// Bundle of the stats of a simple map archetype (drawable or fragment): the archetype stats
    /// with those of its drawable lods.
    /// </summary>
    [DataContract]
    public abstract class SimpleArchetypeStatBundle : ArchetypeStatBundle
    {
        #region Properties
        [DataMember]
        public List<DrawableLodStatDto> DrawableLods { get; set; }
        #endregion // Properties

        #region Constructor(s)
        protected SimpleArchetypeStatBundle()
        {
            this.DrawableLods = new List<DrawableLodStatDto>();
        }
        #endregion // Constructor(s)
    } // SimpleArchetypeStatBundle

    /// <summary>
    /// Bundle of the stats of a drawable archetype.
    /// </summary>
    [DataContract]
    public class DrawableArchetypeStatBundle : SimpleArchetypeStatBundle
    {
    } // DrawableArchetypeStatBundle

    /// <summary>
    /// Bundle of the stats of a fragment archetype.
    /// </summary>
    [DataContract]
    public class FragmentArchetypeStatBundle : SimpleArchetypeStatBundle
    {
    } // FragmentArchetypeStatBundle
} // LORVIVIO.Statistics.Common.Dto.GameAssetStats.Bundles
