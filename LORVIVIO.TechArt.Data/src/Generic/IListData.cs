/*
 * Adds an item Count to IData; the typed list interfaces here extend it.
 */
using LORVIVIO.TechArt.Interfaces;

namespace LORVIVIO.TechArt.Data.Generic
{
	public interface IListData:
		IData
	{
		int Count { get; }
	}
}
