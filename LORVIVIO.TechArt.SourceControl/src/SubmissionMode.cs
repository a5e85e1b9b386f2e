namespace LORVIVIO.TechArt.SourceControl
{
	/// <summary>
	/// P4.NET doesn't let you specify how unchanged files are handled when you submit.
	/// So use this to avoid hardcoding.
	/// </summary>
	public class SubmissionMode
	{
		/// <summary>
		/// Don't revert unchanged files
		/// </summary>
		public static readonly SubmissionMode LeaveUnchanged;

		/// <summary>
		/// Don't revert unchanged files and Reopen the changelist
		/// </summary>
		public static readonly SubmissionMode LeaveUnchangedAndReopen;

		/// <summary>
		/// Revert unchanged files
		/// </summary>
		public static readonly SubmissionMode RevertUnchanged;

		/// <summary>
		/// Revert unchanged files and Reopen the changelist
		/// </summary>
		public static readonly SubmissionMode RevertUnchangedAndReopen;

		/// <summary>
		/// Submit unchanged files as well (keep changelist as-is) - default mode
		/// </summary>
		public static readonly SubmissionMode SubmitUnchanged;

		/// <summary>
		/// Submit unchanged files as well (keep changelist as-is) and Reopen the changelist
		/// </summary>
		public static readonly SubmissionMode SubmitUnchangedAndReopen;

		/// <summary>
		/// This should be appended to the -s argument when submitting a changelist.
		/// </summary>
		public string CommandString { get; }

		/// <summary>
		/// The six instances are the only ones that can exist, because the constructor is private;
		/// callers compare and pass these fields rather than building their own strings.
		/// </summary>
		static SubmissionMode()
		{
			SubmitUnchanged = new SubmissionMode("submitunchanged");
			SubmitUnchangedAndReopen = new SubmissionMode("submitunchanged+reopen");
			RevertUnchanged = new SubmissionMode("revertunchanged");
			RevertUnchangedAndReopen = new SubmissionMode("revertunchanged+reopen");
			LeaveUnchanged = new SubmissionMode("leaveunchanged");
			LeaveUnchangedAndReopen = new SubmissionMode("leaveunchanged+reopen");
		}

		/// <summary>
		/// The string is used verbatim after -s, so it must match an option value the p4 submit
		/// command accepts, such as "revertunchanged+reopen".
		/// </summary>
		private SubmissionMode(string commandString)
		{
			CommandString = commandString;
		}
	}
}
