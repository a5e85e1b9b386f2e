using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using LORVIVIO.Tests.Configuration;
using LORVIVIO.Tests.SourceControlPerforce;
using Xunit;

namespace LORVIVIO.Tests.ToolsPortal
{
    /// <summary>
    /// The portal site (161) served from its folder by fastcgi-mono-server4 behind nginx, next to the automation server
    /// (089) on a copy of toolsroot/ with the worker host stand-in as its worker: after a job has run, the asset
    /// builder's page lists it, its universal log page shows its log and the grouped jobs come back as JSON. Users sign
    /// in to nginx; the project's automation status page lists the job to a user of its bug tracker project (the bug
    /// tracker stand-in with its example data) and is not found for anyone else. The log page's form downloads the log;
    /// the project page's shortcut menu item has the stand-in for this machine's shortcut menu service invoke it.
    /// </summary>
    [Collection("Perforce depot")]
    public class SiteTests
    {
        /// <summary>The depot the server and the worker reach through P4PORT, P4USER and P4CLIENT.</summary>
        private static readonly StandInDepot s_Depot = new StandInDepot();

        [Fact]
        public void ServesTheAutomationServersJobsAndTheirLogs()
        {
            string root = Path.Combine(Path.GetTempPath(), "161-toolsroot-" + Path.GetRandomFileName());
            string repository = Path.GetDirectoryName(ToolsRoot.Directory);
            string bin = Path.Combine(repository, "bin");
            Process bugstar = null;
            Process server = null;
            Process worker = null;
            Process fastCgiServer = null;
            Process site = null;
            Process shortcutMenu = null;
            try
            {
                ToolsRoot.CopyTo(root);

                // The bug tracker stand-in on a free port, which the site's role provider asks.
                string bugstarXml = Path.Combine(root, "etc", "bugstar.xml");
                File.WriteAllText(bugstarXml, File.ReadAllText(bugstarXml).Replace("127.0.0.1:8088", "127.0.0.1:" + FreePort()));
                bugstar = Start(root, bin, Path.Combine(bin, "BugstarServer.exe"),
                    "\"" + Path.Combine(repository, "stubs", "BugstarServer", "example.xml") + "\"");

                server = Start(root, bin, Path.Combine(bin, "LORVIVIO.Pipeline.Automation.ServerHost.exe"), "--role assetbuilder");
                Thread.Sleep(5000);
                worker = Start(root, bin, Path.Combine(bin, "AutomationWorkerHost.exe"), "serve 1");
                Thread.Sleep(5000);
                string jobId;
                using (Process submit = Start(root, bin, Path.Combine(bin, "AutomationWorkerHost.exe"), "submit //depot/sample/assets/maps/testbed.xml", false))
                {
                    string output = submit.StandardOutput.ReadToEnd();
                    Assert.True(submit.WaitForExit(120000));
                    jobId = Regex.Match(output, "Submitted job ([0-9a-f-]+)").Groups[1].Value;
                    Assert.True(jobId.Length > 0, output);
                }

                // The worker has served its one job and left, so a second job stays pending with no processing host; a
                // view filtered on the branch lists it under web.config's name for no host in the statistics per host.
                Assert.True(worker.WaitForExit(60000));
                using (Process pending = Start(root, bin, Path.Combine(bin, "AutomationWorkerHost.exe"), "submit //depot/sample/assets/maps/testbed.xml", false))
                {
                    while (!pending.StandardOutput.ReadLine().StartsWith("Submitted job")) { }
                    pending.Kill();
                }
                string services = Path.Combine(root, "etc", "automation", "AutomationServices.meta");
                File.WriteAllText(services, File.ReadAllText(services).Replace("</Views>",
                    "<Item><Name>Dev</Name><WebAlias>assetbuilderdev</WebAlias><AllowAnonymous>true</AllowAnonymous>" +
                    "<FilterKey>BranchName</FilterKey><FilterValue>dev</FilterValue></Item></Views>"));

                // The site's nginx configuration on free ports, from the scratch folder (nginx keeps its pid there).
                string portal = Path.Combine(repository, "LORVIVIO.ToolsPortal");
                int port = FreePort();
                string fastCgi = "127.0.0.1:" + FreePort();
                Directory.CreateDirectory(Path.Combine(root, "App_Data"));
                File.WriteAllText(Path.Combine(root, "App_Data", "htpasswd"), "tester:{PLAIN}pw\nvisitor:{PLAIN}pw\n");
                File.WriteAllText(Path.Combine(root, "nginx.conf"), File.ReadAllText(Path.Combine(portal, "nginx.conf"))
                    .Replace("127.0.0.1:8096", "127.0.0.1:" + port).Replace("127.0.0.1:9096", fastCgi));
                fastCgiServer = Start(root, portal, "fastcgi-mono-server4", "--socket=tcp:" + fastCgi + " --applications=/:.");
                site = Start(root, root, "nginx", "-p " + root + " -c nginx.conf -g \"master_process off;\"");
                string url = "http://127.0.0.1:" + port + "/";

                string page = Get(url + "sample/Automation/assetbuilder");
                Assert.Contains(jobId, page);
                Assert.Contains("AssetBuilderJob", page);

                // The job failed: the engine's error is in its log.
                page = Get(url + "ulog/Index?serverHost=127.0.0.1&jobId=" + jobId);
                Assert.Contains("Asset Pipeline Engine build failed.", page);

                string json = Get(url + "sample/AutomationMonitorGroupedJobs/assetbuilder");
                Assert.StartsWith("{\"GroupedJobs\":", json);
                Assert.Contains(jobId, json);

                // The log page's download form, posted with its anti-forgery token and the cookie the page set.
                CookieContainer cookies = new CookieContainer();
                page = Get(url + "ulog/Index?serverHost=127.0.0.1&jobId=" + jobId, "tester", cookies);
                Match form = Regex.Match(page, "action=\"/([^\"]*DownloadULog[^\"]*)\"[^>]*>\\s*<input name=\"__RequestVerificationToken\"[^>]*value=\"([^\"]*)\"");
                Assert.True(form.Success, page);
                WebHeaderCollection headers = new WebHeaderCollection();
                string log = Get(url + WebUtility.HtmlDecode(form.Groups[1].Value), "tester", cookies,
                    "__RequestVerificationToken=" + Uri.EscapeDataString(WebUtility.HtmlDecode(form.Groups[2].Value)), headers);
                Assert.Contains("filename=" + jobId + "-job.ulog", headers["Content-Disposition"]);
                Assert.Contains("Asset Pipeline Engine build failed.", log);

                // The stand-in for this machine's shortcut menu service (the port of web.config's ShortcutMenuServiceFormat).
                shortcutMenu = Start(root, bin, Path.Combine(bin, "ShortcutMenuService.exe"), "", false);
                Assert.StartsWith("Shortcut menu service listening", shortcutMenu.StandardOutput.ReadLine());
                Match item = Regex.Match(Get(url + "sample"), "href=\"/(sample/SyncBuilds/([^\"]+))\">([^<]+)<");
                Assert.True(item.Success);
                Assert.Equal("{}", Get(url + item.Groups[1].Value));
                Assert.Equal(String.Format("Invoked shortcut menu item '{0}' ({1})", item.Groups[3].Value, item.Groups[2].Value),
                    shortcutMenu.StandardOutput.ReadLine());

                Assert.Contains("\"HostName\":\"(none)\"", Get(url + "sample/AutomationStatisticsPerHost/assetbuilderdev"));

                page = Get(url + "ulog/Index?serverHost=127.0.0.1");
                Assert.Contains("Both ServerHost &amp; JobId parameters must be provided", page);

                page = Get(url + "sample/AutomationStatus");
                Assert.Contains(jobId, page);
                WebException notFound = Assert.Throws<WebException>(() => Get(url + "sample/AutomationStatus", "visitor"));
                Assert.Equal(HttpStatusCode.NotFound, ((HttpWebResponse)notFound.Response).StatusCode);
            }
            finally
            {
                if (null != shortcutMenu && !shortcutMenu.HasExited)
                    shortcutMenu.Kill();
                if (null != site && !site.HasExited)
                    site.Kill();
                if (null != fastCgiServer && !fastCgiServer.HasExited)
                    fastCgiServer.Kill();
                if (null != server)
                {
                    // Enter stops the server; it saves its task's state and exits.
                    server.StandardInput.WriteLine();
                    if (!server.WaitForExit(30000))
                        server.Kill();
                }
                if (null != worker && !worker.HasExited)
                    worker.Kill();
                if (null != bugstar && !bugstar.HasExited)
                    bugstar.Kill();
                try { Directory.Delete(root, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
            }
        }

        private static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return (port);
        }

        /// <summary>
        /// The page at the address, once nginx and the FastCGI server behind it answer (the first request compiles
        /// the site), fetched as the user with the cookies (or posted the form's fields); the headers get the answer's.
        /// </summary>
        private static string Get(string address, string user = "tester", CookieContainer cookies = null, string form = null,
            WebHeaderCollection headers = null)
        {
            for (int attempt = 0; ; ++attempt)
            {
                try
                {
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(address);
                    request.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":pw"));
                    request.CookieContainer = cookies;
                    if (null != form)
                    {
                        request.Method = "POST";
                        request.ContentType = "application/x-www-form-urlencoded";
                        byte[] body = Encoding.UTF8.GetBytes(form);
                        using (Stream stream = request.GetRequestStream())
                            stream.Write(body, 0, body.Length);
                    }
                    using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                    using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                    {
                        headers?.Add(response.Headers);
                        return (reader.ReadToEnd());
                    }
                }
                catch (WebException ex) when ((ex.Status == WebExceptionStatus.ConnectFailure || ex.Status == WebExceptionStatus.Timeout ||
                    (ex.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.BadGateway ||
                    (ex.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.GatewayTimeout) && attempt < 60)
                {
                    Thread.Sleep(1000);
                }
            }
        }

        private static Process Start(string root, string folder, string exe, string arguments, bool drain = true)
        {
            bool mono = exe.EndsWith(".exe") && Type.GetType("Mono.Runtime") != null;
            ProcessStartInfo info = new ProcessStartInfo(mono ? "mono" : exe, mono ? "\"" + exe + "\" " + arguments : arguments)
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                WorkingDirectory = folder,
            };
            info.EnvironmentVariables["RS_TOOLSROOT"] = root;
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            info.EnvironmentVariables["P4PORT"] = s_Depot.Port;
            info.EnvironmentVariables["P4USER"] = StandInDepot.User;
            info.EnvironmentVariables["P4CLIENT"] = StandInDepot.Client;
            Process process = Process.Start(info);
            if (drain)
            {
                process.OutputDataReceived += (sender, e) => { };
                process.ErrorDataReceived += (sender, e) => { };
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
            }
            return (process);
        }
    }
}
