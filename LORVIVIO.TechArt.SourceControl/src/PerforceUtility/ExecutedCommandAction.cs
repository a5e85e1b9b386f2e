namespace LORVIVIO.TechArt.SourceControl.PerforceUtility
{
	/// <summary>
	/// Possible Perforce file actions
	/// </summary>
	public enum ExecutedCommandAction
	{
		/// <summary>
		/// Update
		/// </summary>
		Update = 0,

		/// <summary>
		/// Add
		/// </summary>
		Add = 1,

		/// <summary>
		/// Delete file
		/// </summary>
		Delete = 2,

		/// <summary>
		/// Refresh
		/// </summary>
		Refresh = 3,
	}
}
