using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using LORVIVIO.Configuration;
using LORVIVIO.Metadata.Data;
using LORVIVIO.Metadata.Model;
using LORVIVIO.Metadata.Parser;
using LORVIVIO.Pipeline.Content;
using Directory = System.IO.Directory;
using File = System.IO.File;

namespace LORVIVIO.ObjectLinks
{
    public static class MetaAssetResolver
    {
        #region Constants
        private static readonly string[] META_TYPE_EXTENSIONS = { ".rlnk" };
        private static readonly string[] META_TYPE_SUB_PATHS = { "objectLinks" };
        private static readonly int FolderDepth = 2;
        #endregion

        #region Private Members
        private static Dictionary<string, StructureDictionary> StructDictCache = new Dictionary<string, StructureDictionary>();
        #endregion

        #region Static Controller Methods
        /// <summary>
        /// Builds the meta file path from the GUID's text form, using its leading characters as
        /// nested folders. For GUID "3f2a...", FolderDepth 2 and the links type this gives
        /// Metadata/objectLinks/3/f/3f2a....rlnk.
        /// </summary>
        public static String GetMetaFilePath(IBranch branch,Guid guid, MetaTypes metaType)
        {
            string metaFileName = guid.ToString();
            // The meta type's integer value indexes both arrays, so every MetaTypes value in use
            // needs an entry in each.
            string result = Path.Combine(branch.Metadata, META_TYPE_SUB_PATHS[(int)metaType]);
            for (int i = 0; i < FolderDepth && i < metaFileName.Length; i++)
            {
                result = Path.Combine(result, metaFileName[i].ToString());
            }
            result = Path.Combine(result, String.Join(String.Empty, metaFileName, META_TYPE_EXTENSIONS[(int)metaType]));
            return result;
        }

        ///<summary>
        ///Deletes the specified directory if it is empty. Checks higher order ancestor folders for emptiness as well.
        ///</summary>
        public static void CleanDirsIfEmpty(IBranch branch, string path)
        {
            DirectoryInfo checkDir = new DirectoryInfo(path);
            DirectoryInfo rootDir = new DirectoryInfo(branch.Metadata);
            // Only directories strictly below the branch metadata root are considered, so the root
            // itself is never deleted. The match compares full paths.
            if (!rootDir.EnumerateDirectories("*", SearchOption.AllDirectories).Any(d => d.FullName.TrimEnd(Path.DirectorySeparatorChar) == checkDir.FullName.TrimEnd(Path.DirectorySeparatorChar)))
            {
                return;
            }
            if (Directory.Exists(path) && !checkDir.EnumerateFileSystemInfos().Any())
            {
                // This folder goes first, so its parent is checked once it no longer holds it.
                Directory.Delete(path);
                CleanDirsIfEmpty(branch, checkDir.Parent.ToString());
            }
        }
        /// <summary>
        /// Loads a definition structure once per resolved path and caches it in a static dictionary
        /// shared by all branches.
        /// </summary>
        public static StructureDictionary GetPscRootStruct(IBranch branch, string subpath)
        {
            StructureDictionary psc = new StructureDictionary();

            string definitionPath = Path.Combine( branch.Metadata, "definitions", "tools", subpath);
            // The cache is keyed by the branch path, but an entry is added under the core project
            // path when falling back. A fallback load is therefore not found by this lookup, so the
            // fallback path is looked up again after falling back.
            if (MetaAssetResolver.StructDictCache.ContainsKey(definitionPath))
            {
                return MetaAssetResolver.StructDictCache[definitionPath];
            }

            if (!File.Exists(definitionPath))
            {
                // Falls back to the core project's branch of the same name when this branch has no
                // definition file.
                IBranch project_branch = branch.Project.Config.CoreProject.Branches[branch.Name];
                definitionPath = Path.Combine(project_branch.Metadata, "definitions", "tools", subpath);
                if (MetaAssetResolver.StructDictCache.ContainsKey(definitionPath))
                {
                    return MetaAssetResolver.StructDictCache[definitionPath];
                }
            }
            psc.Load(branch, definitionPath);
            MetaAssetResolver.StructDictCache.Add(definitionPath, psc);
            return psc;
        }

        #endregion
    }
}
