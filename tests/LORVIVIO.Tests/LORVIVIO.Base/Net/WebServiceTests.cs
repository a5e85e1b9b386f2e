/*
 * Starts the static WebService on a free loopback port over a temporary web root and fetches files
 * through WebClient. The root holds a subdirectory with an index page and a JSON file. A text file
 * is written next to the root, outside it. Requests must return the files inside the root, and
 * must give 404 both for a missing file and for an encoded parent-directory path to the outside
 * file. The finally block stops the service, waits for its thread and removes both the root and
 * the outside file.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Net;
using Xunit;

namespace LORVIVIO.Tests.Base.Net
{
    /// <summary>
    /// The web service serving the files of its web root, on this machine only.
    /// </summary>
    [Collection("LogFactory")]
    public class WebServiceTests
    {
        [Fact]
        public void ServesFilesOfTheWebRootOnly()
        {
            String root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(root, "stats"));
            File.WriteAllText(Path.Combine(root, "stats", "index.html"), "<p>stats</p>");
            File.WriteAllText(Path.Combine(root, "data.json"), "{}");
            // The file sits beside the root directory rather than in it, so it can only be reached
            // by leaving the root.
            String outsideFile = root + ".txt";
            File.WriteAllText(outsideFile, "outside");
            LogFactory.Initialize(root, false);
            Thread server = null;
            try
            {
                TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();

                // WebRootDir and WebServerPort are static settings and are set before Start runs.
                WebService.WebRootDir = root;
                WebService.WebServerPort = (UInt32)port;
                // Start runs on its own background thread, and the test waits up to five seconds
                // for IsRunning before it sends any request.
                server = new Thread(WebService.Start) { IsBackground = true };
                server.Start();
                SpinWait.SpinUntil(() => WebService.IsRunning, 5000);

                String baseUrl = String.Format("http://127.0.0.1:{0}/", port);
                using (WebClient client = new WebClient())
                {
                    // A directory URL answers with the index.html that the directory holds.
                    Assert.Equal("<p>stats</p>", client.DownloadString(baseUrl + "stats/"));
                    Assert.Equal("{}", client.DownloadString(baseUrl + "data.json"));
                    Assert.Equal("application/octet-stream", client.ResponseHeaders[HttpResponseHeader.ContentType]);
                    WebException missing = Assert.Throws<WebException>(() => client.DownloadString(baseUrl + "missing.txt"));
                    Assert.Equal(HttpStatusCode.NotFound, ((HttpWebResponse)missing.Response).StatusCode);
                    // %2F keeps the slash encoded in the URL, so the server itself has to refuse
                    // the step up into the temp directory.
                    WebException outside = Assert.Throws<WebException>(() => client.DownloadString(baseUrl + "..%2F" + Path.GetFileName(outsideFile)));
                    Assert.Equal(HttpStatusCode.NotFound, ((HttpWebResponse)outside.Response).StatusCode);
                }
            }
            finally
            {
                WebService.Stop();
                if (server != null)
                    server.Join(5000);
                // The log is shut down before the root is deleted, because LogFactory was
                // initialized with that directory.
                LogFactory.ApplicationShutdown();
                Directory.Delete(root, true);
                File.Delete(outsideFile);
            }
        }
    }
}
