/*
 * Checks that a RestConnection whose login is required sends its login query once, before the
 * first real query, and then carries the session cookie that the server set. An HttpListener on a
 * free loopback port answers exactly four requests on a background task. It records each request
 * as method, path, session cookie and body. The test compares that record with the expected
 * sequence, which includes a 404 that must surface as a RestException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using LORVIVIO.Base.Net;
using Xunit;

namespace LORVIVIO.Tests.Base.Net
{
    /// <summary>
    /// A REST connection that logs in before its first query, against a small server on this machine.
    /// </summary>
    public class RestConnectionTests
    {
        /// <summary>
        /// Plain holder for the four settings of an IRestQuery; the test builds each request from
        /// these values alone.
        /// </summary>
        private sealed class Query : IRestQuery
        {
            public Uri QueryUri { get; set; }
            public RequestMethod Method { get; set; }
            public String ContentType { get; set; }
            public String Data { get; set; }
        }

        /// <summary>
        /// Connection under test: login is always required, and the login query is a GET on the
        /// base URL plus "login", so the server sees the path /login.
        /// </summary>
        private sealed class TrackerConnection : RestConnection
        {
            private readonly String _baseUrl;
            public TrackerConnection(String baseUrl) { _baseUrl = baseUrl; }
            protected override bool LoginRequired { get { return true; } }
            protected override IRestQuery LoginQuery { get { return new Query { QueryUri = new Uri(_baseUrl + "login"), Method = RequestMethod.GET }; } }
        }

        [Fact]
        public void LogsInOnceAndKeepsTheSession()
        {
            // Binding to port 0 lets the OS pick a free port; the probe is stopped at once so the
            // HttpListener can claim that port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            String baseUrl = String.Format("http://127.0.0.1:{0}/", port);
            List<String> requests = new List<String>();

            using (HttpListener server = new HttpListener())
            {
                server.Prefixes.Add(baseUrl);
                server.Start();
                Task serving = Task.Run(() =>
                {
                    // The loop ends after the fourth request, which matches the four entries in
                    // the final assertion.
                    for (int i = 0; i < 4; ++i)
                    {
                        HttpListenerContext context = server.GetContext();
                        String body = new StreamReader(context.Request.InputStream).ReadToEnd();
                        Cookie session = context.Request.Cookies["session"];
                        // Each entry reads like "POST /bugs s1 <bug/>"; a missing cookie shows as
                        // "-" and an empty body leaves a trailing space.
                        requests.Add(String.Format("{0} {1} {2} {3}", context.Request.HttpMethod, context.Request.Url.AbsolutePath, session == null ? "-" : session.Value, body));
                        // Only the login answer sets the cookie, so any later request that carries
                        // s1 shows that the connection kept it.
                        if (context.Request.Url.AbsolutePath == "/login")
                            context.Response.SetCookie(new Cookie("session", "s1", "/"));
                        if (context.Request.Url.AbsolutePath == "/missing")
                            context.Response.StatusCode = 404;
                        byte[] answer = System.Text.Encoding.UTF8.GetBytes("ok");
                        context.Response.OutputStream.Write(answer, 0, answer.Length);
                        context.Response.Close();
                    }
                });

                TrackerConnection connection = new TrackerConnection(baseUrl);
                using (StreamReader reader = new StreamReader(connection.RunQuery(new Query { QueryUri = new Uri(baseUrl + "bugs"), Method = RequestMethod.POST, ContentType = "application/xml", Data = "<bug/>" })))
                    Assert.Equal("ok", reader.ReadToEnd());
                connection.RunQuery(new Query { QueryUri = new Uri(baseUrl + "bugs/1"), Method = RequestMethod.GET }).Dispose();
                // The server records the request before it answers with 404, so /missing still
                // appears in the list while RunQuery throws RestException.
                Assert.Throws<RestException>(() => connection.RunQuery(new Query { QueryUri = new Uri(baseUrl + "missing"), Method = RequestMethod.GET }));
                // Waiting for the server task ensures all four requests were handled before the
                // list is read after the listener block.
                Assert.True(serving.Wait(5000));
            }

            // There is a single login, sent first and without a cookie, and every later request
            // carries s1.
            Assert.Equal(new[] { "GET /login - ", "POST /bugs s1 <bug/>", "GET /bugs/1 s1 ", "GET /missing s1 " }, requests);
        }
    }
}
