using System.Xml.Serialization;

namespace LORVIVIO.Model.Bugstar.Common
{
	/// <summary>
	/// Represents a priority that can be set on a bug.
	/// </summary>
	public class Priority : EnumObject
	{
		#region Constructor(s)
        /// <summary>
        /// Internal so that only this assembly or deserialisation creates priorities.
        /// </summary>
        internal Priority()
        {
        }
		#endregion // Constructor(s)

	}

} // LORVIVIO.Model.Bugstar.Common namespace
