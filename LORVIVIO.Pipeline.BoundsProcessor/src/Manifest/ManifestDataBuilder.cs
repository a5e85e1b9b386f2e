/*
 * Collects manifest items in the order they are added. It writes them to an XML file as children
 * of a single ManifestData root element, in that same order.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace LORVIVIO.Pipeline.BoundsProcessor.Manifest
{
    internal class ManifestDataBuilder
    {
        internal ManifestDataBuilder()
        {
            manifestItems_ = new List<IManifestItem>();
        }

        internal void Add(IManifestItem item)
        {
            this.manifestItems_.Add(item);
        }


        internal void Save(string pathname)
        {
            // Each item supplies its own element, so this handles interiors, map data groups and
            // any other IManifestItem alike.
            XDocument doc = new XDocument(
                new XElement("ManifestData", from IManifestItem interiorBoundsMapping in this.manifestItems_ select interiorBoundsMapping.ToXElement())
                );

            // Ensure the destination directory exists
            string destinationDir = Path.GetDirectoryName(pathname);
            // The directory is created first because XDocument.Save fails when the folder is
            // missing. An existing file is overwritten.
            if (!Directory.Exists(destinationDir))
            {
                Directory.CreateDirectory(destinationDir);
            }

            doc.Save(pathname);
        }

        #region Private Members
        List<IManifestItem> manifestItems_;
        #endregion
    }
}
