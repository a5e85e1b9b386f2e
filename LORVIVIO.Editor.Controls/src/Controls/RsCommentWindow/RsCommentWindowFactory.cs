using LORVIVIO.Configuration.Hub;

namespace LORVIVIO.Editor.Controls.RsCommentWindow
{
    /// <summary>
    /// Creates the comment windows the applications show.
    /// </summary>
    public static class RsCommentWindowFactory
    {
        #region Methods
        /// <summary>
        /// Creates the window that asks for a comment to send with an emailed log.
        /// </summary>
        /// <returns>
        /// The comment window.
        /// </returns>
        public static RsCommentWindow GetEmailCommentWindow()
        {
            return new RsCommentWindow
            {
                Title = "Email Comment",
                Prompt = "Describe what you were doing when the problem happened. The comment is sent with the log.",
            };
        }

        /// <summary>
        /// Creates the window that asks for a comment to send with an emailed log, pointing the
        /// user at the project's help space when the hub names one.
        /// </summary>
        /// <param name="hubConfig">
        /// The hub configuration; may be null.
        /// </param>
        /// <returns>
        /// The comment window.
        /// </returns>
        public static RsCommentWindow GetEmailCommentWindow(IHubConfig hubConfig)
        {
            RsCommentWindow window = GetEmailCommentWindow();
            if (hubConfig?.ProjectRoot != null)
            {
                window.Prompt += " Known problems are listed at " + hubConfig.ProjectRoot + ".";
            }

            return window;
        }
        #endregion // Methods
    } // LORVIVIO.Editor.Controls.RsCommentWindow.RsCommentWindowFactory {Class}
} // LORVIVIO.Editor.Controls.RsCommentWindow {Namespace}
