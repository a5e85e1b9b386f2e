using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace LORVIVIO.Editor.Controls.Helpers
{
	/// <summary>
	/// Provides the mouse input management required by the
	/// <see cref="IToolTipVisibilityController" />.
	/// </summary>
	public sealed class ToolTipVisibilityManager
	{
		#region Fields
		/// <summary>
		/// The private reference to the controller that shows and hides tool-tip controls based
		/// on certain extra conditions.
		/// </summary>
		private IToolTipVisibilityController _controller;

		/// <summary>
		/// The private reference to the framework element that this object belongs to.
		/// </summary>
		private FrameworkElement _element;

		/// <summary>
		/// The private reference to the control used to display the tool-tip control content.
		/// </summary>
		private ContentPresenter _tooltipContentPresenter;
		#endregion

		#region Constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="ToolTipVisibilityManager" /> class.
		/// </summary>
		/// <param name="element">
		/// The framework element that this object will belong to.
		/// </param>
		/// <param name="controller">
		/// The controller that shows and hides tool-tip controls based on certain extra
		/// conditions.
		/// </param>
		/// <exception cref="SmartArgumentNullException">
		/// The <paramref name="element" /> parameter is null.
		/// </exception>
		public ToolTipVisibilityManager(FrameworkElement element, IToolTipVisibilityController controller)
		{
			if (element == null)
			{
				// The controller is not checked for null, but OnToolTipOpening dereferences it
				// when a tooltip opens.
				throw new SmartArgumentNullException(() => element);
			}

			this._element = element;
			this._controller = controller;
			ToolTipEventHandler handler = new ToolTipEventHandler(this.OnToolTipOpening);
			// AddHandler lets this handler run for every ToolTipOpening event that reaches the
			// element.
			this._element.AddHandler(FrameworkElement.ToolTipOpeningEvent, handler);
			this._tooltipContentPresenter = new ContentPresenter();
			// This replaces any tooltip already set on the element. Its content is filled in
			// later, when the tooltip opens.
			this._element.ToolTip = new ToolTip()
			{
				Placement = PlacementMode.Bottom,
				Content = this._tooltipContentPresenter
			};
		}
		#endregion

		#region Methods
		/// <summary>
		/// Destroys the tool-tip.
		/// </summary>
		public void DestroyToolTip()
		{
			// A new delegate for the same method on the same instance compares equal, so
			// RemoveHandler detaches the handler added in the constructor.
			ToolTipEventHandler handler = new ToolTipEventHandler(this.OnToolTipOpening);
			this._element.RemoveHandler(FrameworkElement.ToolTipOpeningEvent, handler);
			this._element.ToolTip = null;
		}

		/// <summary>
		/// Sets the amount that the tool-tip is moved away from the placement target of its
		/// parent.
		/// </summary>
		/// <param name="horizontal">
		/// The amount that the tool-tip is moved away from the placement target of its parent.
		/// </param>
		/// <param name="vertical">
		/// The amount that the tool-tip is moved away from the placement target of its parent.
		/// </param>
		public void SetToolTipOffsets(double horizontal, double vertical)
		{
			// If the element's ToolTip has been replaced by something other than a ToolTip, this
			// and the other setters do nothing.
			ToolTip tooltip = this._element.ToolTip as ToolTip;
			if (tooltip != null)
			{
				tooltip.HorizontalOffset = horizontal;
				tooltip.VerticalOffset = vertical;
			}
		}

		/// <summary>
		/// Sets the position in which the tool-tip should be placed.
		/// </summary>
		/// <param name="mode">
		/// The position in which the tool-tip should be placed.
		/// </param>
		public void SetToolTipPlacement(PlacementMode mode)
		{
			ToolTip tooltip = this._element.ToolTip as ToolTip;
			if (tooltip != null)
			{
				tooltip.Placement = mode;
			}
		}

		/// <summary>
		/// Sets the tool-tips placement target that is used to determine where to place the
		/// tool-tip.
		/// </summary>
		/// <param name="placementTarget">
		/// The tool-tips placement target that is used to determine where to place the tool-tip.
		/// </param>
		public void SetToolTipTarget(UIElement placementTarget)
		{
			ToolTip tooltip = this._element.ToolTip as ToolTip;
			if (tooltip != null)
			{
				tooltip.PlacementTarget = placementTarget;
			}
		}

		/// <summary>
		/// Called when the tool-tip is about to open.
		/// </summary>
		/// <param name="sender">
		/// The control that raised this event; always a <see cref="FrameworkElement" />.
		/// </param>
		/// <param name="e">
		/// A object that contains the event data.
		/// </param>
		private void OnToolTipOpening(object sender, ToolTipEventArgs e)
		{
			try
			{
				Point mousePos = Mouse.GetPosition(this._element);
				// Setting Handled to true stops WPF from opening the tooltip at this mouse
				// position.
				e.Handled = !this._controller.CanShowToolTip(mousePos);
				if (e.Handled)
				{
					return;
				}

				// The content is fetched only when the tooltip will actually be shown.
				this._tooltipContentPresenter.Content = this._controller.GetToolTipContent();
			}
			catch (System.ComponentModel.Win32Exception)
			{
			}
		}
		#endregion
	} // LORVIVIO.Editor.Controls.Helpers.ToolTipVisibilityManager
} // LORVIVIO.Editor.Controls.Helpers
