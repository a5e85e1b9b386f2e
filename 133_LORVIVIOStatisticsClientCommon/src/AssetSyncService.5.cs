using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using System.Xml.XPath;
using AutoMapper;
using LORVIVIO.Model.Asset.GameText;
using LORVIVIO.Model.Common;
using LORVIVIO.Model.Common.GameText;
using LORVIVIO.Model.Common.Map;
using LORVIVIO.Statistics.Common;
using LORVIVIO.Statistics.Common.Dto.GameAssetStats;
using LORVIVIO.Statistics.Common.Model.GameAssets;

namespace LORVIVIO.Statistics.Client.Common
{
    public partial class AssetSyncService
    {
        /// <summary>
        /// Records the parent's runtime type name rather than the declared interface, so different
        /// parent kinds stay distinguishable in the output.
        /// </summary>
        private static void ff(IMemberConfigurationExpression<LORVIVIO.Model.Common.Map.IEntity> opt) { opt.MapFrom<String>(src => src.Parent.GetType().Name); }
        /// <summary>
        /// Parent is dereferenced without a null check, so an entity mapped with a null Parent
        /// throws here and in the mapping above.
        /// </summary>
        private static void fg(IMemberConfigurationExpression<LORVIVIO.Model.Common.Map.IEntity> opt) { opt.MapFrom<String>(src => src.Parent.Hash.ToString()); }
        /// <summary>
        /// Maps to null when there is no referenced archetype, so entities without one still map
        /// instead of throwing on the null check.
        /// </summary>
        private static void fh(IMemberConfigurationExpression<LORVIVIO.Model.Common.Map.IEntity> opt) { opt.MapFrom<String>(src => (src.ReferencedArchetype != null) ? src.ReferencedArchetype.GetType().Name : null); }
        private static void fi(IMemberConfigurationExpression<LORVIVIO.Model.Common.Map.IEntity> opt) { opt.MapFrom<String>(src => (src.ReferencedArchetype != null) ? src.ReferencedArchetype.Hash.ToString() : null); }
        private static void fj(IMemberConfigurationExpression<LORVIVIO.Model.Common.Map.IEntity> opt) { opt.MapFrom<String>(src => src.Hash.ToString()); }
        private static void fk(IMemberConfigurationExpression<LORVIVIO.Model.Common.Map.LodLevel> opt) { opt.MapFrom<String>(src => src.ToString()); }
        private static void fl(IMemberConfigurationExpression<LORVIVIO.Model.Common.Map.IRoom> opt) { opt.MapFrom<String>(src => src.Hash.ToString()); }
        private static void fm(IMemberConfigurationExpression<LORVIVIO.Model.Common.Map.SpawnPointAvailableModes> opt) { opt.MapFrom<String>(src => src.ToString()); }
        private static void fn(IMemberConfigurationExpression<LORVIVIO.Model.Common.IVehicle> opt) { opt.MapFrom<String>(src => src.Category.ToString()); }
        private static void fo(IMemberConfigurationExpression<LORVIVIO.Model.Common.IVehicle> opt) { opt.MapFrom<String>(src => src.Hash.ToString()); }
        private static void fq(IMemberConfigurationExpression<LORVIVIO.Model.Common.IVehicle> opt) { opt.Ignore(); }
        private static void fr(IMemberConfigurationExpression<LORVIVIO.Model.Common.IVehicle> opt) { opt.Ignore(); }
        private static void fs(IMemberConfigurationExpression<LORVIVIO.Model.Common.IWeapon> opt) { opt.MapFrom<String>(src => src.Hash.ToString()); }
        private static void fu(IMemberConfigurationExpression<IWeapon> opt) { opt.Ignore(); }
        private static void fv(IMemberConfigurationExpression<IWeapon> opt) { opt.Ignore(); }
        private static void fw(IMemberConfigurationExpression<LORVIVIO.Model.Common.Map.IMapArea> opt) { opt.MapFrom<String>(src => src.Hash.ToString()); }
        private static void fx(IMemberConfigurationExpression<IMapSection> opt) { opt.MapFrom<String>(src => src.Hash.ToString()); }
        private static void fy(IMemberConfigurationExpression<IMapNode> opt) { opt.MapFrom<UInt32>(src => src.Hash); }
        private static void fz(IMemberConfigurationExpression<IMapArea> opt) { opt.Ignore(); }
        private static void ga(IMemberConfigurationExpression<IMapArea> opt) { opt.MapFrom<UInt32>(src => src.Hash); }
        private static void gb(IMemberConfigurationExpression<IMapSection> opt) { opt.MapFrom<IList<LORVIVIO.Base.Math.Vector2f>>(src => src.VectorMapPoints); }
        private static void gc(IMemberConfigurationExpression<IMapSection> opt) { opt.MapFrom<UInt32>(src => src.Hash); }
        private static void gd(IMemberConfigurationExpression<IMapSection> opt) { opt.MapFrom<IDictionary<String, Object>>(src => src.ContainerAttributes); }
        /// <summary>
        /// Takes the count stored against each collision type as the destination value.
        /// </summary>
        private static void ge(IMemberConfigurationExpression<KeyValuePair<CollisionType, UInt32>> opt) { opt.MapFrom<UInt32>(src => src.Value); }
        /// <summary>
        /// Stores the collision type as its underlying number, not its name, so the value follows
        /// the enum's numeric values.
        /// </summary>
        private static void gf(IMemberConfigurationExpression<KeyValuePair<CollisionType, UInt32>> opt) { opt.MapFrom<UInt32>(src => (UInt32)src.Key); }
        private static void gg(IMemberConfigurationExpression<KeyValuePair<LORVIVIO.Platform.Platform, IMapSectionPlatformStat>> opt) { opt.MapFrom<IDictionary<LORVIVIO.Platform.FileType, IMemoryStat>>(src => src.Value.FileTypeSizes); }
        private static void gh(IMemberConfigurationExpression<KeyValuePair<LORVIVIO.Platform.Platform, IMapSectionPlatformStat>> opt) { opt.MapFrom<LORVIVIO.Platform.Platform>(src => src.Key); }
        private static void gi(IMemberConfigurationExpression<KeyValuePair<LORVIVIO.Platform.FileType, IMemoryStat>> opt) { opt.MapFrom<IMemoryStat>(src => src.Value); }
        private static void gj(IMemberConfigurationExpression<KeyValuePair<LORVIVIO.Platform.FileType, IMemoryStat>> opt) { opt.MapFrom<LORVIVIO.Platform.FileType>(src => src.Key); }


        /// <summary>
        /// Builds one aggregate record from two sources: the key fills a new record first, then the
        /// statistic is mapped onto that same instance. Both maps must be configured, and where
        /// they set the same member the statistic's value wins because it is applied second.
        /// </summary>
        private static MapSectionAggregateStatDto gk(KeyValuePair<StatKey, IMapSectionStatistic> item)
        {
            MapSectionAggregateStatDto itemDto = AutoMapper.Mapper.Map<StatKey, MapSectionAggregateStatDto>(item.Key);
            AutoMapper.Mapper.Map(item.Value, itemDto);
            return itemDto;
        }

        /// <summary>
        /// Value is dereferenced with no null check, so a container attribute with a null value
        /// throws here and in the type-name mapping below.
        /// </summary>
        private static void gl(IMemberConfigurationExpression<KeyValuePair<String, Object>> opt) { opt.MapFrom<String>(src => src.Value.ToString()); }
        /// <summary>
        /// Keeps the value's runtime type name next to its text form so the receiver can tell how
        /// to read the string.
        /// </summary>
        private static void gm(IMemberConfigurationExpression<KeyValuePair<String, Object>> opt) { opt.MapFrom<String>(src => src.Value.GetType().Name); }
        private static void gn(IMemberConfigurationExpression<KeyValuePair<String, Object>> opt) { opt.MapFrom<String>(src => src.Key); }
        private static void go(IMemberConfigurationExpression<LORVIVIO.Platform.FileType> opt) { opt.MapFrom<String>(src => src.ToString()); }
        private static void gr(IMemberConfigurationExpression<IShader> opt) { opt.Ignore(); }
        private static void gt(IMemberConfigurationExpression<LORVIVIO.Platform.Platform> opt) { opt.MapFrom<string>(src => src.ToString()); }
        private static void gu(IMemberConfigurationExpression<GameType> opt) { opt.MapFrom<string>(src => src.ToString()); }

        /// <summary>
        /// Runs lazily: the file is checked and read only when the result is enumerated, and again
        /// on each enumeration. A missing file yields an empty sequence instead of an error.
        /// </summary>
        private IEnumerable<ShopItem> GetShopItems(string filepath, GameTextCollection gameText)
        {

            if (File.Exists(filepath))
            {
                XDocument doc = XDocument.Load(filepath);
                // Matches textLabel elements under Item elements at any depth in the document.
                IEnumerable<XElement> elements = doc.XPathSelectElements("//Item/textLabel");
                foreach (XElement element in elements)
                {
                    string textLabel = element.Value;
                    string text;
                    // Looks up only English text for Win32. Labels with no text found there are
                    // skipped, so the result can hold fewer items than the file has labels, and a
                    // label repeated in the file is returned once per occurrence.
                    if (gameText.TryGetText(textLabel, Language.English, LORVIVIO.Platform.Platform.Win32, out text))
                    {
                        yield return new ShopItem(textLabel, text, null, null);
                    }
                }
            }
        }
    }
}
