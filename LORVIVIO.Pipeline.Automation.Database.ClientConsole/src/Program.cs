/*
 * Console tool that prints summary statistics for asset builder jobs, taken from the "local" job
 * server and the stats server named in app settings. The stats are fetched and printed while a
 * source-control connection is held open.
 */
using System;
using System.Configuration;
using System.Threading;
using LORVIVIO.Base.OS;
using LORVIVIO.Configuration;
using LORVIVIO.Pipeline.Automation.Database.Common;
using LORVIVIO.Pipeline.Automation.Database.Consumers;
using LORVIVIO.Pipeline.Automation.Database.Domain.Entities.Jobs;
using LORVIVIO.Pipeline.Automation.Database.Domain.Entities.Stats;
using LORVIVIO.Configuration.Services;
using LORVIVIO.SourceControl.Perforce;

namespace LORVIVIO.Pipeline.Automation.Database.ClientConsole
{
    class Program
    {
        static void Main(string[] args)
        {
            IJobConfig cfg = new JobConfig();
            IServer server = cfg.Servers["local"];

            // Blocks for ten seconds before parsing arguments or connecting.
            Thread.Sleep(10000);

            // An empty array means no long options are declared.
            CommandOptions options = new CommandOptions(args, new LongOption[0]);
            using (P4 p = options.Project.SCMConnect())
            {

                JobDatabaseConsumer consumer = new JobDatabaseConsumer(server);

                // Passes null if the "JobStatsServer" app setting is missing.
                ServerSummary summaryStats = consumer.GetJobStats(ConfigurationManager.AppSettings["JobStatsServer"], typeof(AssetBuilderJobModel));
                Console.WriteLine(summaryStats.ToString());
            }
        }
    }
}
