using System;
using System.Collections.Generic;
using System.Linq;
using LORVIVIO.ManagedRage;
using LORVIVIO.Base.ConfigParser;
using LORVIVIO.Configuration;
using System.IO;

namespace LORVIVIO.Model.Asset.Util
{
    /// <summary>
    /// Util class encapsulating misc things required for asset loading.
    /// </summary>
    public static class LocalLoadUtil
    {
        /// <summary>
        /// Retrieves a packfile for every platform so it can be used to load independent files
        /// </summary>
        /// <param name="independentFilePath"></param>
        /// <param name="gv"></param>
        /// <param name="config"></param>
        /// <returns></returns>
        public static IDictionary<LORVIVIO.Platform.Platform, Packfile> OpenPackFiles(String independentFilePath,
                                                                                 ConfigGameView gv,
                                                                                 IConfig config)
        {
            Dictionary<LORVIVIO.Platform.Platform, Packfile> packFiles = new Dictionary<LORVIVIO.Platform.Platform, Packfile>();

            IList<ConfigTargetInfo> targets = gv.Targets(gv.Branch);
            foreach (ConfigTargetInfo info in targets)
            {
                LORVIVIO.Platform.Platform platform = LORVIVIO.Platform.PlatformUtils.PlatformFromString(info.Name);
                // Targets are looked up on the project's default branch, not on gv.Branch, so the
                // platform must exist there or the indexer fails.
                ITarget target = config.Project.DefaultBranch.Targets[platform];

                String filename = LORVIVIO.Pipeline.Services.Platform.PlatformPathConversion.ConvertAndRemapFilenameToPlatform(target, independentFilePath);

                // Each platform gets a new packfile, and a repeated platform replaces the earlier
                // entry without closing it. The caller owns the result and must pass it to
                // ClosePackFiles.
                packFiles[platform] = new Packfile();
                packFiles[platform].Load(filename);
            }

            return packFiles;
        }

        /// <summary>
        /// Closes all the packfiles in the supplied dictionary
        /// </summary>
        /// <param name="packFiles"></param>
        public static void ClosePackFiles(IDictionary<LORVIVIO.Platform.Platform, Packfile> packFiles)
        {
            foreach (KeyValuePair<LORVIVIO.Platform.Platform, Packfile> kvp in packFiles)
            {
                kvp.Value.Close();
            }
        }

        /// <summary>
        /// Generates the path from a single node.
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        public static string GeneratePathForNode(ContentNode node)
        {
            // Walks from the node up to the root, prepending each group's relative path, so the
            // outermost group ends up first. If any relative path is rooted, Path.Combine discards
            // everything before it. GetFullPath then resolves the result against the current
            // directory.
            String zipName = node.Name + ".zip";

            while (node != null)
            {

                if (node is ContentNodeGroup)
                {
                    ContentNodeGroup group = node as ContentNodeGroup;
                    if (!String.IsNullOrEmpty(group.RawRelativePath))
                        zipName = Path.Combine(group.RawRelativePath, zipName);
                }

                node = node.Parent;
            }

            return System.IO.Path.GetFullPath(zipName);
        }

        /// <summary>
        /// Generates the path to a list of nodes.
        /// The idea is that we assume all the nodes supplied will share a common path.. As they'll all be in the same zip.
        /// </summary>
        /// <param name="nodes"></param>
        /// <returns></returns>
        public static string GeneratePathForNodes(IList<ContentNode> nodes)
        {
            // Only the first node is used; the rest are assumed to share its path. An empty list
            // gives an empty string, and a null list throws.
            if (nodes.Count > 0)
            {
                ContentNode node = nodes[0];
                String zipName = node.Name + ".zip";

                while (node != null)
                {
                    if (node is ContentNodeGroup)
                    {
                        ContentNodeGroup group = node as ContentNodeGroup;
                        if (!String.IsNullOrEmpty(group.RawRelativePath))
                            zipName = Path.Combine(group.RawRelativePath, zipName);
                    }

                    node = node.Parent;
                }

                return System.IO.Path.GetFullPath(zipName);
            }

            return "";
        }
    }
}
