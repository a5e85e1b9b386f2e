using System;
using System.Collections.Generic;
using System.Linq;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Logging.Universal;
using LORVIVIO.Base.OS;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.Pipeline.Content;
using LORVIVIO.Editor.Controls;

namespace LORVIVIO.Pipeline.VerifyContentTree
{
    internal class VerifyContentTreeApp : RsConsoleApplication
    {
        #region Properties
        /// <summary>
        /// A string containing the contact email address for who ever looks
        /// after this application; for things like critical failure
        /// messages.
        /// </summary>
        public override String AuthorEmailAddress
        {
            get { return @"*tools@studio.example"; }
        }
        #endregion // Properties

        #region Publics Methods
        /// <summary>
        /// Application entry-point.
        /// </summary>
        [STAThread()]
        static int Main(string[] args)
        {
            VerifyContentTreeApp app = new VerifyContentTreeApp();
            return (app.Run());
        }
        #endregion // Public Methods

        #region Protected Methods
        protected override int ConsoleMain()
        {
            // The first entry is the executable path, so it is skipped.
            String[] args = Environment.GetCommandLineArgs().Skip(1).ToArray();
            CommandOptions opts = new CommandOptions(args, new LongOption[0]);

            int result = Constants.Exit_Success;

            try
            {
                // Help does not end the run; validation still follows.
                if (opts.ShowHelp)
                    ShowUsage();

                try
                {
                    IContentTree tree = Factory.CreateTree(opts.Branch);
                    ValidateContentTree(Log, opts, tree);
                }
                catch (Exception)
                {
                    Log.Error("Failed to load Content-Tree.  See previous errors.");
                }
            }
            catch (Exception ex)
            {
                Log.ToolException(ex, "Unhandled exception.");
            }
            finally
            {
                // Load errors of the tree go to the GraphML and content-tree logs, so errors of any
                // application log fail the validation.
                bool errors = (Log.HasErrors || LogFactory.HasError());
                if (errors)
                    Log.Error("Content-Tree validation failed.");
                else
                    Log.Message("Content-Tree validation was successful.");

                // The exit code follows the logs' error state, not this variable, so any error
                // logged anywhere, including each missing processor, makes the run fail.
                result = (errors ? Constants.Exit_Failure : Constants.Exit_Success);
                // Shutdown runs last, after the final summary message has been logged.
                LogFactory.ApplicationShutdown();
            }

            return (result);
        }
        #endregion // Protected Methods
        #region Private Helpers
        private void ValidateContentTree(IUniversalLog log, CommandOptions options, IContentTree contentTree)
        {
            IProcessorCollection collection = new ProcessorCollection(options.Config);

            // Distinct means a processor named by several build processes is looked up and
            // reported only once.
            IEnumerable<String> processors = contentTree.Processes.Select(p => p.ProcessorClassName).Distinct();
            foreach (String processor in processors)
            {
                try
                {
                    // GetProcessor gives null for a processor that no loaded assembly exports.
                    if (null == collection.GetProcessor(processor))
                        throw new ArgumentException(String.Format("Processor '{0}' is not loaded.", processor));
                }
                catch (ArgumentException ex)
                {
                    log.Error(ex.Message);
                }
            }
        }
        #endregion // Private Helpers
    }

} // LORVIVIO.Pipeline.VerifyContentTree namespace
