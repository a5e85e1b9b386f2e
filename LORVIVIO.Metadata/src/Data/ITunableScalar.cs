using System;

namespace LORVIVIO.Metadata.Data
{

	/// <summary>
	/// T is the scalar's value type, which Parse produces from a string.
	/// </summary>
	public interface ITunableScalar<T> : ITunable
	{
		/// <summary>
		/// Parses a string and performs any required validation for the generic
		/// type.
		/// </summary>
		/// <param name="s">
		/// The string to parse.
		/// </param>
		/// <returns>
		/// The value of the parsed string.
		/// </returns>
		T Parse(String s);

	} // ITunableScalar
}
