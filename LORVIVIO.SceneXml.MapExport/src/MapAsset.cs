using System;
using LORVIVIO.Configuration;

namespace LORVIVIO.SceneXml.MapExport
{
    /// <summary>
    /// Map Asset static utility class; utility functions for MapExport asset pipeline.
    /// </summary>
    public static class MapAsset
    {
        #region Static Methods

        /// <summary>
        /// Return per-project configuration prefix string.
        /// </summary>
        /// <param name="project"></param>
        /// <returns></returns>
        public static String GetMapProjectPrefix(IProject project)
        {
            if (null == project)
                throw (new ArgumentNullException("project", "Project reference is null.  Internal error."));

            return (project.AssetPrefix.MapPrefix);
        }

        /// <summary>
        /// Append per-project configuration prefix string to basename if necessary.
        /// </summary>
        /// <param name="project"></param>
        /// <param name="basename"></param>
        /// <returns></returns>
        public static String AppendMapPrefixIfRequired(IProject project, String basename)
        {
            if (null == project)
                throw (new ArgumentNullException("project", "Project reference is null.  Internal error."));

            String prefix = GetMapProjectPrefix(project);
            // The prefix is added only for DLC projects, and only when the name lacks it, ignoring
            // case. So "ab_x" with prefix "AB_" is returned unchanged, and the prefix is never
            // doubled.
            if (project.IsDLC && !basename.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                return (String.Format("{0}{1}", prefix, basename));

            return (basename);
        }

        /// <summary>
        /// Append per-project configuration prefix string to object name if necessary.
        /// </summary>
        /// <param name="project"></param>
        /// <param name="targetObjectDef"></param>
        /// <returns></returns>
        public static String AppendMapPrefixIfRequired(IProject project, TargetObjectDef targetObjectDef)
        {
            if (null == project)
                throw (new ArgumentNullException("project", "Project reference is null.  Internal error."));

            if (null == targetObjectDef)
            {
                throw (new ArgumentNullException("targetObjectDef", "objectDef reference is null. Internal error."));
            }

            // The prefix is added only for DLC projects and objects that report themselves as new
            // DLC. Everything else keeps its plain name.
            if (project.IsDLC && targetObjectDef.IsNewDLCObject())
            {
                String prefix = GetMapProjectPrefix(project);
                String basename = targetObjectDef.Name;
                if (basename.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                    return (basename);
                return (prefix + basename);
            }
            else
            {
                return (targetObjectDef.Name);
            }
        }
        #endregion Static Methods
    } // MapAsset
} // LORVIVIO.SceneXml.MapExport
