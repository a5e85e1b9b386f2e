namespace LORVIVIO.TechArt.SourceControl.PerforceUtility
{
	/// <summary>
	/// Possible Perforce command execution status
	/// </summary>
	public enum ExecutedCommandStatus
	{
		/// <summary>
		/// InProgress
		/// </summary>
		InProgress,

		/// <summary>
		/// Completed
		/// </summary>
		Completed,

		/// <summary>
		/// Failed
		/// </summary>
		Failed,
	}
}
