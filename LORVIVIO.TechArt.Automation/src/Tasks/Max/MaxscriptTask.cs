/*
 * Runs a maxscript inside a 3ds Max process started through _CreateManagedProcess. The process
 * loads a fixed automation script under the tools root, and it learns the target script and its
 * arguments from environment variables. _ExecuteInternal sets _ListenerOutputFilePath before
 * launching, so _ConsumeListener has a path to read only once execution has begun.
 * _ProcessedListenerLineHashList persists across _ConsumeListener calls, so repeated reads of the
 * growing listener file log each line text once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace LORVIVIO.TechArt.Automation.Tasks.Max
{
    /// <summary>
    /// A task that executes a given maxscript with named arguments made accessible to the script.
    /// </summary>
    /// <example>
    /// Example arguments made available in the maxscript:
    /// <code><![CDATA[
    /// <Task xsi:type='MaxscriptTask'>
    ///     <Description>Maxscript test</Description>
    ///     <FilePath>X:/path/to/foo.ms</FilePath>
    ///     <ArgumentList>
    ///         <Argument>
    ///             <Name>arg0</Name>
    ///             <Value>foo</Value>
    ///         </Argument>
    ///     </ArgumentList>
    /// </Task>
    /// ]]></code>
    /// </example>
    [XmlRoot("LORVIVIO.TechArt.Automation.Tasks.Max.MaxscriptTask")]
    public sealed class MaxscriptTask : Task
    {
        public int TimeoutInMinutes { get; set; }

        public String FilePath { get; set; }
        
        [XmlArrayItem("Argument")]
        public List<MaxscriptTaskArgument> ArgumentList { get; set; }

        private String _ListenerOutputFilePath;

        /// <summary>
        /// Holds hash codes of listener lines already logged. Lines are matched by hash only, so of
        /// two different lines with equal hash codes only the first is logged.
        /// </summary>
        private HashSet<int> _ProcessedListenerLineHashList = new HashSet<int>();

        public MaxscriptTask()
        {
            this.Description = "Runs a target maxscript.";
            this.ArgumentList = new List<MaxscriptTaskArgument>();
        }
        
        /// <summary>
        /// Copies the listener file to a ".cache" sibling, reads the copy, logs new lines under the
        /// "Listener" context and deletes the copy. Returns true if any line was logged in this
        /// pass. Any IOException from the copy, read or delete ends the pass quietly and returns
        /// what was set so far.
        /// </summary>
        private bool _ConsumeListener()
        {
            bool ConsumedTokens = false;
            try
            {
                String CachedFilePath = _ListenerOutputFilePath + ".cache";
                File.Copy(_ListenerOutputFilePath, CachedFilePath);
                String[] Lines = File.ReadAllText(CachedFilePath).Split(new String[] { Environment.NewLine }, StringSplitOptions.None);
                foreach (String Line in Lines)
                {
                    // Skips every line equal to the final split element. That element is the text
                    // after the last newline, which may be unfinished, or an empty string when the
                    // file ends in a newline. It can be logged on a later pass once more text
                    // follows it.
                    if (Lines.Last() == Line)
                        continue;

                    if (!_ProcessedListenerLineHashList.Contains(Line.GetHashCode()))
                    {
                        _LogMessageContext("Listener", Line);
                        _ProcessedListenerLineHashList.Add(Line.GetHashCode());
                        ConsumedTokens = true;
                    }
                }
                File.Delete(CachedFilePath);
            }
            catch (IOException)
            {
            }

            return ConsumedTokens;
        }

        protected override void _ExecuteInternal()
        {
            _ListenerOutputFilePath = Path.Combine(_CachePath, "listener.output");

            // Create managed process
            ManagedProcess MaxProcess = _CreateManagedProcess(@"3DSMax");
            MaxProcess.FilePath = @"C:\Program Files\Autodesk\3ds Max 2015\3dsmax.exe";
            MaxProcess.ResponseTimeOut = TimeSpan.FromMinutes(TimeoutInMinutes);
            MaxProcess.RequireCompletionToken = true;

            // Launch the task run script
            MaxProcess.Arguments = String.Format(@"-U MAXScript ""{0}\wildwest\script\3dsMax\Automation\AutomationTask.ms""", _Config.ToolsRootDirectory);
            MaxProcess.ConsumeLog = true;

            // Setup the environment variables for the tasks script and arguments by iterating over the parameters collection.
            MaxProcess.EnvironmentVariables["TASK_SCRIPT_FILE_PATH"] = FilePath;
            // Each argument becomes TASK_SCRIPT_ARGUMENT_ plus its upper-cased name, so "arg0" is
            // read as TASK_SCRIPT_ARGUMENT_ARG0. Names that differ only in case map to the same
            // variable.
            foreach (MaxscriptTaskArgument Argument in ArgumentList)
                MaxProcess.EnvironmentVariables[String.Format("TASK_SCRIPT_ARGUMENT_{0}", Argument.Name.ToUpper())] = Argument.Value;

            // Run process.
            MaxProcess.Run();
        }
    }

    public class MaxscriptTaskArgument
    {
        public String Name { get; set; }

        public String Value { get; set; }
    }
}
