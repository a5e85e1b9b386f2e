/*
 * Builds a mission strand from XML: the element's first attribute supplies Id, and an optional
 * name child supplies Name.
 */
using System.Xml.Linq;

namespace LORVIVIO.Interop.Bugstar.Game
{
	public class MissionStrand
	{
		public uint Id { get; private set; }

		public string Name { get; private set; }

		/// <param name="element"></param>
		public MissionStrand(XElement element)
		{
			Deserialise(element);
		}

		/// <param name="node"></param>
		private void Deserialise(XElement node)
		{
			if (node.HasAttributes)
			{
				XAttribute idAttribute = node.FirstAttribute;

				if (idAttribute != null)
				{
					// Any first attribute is parsed regardless of its name; "abc" throws
					// FormatException and "-1" throws OverflowException.
					Id = uint.Parse(idAttribute.Value);
				}
			}

			XElement nameElem = node.Element("name");

			if (nameElem != null)
			{
				Name = nameElem.Value;
			}
		}
	}
} // LORVIVIO.Interop.Bugstar.Game namespace
