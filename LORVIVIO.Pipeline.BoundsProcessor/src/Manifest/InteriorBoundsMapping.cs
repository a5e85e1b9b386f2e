/*
 * Describes one interior and its bounds names as a manifest entry, written as an Interior element
 * with a name attribute and one Bounds child per name.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace LORVIVIO.Pipeline.BoundsProcessor.Manifest
{
    internal class InteriorBoundsMapping : IManifestItem
    {
        internal InteriorBoundsMapping(string name, IEnumerable<string> boundsNames)
        {
            this.name_ = name;
            // ToArray enumerates the names once at construction, so later changes to the source
            // sequence do not change the output.
            this.boundsNames_ = boundsNames.ToArray();
        }

        #region IManifestItem implementation
        public XElement ToXElement()
        {
            return new XElement("Interior", new object[]{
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
