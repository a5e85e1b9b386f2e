/*
 * Builds, in code, a fixed-width dialog whose title, message and progress bar bind by name to its
 * DataContext, and starts that view model's task once the window has loaded. Cancel only asks the
 * view model to cancel. When the view model reports completion and auto-close is set, the dialog
 * result becomes whether the status is Completed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using LORVIVIO.Base.Tasks;

namespace LORVIVIO.Base.Windows.Dialogs
{
    /// <summary>
    /// Modal dialog that runs the task of its <see cref="TaskExecutionViewModel"/> (its
    /// DataContext) and shows its progress. The dialog result is true when the task completed.
    /// </summary>
    public class TaskExecutionDialog : Window
    {
        #region Constructor(s)
        public TaskExecutionDialog()
        {
            this.Width = 400;
            this.SizeToContent = SizeToContent.Height;
            this.ResizeMode = ResizeMode.NoResize;
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;

            StackPanel panel = new StackPanel() { Margin = new Thickness(10) };
            TextBlock message = new TextBlock() { TextWrapping = TextWrapping.Wrap };
            message.SetBinding(TextBlock.TextProperty, new Binding("Message"));
            // Progress is read on a 0 to 1 scale, so 0.25 fills a quarter of the bar. OneWay stops
            // the bar from writing its value back into Progress.
            ProgressBar bar = new ProgressBar() { Minimum = 0.0, Maximum = 1.0, Height = 18, Margin = new Thickness(0, 8, 0, 8) };
            bar.SetBinding(ProgressBar.ValueProperty, new Binding("Progress") { Mode = BindingMode.OneWay });
            Button cancel = new Button() { Content = "Cancel", Width = 80, HorizontalAlignment = HorizontalAlignment.Right };
            cancel.Click += (s, e) => { TaskExecutionViewModel vm = this.DataContext as TaskExecutionViewModel; if (null != vm) vm.Cancel(); };
            panel.Children.Add(message);
            panel.Children.Add(bar);
            panel.Children.Add(cancel);
            this.Content = panel;
            this.SetBinding(Window.TitleProperty, new Binding("Title"));

            // Starting on Loaded rather than here lets a DataContext set after construction be the
            // one that runs.
            this.Loaded += this.OnLoaded;
        }

        public TaskExecutionDialog(TaskExecutionViewModel vm)
            : this()
        {
            this.DataContext = vm;
        }
        #endregion // Constructor(s)

        #region Private Methods
        private void OnLoaded(Object sender, RoutedEventArgs e)
        {
            TaskExecutionViewModel vm = this.DataContext as TaskExecutionViewModel;
            if (null == vm)
                return;
            // The handler is attached before Start, so a completion raised while starting is still
            // seen.
            vm.Completed += (s, a) =>
            {
                // Setting DialogResult closes a window shown modally; without auto-close the
                // dialog stays open.
                if (vm.AutoCloseOnCompletion)
                    this.DialogResult = (TaskStatus.Completed == vm.Status);
            };
            vm.Start();
        }
        #endregion // Private Methods
    }
} // LORVIVIO.Base.Windows.Dialogs namespace
