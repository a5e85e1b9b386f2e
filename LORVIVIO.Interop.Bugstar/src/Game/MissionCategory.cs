/*
 * Builds a mission category from XML, taking Id from the element's first attribute and Name from
 * an optional name child.
 */
using System.Xml.Linq;

namespace LORVIVIO.Interop.Bugstar.Game
{
	public class MissionCategory
	{
		public uint Id { get; private set; }

		public string Name { get; private set; }

		/// <param name="element"></param>
		public MissionCategory(XElement element)
		{
			Deserialise(element);
		}

		/// <param name="node"></param>
		private void Deserialise(XElement node)
		{
			if (node.HasAttributes)
			{
				// The first attribute is used whatever its name; uint.Parse throws if its text is
				// not a non-negative integer.
				XAttribute idAttribute = node.FirstAttribute;

				if (idAttribute != null)
				{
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
