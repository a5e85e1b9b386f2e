/*
 * Hashable data object that can save itself to a file path in a chosen format, optionally writing
 * default values.
 */
using LORVIVIO.TechArt.Interfaces;

namespace LORVIVIO.TechArt.Data
{
	public interface IDataObject:
		IHashable128Bit
	{
		void Save(string filePath, FileFormat fileFormat, bool serializeDefaultValues = false);
	}
}
