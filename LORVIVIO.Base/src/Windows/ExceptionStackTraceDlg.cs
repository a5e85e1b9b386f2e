using System;
using System.Windows;
using System.Windows.Controls;

namespace LORVIVIO.Base.Windows
{
    /// <summary>
    /// Dialog that shows an unhandled exception (its type, message and stack trace, inner
    /// exceptions included) and who to report it to; the details can be copied to the clipboard.
    /// </summary>
    public class ExceptionStackTraceDlg : Window
    {
        #region Properties
        /// <summary>
        /// The exception shown.
        /// </summary>
        public Exception Exception { get; private set; }

        /// <summary>
        /// Full text of the exception and its inner exceptions, as shown and copied.
        /// </summary>
        public String Details { get; private set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Creates the dialog for an exception.
        /// </summary>
        /// <param name="ex">Exception to show.</param>
        /// <param name="email">Address to report the problem to.</param>
        /// <param name="author">Team or person that supports the application.</param>
        public ExceptionStackTraceDlg(Exception ex, String email, String author)
        {
            this.Exception = ex;
            this.Details = ex.ToString();
            this.Title = "Unhandled Exception";
            this.Width = 640;
            this.Height = 480;
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;

            DockPanel panel = new DockPanel() { Margin = new Thickness(8) };
            TextBlock header = new TextBlock()
            {
                Text = String.Format("{0}: {1}\n\nPlease report this to {2} ({3}).", ex.GetType().FullName, ex.Message, author, email),
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(0, 0, 0, 8)
            };
            DockPanel.SetDock(header, Dock.Top);

            StackPanel buttons = new StackPanel() { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            DockPanel.SetDock(buttons, Dock.Bottom);
            Button copy = new Button() { Content = "Copy", Width = 75, Margin = new Thickness(4) };
            copy.Click += (s, e) => Clipboard.SetText(this.Details);
            Button ok = new Button() { Content = "OK", Width = 75, Margin = new Thickness(4), IsDefault = true, IsCancel = true };
            ok.Click += (s, e) => this.Close();
            buttons.Children.Add(copy);
            buttons.Children.Add(ok);

            TextBox trace = new TextBox()
            {
                Text = this.Details,
                IsReadOnly = true,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Auto
            };

            panel.Children.Add(header);
            panel.Children.Add(buttons);
            panel.Children.Add(trace);
            this.Content = panel;
        }
        #endregion // Constructor(s)
    }

} // LORVIVIO.Base.Windows namespace
