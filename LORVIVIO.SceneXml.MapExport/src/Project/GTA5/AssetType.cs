/*
 * Picks the asset type an exported archetype definition declares and writes that choice as XML.
 * The choice depends on whether the object is a fragment, whether the project is DLC content, and
 * the object's LOD level. Fragments win before anything else. For DLC objects not treated as new
 * content the answer comes from the matching core-game archetype; otherwise it comes from the LOD
 * level and whether the asset file lists the archetype among its input drawable dictionaries.
 */
using System;
using LORVIVIO.Configuration;
using System.Xml.Linq;
using LORVIVIO.Base.Logging;
using LORVIVIO.SceneXml;
using LORVIVIO.Metadata.Util;
using LORVIVIO.SceneXml.MapExport.AssetCombine;

namespace LORVIVIO.SceneXml.MapExport.Project.GTA5
{
    /// <summary>
    /// Handle translation of archetype asset types.
    /// </summary>
    internal static class AssetType
    {
        #region Methods

        /// <summary>
        /// Determine the asset type of an archetype.
        /// </summary>
        internal static fwArchetypeDef_eAssetType GetAssetType(this Archetype archetype, 
            AssetFile assetFile, ArchetypeLite coreArchetype)
        {
            if(archetype.Object.IsFragment())
                return fwArchetypeDef_eAssetType.ASSET_TYPE_FRAGMENT;
            // Either the project-wide force flag or the object's own new-DLC marking sends a DLC
            // object to the LOD-level branch, as if it were non-DLC content.
            bool forceNewDlc = Archetype.Branch.Project.ForceFlags.AllNewContent || archetype.Object.IsNewDLCObject();
            if (Archetype.Branch.Project.IsDLC && !forceNewDlc)
            {
                if (coreArchetype != null)
                {
                    // An existing core archetype decides the type: a null or empty model
                    // dictionary means a plain drawable, and any name means a drawable dictionary.
                    if (String.IsNullOrEmpty(coreArchetype.ModelDictionary))
                        return fwArchetypeDef_eAssetType.ASSET_TYPE_DRAWABLE;
                    else
                        return fwArchetypeDef_eAssetType.ASSET_TYPE_DRAWABLEDICTIONARY;
                }
                else
                {
                    // Only a warning is logged; control then falls out of the if and the method
                    // returns ASSET_TYPE_ASSETLESS.
                    Log.StaticLog.WarningCtx(archetype.Name, "Archetype '{0}' found and not flagged as 'New DLC' but it doesn't have a core game archetype.  Should it be flagged as 'New DLC'?", archetype.Name);
                }
            }
            else
            {
                LORVIVIO.SceneXml.ObjectDef.LodLevel lodLevel = archetype.Object.LODLevel;
                switch (lodLevel)
                {
                    case LORVIVIO.SceneXml.ObjectDef.LodLevel.ORPHANHD:
                    case LORVIVIO.SceneXml.ObjectDef.LodLevel.HD:
                    case LORVIVIO.SceneXml.ObjectDef.LodLevel.UNKNOWN:
                        return (fwArchetypeDef_eAssetType.ASSET_TYPE_DRAWABLE);
                    case LORVIVIO.SceneXml.ObjectDef.LodLevel.LOD:
                    case LORVIVIO.SceneXml.ObjectDef.LodLevel.SLOD1:
                    case LORVIVIO.SceneXml.ObjectDef.LodLevel.SLOD2:
                    case LORVIVIO.SceneXml.ObjectDef.LodLevel.SLOD3:
                    case LORVIVIO.SceneXml.ObjectDef.LodLevel.SLOD4:
                        // A drawable dictionary needs the asset file, its dictionary map and a key
                        // equal to the archetype's raw name; any null short-circuits to a plain
                        // drawable.
                        if ((null != assetFile) && (null != assetFile.InputDrawableDictionaries) && (assetFile.InputDrawableDictionaries.ContainsKey(archetype.RawName)))
                            return (fwArchetypeDef_eAssetType.ASSET_TYPE_DRAWABLEDICTIONARY);
                        
                        return (fwArchetypeDef_eAssetType.ASSET_TYPE_DRAWABLE);
                    
                    case LORVIVIO.SceneXml.ObjectDef.LodLevel.MILO:
                        return (fwArchetypeDef_eAssetType.ASSET_TYPE_ASSETLESS);
                    // LOD levels not listed above break out and reach the final ASSETLESS return.
                    default:
                        break;
                }
            }
            
            return (fwArchetypeDef_eAssetType.ASSET_TYPE_ASSETLESS);
        }

        /// <summary>
        /// Return this asset type enumeration as an XElement.
        /// </summary>
        /// <param name="assetType"></param>
        /// <returns></returns>
        internal static XElement AsXml(this fwArchetypeDef_eAssetType assetType)
        {
            // Writes the enum member name as element text, for example
            // <assetType>ASSET_TYPE_DRAWABLE</assetType>.
            return new XElement("assetType", assetType.ToString());
        }
        #endregion // Methods
    }
}
