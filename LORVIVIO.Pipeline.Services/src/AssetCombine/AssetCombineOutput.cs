/*
 * Holds where a combine task writes its result, a cache directory and a pathname, and maps both to
 * and from the attributes of an Output element.
 */
using System;
using System.Xml.Linq;

namespace LORVIVIO.Pipeline.Services.AssetCombine
{
    public class AssetCombineOutput
    {
        /// <summary> The cache directory element name. </summary>
        private const string cacheDirectoryElementName_ = "CacheDirectory";

        /// <summary> The pathname element name. </summary>
        private const string pathnameElementName_ = "Pathname";

        public AssetCombineOutput(string cacheDirectory, string pathname)
        {
            CacheDirectory = cacheDirectory;
            Pathname = pathname;
        }

        public AssetCombineOutput(XElement element)
        {
            // Both attributes must be present, or reading Value throws. A task with no Output
            // child passes null here, which also throws.
            this.CacheDirectory = element.Attribute(cacheDirectoryElementName_).Value;
            this.Pathname = element.Attribute(pathnameElementName_).Value;
        }

        public XElement ToXElement()
        {
            return new XElement("Output",
                new XAttribute(cacheDirectoryElementName_, this.CacheDirectory),
                new XAttribute(pathnameElementName_, this.Pathname));
        }

        public string CacheDirectory { get; private set; }
        public string Pathname { get; private set; }
    }
}
