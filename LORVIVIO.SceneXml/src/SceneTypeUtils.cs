/*
 * Translates scene types in three ways: from SceneType to the older ContentNodeMap.MapSubType,
 * back from a map node's subtype to SceneType, and from content-tree scene type text to SceneType.
 * The two enum conversions are marked obsolete and are pure switch tables with no shared state.
 * Any value the tables do not list falls back to Unknown in either direction, so a round trip
 * keeps its value only for the listed types.
 */
using System;
using LORVIVIO.Base.ConfigParser;

namespace LORVIVIO.SceneXml
{
    public static class SceneTypeUtils
    {
        /// <summary>
        /// Returns the old map type.
        /// </summary>
        [Obsolete("Use AP3 ContentTree; Scene.SceneType instead.")]
        public static ContentNodeMap.MapSubType GetOldMapType(SceneType sceneType)
        {
            // The two enums name the same kinds differently, such as EnvironmentCombine against
            // AssetCombine and EnvironmentContainerOcclusion against ContainerOccl, so each
            // pairing is spelled out here rather than matched by name.
            switch (sceneType)
            {
                case SceneType.EnvironmentCombine:
                    return ContentNodeMap.MapSubType.AssetCombine;
                case SceneType.EnvironmentContainer:
                    return ContentNodeMap.MapSubType.Container;
                case SceneType.EnvironmentContainerLod:
                    return ContentNodeMap.MapSubType.ContainerLod;
                case SceneType.EnvironmentContainerOcclusion:
                    return ContentNodeMap.MapSubType.ContainerOccl;
                case SceneType.EnvironmentInterior:
                    return ContentNodeMap.MapSubType.Interior;
                case SceneType.EnvironmentProps:
                    return ContentNodeMap.MapSubType.Props;
                case SceneType.Unknown:
                default:
                    // Unknown and any unlisted scene type map to Unknown.
                    return ContentNodeMap.MapSubType.Unknown;
            }
        }

        /// <summary>
        /// Reverse of GetOldMapType, driven by the node's MapType; any subtype without its own
        /// case, including Unknown, yields SceneType.Unknown.
        /// </summary>
        [Obsolete("Use AP3 ContentTree; Scene.SceneType instead.")]
        public static SceneType GetSceneType(ContentNodeMap mapNode)
        {
            switch (mapNode.MapType)
            {
                case ContentNodeMap.MapSubType.AssetCombine:
                    return SceneType.EnvironmentCombine;
                case ContentNodeMap.MapSubType.Container:
                    return SceneType.EnvironmentContainer;
                case ContentNodeMap.MapSubType.ContainerLod:
                    return SceneType.EnvironmentContainerLod;
                case ContentNodeMap.MapSubType.ContainerOccl:
                    return SceneType.EnvironmentContainerOcclusion;
                case ContentNodeMap.MapSubType.ContainerProps:
                    // ContainerProps collapses into EnvironmentContainer, so converting back gives
                    // Container and not ContainerProps.
                    return SceneType.EnvironmentContainer;
                case ContentNodeMap.MapSubType.Interior:
                    return SceneType.EnvironmentInterior;
                case ContentNodeMap.MapSubType.Props:
                    return SceneType.EnvironmentProps;
                default:
                    return SceneType.Unknown;
            }
        }

        /// <summary>
        /// Returns a SceneType based on the Content-Tree scene type text.
        /// </summary>
        public static SceneType FromContentTreeSceneType(string sceneTypeText)
        {
            // Each comparison ignores case but otherwise needs an exact match: "Props" or "PROPS"
            // give EnvironmentProps, while " props" with a space, or null, reaches the final
            // branch and gives Unknown. No text here produces EnvironmentCombine.
            if (String.Compare(sceneTypeText, "props", true) == 0)
                return SceneType.EnvironmentProps;
            else if (String.Compare(sceneTypeText, "interior", true) == 0)
                return SceneType.EnvironmentInterior;
            else if (String.Compare(sceneTypeText, "map_container", true) == 0)
                return SceneType.EnvironmentContainer;
            else if (String.Compare(sceneTypeText, "lod_container", true) == 0)
                return SceneType.EnvironmentContainerLod;
            else if (String.Compare(sceneTypeText, "occl_container", true) == 0)
                return SceneType.EnvironmentContainerOcclusion;
            else
                return SceneType.Unknown;
        }
    }

} // LORVIVIO.SceneXml namespace
