using System;
using System.Collections.Generic;
using LORVIVIO.Base.Editor;
using LORVIVIO.Metadata.Parser;

namespace LORVIVIO.Metadata.Model
{

	/// <summary>
	/// A data file on disk, shaped by a Structure definition. It can hold internal files, listed by
	/// GetInternalFilenames, and Serialise writes the data back to a named file.
	/// </summary>
	public interface IMetaFile : IModel
	{
		/// <summary>
		/// Reference to the source file for this data instance.
		/// </summary>
		String Filename { get; }

		/// <summary>
		/// Reference to the instantiated metadata file model that defines this
		/// data instance.
		/// </summary>
		Structure Definition { get; }

		/// <summary>
		/// A flag indicating whether the file has internal files (external arrays)# attached
		/// </summary>
		Boolean HasInternalFiles { get; }

		/// <summary>
		/// A collection of all the internal file names this file holds
		/// (external arrays or sub-tunables)
		/// </summary>
		IEnumerable<String> GetInternalFilenames { get; }

		/// <summary>
		/// Serialise our data-structure back out to XML.
		/// </summary>
		/// <param name="filename"></param>
		void Serialise(String filename);
		
	} // IMetaFile

}
