namespace LORVIVIO.Editor.Controls
{
    /// <summary>
    /// Implement asset-pipeline Metadata processing interface.
    /// </summary>
    public abstract class RsAssetPipelineConsoleApplication : RsConsoleApplication
    {
        #region Methods
        /// <summary>
        /// Asset-pipeline Main entry point.
        /// </summary>
        protected abstract void AssetPipelineMain();

        /// <summary>
        /// Standard error logic:
        ///  * Return error if there are any errors.
        ///  * Else return success code 0 otherwise.
        /// </summary>
        /// <remarks>
        /// Customized error logic should use ExitCodeLogic().
        /// </remarks>
        /// <returns>Integer Exit Code</returns>
        protected int StandardExitCodeLogic()
        {
            // Any logged error maps to exit code 1; warnings alone still give 0.
            return (LogStatistics.HasErrors ? 1 : 0);
        }

        /// <summary>
        /// Override console process EXIT code.
        /// </summary>
        /// <remarks>
        /// By default just returns StandardExitCodeLogic().  Consumers
        /// can override to provide custom logic.
        /// </remarks>
        /// <returns>Integer Exit Code</returns>
        protected virtual int ExitCodeLogic()
        {
            return (StandardExitCodeLogic());
        }

        /// <summary>
        /// Asset-pipeline console application entry point wrapper.
        /// </summary>
        /// <returns>Integer Exit Code</returns>
        protected sealed override int ConsoleMain()
        {
            int exitCode;
            try
            {
                // Exit code logic runs in finally so errors logged before an exception are still
                // evaluated, but the exception itself still propagates and the computed code is
                // then not returned.
                AssetPipelineMain();
            }
            finally
            {
                exitCode = ExitCodeLogic();
            }

            return (exitCode);
        }

        #endregion // Methods
    } // RsAssetPipelineConsoleApplication
} // LORVIVIO.Editor.Controls
