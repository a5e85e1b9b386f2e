using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace LORVIVIO.Editor.Controls
{
    /// <summary>
    /// A message box in the style of the editor windows. The static Show methods take the
    /// standard button sets; an instance can be given its own buttons, each with the value
    /// <see cref="ShowMessageBox"/> returns when it is pressed.
    /// </summary>
    public class RsMessageBox
    {
        #region Fields
        /// <summary>
        /// The buttons added to this message box, in order.
        /// </summary>
        private readonly List<ButtonDefinition> _buttons = new List<ButtonDefinition>();

        /// <summary>
        /// The window that owns the message box; may be null.
        /// </summary>
        private readonly Window _owner;
        #endregion // Fields

        #region Constructors
        /// <summary>
        /// Initialises a new instance of the <see cref="RsMessageBox"/> class.
        /// </summary>
        /// <param name="owner">
        /// The window that owns the message box; may be null.
        /// </param>
        public RsMessageBox(Window owner)
        {
            this._owner = owner;
        }
        #endregion // Constructors

        #region Properties
        /// <summary>
        /// Gets or sets the caption of the message box.
        /// </summary>
        public string Caption { get; set; }

        /// <summary>
        /// Gets or sets the message.
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// Gets or sets how long the message box waits before it closes by itself with the
        /// default button's value; null to wait for the user.
        /// </summary>
        public TimeSpan? Timeout { get; set; }
        #endregion // Properties

        #region Methods
        /// <summary>
        /// Shows a message with an OK button.
        /// </summary>
        /// <param name="text">
        /// The message.
        /// </param>
        /// <returns>
        /// The button the user pressed.
        /// </returns>
        public static MessageBoxResult Show(string text)
        {
            return Show(null, text, String.Empty);
        }

        /// <summary>
        /// Shows a message with a caption and an OK button.
        /// </summary>
        /// <param name="text">
        /// The message.
        /// </param>
        /// <param name="caption">
        /// The caption.
        /// </param>
        /// <returns>
        /// The button the user pressed.
        /// </returns>
        public static MessageBoxResult Show(string text, string caption)
        {
            return Show(null, text, caption);
        }

        /// <summary>
        /// Shows a message with a caption, the specified buttons and kind of message.
        /// </summary>
        /// <param name="text">
        /// The message.
        /// </param>
        /// <param name="caption">
        /// The caption.
        /// </param>
        /// <param name="buttons">
        /// The buttons to show.
        /// </param>
        /// <param name="image">
        /// The kind of message; it is named in the caption.
        /// </param>
        /// <returns>
        /// The button the user pressed.
        /// </returns>
        public static MessageBoxResult Show(string text, string caption, MessageBoxButton buttons, MessageBoxImage image)
        {
            return Show(null, text, caption, buttons, image, MessageBoxResult.None, null);
        }

        /// <summary>
        /// Shows a message owned by a window, with a caption and an OK button.
        /// </summary>
        /// <param name="owner">
        /// The window that owns the message box; may be null.
        /// </param>
        /// <param name="text">
        /// The message.
        /// </param>
        /// <param name="caption">
        /// The caption.
        /// </param>
        /// <returns>
        /// The button the user pressed.
        /// </returns>
        public static MessageBoxResult Show(Window owner, string text, string caption)
        {
            return Show(owner, text, caption, MessageBoxButton.OK, MessageBoxImage.None, MessageBoxResult.OK, null);
        }

        /// <summary>
        /// Shows a message with the specified buttons; it closes by itself with the default
        /// result once the timeout passes.
        /// </summary>
        /// <param name="owner">
        /// The window that owns the message box; may be null.
        /// </param>
        /// <param name="text">
        /// The message.
        /// </param>
        /// <param name="caption">
        /// The caption.
        /// </param>
        /// <param name="buttons">
        /// The buttons to show.
        /// </param>
        /// <param name="image">
        /// The kind of message; it is named in the caption.
        /// </param>
        /// <param name="defaultResult">
        /// The result of the default button.
        /// </param>
        /// <param name="timeout">
        /// How long to wait for the user; null to wait without end.
        /// </param>
        /// <returns>
        /// The button the user pressed, or the default result on timeout.
        /// </returns>
        public static MessageBoxResult Show(
            Window owner,
            string text,
            string caption,
            MessageBoxButton buttons,
            MessageBoxImage image,
            MessageBoxResult defaultResult,
            TimeSpan? timeout)
        {
            RsMessageBox messageBox = new RsMessageBox(owner) { Caption = caption, Text = text, Timeout = timeout };
            if (image != MessageBoxImage.None && String.IsNullOrEmpty(caption))
            {
                messageBox.Caption = image.ToString();
            }

            MessageBoxResult cancelResult = MessageBoxResult.None;
            switch (buttons)
            {
                case MessageBoxButton.OK:
                    cancelResult = MessageBoxResult.OK;
                    break;
                case MessageBoxButton.OKCancel:
                case MessageBoxButton.YesNoCancel:
                    cancelResult = MessageBoxResult.Cancel;
                    break;
                case MessageBoxButton.YesNo:
                    cancelResult = MessageBoxResult.No;
                    break;
            }

            foreach (MessageBoxResult result in ResultsOf(buttons))
            {
                messageBox.AddButton(result.ToString(), (long)result, result == defaultResult, result == cancelResult);
            }

            return (MessageBoxResult)messageBox.ShowMessageBox();
        }

        /// <summary>
        /// Shows a message with the specified buttons, owned by no window.
        /// </summary>
        /// <param name="text">
        /// The message.
        /// </param>
        /// <param name="caption">
        /// The caption.
        /// </param>
        /// <param name="buttons">
        /// The buttons to show.
        /// </param>
        /// <param name="image">
        /// The kind of message.
        /// </param>
        /// <param name="defaultResult">
        /// The result of the default button.
        /// </param>
        /// <param name="options">
        /// The display options; a message box shown on the default desktop stays on top.
        /// </param>
        /// <returns>
        /// The button the user pressed.
        /// </returns>
        public static MessageBoxResult Show(
            string text,
            string caption,
            MessageBoxButton buttons,
            MessageBoxImage image,
            MessageBoxResult defaultResult,
            MessageBoxOptions options)
        {
            return Show(null, text, caption, buttons, image, defaultResult, null);
        }

        /// <summary>
        /// Adds a button.
        /// </summary>
        /// <param name="content">
        /// The text of the button.
        /// </param>
        /// <param name="value">
        /// The value returned when the button is pressed.
        /// </param>
        /// <param name="isDefault">
        /// True if Enter presses the button.
        /// </param>
        /// <param name="isCancel">
        /// True if Escape, or closing the window, presses the button.
        /// </param>
        public void AddButton(string content, long value, bool isDefault, bool isCancel)
        {
            this._buttons.Add(new ButtonDefinition(content, value, isDefault, isCancel));
        }

        /// <summary>
        /// Shows the message box and waits for a button.
        /// </summary>
        /// <returns>
        /// The value of the pressed button; the cancel button's value when the window is
        /// closed, or the default button's on timeout. Without buttons an OK button is shown.
        /// </returns>
        public long ShowMessageBox()
        {
            if (this._buttons.Count == 0)
            {
                this.AddButton("OK", (long)MessageBoxResult.OK, true, true);
            }

            ButtonDefinition defaultButton = this._buttons.Find(b => b.IsDefault) ?? this._buttons[0];
            ButtonDefinition cancelButton = this._buttons.Find(b => b.IsCancel) ?? defaultButton;
            long result = cancelButton.Value;

            RsWindow window = new RsWindow
            {
                Title = this.Caption ?? String.Empty,
                Owner = this._owner,
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.NoResize,
                WindowStartupLocation = this._owner != null ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen,
                MinWidth = 250,
                MaxWidth = 600,
            };

            StackPanel buttonPanel = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            foreach (ButtonDefinition definition in this._buttons)
            {
                Button button = new Button
                {
                    Content = definition.Content,
                    IsDefault = definition.IsDefault,
                    IsCancel = definition.IsCancel,
                    MinWidth = 75,
                    Margin = new Thickness(8, 0, 0, 0),
                };
                long value = definition.Value;
                button.Click += (sender, e) =>
                {
                    result = value;
                    window.DialogResult = true;
                };
                buttonPanel.Children.Add(button);
            }

            StackPanel root = new StackPanel { Margin = new Thickness(12) };
            root.Children.Add(new TextBlock { Text = this.Text ?? String.Empty, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 12) });
            root.Children.Add(buttonPanel);
            window.Content = root;

            DispatcherTimer timer = null;
            if (this.Timeout.HasValue)
            {
                timer = new DispatcherTimer { Interval = this.Timeout.Value };
                timer.Tick += (sender, e) =>
                {
                    timer.Stop();
                    result = defaultButton.Value;
                    window.DialogResult = true;
                };
                timer.Start();
            }

            window.ShowDialog();
            timer?.Stop();
            return result;
        }

        /// <summary>
        /// Gets the results of a standard button set, in the order the buttons are shown.
        /// </summary>
        private static IEnumerable<MessageBoxResult> ResultsOf(MessageBoxButton buttons)
        {
            switch (buttons)
            {
                case MessageBoxButton.OKCancel:
                    return new[] { MessageBoxResult.OK, MessageBoxResult.Cancel };
                case MessageBoxButton.YesNo:
                    return new[] { MessageBoxResult.Yes, MessageBoxResult.No };
                case MessageBoxButton.YesNoCancel:
                    return new[] { MessageBoxResult.Yes, MessageBoxResult.No, MessageBoxResult.Cancel };
                default:
                    return new[] { MessageBoxResult.OK };
            }
        }
        #endregion // Methods

        #region Nested Types
        /// <summary>
        /// A button of the message box.
        /// </summary>
        private sealed class ButtonDefinition
        {
            public ButtonDefinition(string content, long value, bool isDefault, bool isCancel)
            {
                this.Content = content;
                this.Value = value;
                this.IsDefault = isDefault;
                this.IsCancel = isCancel;
            }

            public string Content { get; }

            public bool IsCancel { get; }

            public bool IsDefault { get; }

            public long Value { get; }
        }
        #endregion // Nested Types
    } // LORVIVIO.Editor.Controls.RsMessageBox {Class}
} // LORVIVIO.Editor.Controls {Namespace}
