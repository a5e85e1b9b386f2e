/*
 * Loads plugin types from a directory at runtime: the constructor checks the path and extension,
 * then FindPlugins scans the optional caller assembly and each file in the directory with the
 * matching extension, and AddPlugin keeps every public, non-abstract type assignable to INTERFACE.
 * Discovered types sit in m_Plugins, with their defining assembly at the same index in
 * m_Assemblies. Instances are created on demand by CreatePluginInstance through the parameterless
 * constructor, giving null when the type does not fit or its constructor throws. Files that fail
 * to load are logged as warnings and skipped. PluginException reports bad constructor arguments.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using System.Reflection;
using System.IO;
using LORVIVIO.Base.Logging;

namespace LORVIVIO.Base.Plugins
{
    #region PluginException

    /// <summary>
    /// Exceptions thrown from within the LORVIVIO.Base.Plugins namespace.
    /// </summary>
    [global::System.Serializable]
    public class PluginException : Exception
    {
        #region Constructors

        public PluginException() { }
        public PluginException(string sMessage) : base(sMessage) { }
        public PluginException(string sMessage, Exception InnerException) : base(sMessage, InnerException) { }
        /// <summary>
        /// Serialization constructor, used by the runtime to rebuild a [Serializable] exception.
        /// </summary>
        public PluginException(SerializationInfo info, StreamingContext context) : base(info, context) { }

        #endregion
    }

    #endregion

    #region PluginLoader

    /// <summary>
    /// Plugin loader class, used to load a set of plugins from a directory at runtime,
    /// satisfying a particular interface.
    /// </summary>
    public class PluginLoader<INTERFACE> where INTERFACE : class
    {
        #region Constants

        private const string sC_s_str_DefaultExtension = ".dll";

        #endregion

        #region Member Data

        /// <summary>
        /// Parallel to m_Plugins: entry i is the assembly that defined m_Plugins[i], which
        /// CreatePluginInstance(int) asserts by comparing counts.
        /// </summary>
        private List<Assembly> m_Assemblies;
        private List<Type> m_Plugins;
        private string m_sPluginPath;
        private string m_sExtension;

        #endregion

        #region Properties

        /// <summary>
        /// Plugins found
        /// </summary>
        public List<Type> Plugins
        {
            get { return (m_Plugins); }
        }

        /// <summary>
        /// Creates a fresh instance of every plugin on each get; an entry is null when creation
        /// returned null or the instance does not implement IPlugin, since "as" yields null rather
        /// than throwing.
        /// </summary>
        public IPlugin[] RawPlugins
        {
            get
            {
                List<IPlugin> plugins = new List<IPlugin>();
                foreach (Type plugin in m_Plugins)
                    plugins.Add(CreatePluginInstance(plugin) as IPlugin);
                return ( plugins.ToArray() );
            }
        }

        /// <summary>
        /// Plugin path to search in
        /// </summary>
        public string Path
        {
            get { return (m_sPluginPath); }
        }

        /// <summary>
        /// File extension to use when enumerating plugins
        /// </summary>
        public string Extension
        {
            get { return (m_sExtension); }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Uses ".dll" as the extension.
        /// </summary>
        public PluginLoader(string path)
            : 
            this(path, sC_s_str_DefaultExtension) 
        { 
        }

        public PluginLoader(string path, string ext)
            : 
            this(path, ext, null) 
        { 
        }

        /// <summary>
        /// Every check failure throws PluginException; the extension must be non-empty and start
        /// with a period, e.g. ".dll". When caller is non-null, its types are scanned before the
        /// directory, so they come first in Plugins.
        /// </summary>
        public PluginLoader(string path, string ext, Assembly caller)
        {
            if (!Directory.Exists(path))
                throw (new PluginException("Plugin path does not exist: " + path));

            if (0 == ext.Length)
                throw (new PluginException("Plugin extension is empty"));

            if (!ext.StartsWith("."))
                throw (new PluginException("Plugin extension must start with a period"));

            m_sExtension = ext;
            m_sPluginPath = path;
            m_Plugins = new List<Type>();
            m_Assemblies = new List<Assembly>();
            m_Plugins.Clear();

            FindPlugins(caller);
        }

        #endregion

        #region Controller methods

        public INTERFACE CreatePluginInstance(Type plugin)
        {
            try
            {
                // Constructor exceptions arrive wrapped in TargetInvocationException and are
                // logged; other exceptions, such as a missing parameterless constructor, propagate
                // to the caller.
                if (typeof(INTERFACE).IsAssignableFrom(plugin))
                    return ((INTERFACE)Activator.CreateInstance(plugin));
            }
            catch (TargetInvocationException ex)
            {
                LogFactory.ApplicationLog.ToolError("initialisation of plugin failed.  Exception: " + ex.Message);
            }

            // INTERFACE is constrained to a class, so this is null.
            return default(INTERFACE);
        }

        /// <summary>
        /// Create an instance of the specified plugin
        /// </summary>
        /// <param name="nIndex">Index of plugin in the plugins array</param>
        /// <returns>The plugin instance, or null if it could not be created</returns>
        public INTERFACE CreatePluginInstance(int nIndex)
        {
            // Preconditions
            Debug.Assert(this.m_Plugins.Count == this.m_Assemblies.Count);

            // An index at or past the count returns null, while a negative index passes this test
            // and makes the list indexer throw.
            if (nIndex < m_Plugins.Count && nIndex < m_Assemblies.Count)
            {
                try
                {
                    if (typeof(INTERFACE).IsAssignableFrom(m_Plugins[nIndex]))
                        return ((INTERFACE)Activator.CreateInstance(m_Plugins[nIndex]));
                }
                catch (TargetInvocationException)
                {
                    LogFactory.ApplicationLog.ToolError("initialisation of plugin failed.  Constructor raised an exception.");
                }
            }
            
            return default(INTERFACE);
        }

        /// <summary>
        /// Builds one new instance per plugin in discovery order; a null from CreatePluginInstance
        /// is added as null, because casting null does not throw.
        /// </summary>
        public List<IPlugin> GetPluginList()
        {
            List<IPlugin> list = new List<IPlugin>();
            foreach (Type plugin in this.Plugins)
            {
                // The instance is cast to IPlugin, so a plugin that implements
                // INTERFACE but not IPlugin makes this throw InvalidCastException.
                list.Add((IPlugin)this.CreatePluginInstance(plugin));
            }
            return (list);
        }

        #endregion

        #region Private plugin enumeration methods

        private void FindPlugins(Assembly assembly)
        {
            if (null != assembly)
                AddPlugin(assembly);

            string file;
            FileInfo fi;
            // Only the top level of the directory is listed, not subdirectories.
            foreach (string f in Directory.GetFiles(m_sPluginPath))
            {
                file = f;
                fi = new FileInfo(file);

                // String.Equals is ordinal and case-sensitive, so a file ending ".DLL" is skipped
                // when the extension is ".dll".
                if (fi.Extension.Equals(m_sExtension))
                {
                    AddPlugin(fi);
                }
            }
        }

        private void AddPlugin(Assembly assembly)
        {
            Type t;
            foreach (Type type in assembly.GetTypes())
            {
                t = type;
                // Interfaces count as abstract, so INTERFACE itself and other interfaces are never
                // collected.
                if (t.IsPublic && !t.IsAbstract)
                {
                    if (typeof(INTERFACE).IsAssignableFrom(t))
                    {
                        // The assembly is added once per matching type, so an assembly with two
                        // plugins appears twice, which keeps both lists index-aligned.
                        m_Assemblies.Add(assembly);
                        m_Plugins.Add(t);
                    }
                }
            }        
        }

        private void AddPlugin(FileInfo file)
        {
            try
            {
                // Any failure, whether the file cannot load or GetTypes throws, is caught below,
                // so one bad file does not stop the scan.
                Assembly assembly = Assembly.LoadFrom(file.FullName);
                AddPlugin(assembly);
            }
            catch (Exception ex)
            {
                LogFactory.ApplicationLog.Warning("Failure attempting to load " + typeof(INTERFACE).ToString() + " plugin: " + ex.Message);
            }
        }
        #endregion
    }

    #endregion

    #region PluginSettings

    /// <summary>
    /// Generic plugin settings interface.
    /// </summary>
    public abstract class iPluginSettings : ApplicationSettingsBase
    {
        #region Properties

        /// <summary>
        /// Plugin setting name.
        /// </summary>
        public abstract String Name
        {
            // Each concrete settings class supplies its own name.
            get;
        }

        #endregion
    }
    #endregion
}
