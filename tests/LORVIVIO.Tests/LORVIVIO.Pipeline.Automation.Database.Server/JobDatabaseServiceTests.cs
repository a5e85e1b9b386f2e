/*
 * Runs the job database service inside a WCF ServiceHost bound to a free loopback port, backed by
 * a MariaDB database created for this run, and drives it only through the job database consumer.
 * The fixture creates the database, then the host, and tears both down in reverse order. Because
 * xUnit gives every test in the class the same fixture instance, all tests share one database and
 * one host. Each test therefore keys its rows by fresh Guids or unique server names so that counts
 * and lookups only see its own data.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Threading;
using LORVIVIO.Base.Logging;
using LORVIVIO.Configuration.Services;
using LORVIVIO.Pipeline.Automation.Database.Common.ServiceContract;
using LORVIVIO.Pipeline.Automation.Database.Consumers;
using LORVIVIO.Pipeline.Automation.Database.Domain.Entities;
using LORVIVIO.Pipeline.Automation.Database.Domain.Entities.JobResults;
using LORVIVIO.Pipeline.Automation.Database.Domain.Entities.Jobs;
using LORVIVIO.Pipeline.Automation.Database.Domain.Entities.Logs;
using LORVIVIO.Pipeline.Automation.Database.Domain.Entities.Stats;
using LORVIVIO.Pipeline.Automation.Database.Server.Services;
using MySql.Data.MySqlClient;
using Xunit;

namespace LORVIVIO.Tests.AutomationDatabase
{
    /// <summary>
    /// The job database service in a ServiceHost on 127.0.0.1 over its own MariaDB database,
    /// reached through the job database consumer.
    /// </summary>
    public sealed class JobDatabaseServiceFixture : IDisposable
    {
        /// <summary>
        /// Has no Database part, so the CREATE and DROP statements in Execute run at server level;
        /// the service gets this string with the database name appended.
        /// </summary>
        private const String AdminConnection = "Server=127.0.0.1;Port=3306;Uid=lorvivio;Pwd=lorvivio;SslMode=None;OldGuids=true;AutoEnlist=false";

        /// <summary>
        /// Kept so that Dispose can tear the host down; the host is opened in the constructor and
        /// lives as long as the fixture.
        /// </summary>
        private readonly ServiceHost _host;

        public JobDatabaseServiceFixture()
        {
            // Twelve hex characters of a new Guid give each fixture its own database, so parallel
            // or leftover runs do not collide; the "N" format has no dashes, which keeps the name
            // a plain identifier.
            this.Database = "lorvivio_jobs_" + Guid.NewGuid().ToString("N").Substring(0, 12);
            Execute("CREATE DATABASE " + this.Database);

            // Binding to port 0 makes the OS pick a free port; the listener is stopped right away
            // so the service host can bind that same port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            // The same server description is handed to the service and, through Consumer(), to
            // every consumer, so both sides agree on the address, port and database.
            this.Server = new TestServer
            {
                Name = "test",
                Address = "127.0.0.1",
                HttpPort = port,
                ConnectionString = AdminConnection + ";Database=" + this.Database,
            };
            // The host serves every call with this one service instance.
            _host = new ServiceHost(new JobDatabaseService(this.Server));
            _host.AddServiceEndpoint(typeof(IJobDatabaseService),
                new BasicHttpBinding { HostNameComparisonMode = HostNameComparisonMode.Exact },
                new Uri(String.Format("http://127.0.0.1:{0}/JobDatabaseService", port)));
            // ServiceHost adds this behavior by default, so Find returns it; turning on exception
            // detail makes server failures reach the tests as faults carrying the exception.
            ServiceDebugBehavior debug = _host.Description.Behaviors.Find<ServiceDebugBehavior>();
            debug.IncludeExceptionDetailInFaults = true;
            debug.HttpHelpPageEnabled = false;
            _host.Open();
        }

        public String Database { get; }

        public IServer Server { get; }

        /// <summary>
        /// Abort closes the host at once without waiting for open calls; dropping the database
        /// afterwards means no request can still be using it, and IF EXISTS keeps a repeated
        /// Dispose from failing.
        /// </summary>
        public void Dispose()
        {
            _host.Abort();
            Execute("DROP DATABASE IF EXISTS " + this.Database);
        }

        /// <summary>
        /// Opens a short-lived admin connection per statement; used only for creating and dropping
        /// the per-run database.
        /// </summary>
        private static void Execute(String sql)
        {
            using (MySqlConnection connection = new MySqlConnection(AdminConnection))
            {
                connection.Open();
                using (MySqlCommand command = new MySqlCommand(sql, connection))
                    command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Minimal IServer that only carries the values the fixture fills in.
        /// </summary>
        private sealed class TestServer : IServer
        {
            public String Name { get; set; }

            public String Address { get; set; }

            public int HttpPort { get; set; }

            public String ConnectionString { get; set; }
        }
    }

    public class JobDatabaseServiceTests : IClassFixture<JobDatabaseServiceFixture>
    {
        private readonly JobDatabaseServiceFixture _fixture;

        public JobDatabaseServiceTests(JobDatabaseServiceFixture fixture)
        {
            _fixture = fixture;
        }

        /// <summary>
        /// A new consumer per call, so no test depends on consumer state left by another.
        /// </summary>
        private JobDatabaseConsumer Consumer()
        {
            return new JobDatabaseConsumer(_fixture.Server);
        }

        /// <summary>
        /// Every job gets a fresh ID and the same fixed UTC creation time, which the date-range
        /// test relies on falling inside its range.
        /// </summary>
        private static AssetBuilderJobModel NewJob(String server, String state)
        {
            return new AssetBuilderJobModel
            {
                ID = Guid.NewGuid(),
                CreatedAt = new DateTime(2026, 12, 1, 10, 30, 0, DateTimeKind.Utc),
                Server = server,
                State = state,
            };
        }

        [Fact]
        public void JobCreatedThroughTheConsumerIsReadBack()
        {
            AssetBuilderJobModel job = NewJob("buildhost-a", "Pending");
            job.ProcessingHost = "worker-1";
            Assert.True(Consumer().CreateJob(job));

            JobModel read = Consumer().GetJob(job.ID);
            Assert.IsType<AssetBuilderJobModel>(read);
            Assert.Equal("buildhost-a", read.Server);
            Assert.Equal("worker-1", read.ProcessingHost);
            Assert.Equal("Pending", read.State);
            // The read-back time is compared after conversion to UTC, so a value returned in local
            // time still matches the UTC value that was stored.
            Assert.Equal(job.CreatedAt, read.CreatedAt.ToUniversalTime());
            // An ID that was never stored yields null rather than a fault.
            Assert.Null(Consumer().GetJob(Guid.NewGuid()));
        }

        [Fact]
        public void JobStatsCountTheServersJobsOfTheTypeByState()
        {
            // A unique server name keeps jobs made by other tests in the shared database out of
            // the counts.
            String server = "stats-" + Guid.NewGuid().ToString("N");
            foreach (String state in new[] { "Completed", "Completed", "Errors" })
                Consumer().CreateJob(NewJob(server, state));
            // A plain JobModel on the same server must not be counted, because the stats are asked
            // for the AssetBuilderJobModel type only.
            Consumer().CreateJob(new JobModel { ID = Guid.NewGuid(), CreatedAt = DateTime.UtcNow, Server = server, State = "Completed" });
            // This server name contains the tested name as a suffix, so counting it would show a
            // substring match instead of an exact one.
            Consumer().CreateJob(NewJob("another-" + server, "Completed"));

            // The name is passed in upper case while jobs were stored in lower case, so the
            // expected counts require a case-insensitive server match.
            ServerSummary summary = Consumer().GetJobStats(server.ToUpperInvariant(), typeof(AssetBuilderJobModel));

            // Trace: the three AssetBuilder jobs above give Completed 2 and Errors 1, total 3; the
            // plain job and the other server's job are left out.
            Assert.Equal(3, summary.TotalJobs);
            Assert.Equal(2, summary.JobStateTotals["Completed"]);
            Assert.Equal(1, summary.JobStateTotals["Errors"]);
            Assert.Equal(String.Format("{0}: 3 jobs (Completed: 2, Errors: 1)", server.ToUpperInvariant()), summary.ToString());
        }

        [Fact]
        public void JobsOfADateRangeAreFoundFromAClientWithADayFirstCulture()
        {
            String server = "dates-" + Guid.NewGuid().ToString("N");
            AssetBuilderJobModel job = NewJob(server, "Completed");
            Consumer().CreateJob(job);

            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // en-GB formats dates day first, so a range that crosses a month boundary would select
            // different days if the dates were read month first on the way to the service.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-GB");
            try
            {
                IList<JobModel> jobs = Consumer().GetAllJobsByDate(new DateTime(2026, 11, 30, 0, 0, 0, DateTimeKind.Utc),
                    new DateTime(2026, 12, 2, 0, 0, 0, DateTimeKind.Utc), server);
                Assert.Equal(job.ID, jobs.Single().ID);
            }
            finally
            {
                // The thread culture is restored even on failure so later tests on this thread
                // keep the culture they started with.
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void UpdatedJobKeepsTheChangesFoundByDetailedCompare()
        {
            AssetBuilderJobModel job = NewJob("buildhost-b", "Pending");
            Consumer().CreateJob(job);
            // Compares against the stored copy, as read back from the service, rather than the
            // local object.
            JobModel stored = Consumer().GetJob(job.ID);

            AssetBuilderJobModel newer = NewJob("buildhost-b", "Completed");
            newer.ID = job.ID;
            newer.ProcessingHost = "worker-2";
            // Server and creation time are equal, so only ProcessingHost (null to worker-2) and
            // State (Pending to Completed) differ; these become the two changes sent with the
            // update.
            List<Change> changes = stored.DetailedCompare(newer);
            newer.Changes = changes;
            Assert.True(Consumer().UpdateJob(newer));

            // Sorting by property name gives a fixed order, ProcessingHost before State, for the
            // index-based asserts below.
            List<Change> read = Consumer().GetAllChangesForJob(job.ID).OrderBy(c => c.Property).ToList();
            Assert.Equal(new[] { "ProcessingHost", "State" }, read.Select(c => c.Property));
            Assert.Null(read[0].OldValue);
            Assert.Equal("worker-2", read[0].NewValue);
            Assert.Equal("Pending", read[1].OldValue);
            Assert.Equal("Completed", read[1].NewValue);
            // Asking for the changes of an unknown job gives null, not an empty list.
            Assert.Null(Consumer().GetAllChangesForJob(Guid.NewGuid()));
        }

        [Fact]
        public void UpdateOfAJobNeverStoredFaultsAndStoresNothing()
        {
            AssetBuilderJobModel job = NewJob("buildhost-c", "Pending");

            // ThrowsAny accepts FaultException or any type derived from it; the following read
            // shows the failed update did not insert the job either.
            Assert.ThrowsAny<FaultException>(() => Consumer().UpdateJob(job));
            Assert.Null(Consumer().GetJob(job.ID));
        }

        [Fact]
        public void JobResultIsStoredByJobIdAndUpdated()
        {
            Guid jobId = Guid.NewGuid();
            // A result is stored and fetched by JobId alone; no job row with that ID is created
            // first.
            Assert.True(Consumer().CreateJobResult(new JobResultModel { JobId = jobId, Succeeded = false }));
            JobResultModel stored = Consumer().GetJobResult(jobId);
            Assert.False(stored.Succeeded);

            JobResultModel newer = new JobResultModel { JobId = jobId, Succeeded = true };
            // Only Succeeded differs, false to true, so exactly one change travels with the update
            // and is expected back with the stored result.
            newer.Changes = stored.DetailedCompare(newer);
            Consumer().UpdateJobResult(newer);

            JobResultModel read = Consumer().GetJobResult(jobId);
            Assert.True(read.Succeeded);
            Assert.Equal("Succeeded", read.Changes.Single().Property);
        }

        [Fact]
        public void ErrorsForJobAreItsErrorLevelMessagesOnly()
        {
            Guid jobId = Guid.NewGuid();
            DateTime now = DateTime.UtcNow;
            // Four messages: Error and ToolError for this job count as errors, while the Warning
            // and the message for a different job must be left out.
            Assert.True(Consumer().CreateLogMessageFromList(new[]
            {
                new MessageModel(jobId, now, LogLevel.Error, "build", "missing texture"),
                new MessageModel(jobId, now, LogLevel.ToolError, "build", "exporter failed"),
                new MessageModel(jobId, now, LogLevel.Warning, "build", "slow"),
                new MessageModel(Guid.NewGuid(), now, LogLevel.Error, "build", "another job"),
            }));

            // Ordered by text so the comparison does not depend on the order the service returns;
            // "exporter failed" sorts before "missing texture".
            IEnumerable<String> errors = Consumer().GetErrorsForJob(jobId).Select(m => m.Message).OrderBy(m => m);
            Assert.Equal(new[] { "exporter failed", "missing texture" }, errors);
        }
    }
}
