using System;

namespace LORVIVIO.SceneXml
{
	/// <summary>
	/// Processed Prop/Bone defaults singleton.
	/// </summary>
	public static class PropDefaults
	{
		/// <summary>
		/// Never assigned in the static constructor, so it stays null.
		/// </summary>
		public static readonly String IMAP_GROUP_DUMMY_NAME;

		static PropDefaults()
		{
		}
	}
}
