using System;
using System.Xml;
using System.Xml.Linq;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Base.Logging;
using LORVIVIO.Metadata.Util;

namespace LORVIVIO.SceneXml.MapExport.Framework
{
    /// <summary>
    /// Static class containing entity definition LOD level constants and conversion routines.
    /// </summary>
    internal static class LodLevel
    {
        /// <summary>
        /// Gets the LOD level of a specified map entity.
        /// </summary>
        /// <param name="entity">Map entity.</param>
        /// <returns>An fwEntityDef_eLodTypes value.</returns>
        internal static fwEntityDef_eLodTypes Get(Entity entity)
        {   
            // Each editor LOD level maps one-to-one to an export depth.
            switch (entity.Object.LODLevel)
            {
                case ObjectDef.LodLevel.HD:
                    return fwEntityDef_eLodTypes.LODTYPES_DEPTH_HD;
                    
                case ObjectDef.LodLevel.LOD:
                    return fwEntityDef_eLodTypes.LODTYPES_DEPTH_LOD;
                    
                case ObjectDef.LodLevel.SLOD1:
                    return fwEntityDef_eLodTypes.LODTYPES_DEPTH_SLOD1;
                    
                case ObjectDef.LodLevel.SLOD2:
                    return fwEntityDef_eLodTypes.LODTYPES_DEPTH_SLOD2;
                    
                case ObjectDef.LodLevel.SLOD3:
                    return fwEntityDef_eLodTypes.LODTYPES_DEPTH_SLOD3;
                    
                case ObjectDef.LodLevel.SLOD4:
                    return fwEntityDef_eLodTypes.LODTYPES_DEPTH_SLOD4;
                    
                // Any level not listed above, including unset levels, is exported as an orphan HD
                // rather than raising an error.
                default:
                    return fwEntityDef_eLodTypes.LODTYPES_DEPTH_ORPHANHD;
            }
        }

        /// <summary>
        /// Converts an fwEntityDef_eLodTypes enum value to an XElement instance.
        /// </summary>
        /// <param name="lodlevel">Entity LOD level.</param>
        /// <returns>An XElement instance containing the lodLevel.</returns>
        internal static XElement AsXml(this fwEntityDef_eLodTypes lodlevel)
        {
            // The element text is the enum member name, for example "LODTYPES_DEPTH_SLOD1". A
            // value that matches no member is written as its number.
            XElement lodLevelNode = Xml.CreateElementWithText(null, 
                "lodLevel", lodlevel.ToString());
            return (lodLevelNode);
        }
    }
}
