using System.Windows;
using System.Windows.Controls;
using LORVIVIO.Editor;
using LORVIVIO.Editor.Controls;

namespace LORVIVIO.TechArt.UI.Windows
{
    /// <summary>
    /// Interaction logic for TextInputWindow.xaml
    /// </summary>
    public partial class TextInputWindow
    {
        /// <summary>
        /// Gets the input text.
        /// </summary>
        public string Text => InputTextBox.Text.Trim();

        /// <summary>
        /// Initializes a new instance of the <see cref="TextInputWindow"/> class.
        /// </summary>
        public TextInputWindow(string label = "Input")
        {
            // Label is the named element from the XAML, so it only exists after
            // InitializeComponent.
            InitializeComponent();
            Label.Content = label;
        }

        /// <summary>
        /// Event handler for the cancel button.
        /// </summary>
        /// <param name="sender">
        /// The button item the event was fired for.
        /// </param>
        /// <param name="e">
        /// Event arguments.
        /// </param>
        private void ButtonCancel_OnClick(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult already closes a window shown with ShowDialog; the Close that
            // follows only matters when the window was shown modelessly.
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// Event handler for the ok button.
        /// </summary>
        /// <param name="sender">
        /// The button item the event was fired for.
        /// </param>
        /// <param name="e">
        /// Event arguments.
        /// </param>
        private void ButtonOk_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        /// <summary>
        /// Hook into the underlying <see cref="RsWatermarkTextBox"/>'s text
        /// changed event.
        /// </summary>
        public event TextChangedEventHandler InputTextChanged
        {
            add
            {
                InputTextBox.TextChanged += value;
            }
            remove
            {
                InputTextBox.TextChanged -= value;
            }
        }
    }
} // LORVIVIO.TechArt.UI.Windows
