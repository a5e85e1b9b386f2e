using System;
using System.Xml.Serialization;

namespace LORVIVIO.TechArt.Automation.Tasks
{
    /// <summary>
    /// A task that encapsulates any subprocess launched from a caching process that is consumed and logged.
    /// </summary>
    [XmlRoot("LORVIVIO.TechArt.Automation.Tasks.ProcessTask")]
    public class ProcessTask : Task
    {
        /// <summary>
        /// Path to the commands working directory.
        /// </summary>
        [XmlElement]
        public String WorkingDirectory { get; set; }

        /// <summary>
        /// Executable to launch, relative paths resolving against the service's environment.
        /// </summary>
        [XmlElement]
        public String FilePath { get; set; }

        /// <summary>
        /// The time in minutes that the process will run until a timeout exception is thrown.
        /// </summary>
        [XmlElement]
        public int ResponseTimeoutInMinutes { get; set; }

        [XmlElement]
        public String Arguments { get; set; }
        
        /// <summary>
        /// Configures the managed process and runs it.
        /// </summary>
        protected override void _ExecuteInternal()
        {
            ManagedProcess Process = _CreateManagedProcess(@"Process");
            Process.FilePath = FilePath;
            Process.WorkingDirectory = WorkingDirectory;
            Process.ResponseTimeOut = TimeSpan.FromMinutes(ResponseTimeoutInMinutes);
            Process.Arguments = Arguments;
            Process.Run();
        }
    }
}
