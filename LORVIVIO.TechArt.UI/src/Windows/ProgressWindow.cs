using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using LORVIVIO.Editor.Controls;
using LORVIVIO.TechArt.UI.Extensions;
using LORVIVIO.TechArt.UI.ViewModels;
using LORVIVIO.TechArt.Utilities;

namespace LORVIVIO.TechArt.UI.Windows
{
    /// <summary>
    /// Interaction logic for ProgressWindow.xaml
    /// </summary>
    public partial class ProgressWindow
    {
        public ProgressWindow(ProgressViewModel progressViewModel)
        {
            InitializeComponent();
            DataContext = progressViewModel;
        }

        /// <summary>
        /// Passes the user's cancel on to the view model.
        /// </summary>
        private void CancelOnClick(object sender, RoutedEventArgs e)
        {
            if (DataContext is ProgressViewModel progressViewModel)
            {
                progressViewModel.CancelRequested = true;
                progressViewModel.CanCancel = false;
            }
        }

        /// <summary>
        /// Blocks the calling thread until the action finishes. The dialog is shown only if the
        /// action is still running once the delay has passed, so short work never flashes a window.
        /// </summary>
        public static void StartDeterminate(
            Window owner,
            string title,
            Action action,
            Progress<ProgressInfo> progress,
            TimeSpan delay = default(TimeSpan),
            Dictionary<Type, string> knownExceptionMessages = null)
        {
            // A null map means no exception is treated as known, so every failure is rethrown and
            // surfaces from task.Wait as an AggregateException.
            knownExceptionMessages = knownExceptionMessages ?? new Dictionary<Type, string>();

            ProgressViewModel progressViewModel = new ProgressViewModel
            {
                CanCancel = false,
                Title = title,
                IsIndeterminate = true
            };

            // Associate the progress event handler into the window
            progress.ProgressChanged += (sender, info) =>
            {
                progressViewModel.IsIndeterminate = false;
                progressViewModel.Value = info.Value;
                progressViewModel.Message = info.Message;
            };

            // Create the window
            ProgressWindow window = new ProgressWindow(progressViewModel);

            // Run the long running task in the background
            Task task = Task.Run(() =>
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    Type exceptionType = ex.GetType();
                    if (knownExceptionMessages.ContainsKey(exceptionType))
                    {
                        // Invoke blocks the worker until the message box is dismissed, so the
                        // window is not closed underneath it.
                        window.Dispatcher.Invoke(() =>
                        {
                            RsMessageBox.Show(
                                window,
                                knownExceptionMessages[exceptionType],
                                "Error");
                        });
                    }
                    else
                    {
                        // Only an exact type match counts as known; a derived exception type is
                        // rethrown.
                        throw;
                    }
                }
                finally
                {
                    // BeginInvoke at ContextIdle queues the close behind pending UI work; if the
                    // dialog was never shown, Close still runs once the dispatcher gets to it.
                    window.Dispatcher.BeginInvoke(window.Close, DispatcherPriority.ContextIdle);
                }
            });

            if (owner != null && owner.IsVisible)
            {
                window.Owner = owner;
            }
            else if (Application.Current.MainWindow?.IsVisible ?? false)
            {
                window.Owner = Application.Current.MainWindow;
            }

            // If the operation is expected to take a long time, then don't wait and display the dialog
            CountdownTimer timer = CountdownTimer.Start(delay);
            // Busy-wait on the calling thread, which also keeps its dispatcher from running during
            // the delay. With the default zero delay the dialog is shown almost at once unless the
            // task has already finished.
            while (timer.IsRunning && !task.IsCompleted) { }

            // Display the window and wait for it to close from the actual process closing or cancelling the viewmodel
            if (!task.IsCompleted)
            {
                window.ShowDialog();
            }

            // Await the waiting task to complete
            task.Wait();
        }

        /// <summary>
        /// Same flow as StartDeterminate, but with a fixed message and no progress updates, so the
        /// bar stays indeterminate.
        /// </summary>
        public static void StartIndeterminate(
            Window owner,
            string title,
            Action action,
            string message,
            TimeSpan delay = default(TimeSpan),
            Dictionary<Type, string> knownExceptionMessages = null)
        {
            knownExceptionMessages = knownExceptionMessages ?? new Dictionary<Type, string>();

            ProgressViewModel progressViewModel = new ProgressViewModel
            {
                CanCancel = false,
                Title = title,
                IsIndeterminate = true,
                Message = message
            };

            // Create the window
            ProgressWindow window = new ProgressWindow(progressViewModel);

            // Run the long running task in the background
            Task task = Task.Run(() =>
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    Type exceptionType = ex.GetType();
                    if (knownExceptionMessages.ContainsKey(exceptionType))
                    {
                        window.Dispatcher.Invoke(() =>
                        {
                            RsMessageBox.Show(
                                window,
                                knownExceptionMessages[exceptionType],
                                "Error");
                        });
                    }
                    else
                    {
                        throw;
                    }
                }
                finally
                {
                    window.Dispatcher.BeginInvoke(window.Close, DispatcherPriority.ContextIdle);
                }
            });

            if (owner != null && owner.IsVisible)
            {
                window.Owner = owner;
            }
            else if (Application.Current.MainWindow?.IsVisible ?? false)
            {
                window.Owner = Application.Current.MainWindow;
            }

            // If the operation is expected to take a long time, then don't wait and display the dialog
            CountdownTimer timer = CountdownTimer.Start(delay);
            while (timer.IsRunning && !task.IsCompleted) { }
            
            // Display the window and wait for it to close from the actual process closing or cancelling the viewmodel
            if (!task.IsCompleted)
            {
                window.ShowDialog();
            }

            // Await the waiting task to complete
            task.Wait();
        }

        /// <summary>
        /// Always shows the dialog, whatever the size of the collection. Cancelling through the
        /// view model cancels the token passed to the iteration.
        /// </summary>
        public static void StartIterate<T>(
            Window owner,
            string title,
            IEnumerable<T> collection,
            Action<T> action,
            Func<T, string> messageFunc,
            bool canCancel = true,
            TimeSpan completionDelay = default(TimeSpan))
        {
            ProgressViewModel progressViewModel = new ProgressViewModel
            {
                CanCancel = canCancel,
                Title = title,
                IsIndeterminate = true
            };

            CancellationTokenSource taskCancellationTokenSource = new CancellationTokenSource();

            // Associate the progress event handler into the window
            Progress<ProgressInfo> progress = new Progress<ProgressInfo>(progressInfo =>
            {
                progressViewModel.IsIndeterminate = false;
                progressViewModel.Value = progressInfo.Value;
                progressViewModel.Message = progressInfo.Message;
            });

            // Setup the cancel event on the window to propagate to the cancellation token
            progressViewModel.PropertyChanged += (sender, args) =>
            {
                if (args.PropertyName == nameof(progressViewModel.CancelRequested))
                {
                    taskCancellationTokenSource.Cancel();
                }
            };

            // Setup the action and message function into the iteration
            Task actionTask = ThreadingUtilities.IterateAsync(
                collection,
                action,
                messageFunc,
                progress,
                cancellationToken: taskCancellationTokenSource.Token);

            // Create the window
            ProgressWindow window = new ProgressWindow(progressViewModel);

            // Run the long running task in the background
            Task task = Task.Run(() =>
            {
                try
                {
                    // Waiting on the same token lets a cancel request stop this wait at once, even
                    // before the iteration notices the token.
                    actionTask.Wait(taskCancellationTokenSource.Token);
                }
                catch (OperationCanceledException)
                {
                    // Expected if the window closes first
                }
                finally
                {
                    // Wait to close because we got a completion notice
                    Thread.Sleep(completionDelay);
                    // Invoke with the token means that once cancelled, this close call throws
                    // instead of running, and that exception surfaces through task.Wait below.
                    window.Dispatcher.Invoke(
                        window.Close,
                        DispatcherPriority.ContextIdle,
                        taskCancellationTokenSource.Token);
                }
            });

            if (owner != null && owner.IsVisible)
            {
                window.Owner = owner;
            }
            else if (Application.Current.MainWindow?.IsVisible ?? false)
            {
                window.Owner = Application.Current.MainWindow;
            }

            window.ShowDialog();
            task.Wait();
        }
    }
} // LORVIVIO.TechArt.UI.Windows
