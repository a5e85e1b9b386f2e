using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.WindowsAPICodePack.ApplicationServices;
using LORVIVIO.Base.Logging;
using LORVIVIO.Configuration;
using LORVIVIO.Editor;
using IConfigProvider = LORVIVIO.Configuration.IConfigProvider;
using LORVIVIO.Editor.Controls;
using LORVIVIO.TechArt.Interop.Perforce;
using LORVIVIO.TechArt.UI.Utilities;
using LORVIVIO.TechArt.UI.ViewModels;
using LORVIVIO.TechArt.UI.Windows;

namespace LORVIVIO.TechArt.UI
{

    /// <summary>
    /// Service application class; this is the base class for service based applications (ones that perform some processing on a periods interval).
    /// </summary>
    public abstract class ServiceApplication : Application
    {
        /// <summary>
        /// When overridden in a derived class handle the periodic processing of the application
        /// </summary>
        /// <param name="log">
        /// Log for the processing; its a context from the main application log.
        /// </param>
        /// <param name="timeRange">
        /// Time range the processing covers; from the end of the last successful processing (or the start time) until now.
        /// </param>
        protected abstract void Process(ILog log, TimeRange timeRange);

        /// <summary>
        /// Test to determine whether a file close request can be handled without user interaction.
        /// </summary>
        /// <param name="windows"></param>
        public override bool CanCloseWithoutInteraction(ISet<Window> windows)
        {
            // Closing is handled without prompting only when the set being closed does not include
            // the main window; any close that takes the main window goes through the shutdown path
            // below.
            return !windows.Contains(MainWindow);
        }

        /// <summary>
        /// Handle the closing of the main windows and all the dock items that belong to it
        /// </summary>
        /// <param name="windows">
        /// A set of windows that will be closed by the application; exposed as a property so the correct owner can be used.
        /// </param>
        /// <param name="e">
        /// Cancel event arguments
        /// </param>
        public override void HandleWindowsClosing(ISet<Window> windows, CancelEventArgs e)
        {
            if (CanCloseWithoutInteraction(windows))
            {
                return;
            }

            // Only asks the user while a process pass is running; when idle, closing goes straight
            // to a shutdown request.
            if (Processing)
            {
                RsMessageBox messageBox = new RsMessageBox(MainWindow);
                messageBox.Caption = "Exit";
                messageBox.Text = "Operation in progress would you like to wait and shutdown or force shutdown.";

                messageBox.AddButton("Wait", 0, true, false);
                messageBox.AddButton("Force", 1, false, false);
                messageBox.AddButton("Cancel", 2, false, true);
                // The returned value is the id given to AddButton, so 0 is Wait, 1 is Force and 2
                // is Cancel.
                long result = messageBox.ShowMessageBox();
                if (result == 1)
                {
                    // Force sets the flag but still falls through to the normal shutdown request
                    // below, so the loop in Core ends and the application shuts down after
                    // CleanUp.
                    MainViewModel.ForceShutdownRequested = true;
                }
                else if (result == 2)
                {
                    e.Cancel = true;
                    return;
                }
            }

            // Closing is always cancelled here; the window stays open until the Core loop sees
            // ShutdownRequested and calls Shutdown itself after cleanup.
            MainViewModel.ShutdownRequestReason = "Shutdown by local user";
            MainViewModel.ShutdownRequested = true;
            e.Cancel = true;
        }

        /// <summary>
        /// Create the main window for this application; should not be overridden, instead override methods so all windows open with main as the owner.
        /// </summary>
        protected override Window CreateMainWindow()
        {
            ServiceApplicationMainWindow window = new ServiceApplicationMainWindow(MainViewModel);
            window.SupportCoerceTitle = false;
            // Only the last dot-separated part of the product name is used, so a product name
            // "A.B.Tool" gives the title "Tool".
            window.Title = ProductName.Split(new[] { '.' }).Last();

            return window;
        }

        /// <summary>
        /// Handle any clean up that is required whist the application is exiting.
        /// </summary>
        /// <param name="persistentDirectory">
        /// The persistent directory that was being used by the finished application.
        /// </param>
        protected override void HandleOnExiting(string persistentDirectory)
        {
            Log.Profile("HandleOnExiting");
            // Recovery is unregistered first so a fault during exit cleanup does not start the
            // recovery callback as well.
            ApplicationRestartRecoveryManager.UnregisterApplicationRecovery();

            // CleanedUp is set by Core after a normal cleanup, so this cleans up only when the
            // loop did not get that far.
            if (!CleanedUp)
            {
                MainViewModel.ForceShutdownRequested = true;
                CleanUp(Log);
            }

            base.HandleOnExiting(persistentDirectory);
            Log.ProfileEnd();
        }

        /// <summary>
        /// Perform any actions that need to be done directly after the startup event.
        /// </summary>
        /// <param name="startupEventArgs">
        /// The startup event arguments for the application.
        /// </param>
        protected override void StartupCore(StartupEventArgs startupEventArgs)
        {
            MainViewModel = CreateMainViewModel();
            // Caps the log view at 7000 messages for a service that may run for a long time.
            MainViewModel.LogViewModel.MaximumMessageCount = 7000;
            MainViewModel.LogViewModel.ShowContext = true;
            Log.AttachTarget(MainViewModel.LogViewModel);

            // Registers PerformRecovery with the restart manager; 5000 is the ping interval in
            // milliseconds that recovery must report within.
            ApplicationRestartRecoveryManager.RegisterForApplicationRecovery(new RecoverySettings(new RecoveryData(new RecoveryCallback(PerformRecovery), null), 5000));

            base.StartupCore(startupEventArgs);

            // The processing loop runs on a pool thread so the UI stays responsive; anything it
            // touches on the UI must be marshalled by the callee.
            Task.Run(() => Core());
        }

        /// <summary>
        /// When overridden in a derived class handles any clean up that the application needs to do (i.e. closing out processing etc...)
        /// </summary>
        /// <param name="log">
        /// Log for the clean up; its a context from the main application log.
        /// </param>
        protected virtual void CleanUp(ILog log)
        {
            // do nothing
        }

        /// <summary>
        /// When overridden in a derived class creates the main view model that the application will use
        /// </summary>
        protected virtual ServiceApplicationMainViewModel CreateMainViewModel()
        {
            return new ServiceApplicationMainViewModel();
        }

        /// <summary>
        /// Returns the start time to use for processing when the application starts.
        /// </summary>
        protected virtual DateTime GetStartTime()
        {
            return DateTime.UtcNow;
        }

        /// <summary>
        /// When overridden in a derived class handles what the application should do when the application recovery process is invoked.
        /// </summary>
        /// <param name="state">
        /// Actual data passed into the recovery method - can be null
        /// </param>
        protected virtual int HandleOnRecovery(object state)
        {
            // Tells the restart manager recovery is still alive so it does not time out while
            // CleanUp runs.
            ApplicationRestartRecoveryManager.ApplicationRecoveryInProgress();

            if (!CleanedUp)
            {
                MainViewModel.ForceShutdownRequested = true;
                CleanUp(Log);
            }

            // Always reports success; PerformRecovery ignores this value and returns its own
            // result.
            return 0;
        }

        /// <summary>
        /// When overridden in a derived class handles initialization of your application (i.e. setting up any static state)
        /// </summary>
        /// <param name="log">
        /// Log for the initialization; its a context from the main application log.
        /// </param>
        protected virtual void Initialize(ILog log)
        {
            LORVIVIO.TechArt.UI.Utilities.AccountUtilities.Login(GetService<IConfigProvider>(), null, 3);

            // A null attempt count is passed for Perforce commands, with 2 minutes between
            // attempts and a 10 minute timeout per command.
            PerforceClient.CommandMaximumNumberOfAttempts = null;
            PerforceClient.CommandTimeBetweenAttempts = TimeSpan.FromMinutes(2);
            PerforceClient.CommandTimeout = TimeSpan.FromMinutes(10);
        }

        /// <summary>
        /// When overridden in a derived class allows certain types of exceptions to the handled and allow service to continue
        /// </summary>
        /// <param name="log">
        /// Log for the processing; its a context from the main application log.
        /// </param>
        /// <param name="e">
        /// Exception that occurred during processing.
        /// </param>
        /// <param name="time">
        /// Time to wait before the next processing; when not overridden default value is zero indicating processing can start right away.
        /// </param>
        /// <returns>
        /// True if the exception was handled and the processing can continue; false if the service is shutting down forcefully. 
        /// </returns>
        protected virtual bool ProcessExceptionHandler(ILog log, Exception e, ref TimeSpan time)
        {
            // The default rethrows every exception, which ends the loop and leaves the application
            // open in its error state.
            return false;
        }

        /// <summary>
        /// Core processing loop where the main application initialization happens and the processing runs
        /// </summary>
        private void Core()
        {
            try
            {
                Initialize(new ContextLog("Initialization", Log));

                // A zero countdown makes the first pass run straight away.
                CountdownTimer timer = CountdownTimer.Start(TimeSpan.Zero);
                
                ContextLog processLog = new ContextLog("Process", Log);
                DateTime lastProcessingEnd = GetStartTime();
                // The loop stops only on a shutdown or restart request; ForceShutdownRequested is
                // left for Process and CleanUp to check.
                while (!MainViewModel.ShutdownRequested && !MainViewModel.RestartRequested)
                {
                    // Polls every 50 ms while waiting, so a shutdown request is seen within about
                    // that time when idle.
                    if (!timer.Expired)
                    {
                        Processing = false;
                        Thread.Sleep(50);
                        continue;
                    }

                    try
                    {
                        Processing = true;
                        ProcessStopWatch = Stopwatch.StartNew();
                        DateTime now = DateTime.UtcNow;
                        TimeRange timeRange = new TimeRange(lastProcessingEnd, now);

                        // The timer is reset before Process runs, so the interval is counted from
                        // the start of the pass: a 20 s pass with a 30 s minimum gives a 10 s
                        // wait, and a pass longer than 30 s is followed straight away by the next.
                        timer.Reset(MinimumTimeBetweenProcess);
                        Process(processLog, timeRange);
                        // Only moved on success, so after a handled exception the next range
                        // begins at the last good end and covers the failed period again.
                        lastProcessingEnd = now;
                    }
                    catch (Exception e)
                    {
                        Processing = false;
                        TimeSpan time = TimeSpan.Zero;
                        if (ProcessExceptionHandler(processLog, e, ref time))
                        {
                            // The handler sets the delay before the next attempt; zero retries on
                            // the next loop pass.
                            timer.Reset(time);
                            continue;
                        }

                        // An unhandled rethrow leaves the loop without CleanedUp set, so the outer
                        // catch runs a forced cleanup.
                        throw;
                    }
                }

                Processing = false;
                CleanUp(new ContextLog("CleanUp", Log));
                CleanedUp = true;
            }
            catch (Exception ex)
            {
                try
                {
                    if (!CleanedUp)
                    {
                        CleanUp(Log);
                        CleanedUp = true;
                    }
                }
                catch (Exception e)
                {
                    Log.ToolException(e, "A serious unhandled exception occurred during force cleanup. This should never happen");
                }

                Log.ToolException(ex, "A serious unhandled exception occurred - application will remain open for inspection/investigation of the problem.");
                // Clears any pending shutdown so the window stays open for inspection; the wait
                // loop below then needs a fresh request from the user.
                MainViewModel.ShutdownRequested = false;
            }

            while (!MainViewModel.RestartRequested && !MainViewModel.ShutdownRequested && !MainViewModel.ForceShutdownRequested)
            {
                Thread.Sleep(100);
            }

            string action = (MainViewModel.RestartRequested ? "Restarting" : "Shutting down");
            Log.Message(action + " application.");
            // Gives the log and UI time to show the final message before the process goes away.
            System.Threading.Thread.Sleep(ShutdownWait);
            if (MainViewModel.RestartRequested)
            {
                Restart();
            }
            else
            {
                Shutdown();
            }
        }

        /// <summary>
        /// Performs any needed recovery logic here.
        /// </summary>
        /// <param name="state">the application state passed in when registered for the application to recover.</param>
        /// <returns>
        /// Returns a value of 0 if there were no errors or a non-zero value if there were errors that occurred during recovery.
        /// If you return a non-zero value restart manager will not attempt to restart your application after the recovery method.
        /// </returns>
        private int PerformRecovery(object state)
        {
            try
            {
                // Must be reported within the 5000 ms ping interval given at registration, or the
                // restart manager treats recovery as failed.
                ApplicationRestartRecoveryManager.ApplicationRecoveryInProgress();
                Log.Error("Perform recovery called");
                HandleOnRecovery(state);

                Log.Message("Successfully performed recovery");
                // Flushed before ApplicationRecoveryFinished because the process may end right
                // after that call.
                LogFactory.FlushApplicationLog();
                ApplicationRestartRecoveryManager.ApplicationRecoveryFinished(true);
            }
            catch (Exception ex)
            {
                Log.ToolException(ex, "Exception occurred during recovery");
                LogFactory.FlushApplicationLog();
                ApplicationRestartRecoveryManager.ApplicationRecoveryFinished(false);
                // A non-zero value stops the restart manager from restarting the application.
                return 1;
            }

            return 0;
        }

        /// <summary>
        /// Gets or sets the minimum time between processing
        /// This minimum time is used for the next call but aim is for duration to take up this time in total including process time
        /// </summary>
        protected TimeSpan MinimumTimeBetweenProcess { get; set; } = TimeSpan.FromSeconds(30);

        /// <summary>
        /// Gets the timeout for the restart
        /// </summary>
        protected override TimeSpan RestartTimeout => TimeSpan.FromMinutes(5);

        /// <summary>
        /// Gets the processing duration in the current process; Zero timespan if not current processing
        /// </summary>
        protected TimeSpan ProcessElapsedTime => ProcessStopWatch?.Elapsed ?? TimeSpan.Zero;

        /// <summary>
        /// Gets the duration to wait after the cleanup has completed during shutdown
        /// </summary>
        protected TimeSpan ShutdownWait { get; set; } = TimeSpan.FromSeconds(1.5);

        /// <summary>
        /// Gets a value indicating whether the cleanup has already been performed; prevents a double cleanup
        /// </summary>
        protected bool CleanedUp { get; set; }

        /// <summary>
        /// Gets the main view model for this service
        /// </summary>
        protected ServiceApplicationMainViewModel MainViewModel { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the application is currently processing
        /// </summary>
        private bool Processing { get; set; }

        /// <summary>
        /// Gets the stopwatch that is timing the processing in the current process
        /// </summary>
        private Stopwatch ProcessStopWatch { get; set; }
    } // LORVIVIO.TechArt.UI.ServiceApplication {Class}
} // LORVIVIO.TechArt.UI {Namespace}
