using System;
using System.Windows;

namespace LORVIVIO.Editor.UI.Shell
{
	/// <summary>
	/// Provides a class for holding the event arguments used when a window has been shown
	/// for the first time.
	/// </summary>
	internal class WindowLoadedEventArgs : EventArgs
	{
		#region Constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="WindowLoadedEventArgs"/> class.
		/// </summary>
		/// <param name="window">
		/// The window whose visibility has changed.
		/// </param>
		/// <param name="handle">
		/// The handle to the window that was opened.
		/// </param>
		public WindowLoadedEventArgs(Window window, IntPtr handle)
		{
			// Both values are fixed once constructed; the setters are private.
			this.Window = window;
			this.Handle = handle;
		}
		#endregion

		#region Properties
		/// <summary>
		/// Gets the handle to the window that was opened.
		/// </summary>
		public IntPtr Handle { get; private set; }

		/// <summary>
		/// Gets the window whose visibility has changed.
		/// </summary>
		public Window Window { get; private set; }
		#endregion
	}
}
