// Stand-in for the automation worker host program (not in the repository). "serve [n] [roles]": host the worker's
// services on 127.0.0.1:7001 (not its administration service), register with the server for the roles (capability
// names separated by commas; an asset builder when none are given) and hand back each job it is given until Enter
// (or the given number of jobs); each job goes to the worker's job processors of its role (see WorkerService).
// "submit [--role <capability>]": send an asset build job (or a job of the role) for the given files to the server
// through the automation service consumer, wait for it to finish and fetch its results and log back through the
// administration and file transfer consumers. "fetch": the same wait and fetch for a job the server made itself (for
// instance a command runner job for a submitted changelist).
using System;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.OS;
using LORVIVIO.Configuration;
using LORVIVIO.Pipeline.Automation.Common;
using LORVIVIO.Pipeline.Automation.Common.Jobs;
using LORVIVIO.Pipeline.Automation.Common.Services;
using LORVIVIO.Pipeline.Automation.Common.Tasks;
using LORVIVIO.Pipeline.Automation.Common.Triggers;
using LORVIVIO.Pipeline.Automation.Consumers;

namespace AutomationWorkerHost
{
    public static class Program
    {
        private static readonly Uri ServerUri = new Uri("net.tcp://127.0.0.1:7000/automation.svc");
        private static readonly Uri FileTransferUri = new Uri("net.tcp://127.0.0.1:7010/FileTransfer.svc");
        private static readonly Uri WorkerUri = new Uri("net.tcp://127.0.0.1:7001/automation_worker.svc");

        public static int Main(String[] args)
        {
            LogFactory.Initialize();
            LogFactory.CreateApplicationConsoleLogTarget();
            String mode = args.Length > 0 ? args[0] : "serve";
            if (mode == "submit")
                return (Submit(args.Skip(1).ToArray()));
            if (mode == "fetch")
                return (Fetch(ConfigFactory.CreateConfig(), new Guid(args[1])));
            int jobs = (args.Length > 1) ? int.Parse(args[1]) : 0;
            CapabilityType roles = (CapabilityType)Enum.Parse(typeof(CapabilityType), (args.Length > 2) ? args[2] : "MapBuilder,ProcessBuilder", true);
            return (Serve(jobs, roles));
        }

        /// <summary>
        /// Host the worker and register it with the roles it serves (the job processors' capabilities: an asset
        /// builder unless told); stop after the given number of jobs (0: Enter).
        /// </summary>
        public static int Serve(int jobs, CapabilityType roles)
        {
            CommandOptions options = new CommandOptions(new String[0], new LongOption[0]);
            AutomationServiceConsumer server = new AutomationServiceConsumer(ServerUri);
            WorkerService worker = new WorkerService(options, server, FileTransferUri);
            int reported = 0;
            ManualResetEvent done = new ManualResetEvent(false);
            worker.JobReported += (sender, job) =>
            {
                Console.WriteLine("Reported job {0}: {1}", job.ID, job.State);
                if (jobs > 0 && Interlocked.Increment(ref reported) >= jobs)
                    done.Set();
            };
            ServiceHost host = new ServiceHost(worker);
            NetTcpBinding binding = new NetTcpBinding() { MaxReceivedMessageSize = 100 * 1024 * 1024 };
            ServiceKnownTypes.Apply(host.AddServiceEndpoint(typeof(IAutomationWorkerService), binding, WorkerUri));
            host.Open();
            try
            {
                Guid id = server.RegisterWorker(new Capability(roles));
                Console.WriteLine("Worker {0} registered with {1} for {2}", id, ServerUri, roles);
                if (Guid.Empty == id)
                    return (1);
                if (jobs > 0)
                    done.WaitOne(TimeSpan.FromMinutes(5));
                else
                    Console.ReadLine();
                server.UnregisterWorker();
            }
            finally
            {
                host.Close();
            }
            return ((jobs > 0 && reported < jobs) ? 1 : 0);
        }

        /// <summary>
        /// Submit an asset build job for the files (with "--role &lt;capability&gt;" first, a job of that role for
        /// the files); print its state, results and the log fetched back.
        /// </summary>
        public static int Submit(String[] files)
        {
            IConfig config = ConfigFactory.CreateConfig();
            Job job;
            if (files.Length > 1 && files[0] == "--role")
            {
                job = new Job(config.Project.DefaultBranch, (CapabilityType)Enum.Parse(typeof(CapabilityType), files[1], true), files.Skip(2));
            }
            else
            {
                job = new AssetBuilderJob();
                job.BranchName = config.Project.DefaultBranch.Name;
                job.Trigger = new UserRequestTrigger(Environment.UserName, files, Guid.NewGuid(), DateTime.UtcNow, "Submitted by hand");
            }
            if (!new AutomationServiceConsumer(ServerUri).EnqueueJob(job))
            {
                Console.WriteLine("Job {0} was not accepted.", job.ID);
                return (1);
            }
            Console.WriteLine("Submitted job {0}", job.ID);
            return (Fetch(config, job.ID));
        }

        /// <summary>
        /// Wait for a job to finish; print its state, results and the log fetched back.
        /// </summary>
        public static int Fetch(IConfig config, Guid jobId)
        {
            AutomationAdminConsumer admin = new AutomationAdminConsumer(ServerUri);
            IJob finished = null;
            IJobResult[] results = new IJobResult[0];
            for (int n = 0; n < 120 && null == finished; ++n)
            {
                Thread.Sleep(1000);
                foreach (TaskStatus status in admin.Monitor())
                {
                    IJob current = status.Jobs.FirstOrDefault(j => j.ID == jobId);
                    if (null != current && (current.State == JobState.Completed || current.State == JobState.Errors))
                    {
                        finished = current;
                        results = status.JobResults.Where(r => r.JobId == jobId).ToArray();
                    }
                }
            }
            if (null == finished)
            {
                Console.WriteLine("Job {0} did not finish.", jobId);
                return (1);
            }
            Console.WriteLine("Job {0}: {1} on {2} in {3}", finished.ID, finished.State, finished.ProcessingHost, finished.ProcessingTime);
            foreach (IJobResult result in results)
                Console.WriteLine("Result: {0} {1}", result.GetType().Name, result.Succeeded ? "succeeded" : "failed");

            FileTransferServiceConsumer files2 = new FileTransferServiceConsumer(config, FileTransferUri);
            byte[] md5;
            if (!files2.DownloadFile(finished, "job.ulog", "job.ulog", out md5))
            {
                Console.WriteLine("Log of job {0} not fetched.", jobId);
                return (1);
            }
            String logFile = Path.Combine(files2.GetClientFileDirectory(finished), "job.ulog");
            Console.WriteLine("Log fetched to {0}:", logFile);
            Console.WriteLine(File.ReadAllText(logFile));
            return (results.Any() && results.All(r => r.Succeeded) ? 0 : 1);
        }
    } // Program
} // AutomationWorkerHost namespace
