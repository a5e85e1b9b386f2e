/*
 * Creates the WPF controls that an RsDockingManager uses to show docking views, auto-hide areas,
 * bookmarks and dock groups. The two CreateDefault methods choose between document and tool window
 * controls by the view's runtime type, so callers need not know which kind they hold. Several
 * factories stretch the new control both ways, and the dock group is also given a fill length for
 * a splitter panel.
 */
using LORVIVIO.Editor.UI.Controls;
using LORVIVIO.Editor.UI.Docking.Controls.Primitives;
using System.Windows;

namespace LORVIVIO.Editor.UI.Docking.Controls
{
	/// <summary>
	/// Factory class that creates user interface controls for the various docking component
	/// types used in the <see cref="RsDockingManager"/>.
	/// </summary>
	internal class DockingViewFactory
	{
		#region Fields
		/// <summary>
		/// Manager passed in at construction and kept for the factory's lifetime.
		/// </summary>
		private readonly RsDockingManager _manager;
		#endregion // Fields

		#region Constructor
		internal DockingViewFactory(RsDockingManager manager)
		{
			this._manager = manager;
		}
		#endregion // Constructor

		#region Factory Methonds
		public RsAutoHideControl CreateAutoHideControl()
		{
			RsAutoHideControl control = new RsAutoHideControl()
			{
				HorizontalAlignment = HorizontalAlignment.Stretch,
				VerticalAlignment = VerticalAlignment.Stretch,
			};
			// Only the auto-hide and dock group factories call DockingResourceKey here; the other
			// factories return their controls without it.
			DockingResourceKey.UpdateDefaultStyleKey(control);
			return control;
		}

		public RsViewGroupItemBookmark CreateBookmarkControl()
		{
			return new RsViewGroupItemBookmark();
		}

		public RsViewGroupControl CreateDefaultGroupControlForView(
			RsDockingView view)
		{
			// Any RsDocument, subclasses included, gets a document group; every other view, and
			// null, falls through to a tool window group.
			if (view is RsDocument)
			{
				return this.CreateDocumentGroupControl();
			}

			return this.CreateToolWindowGroupControl();
		}

		public RsViewGroupItemControl CreateDefaultItemControlForView(
			RsDockingView view)
		{
			// Uses the same type test as CreateDefaultGroupControlForView, so a view's item
			// control matches its group control.
			if (view is RsDocument)
			{
				return this.CreateDocumentGroupItemControl();
			}

			return this.CreateToolWindowGroupItemControl();
		}

		public RsDockGroupControl CreateDockGroupControl()
		{
			RsDockGroupControl control = new RsDockGroupControl()
			{
				HorizontalAlignment = HorizontalAlignment.Stretch,
				VerticalAlignment = VerticalAlignment.Stretch,
			};
			// The UnitFill length is set for when this group is placed inside an
			// RsSplitterStackPanel.
			RsSplitterStackPanel.SetLength(control, SplitterStackPanelLength.UnitFill);
			DockingResourceKey.UpdateDefaultStyleKey(control);
			return control;
		}

		public RsDocumentGroupControl CreateDocumentGroupControl()
		{
			return new RsDocumentGroupControl()
			{
				HorizontalAlignment = HorizontalAlignment.Stretch,
				VerticalAlignment = VerticalAlignment.Stretch,
			};
		}

		public RsDocumentGroupItemControl CreateDocumentGroupItemControl()
		{
			return new RsDocumentGroupItemControl();
		}

		public RsViewGroupControl CreateToolWindowGroupControl()
		{
			// Returned as the base RsViewGroupControl, so it shares a return type with the
			// document group in CreateDefaultGroupControlForView.
			RsToolWindowGroupControl control = new RsToolWindowGroupControl()
			{
				HorizontalAlignment = HorizontalAlignment.Stretch,
				VerticalAlignment = VerticalAlignment.Stretch
			};

			return control;
		}

		public RsToolWindowGroupItemControl CreateToolWindowGroupItemControl()
		{
			return new RsToolWindowGroupItemControl();
		}
		#endregion // Factory Methonds
	} // LORVIVIO.Editor.UI.Docking.Controls.DockingViewFactory {Class}
} // LORVIVIO.Editor.UI.Docking.Controls {Namespace}
