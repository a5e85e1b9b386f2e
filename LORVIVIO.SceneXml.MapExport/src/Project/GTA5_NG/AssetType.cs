using LORVIVIO.Base.Logging;
using LORVIVIO.SceneXml.MapExport.AssetCombine;
using System;
using LORVIVIO.Configuration;
using System.Xml.Linq;

namespace LORVIVIO.SceneXml.MapExport.Project.GTA5_NG
{
    internal static class AssetType
    {
        /// <summary>
        /// Decides how an archetype's model is packaged. Fragments win over every other rule, so a
        /// fragment is never drawable or assetless.
        /// </summary>
        internal static fwArchetypeDef_eAssetType GetAssetType(this Archetype archetype,
            AssetFile assetFile, ArchetypeLite coreArchetype)
        {
            // Specials first
            if (archetype.Object.IsFragment())
                return fwArchetypeDef_eAssetType.ASSET_TYPE_FRAGMENT;

            // Forced flags
            bool bIsNew = Archetype.Branch.Project.ForceFlags.AllNewContent ||
                archetype.Object.IsNewDLCObject();
            // Only DLC content that is not new is matched against the core game; new DLC content
            // falls to the LOD-level rules below.
            if (Archetype.Branch.Project.IsDLC && !bIsNew)
            {
                // GTA5, YMAPs - all other content.                
                if (null != coreArchetype)
                {
                    // Case true when DLC map includes a HD-override of an 
                    // existing core game entity.
                    if (String.IsNullOrEmpty(coreArchetype.ModelDictionary))
                        return fwArchetypeDef_eAssetType.ASSET_TYPE_DRAWABLE;
                    else
                        return fwArchetypeDef_eAssetType.ASSET_TYPE_DRAWABLEDICTIONARY;
                }
                else
                {
                    // We should always find an archetype (temporary or otherwise)
                    // as every object in the scene should have one.
                    SceneType sceneType = archetype.Object.MyScene.SceneType;
                    // Container scenes need no core archetype and are always packaged as a single
                    // drawable.
                    if (sceneType == SceneType.EnvironmentContainer || 
                        sceneType == SceneType.EnvironmentContainerLod)
                    {
                        return fwArchetypeDef_eAssetType.ASSET_TYPE_DRAWABLE;
                    }
                    else
                    {
                        // Other scenes with no core archetype are only warned about and fall
                        // through to the assetless result.
                        Log.StaticLog.WarningCtx(archetype.Name,
                            "Archetype '{0}' found and not flagged as 'New DLC' but it doesn't have a core game archetype.  Should it be flagged as 'New DLC'?", archetype.Name);
                    }                    
                }
            }
            else
            {
                // GTA5 - Assetless or drawable/drawabledictionary.
                ObjectDef.LodLevel lodLevel = archetype.Object.LODLevel;
                // HD and orphan HD objects are always single drawables. Lower LODs become a
                // dictionary only when the asset file lists their raw name as an input drawable
                // dictionary.
                switch (lodLevel)
                {
                    case ObjectDef.LodLevel.ORPHANHD:
                    case ObjectDef.LodLevel.HD:
                        return (fwArchetypeDef_eAssetType.ASSET_TYPE_DRAWABLE);
                    case ObjectDef.LodLevel.LOD:
                    case ObjectDef.LodLevel.SLOD1:
                    case ObjectDef.LodLevel.SLOD2:
                    case ObjectDef.LodLevel.SLOD3:
                    case ObjectDef.LodLevel.SLOD4:
                        // Any null step in this chain gives a plain drawable instead of an
                        // exception.
                        if (null != assetFile &&
                            null != assetFile.InputDrawableDictionaries &&
                            assetFile.InputDrawableDictionaries.ContainsKey(archetype.RawName))
                        {
                            return (fwArchetypeDef_eAssetType.ASSET_TYPE_DRAWABLEDICTIONARY);                            
                        }
                        else
                        {
                            return (fwArchetypeDef_eAssetType.ASSET_TYPE_DRAWABLE);
                        }
                }
            }
            // Reached only by the DLC warning path or by an LOD level not listed in the switch.
            return (fwArchetypeDef_eAssetType.ASSET_TYPE_ASSETLESS);
        }

        /// <summary>
        /// Convert asset type to XML element.
        /// </summary>
        internal static XElement AsXml(this fwArchetypeDef_eAssetType assetType)
        {
            // The element text is the enum member name, e.g. "ASSET_TYPE_DRAWABLE".
            return (new XElement("assetType", assetType.ToString()));
        }
    }
} // LORVIVIO.SceneXml.MapExport.Project.GTA5_NG namespace
