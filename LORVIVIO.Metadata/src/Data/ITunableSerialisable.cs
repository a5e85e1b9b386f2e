/*
 * Declares a contract for producing a tunable's XmlElement inside a supplied XmlDocument.
 */
using System;
using System.Xml;

namespace LORVIVIO.Metadata.Data
{

	public interface ITunableSerialisable
	{
		XmlElement Serialise(XmlDocument document, Boolean root);
	} // ITunableSerialisable
}
