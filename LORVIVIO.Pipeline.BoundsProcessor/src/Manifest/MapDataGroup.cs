/*
 * Describes a named map data group and its bounds names as a manifest entry, written as an
 * IMAPGroup element with one Bounds child per name.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace LORVIVIO.Pipeline.BoundsProcessor.Manifest
{
    internal class MapDataGroup : IManifestItem
    {
        internal MapDataGroup(string name, IEnumerable<string> boundsNames)
        {
            this.name_ = name;
            // The names are copied at construction, so later changes to the caller's sequence do
            // not change the output.
            this.boundsNames_ = boundsNames.ToArray();
        }

        #region IManifestItem implementation
        public XElement ToXElement()
        {
            return new XElement("IMAPGroup", new object[]{
                new XAttribute("name", name_),
                this.boundsNames_.Select(boundsName => new XElement("Bounds", new XAttribute("name", boundsName)))
            });
        }
        #endregion

        #region Private Members
        private readonly string name_;
        private readonly string[] boundsNames_;
        #endregion
    }
}
