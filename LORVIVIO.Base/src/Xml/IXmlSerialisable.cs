/*
 * Declares one method that turns the implementing object into an XElement tree.
 */
namespace LORVIVIO.Base.Xml
{
    using System.Xml;
    using System.Xml.Linq;

    public interface IXmlSerialisable
    {
        XElement Serialise();
    }

} // LORVIVIO.Base.Xml namespace
