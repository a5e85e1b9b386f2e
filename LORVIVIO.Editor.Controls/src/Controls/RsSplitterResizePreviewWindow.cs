using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using LORVIVIO.Editor.Controls.Helpers;
using LORVIVIO.Interop.Microsoft.Windows;

namespace LORVIVIO.Editor.Controls
{
	/// <summary>
	/// Represents a window that is displayed while resizing a split view dock.
	/// </summary>
	public class RsSplitterResizePreviewWindow : Control
	{
		#region Fields

		/// <summary>
		/// The HWND source used for this resize window.
		/// </summary>
		private HwndSource _hwndSource;

		#endregion Fields

		#region Constructor

		/// <summary>
		/// Initializes static members of the <see cref="RsSplitterResizePreviewWindow"/>
		/// class.
		/// </summary>
		static RsSplitterResizePreviewWindow()
		{
			// Makes the theme look up the style keyed to this type instead of the plain Control
			// style.
			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
				typeof(RsSplitterResizePreviewWindow),
				new FrameworkPropertyMetadata(typeof(RsSplitterResizePreviewWindow)));
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="RsSplitterResizePreviewWindow"/> class.
		/// </summary>
		public RsSplitterResizePreviewWindow()
		{
		}

		#endregion Constructor

		#region Methods

		/// <summary>
		/// Hides the visual from the UI making it no longer visable to the user.
		/// </summary>
		public void Hide()
		{
			if (_hwndSource == null)
			{
				return;
			}

			// Disposing the source destroys the native window. The field is cleared first, so a
			// later Show builds a fresh window and a second Hide returns early.
			using (_hwndSource)
			{
				_hwndSource = null;
			}
		}

		/// <summary>
		/// Sets the top and left position of this preview window relative to the screen. This
		/// must be called after a call to the <see cref="Show"/> method otherwise it will do
		/// nothing as it doesn't have a window it can act on.
		/// </summary>
		/// <param name="left">
		/// The left placement of the window relative to it's parent element.
		/// </param>
		/// <param name="top">
		/// The top placement of the window relative to it's parent element.
		/// </param>
		public void Move(double left, double top)
		{
			if (_hwndSource == null)
			{
				return;
			}

			IntPtr handle = _hwndSource.Handle;
			
			// NoSize keeps the size set by Show, and NoActivate leaves focus where it is during
			// the drag. The casts truncate, so 10.9 becomes 10.
			User32.SetWindowPos(
				handle,
				(int)left,
				(int)top,
				WindowPosFlags.NoActivate | WindowPosFlags.NoZOrder | WindowPosFlags.NoSize | WindowPosFlags.ShowWindow);
		}

		/// <summary>
		/// Prepares this preview window by making it visible then make it cover the specified
		/// <paramref name="parentElement"/>.
		/// </summary>
		/// <param name="parentElement">
		/// The parent element that this preview window should be making itself the size of.
		/// </param>
		public void Show(UIElement parentElement)
		{
			// When the element is not hosted in an HwndSource, the overlay is created with no
			// owner.
			HwndSource parentHwnd = PresentationSource.FromVisual(parentElement) as HwndSource;
			IntPtr parentPtr = parentHwnd == null ? IntPtr.Zero : parentHwnd.Handle;
			// Only the first Show after a Hide creates the window, so a different parent passed
			// later does not change its owner.
			this.EnsureWindow(parentPtr);

			// PointToScreen already gives device pixels while RenderSize is in logical units, so
			// only the size is converted.
			Point pos = parentElement.PointToScreen(new Point(0, 0));
			Size size = DpiHelper.LogicalToDeviceUnits(parentElement.RenderSize);
			
			IntPtr handle = _hwndSource.Handle;
			User32.SetWindowPos(
				handle,
				pos,
				size,
				WindowPosFlags.NoActivate | WindowPosFlags.NoZOrder | WindowPosFlags.ShowWindow);
			
			HwndSource.FromHwnd(handle);
		}

		/// <summary>
		/// Instantiates this class if it isn't already instantiated.
		/// </summary>
		/// <param name="owner">
		/// The window handle for this preview windows parent.
		/// </param>
		private void EnsureWindow(IntPtr owner)
		{
			if (_hwndSource != null)
			{
				return;
			}

			const int PopupStyle = unchecked((int)0x88000028);

			HwndSourceParameters parameters = new HwndSourceParameters("RsSplitterResizePreviewWindow");
			// Created empty at the origin; the SetWindowPos in Show gives it its real place and
			// size.
			parameters.Width = 0;
			parameters.Height = 0;
			parameters.PositionX = 0;
			parameters.PositionY = 0;
			parameters.WindowStyle = PopupStyle;
			// Lets transparent parts of the control's template show what lies beneath.
			parameters.UsesPerPixelOpacity = true;
			parameters.ParentWindow = owner;

			_hwndSource = new HwndSource(parameters);
			// Manual stops WPF from resizing the window to the control, so the size set through
			// SetWindowPos stands.
			_hwndSource.SizeToContent = SizeToContent.Manual;
			_hwndSource.RootVisual = this;
		}

		#endregion Methods
	} // LORVIVIO.Editor.Controls.RsSplitterResizePreviewWindow {Class}
} // LORVIVIO.Editor.Controls {Namespace}
