/*
 * AutoMapper member-configuration callbacks that turn hashes, enum values and runtime type names
 * into strings, pass raw values through, or leave members unset, for mapping game assets, map
 * entities, sections and their statistics into DTOs. Each callback fills one destination member
 * from a fixed source type, so it fits any destination. MapAggregateStat builds one DTO from a key
 * and a statistic in two steps. GetShopItems reads an XML file and yields a shop item for each
 * item label that has English Win32 text in the supplied collection.
 */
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
        /// GetType() gives the runtime type of Parent, so a derived class records its own name
        /// rather than the declared type.
        /// </summary>
        private static void MapParentTypeName<TDestination, TMember>(IMemberConfigurationExpression<LORVIVIO.Model.Common.Map.IEntity, TDestination, TMember> opt) { opt.MapFrom<String>(src => src.Parent.GetType().Name); }
        /// <summary>
        /// The parent is cast to IAsset to reach its Hash, which is stored as text.
        /// </summary>
        private static void MapParentHash<TDestination, TMember>(IMemberConfigurationExpression<LORVIVIO.Model.Common.Map.IEntity, TDestination, TMember> opt) { opt.MapFrom<String>(src => (src.Parent as IAsset).Hash.ToString()); }
        /// <summary>
        /// The explicit null check gives a null string for entities without an archetype instead of
        /// dereferencing a missing reference.
        /// </summary>
        private static void MapArchetypeTypeName<TDestination, TMember>(IMemberConfigurationExpression<LORVIVIO.Model.Common.Map.IEntity, TDestination, TMember> opt) { opt.MapFrom<String>(src => (src.ReferencedArchetype != null) ? src.ReferencedArchetype.GetType().Name : null); }
        /// <summary>
        /// The same null guard as the type name, so both archetype columns are null together when
        /// no archetype exists.
        /// </summary>
        private static void MapArchetypeHash<TDestination, TMember>(IMemberConfigurationExpression<LORVIVIO.Model.Common.Map.IEntity, TDestination, TMember> opt) { opt.MapFrom<String>(src => (src.ReferencedArchetype != null) ? src.ReferencedArchetype.Hash.ToString() : null); }
        private static void MapEntityHash<TDestination, TMember>(IMemberConfigurationExpression<LORVIVIO.Model.Common.Map.IEntity, TDestination, TMember> opt) { opt.MapFrom<String>(src => src.Hash.ToString()); }
        /// <summary>
        /// Enum ToString stores the member name, so the destination holds readable text rather than
        /// the numeric value.
        /// </summary>
        private static void MapLodLevelName<TDestination, TMember>(IMemberConfigurationExpression<LORVIVIO.Model.Common.Map.LodLevel, TDestination, TMember> opt) { opt.MapFrom<String>(src => src.ToString()); }
        private static void MapRoomHash<TDestination, TMember>(IMemberConfigurationExpression<LORVIVIO.Model.Common.Map.IRoom, TDestination, TMember> opt) { opt.MapFrom<String>(src => src.Hash.ToString()); }
        private static void MapAvailableModesName<TDestination, TMember>(IMemberConfigurationExpression<LORVIVIO.Model.Common.Map.SpawnPointAvailableModes, TDestination, TMember> opt) { opt.MapFrom<String>(src => src.ToString()); }
        private static void MapVehicleCategoryName<TDestination, TMember>(IMemberConfigurationExpression<LORVIVIO.Model.Common.IVehicle, TDestination, TMember> opt) { opt.MapFrom<String>(src => src.Category.ToString()); }
        private static void MapVehicleHash<TDestination, TMember>(IMemberConfigurationExpression<LORVIVIO.Model.Common.IVehicle, TDestination, TMember> opt) { opt.MapFrom<String>(src => src.Hash.ToString()); }
        /// <summary>
        /// Ignored members keep the destination's default value, and AutoMapper's configuration
        /// validation does not report them as unmapped.
        /// </summary>
        private static void IgnoreVehicleShaders<TDestination, TMember>(IMemberConfigurationExpression<LORVIVIO.Model.Common.IVehicle, TDestination, TMember> opt) { opt.Ignore(); }
        private static void IgnoreVehicleTextures<TDestination, TMember>(IMemberConfigurationExpression<LORVIVIO.Model.Common.IVehicle, TDestination, TMember> opt) { opt.Ignore(); }
        private static void MapWeaponHash<TDestination, TMember>(IMemberConfigurationExpression<LORVIVIO.Model.Common.IWeapon, TDestination, TMember> opt) { opt.MapFrom<String>(src => src.Hash.ToString()); }
        private static void IgnoreWeaponShaders<TDestination, TMember>(IMemberConfigurationExpression<IWeapon, TDestination, TMember> opt) { opt.Ignore(); }
        private static void IgnoreWeaponTextures<TDestination, TMember>(IMemberConfigurationExpression<IWeapon, TDestination, TMember> opt) { opt.Ignore(); }
        private static void MapAreaHashText<TDestination, TMember>(IMemberConfigurationExpression<LORVIVIO.Model.Common.Map.IMapArea, TDestination, TMember> opt) { opt.MapFrom<String>(src => src.Hash.ToString()); }
        private static void MapSectionHashText<TDestination, TMember>(IMemberConfigurationExpression<IMapSection, TDestination, TMember> opt) { opt.MapFrom<String>(src => src.Hash.ToString()); }
        /// <summary>
        /// Unlike the text mappings above, this keeps the hash as a UInt32, so a destination can
        /// hold the numeric form beside the string form.
        /// </summary>
        private static void MapNodeHash<TDestination, TMember>(IMemberConfigurationExpression<IMapNode, TDestination, TMember> opt) { opt.MapFrom<UInt32>(src => src.Hash); }
        private static void IgnoreAreaChildNodes<TDestination, TMember>(IMemberConfigurationExpression<IMapArea, TDestination, TMember> opt) { opt.Ignore(); }
        private static void MapAreaHash<TDestination, TMember>(IMemberConfigurationExpression<IMapArea, TDestination, TMember> opt) { opt.MapFrom<UInt32>(src => src.Hash); }
        /// <summary>
        /// The points are handed over as an IList, so the destination receives whatever conversion
        /// AutoMapper applies to that list.
        /// </summary>
        private static void MapSectionVectorMapPoints<TDestination, TMember>(IMemberConfigurationExpression<IMapSection, TDestination, TMember> opt) { opt.MapFrom<IList<LORVIVIO.Base.Math.Vector2f>>(src => src.VectorMapPoints); }
        private static void MapSectionHash<TDestination, TMember>(IMemberConfigurationExpression<IMapSection, TDestination, TMember> opt) { opt.MapFrom<UInt32>(src => src.Hash); }
        private static void MapSectionContainerAttributes<TDestination, TMember>(IMemberConfigurationExpression<IMapSection, TDestination, TMember> opt) { opt.MapFrom<IDictionary<String, Object>>(src => src.ContainerAttributes); }
        /// <summary>
        /// These callbacks read entries of a CollisionType-to-count dictionary: the count comes
        /// from Value and the flags from Key.
        /// </summary>
        private static void MapCollisionPolygonCount<TDestination, TMember>(IMemberConfigurationExpression<KeyValuePair<CollisionType, UInt32>, TDestination, TMember> opt) { opt.MapFrom<UInt32>(src => src.Value); }
        /// <summary>
        /// The enum key is cast to UInt32, so the flags are stored as their numeric bits, not as
        /// names.
        /// </summary>
        private static void MapCollisionFlags<TDestination, TMember>(IMemberConfigurationExpression<KeyValuePair<CollisionType, UInt32>, TDestination, TMember> opt) { opt.MapFrom<UInt32>(src => (UInt32)src.Key); }
        /// <summary>
        /// For a platform entry, the nested per-file-type size dictionary is passed on, and
        /// AutoMapper maps it as a collection inside the platform DTO.
        /// </summary>
        private static void MapPlatformFileTypeSizes<TDestination, TMember>(IMemberConfigurationExpression<KeyValuePair<LORVIVIO.Platform.Platform, IMapSectionPlatformStat>, TDestination, TMember> opt) { opt.MapFrom<IDictionary<LORVIVIO.Platform.FileType, IMemoryStat>>(src => src.Value.FileTypeSizes); }
        private static void MapPlatformKey<TDestination, TMember>(IMemberConfigurationExpression<KeyValuePair<LORVIVIO.Platform.Platform, IMapSectionPlatformStat>, TDestination, TMember> opt) { opt.MapFrom<LORVIVIO.Platform.Platform>(src => src.Key); }
        /// <summary>
        /// File-type entries split the same way: the memory stat comes from Value and the file type
        /// itself from Key.
        /// </summary>
        private static void MapFileTypeMemoryStat<TDestination, TMember>(IMemberConfigurationExpression<KeyValuePair<LORVIVIO.Platform.FileType, IMemoryStat>, TDestination, TMember> opt) { opt.MapFrom<IMemoryStat>(src => src.Value); }
        private static void MapFileTypeKey<TDestination, TMember>(IMemberConfigurationExpression<KeyValuePair<LORVIVIO.Platform.FileType, IMemoryStat>, TDestination, TMember> opt) { opt.MapFrom<LORVIVIO.Platform.FileType>(src => src.Key); }


        /// <summary>
        /// Builds one aggregate DTO from a dictionary entry: the key fills a new DTO, then the
        /// statistic is mapped onto that same instance. Because the value is mapped second, any
        /// member set by both maps ends up with the statistic's value. Reversing the two calls
        /// would let the key overwrite it.
        /// </summary>
        private static MapSectionAggregateStatDto MapAggregateStat(KeyValuePair<StatKey, IMapSectionStatistic> item)
        {
            MapSectionAggregateStatDto itemDto = AutoMapper.Mapper.Map<StatKey, MapSectionAggregateStatDto>(item.Key);
            // This overload maps into the existing itemDto instead of creating a new object, which
            // keeps the fields filled from the key.
            AutoMapper.Mapper.Map(item.Value, itemDto);
            return itemDto;
        }

        /// <summary>
        /// Attribute entries are stored as name, value text and the value's runtime type name, so
        /// values of mixed types fit in string columns.
        /// </summary>
        private static void MapAttributeValueText<TDestination, TMember>(IMemberConfigurationExpression<KeyValuePair<String, Object>, TDestination, TMember> opt) { opt.MapFrom<String>(src => src.Value.ToString()); }
        private static void MapAttributeTypeName<TDestination, TMember>(IMemberConfigurationExpression<KeyValuePair<String, Object>, TDestination, TMember> opt) { opt.MapFrom<String>(src => src.Value.GetType().Name); }
        private static void MapAttributeName<TDestination, TMember>(IMemberConfigurationExpression<KeyValuePair<String, Object>, TDestination, TMember> opt) { opt.MapFrom<String>(src => src.Key); }
        /// <summary>
        /// Platform enums such as FileType, Platform and GameType are stored by their member names.
        /// </summary>
        private static void MapFileTypeName<TDestination, TMember>(IMemberConfigurationExpression<LORVIVIO.Platform.FileType, TDestination, TMember> opt) { opt.MapFrom<String>(src => src.ToString()); }
        private static void IgnoreShader<TDestination, TMember>(IMemberConfigurationExpression<IShader, TDestination, TMember> opt) { opt.Ignore(); }
        private static void MapPlatformName<TDestination, TMember>(IMemberConfigurationExpression<LORVIVIO.Platform.Platform, TDestination, TMember> opt) { opt.MapFrom<string>(src => src.ToString()); }
        private static void MapGameTypeName<TDestination, TMember>(IMemberConfigurationExpression<GameType, TDestination, TMember> opt) { opt.MapFrom<string>(src => src.ToString()); }

        /// <summary>
        /// As an iterator, nothing runs until the caller enumerates the result, so the file check
        /// and load happen at that point and again on each new enumeration. A missing file gives an
        /// empty sequence rather than an error.
        /// </summary>
        private IEnumerable<ShopItem> GetShopItems(string filepath, GameTextCollection gameText)
        {

            if (File.Exists(filepath))
            {
                XDocument doc = XDocument.Load(filepath);
                // The XPath matches textLabel elements that are direct children of any Item
                // element at any depth in the document.
                IEnumerable<XElement> elements = doc.XPathSelectElements("//Item/textLabel");
                foreach (XElement element in elements)
                {
                    // Value joins all the text inside the element, including text in nested
                    // elements.
                    string textLabel = element.Value;
                    string text;
                    // Only English Win32 text is looked up. Labels with no text are skipped
                    // silently, and a label that appears twice produces two items.
                    if (gameText.TryGetText(textLabel, Language.English, LORVIVIO.Platform.Platform.Win32, out text))
                    {
                        yield return new ShopItem(textLabel, text, null, null);
                    }
                }
            }
        }
    }
}
