using System.Windows;
using System.Windows.Controls;

namespace LORVIVIO.Editor.Controls.RsCommentWindow
{
    /// <summary>
    /// A dialog that asks the user for a free text comment, for example to send with an
    /// emailed log.
    /// </summary>
    public class RsCommentWindow : RsWindow
    {
        #region Fields
        /// <summary>
        /// The box the user types the comment into.
        /// </summary>
        private readonly TextBox _commentBox;

        /// <summary>
        /// The text shown above the comment box.
        /// </summary>
        private readonly TextBlock _promptBlock;
        #endregion // Fields

        #region Constructors
        /// <summary>
        /// Initialises a new instance of the <see cref="RsCommentWindow"/> class.
        /// </summary>
        public RsCommentWindow()
        {
            this.Width = 450;
            this.SizeToContent = SizeToContent.Height;
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;

            this._promptBlock = new TextBlock { Margin = new Thickness(0, 0, 0, 4), TextWrapping = TextWrapping.Wrap };
            this._commentBox = new TextBox
            {
                AcceptsReturn = true,
                TextWrapping = TextWrapping.Wrap,
                MinHeight = 100,
                Margin = new Thickness(0, 0, 0, 8),
            };

            Button okButton = new Button { Content = "OK", IsDefault = true, MinWidth = 75, Margin = new Thickness(0, 0, 8, 0) };
            okButton.Click += (sender, e) => this.DialogResult = true;
            Button cancelButton = new Button { Content = "Cancel", IsCancel = true, MinWidth = 75 };

            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            buttons.Children.Add(okButton);
            buttons.Children.Add(cancelButton);

            StackPanel root = new StackPanel { Margin = new Thickness(8) };
            root.Children.Add(this._promptBlock);
            root.Children.Add(this._commentBox);
            root.Children.Add(buttons);
            this.Content = root;
        }
        #endregion // Constructors

        #region Properties
        /// <summary>
        /// Gets or sets the comment the user typed.
        /// </summary>
        public string Comment
        {
            get { return this._commentBox.Text; }
            set { this._commentBox.Text = value; }
        }

        /// <summary>
        /// Gets or sets the text shown above the comment box.
        /// </summary>
        public string Prompt
        {
            get { return this._promptBlock.Text; }
            set { this._promptBlock.Text = value; }
        }
        #endregion // Properties
    } // LORVIVIO.Editor.Controls.RsCommentWindow.RsCommentWindow {Class}
} // LORVIVIO.Editor.Controls.RsCommentWindow {Namespace}
