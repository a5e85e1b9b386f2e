using System.Threading;
using LORVIVIO.Base.Configuration;
using LORVIVIO.Pipeline.Automation.Database.Common;
using LORVIVIO.Pipeline.Automation.Database.Consumers;
using LORVIVIO.Pipeline.Automation.Database.Domain.Entities.Jobs;
using LORVIVIO.Pipeline.Automation.Database.Domain.Entities.Stats;
using LORVIVIO.Base.Configuration.Services;
using LORVIVIO.SourceControl.Perforce;

namespace LORVIVIO.Pipeline.Automation.Database.ClientConsole
{
    class Program
    {
        static void Main(string[] args)
        {
            IJobConfig cfg = new JobConfig();
            // The configuration must define a server under the key "local"; the consumer below
            // queries it.
            IServer server = cfg.Servers["local"];

            // Blocks for 10000 ms, ten seconds, before any source control or database work begins.
            Thread.Sleep(10000);

            CommandOptions options = new CommandOptions();
            // The using block disposes the Perforce connection once the statistics query returns
            // or throws.
            using (Perforce p = options.Project.SCMConnect())
            {

                JobDatabaseConsumer consumer = new JobDatabaseConsumer(server);

                ServerSummary summaryStats = consumer.GetJobStats("buildhost5.example", typeof(AssetBuilderJobModel));
                summaryStats.ToString();
            }
        }
    }
}
