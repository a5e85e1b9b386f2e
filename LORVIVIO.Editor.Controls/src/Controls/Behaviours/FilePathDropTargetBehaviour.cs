using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;

namespace LORVIVIO.Editor.Controls.Behaviours
{
    /// <summary>
    /// Represents the behaviour that allows a text box to serve as a drop target for files.
    /// </summary>
    public static class FilePathDropTargetBehaviour
    {
        #region Fields
        /// <summary>
        /// Defines the SupportsFilePathDrop attached property.
        /// </summary>
        public static readonly DependencyProperty SupportsFilePathDropProperty =
            DependencyProperty.RegisterAttached("SupportsFilePathDrop", typeof(bool), typeof(FilePathDropTargetBehaviour), new PropertyMetadata(false, OnSupportsFilePathDropChanged));
        #endregion

        #region Attached Property Accessors
        /// <summary>
        /// Gets a flag indicating whether the attached object is able to support file drops.
        /// </summary>
        /// <param name="element">
        /// The dependency object to get the property from.
        /// </param>
        /// <returns>
        /// The flag value.
        /// </returns>
        public static bool GetSupportsFilePathDrop(DependencyObject element)
        {
            return (bool)element.GetValue(SupportsFilePathDropProperty);
        }

        /// <summary>
        /// Sets the flag indicating whether the attached object is able to support file drops.
        /// </summary>
        /// <param name="element">
        /// The dependency object to set the property value on.
        /// </param>
        /// <param name="value">
        /// The value to set for the property.
        /// </param>
        public static void SetSupportsFilePathDrop(DependencyObject element, bool value)
        {
            element.SetValue(SupportsFilePathDropProperty, value);
        }

        /// <summary>
        /// Called when the <see cref="SupportsFilePathDropProperty"/> attached property
        /// changes value. This has been registered as a dependency property callback. Used to
        /// setup the text box to support file drops.
        /// </summary>
        /// <param name="d">
        /// The object which fired the event.
        /// </param>
        /// <param name="e">
        /// The event arguments describing the change.
        /// </param>
        private static void OnSupportsFilePathDropChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TextBox textBox = d as TextBox;
            if (textBox == null)
            {
                return;
            }

            // The property is registered as bool with default false, so the unboxing cast always
            // succeeds. The callback fires only when the value actually changes, so handlers are
            // not added twice by setting true again.
            if ((bool)e.NewValue)
            {
                // Drop events are not raised on an element unless AllowDrop is true.
                textBox.AllowDrop = true;
                textBox.Drop += TextBox_Drop;
                textBox.PreviewDragEnter += TextBox_PreviewDragEnter;
                textBox.PreviewDragOver += TextBox_PreviewDragOver;
            }
            else
            {
                textBox.Drop -= TextBox_Drop;
                textBox.PreviewDragEnter -= TextBox_PreviewDragEnter;
                textBox.PreviewDragOver -= TextBox_PreviewDragOver;
                // AllowDrop is set to false whatever it was before the property was turned on.
                textBox.AllowDrop = false;
            }
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Sets the text box text to the first dropped file path when a drop event occurs.
        /// </summary>
        /// <param name="sender">
        /// The element where the drop actually occured.
        /// </param>
        /// <param name="e">
        /// The event arguments describing the event.
        /// </param>
        private static void TextBox_Drop(object sender, DragEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            // Only DataObject instances are read; any other IDataObject implementation is ignored
            // here.
            DataObject data = e.Data as DataObject;
            if (textBox == null || data == null)
            {
                return;
            }

            if (data.ContainsFileDropList())
            {
                StringCollection files = data.GetFileDropList();
                // Only the first path is used and it replaces the existing text. For example,
                // dropping three files puts only the first one's full path in the box.
                textBox.Text = files[0];
            }
        }

        /// <summary>
        /// Used to make sure a drag/drop effect occurs with the mouse cursor.
        /// </summary>
        /// <param name="sender">
        /// The element where the drag and drop actually occurs.
        /// </param>
        /// <param name="e">
        /// The event arguments describing the event.
        /// </param>
        private static void TextBox_PreviewDragEnter(object sender, DragEventArgs e)
        {
            // The copy cursor is shown only for file-drop data. Anything else, including plain
            // text, shows the no-drop cursor.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Effects = DragDropEffects.Copy;
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }
        }

        /// <summary>
        /// Handles the drag over event on this text box so that it is flagged as handled.
        /// </summary>
        /// <param name="sender">
        /// The element where the drag and drop actually occurs.
        /// </param>
        /// <param name="e">
        /// The event arguments describing the event.
        /// </param>
        private static void TextBox_PreviewDragOver(object sender, DragEventArgs e)
        {
            // Marking the tunnelling event handled keeps the text box's own drag-over handling
            // from running for whatever data is being dragged.
            e.Handled = true;
        }
        #endregion
    }
}
