/*
 * Holds a project deadline parsed from an XML element with id, name and due children. Equality and
 * hashing use only Id.
 */
using System;
using System.Xml.Linq;
using LORVIVIO.Interop.Bugstar.Organisation;

namespace LORVIVIO.Interop.Bugstar
{
	public class Deadline
	{
		public Project Project { get; }

		public ulong Id { get; internal set; }

		public string Name { get; internal set; }

		public DateTime Due { get; internal set; }

		/// <param name="project"></param>
		/// <param name="element"></param>
		public Deadline(Project project, XElement element)
		{
			Project = project;
			
			Deserialise(element);
		}

		/// <param name="other"></param>
		public bool Equals(Common.IBugstarObject other)
		{
			if (other == null)
				return false;

			// Compares by Id alone, so any IBugstarObject with the same Id counts as equal,
			// whatever its type.
			return (Id == other.Id);
		}

		public override int GetHashCode()
		{
			// Uses only Id, which keeps the hash consistent with Equals.
			return Id.GetHashCode();
		}

		/// <summary>
		/// Intialise deadline from XML element.
		/// </summary>
		/// <param name="xmlDeadlineElem"></param>
		private void Deserialise(XElement xmlDeadlineElem)
		{
			try
			{
				XElement idElem = xmlDeadlineElem.Element("id");
				// A missing id element throws, but an id that does not parse as ulong leaves Id at
				// 0 without any error.
				if (null != idElem)
				{
					ulong id;
					if (ulong.TryParse(idElem.Value, out id))
						this.Id = id;
				}
				else
				{
					throw (new System.Runtime.Serialization.SerializationException(
						String.Format("{0} attribute missing for Bugstar object.", "id")));
				}

				XElement nameElem = xmlDeadlineElem.Element("name");
				if (null != nameElem)
				{
					this.Name = nameElem.Value;
				}

				XElement dueElem = xmlDeadlineElem.Element("due");
				if (null != dueElem)
				{
					DateTime due;
					// A missing or unparsable due value leaves Due at DateTime.MinValue; parsing
					// uses the current culture.
					if (DateTime.TryParse(dueElem.Value, out due))
						this.Due = due;
				}
			}
			catch (Exception ex)
			{
				// Every failure, including the missing-id SerializationException and a null
				// element, is rethrown as ArgumentException with the cause as the inner exception.
				throw (new ArgumentException("Failed to load Deadline information.", ex));
			}
		}
	}
} // LORVIVIO.Interop.Bugstar namespace
