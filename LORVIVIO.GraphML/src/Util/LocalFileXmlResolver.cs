using System;
using System.IO;
using System.Net;
using System.Xml;

namespace LORVIVIO.GraphML.Util
{
    /// <summary>
    /// XML resolver for XInclude that only opens files of the local filesystem. Relative paths
    /// resolve against the including document, else the process current directory.
    /// </summary>
    public class LocalFileXmlResolver : XmlResolver
    {
        #region Properties
        /// <summary>
        /// Credentials are not used for local files.
        /// </summary>
        public override ICredentials Credentials
        {
            set { }
        }
        #endregion // Properties

        #region XmlResolver Methods
        /// <summary>
        /// Open a local file.
        /// </summary>
        public override Object GetEntity(Uri absoluteUri, String role, Type ofObjectToReturn)
        {
            if (!absoluteUri.IsFile)
                throw new XmlException(String.Format("Only local files can be resolved: '{0}'.", absoluteUri));
            if (null != ofObjectToReturn && !typeof(Stream).IsAssignableFrom(ofObjectToReturn) && typeof(Object) != ofObjectToReturn)
                throw new XmlException(String.Format("Unsupported entity type: '{0}'.", ofObjectToReturn));

            return (new FileStream(absoluteUri.LocalPath, FileMode.Open, FileAccess.Read, FileShare.Read));
        }

        /// <summary>
        /// Resolve a (relative) path to an absolute file URI.
        /// </summary>
        public override Uri ResolveUri(Uri baseUri, String relativeUri)
        {
            String path = System.Environment.ExpandEnvironmentVariables(relativeUri);
            if (Path.IsPathRooted(path))
                return (new Uri(Path.GetFullPath(path), UriKind.Absolute));

            String folder = (null != baseUri && baseUri.IsAbsoluteUri && baseUri.IsFile) ?
                Path.GetDirectoryName(baseUri.LocalPath) : Directory.GetCurrentDirectory();
            return (new Uri(Path.GetFullPath(Path.Combine(folder, path)), UriKind.Absolute));
        }
        #endregion // XmlResolver Methods
    }

} // LORVIVIO.GraphML.Util namespace
