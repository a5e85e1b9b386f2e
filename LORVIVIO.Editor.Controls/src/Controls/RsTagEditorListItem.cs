using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LORVIVIO.Editor.Controls.Helpers;

namespace LORVIVIO.Editor.Controls
{
	/// <summary>
	/// Represents a highlightable list box item control that is displayed on the tag editor.
	/// </summary>
	public class RsTagEditorListItem : ListBoxItem
	{
		#region Fields

		/// <summary>
		/// Defines the <see cref="IsHighlighted"/> property.
		/// </summary>
		public static readonly DependencyProperty IsHighlightedProperty;

		/// <summary>
		/// Defines the <see cref="IsHighlighted"/> property allowing the property to be
		/// set from within this class but not from the outside.
		/// </summary>
		private static readonly DependencyPropertyKey IsHighlightedPropertyKey;

		#endregion Fields
		
		#region Constructors

		/// <summary>
		/// Initializes static members of the <see cref="RsTagEditorListItem"/> class.
		/// </summary>
		static RsTagEditorListItem()
		{
			// Registered read-only, so only SetIsHighlighted can change it, through the private
			// key; it starts false.
			IsHighlightedPropertyKey = DependencyProperty.RegisterReadOnly(
				"IsHighlighted",
				typeof(bool),
				typeof(RsTagEditorListItem),
				new FrameworkPropertyMetadata(false));
			IsHighlightedProperty = IsHighlightedPropertyKey.DependencyProperty;
			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
				typeof(RsTagEditorListItem),
				new FrameworkPropertyMetadata(typeof(RsTagEditorListItem)));
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="RsTagEditorListItem"/> class.
		/// </summary>
		public RsTagEditorListItem()
		{
		}

		#endregion Constructors

		#region Properties

		/// <summary>
		/// Gets the value indicating whether this item is highlighted currently.
		/// </summary>
		public bool IsHighlighted
		{
			get
			{
				return (bool)this.GetValue(IsHighlightedProperty);
			}
		}

		#endregion Properties

		#region Methods

		/// <summary>
		/// Runs then the keyboard focus is set to this item.
		/// </summary>
		/// <param name="e">
		/// The <see cref="KeyboardFocusChangedEventArgs"/> instance containing the event
		/// data.
		/// </param>
		protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
		{
			// Keyboard focus and mouse hover both go through NotifyItemEnter, so the editor treats
			// them alike. Marking the event handled keeps handlers further along the route that
			// skip handled events from acting on it.
			e.Handled = true;
			// Null when the item is not inside an RsTagEditor; then only the base behaviour runs.
			RsTagEditor parent = this.GetVisualOrLogicalAncestor<RsTagEditor>();
			if (parent != null)
			{
				parent.NotifyItemEnter(this);
			}

			base.OnGotKeyboardFocus(e);
		}

		/// <summary>
		/// Runs when the user lets go of the mouse button while it is over this control.
		/// </summary>
		/// <param name="e">
		/// The <see cref="MouseButtonEventArgs"/> instance containing the event data.
		/// </param>
		protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
		{
			// Releasing the left button is what the editor receives as a click on this item.
			e.Handled = true;
			RsTagEditor parent = this.GetVisualOrLogicalAncestor<RsTagEditor>();
			if (parent != null)
			{
				parent.NotifyItemMouseUp(this);
			}

			base.OnMouseLeftButtonUp(e);
		}

		/// <summary>
		/// Runs the mouse pointer enters the bounds of this control.
		/// </summary>
		/// <param name="e">
		/// The <see cref="MouseEventArgs"/> instance containing the event data.
		/// </param>
		protected override void OnMouseEnter(MouseEventArgs e)
		{
			e.Handled = true;
			RsTagEditor parent = this.GetVisualOrLogicalAncestor<RsTagEditor>();
			if (parent != null)
			{
				parent.NotifyItemEnter(this);
			}

			base.OnMouseEnter(e);
		}

		/// <summary>
		/// Sets the value indicating whether this tag editor list is currently highlighted.
		/// </summary>
		/// <param name="isHighlighted">
		/// The value the <see cref="IsHighlighted"/> property should be set to.
		/// </param>
		internal void SetIsHighlighted(bool isHighlighted)
		{
			// The public property has no setter, so writing through the key is the only way to
			// change it.
			this.SetValue(RsTagEditorListItem.IsHighlightedPropertyKey, isHighlighted);
		}

		#endregion Methods
	} // LORVIVIO.Editor.Controls.RsTagEditorListItem {Class}
} // LORVIVIO.Editor.Controls {Namespace}
