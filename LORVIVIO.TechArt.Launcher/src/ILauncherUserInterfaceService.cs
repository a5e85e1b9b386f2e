using System;
using System.Collections.Generic;
using System.Windows;

namespace LORVIVIO.TechArt.Launcher
{
    /// <summary>
    /// UI operations the launcher calls while it runs, covering progress, tray menu, dialogs and
    /// notifications.
    /// </summary>
    public interface ILauncherUserInterfaceService
    {
        void AddTrayIconMenuItem(String label, Action<Object> actionMethod);

        /// <summary>
        /// Returns whether to continue; when the timeout elapses with no choice made, the
        /// preselected button is the result (cancel when preselectCancel).
        /// </summary>
        bool ShowConfirmContinueDialogTimed(String message, String title, TimeSpan timeout, bool preselectCancel = true, String okText = "Continue", String cancelText = "Abort");

        IEmailReportInfo ShowEmailReportDialog(String title, String subtitle, String message, IEnumerable<String> filePaths);

        /// <summary>
        /// Receives the current parameters and returns the parameters to use from here on.
        /// </summary>
        LauncherParameters ShowDevOptionsDialog(Configuration launcherConfig, LauncherParameters launcherParameters);

        void ProcessCancellation();

        void SetProgressIndeterminate(bool newState);

        void SetProgressMessage(String message);

        void SetProgressPercentage(double progressPercentage);

        void ShowBalloonTip(String title, String message);
    }
} // LORVIVIO.TechArt.Launcher namespace
