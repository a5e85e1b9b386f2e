/*
 * Contract for manifest entries, each rendering itself as one XML element.
 */
using System.Xml.Linq;

namespace LORVIVIO.Pipeline.BoundsProcessor.Manifest
{
    internal interface IManifestItem
    {
        XElement ToXElement();
    }
}
