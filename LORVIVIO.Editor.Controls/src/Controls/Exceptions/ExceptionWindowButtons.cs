using System;

namespace LORVIVIO.Editor.Controls.Exceptions
{
	/// <summary>
	/// Enumerates the buttons that are shown within the exception window.
	/// </summary>
	[Flags]
	public enum ExceptionWindowButtons
	{
		/// <summary>
		/// Enumerates the continue button.
		/// </summary>
		Continue = 1 << 0,

		/// <summary>
		/// Enumerates the quit button. This cannot be specified without the continue button
		/// being specified.
		/// </summary>
		Quit = 1 << 1,

		/// <summary>
		/// Enumerates the send email button.
		/// </summary>
		GenerateEmail = 1 << 2,

		/// <summary>
		/// Enumerates the log bug button. This cannot be specified without the sned email
		/// button being specified.
		/// </summary>
		GenerateBug = 1 << 3,

		ShowApplicationLog = 1 << 4,

		/// <summary>
		/// Indicates that the default combinations of buttons should be shown.
		/// </summary>
		Default = Continue | Quit | GenerateEmail | GenerateBug | ShowApplicationLog,

		/// <summary>
		/// Indicates that all buttons should be shown.
		/// </summary>
		All = Continue | Quit | GenerateEmail | GenerateBug | ShowApplicationLog
	} // LORVIVIO.Editor.Controls.Exceptions.ExceptionWindowButtons
} // LORVIVIO.Editor.Controls.Exceptions
