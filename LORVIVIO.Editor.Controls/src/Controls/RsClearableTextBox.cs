using System.Windows;
using System.Windows.Input;
using LORVIVIO.Editor.Imaging;

namespace LORVIVIO.Editor.Controls
{
    /// <summary>
    /// A custom styled sub-class of the watermark text box that allows for quick clearing of
    /// text within the text box, whilst retaining fast keyboard access.
    /// </summary>
    public class RsClearableTextBox : RsWatermarkTextBox
    {
        /// <summary>
        /// Initializes static members of the <see cref="RsClearableTextBox"/> class.
        /// </summary>
        static RsClearableTextBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(RsClearableTextBox),
                new FrameworkPropertyMetadata(typeof(RsClearableTextBox)));            

            // The command is created before the class binding so the binding never refers to a
            // null command.
            ClearTextCommand = SolvitraRoutedCommand.Create(new CommandCreationArgs { Name = "Clear Text", Owner = typeof(RsClearableTextBox), Gestures = new System.Windows.Input.InputGestureCollection(), Moniker = ClearTextImage });
            // A class binding applies to every instance, so no per-control binding is needed.
            CommandManager.RegisterClassCommandBinding(
                typeof(RsClearableTextBox), new CommandBinding(
                    ClearTextCommand, OnClearText, CanClearText));
        }

        /// <summary>
        /// Gets the command that can cause the text to be cleared.
        /// </summary>
        public static RoutedCommand ClearTextCommand
        {
            get;
        }

        /// <summary>
        /// Gets the image moniker for the clear text command.
        /// </summary>
        public static ImageMoniker ClearTextImage
        {
            get
            {
                // A new moniker is built on each get; the fixed identifier keeps all of them
                // equal.
                return new ImageMoniker(new System.Guid("48828108-813E-4370-A315-7DB2FD221104"));
            }
        }

        /// <summary>
        /// Called before the System.Windows.UIElement.PreviewKeyDown event occurs.
        /// </summary>
        /// <param name="e">
        /// Event data for the event.
        /// </param>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // Escape clears the text even when it is already empty, unlike the command, which is
            // disabled then.
            if (e.Key == Key.Escape)
            {
                this.Text = string.Empty;
                e.Handled = true;
            }

            // The base handler still runs after Escape is marked handled, so base logic sees the
            // key but any later handlers skip it.
            base.OnPreviewKeyDown(e);
        }

        /// <summary>
        /// Determines whether the clear text command can be executed on at this moment.
        /// </summary>
        /// <param name="sender">
        /// Sender object for the routed event.
        /// </param>
        /// <param name="e">
        /// The event data.
        /// </param>
        private static void CanClearText(object sender, CanExecuteRoutedEventArgs e)
        {
            RsClearableTextBox textBox = sender as RsClearableTextBox;
            // Disabled for empty text or a sender of another type, so a bound clear button greys
            // out when there is nothing to clear.
            e.CanExecute = (textBox == null || string.IsNullOrEmpty(textBox.Text)) ? false : true;
            // Marking the query handled stops it routing to ancestors that might enable the
            // command.
            e.Handled = true;
        }

        /// <summary>
        /// Called when the clear text command has been executed and the text needs
        /// to be cleared.
        /// </summary>
        /// <param name="sender">
        /// Sender object for the routed event.
        /// </param>
        /// <param name="e">
        /// The event data.
        /// </param>
        private static void OnClearText(object sender, ExecutedRoutedEventArgs e)
        {
            RsClearableTextBox textBox = sender as RsClearableTextBox;
            if (textBox != null)
            {
                textBox.Text = string.Empty;
                e.Handled = true;
            }
        }
    }
}
