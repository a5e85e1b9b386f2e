using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;

namespace LORVIVIO.Editor.UI.Media.Imaging
{
    /// <summary>
    /// Lists the WPF resources compiled into an assembly under a path and turns them into icon
    /// resources addressed by pack URIs.
    /// </summary>
    public class ResourceFolder
    {
        /// <summary>
        ///   A dictionary mapping resource names to assemblies.
        /// </summary>
        private static readonly Dictionary<Assembly, HashSet<String>> _names;

        /// <summary>
        ///   Initialises static members of the <see cref="ResourceFolder" /> class.
        /// </summary>
        static ResourceFolder()
        {
            // Names are cached per assembly and shared across all instances, so each assembly's
            // resource table is read at most once while the cache holds it.
            _names = new Dictionary<Assembly, HashSet<String>>();
        }

        /// <summary>
        ///   Initialises a new instance of the <see cref="ResourceFolder" /> class.
        /// </summary>
        internal ResourceFolder(Assembly assembly, String path)
        {
            Assembly = assembly;
            Path = path;
        }

        /// <summary>
        ///   Gets the assembly whose embedded resources are available from this folder.
        /// </summary>
        public Assembly Assembly { get; }

        /// <summary>
        ///   Gets the path for this resource folder.
        /// </summary>
        public String Path { get; }

        public static IconResourceGroup CreateResourceGroup(String path, Assembly assembly)
        {
            // The folder object is short-lived; only the group built from it is kept.
            return new ResourceFolder(assembly, path).CreateIconResourceGroup();
        }

        public IconResourceGroup CreateIconResourceGroup()
        {
            Uri[] resources = this.GetResources();
            UriIconResource[] iconResources = new UriIconResource[resources.Length];

            for (int i = 0; i < resources.Length; i++)
            {
                // Each URI becomes its own resource; these carry no size or theme optimisation of
                // their own.
                iconResources[i] = new UriIconResource(resources[i]);
            }

            IconResource[] resourceArray = iconResources;
            return new IconResourceGroup(resourceArray);
        }

        /// <summary>
        ///   Gets an array of URIs representing the resources that are embedded in this resource
        ///   folder.
        /// </summary>
        /// <returns>
        ///   An array of URIs representing the resources that are embedded in this resource
        ///   folder.
        /// </returns>
        public Uri[] GetResources()
        {
            // The path is normalised because compiled resource names are stored lower-case and
            // without a leading slash.
            String[] names = this.GetResourceNames(NormalisePath(this.Path));
            Uri[] uriResources = new Uri[names.Length];

            for (int i = 0; i < names.Length; i++)
            {
                uriResources[i] = this.CreateUri(names[i]);
            }

            return uriResources;
        }

        private static String NormalisePath(String path)
        {
            // The path must not be empty, since the first character is read before any length
            // check.
            if (path[0] == '/')
            {
                // For example, "/Icons/Edit" becomes "icons/edit".
                return path.Substring(1, path.Length - 1).ToLowerInvariant();
            }
            else
            {
                return path.ToLowerInvariant();
            }
        }

        /// <summary>
        ///   Reads the manifest stream for the assembly, caching the resources names found in the
        ///   stream.
        /// </summary>
        private void CacheResourceNames()
        {
            // WPF compiles page and resource items into a single "<assembly name>.g.resources"
            // manifest resource.
            String resourcesName = this.Assembly.GetName().Name + ".g.resources";
            using (Stream stream = this.Assembly.GetManifestResourceStream(resourcesName))
            using (ResourceReader reader = new ResourceReader(stream))
            {
                IEnumerable<DictionaryEntry> enumerable = reader.Cast<DictionaryEntry>();
                var assemblyNames = new HashSet<String>();
                foreach (DictionaryEntry entry in enumerable)
                {
                    // Keys are the relative resource paths; the values are not read.
                    assemblyNames.Add((String) entry.Key);
                }

                // The whole set is stored at once, so a lookup never sees a partly filled set.
                _names[this.Assembly] = assemblyNames;
            }
        }

        /// <summary>
        ///   Creates a pack URI instance to the resource with the specified name.
        /// </summary>
        /// <param name="name">
        ///   The name of the resource whose URI is to be returned.
        /// </param>
        /// <returns>
        ///   A <see cref="Uri" /> instance pointing to the resource with the specified name.
        /// </returns>
        private Uri CreateUri(String name)
        {
            // The pack URI form ";component/" points at a resource in the named assembly, so the
            // URI resolves the same way from any calling assembly.
            return
                new Uri(
                    "pack://application:,,,/" +
                    this.Assembly.GetName().Name +
                    ";component/" +
                    name);
        }

        /// <summary>
        ///   Caches the resource names in the manifest stream for this object's assembly if this
        ///   class has not yet done so.
        /// </summary>
        private void EnsureAssemblyResourceNamesAreCached()
        {
            // The check and the later add are separate steps, so two callers may both read the
            // table; the later write simply replaces the first.
            if (!_names.ContainsKey(this.Assembly))
            {
                this.CacheResourceNames();
            }
        }

        /// <summary>
        ///   Gets an enumeration of strings, containing the values of every embedded resource that
        ///   is in the path to this folder.
        /// </summary>
        /// <returns>
        ///   An enumeration of strings, containing the values of every embedded resource that is in
        ///   the path to this folder.
        /// </returns>
        private String[] GetResourceNames(String path)
        {
            this.EnsureAssemblyResourceNamesAreCached();
            // The match is a plain prefix test, so "icons/edit" also matches "icons/editor/...".
            // The comparison uses the current culture.
            return _names[this.Assembly].Where(n => n.StartsWith(path)).ToArray();
        }
    }
}
