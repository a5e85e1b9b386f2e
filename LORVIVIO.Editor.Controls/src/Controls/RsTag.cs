using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LORVIVIO.Editor.Controls.Helpers;

namespace LORVIVIO.Editor.Controls
{
    /// <summary>
    /// A removable tag item whose Delete and Backspace keys ask the owning RsTagEditor to remove
    /// it.
    /// </summary>
    public class RsTag : ListBoxItem
    {
        #region Dependency Properties
        /// <summary>
        /// Defines the <see cref="AlwaysShowDeleteButton"/> property.
        /// </summary>
        public static readonly DependencyProperty AlwaysShowDeleteButtonProperty =
            DependencyProperty.Register(
                "AlwaysShowDeleteButton",
                typeof(bool),
                typeof(RsTag),
                new PropertyMetadata(true));
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets a value indicating whether to always show the delete button
        /// or just show when mouse hovering.
        /// </summary>
        public bool AlwaysShowDeleteButton
        {
            get { return (bool)GetValue(AlwaysShowDeleteButtonProperty); }
            set { SetValue(AlwaysShowDeleteButtonProperty, value); }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Static constructor to setup the custom style key override.
        /// </summary>
        static RsTag()
        {
            // Without this override RsTag would keep the ListBoxItem style, so its template has to
            // be keyed by this type.
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(RsTag),
                new FrameworkPropertyMetadata(typeof(RsTag)));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RsTag"/> class.
        /// </summary>
        public RsTag()
        {
        }
        #endregion

        #region Event Handling
        /// <summary>
        /// Called before the KeyDown event occurs.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Delete || e.Key == Key.Back)
            {
                RsTagEditor editor = 
                    this.GetVisualOrLogicalAncestorOrSelf<RsTagEditor>();
                // With no editor, a disabled editor or a read-only one, the key is neither handled
                // nor passed to the base handler.
                if (editor == null || !editor.IsEnabled || editor.IsReadOnly)
                {
                    // Can't remove if there is no editor or if the tag editor
                    // cannot use its tags
                    return;
                }

                // The DataContext is the tag's data item, passed as the command parameter with
                // this tag as the target.
                bool result = RsTagEditor.ExecuteCommand(
                    editor.TagRemovedCommand,
                    this.DataContext,
                    this);
                // When the command does not run, focus stays put and the key goes unhandled, with
                // no base processing.
                if (!result)
                {
                    return;
                }

                // Focus returns to the entry box so typing continues once the tag goes away.
                editor.FocusEntryTextBox();
                e.Handled = true;
            }

            base.OnKeyDown(e);
        }
        #endregion
    } // LORVIVIO.Editor.Controls.RsTag {Class}
} // LORVIVIO.Editor.Controls {Namespace}
