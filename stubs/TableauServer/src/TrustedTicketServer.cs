// Stand-in for the Tableau server's trusted authentication: a POST of "username=<name>" to /trusted
// gets a new ticket for that user as plain text, or "-1" (as the real server answers) when no user
// name is given. The tickets handed out are kept with their users.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;

namespace TableauServer
{
    /// <summary>
    /// Trusted ticket server on 127.0.0.1.
    /// </summary>
    public sealed class TrustedTicketServer : IDisposable
    {
        private readonly HttpListener m_listener = new HttpListener();
        private readonly Thread m_thread;
        private long m_nextTicket;

        /// <summary>
        /// The users of the tickets handed out, by ticket.
        /// </summary>
        public ConcurrentDictionary<string, string> Tickets { get; } = new ConcurrentDictionary<string, string>();

        /// <summary>
        /// Address of the trusted ticket page.
        /// </summary>
        public string TrustedUrl { get; }

        public TrustedTicketServer(int port)
        {
            this.TrustedUrl = String.Format("http://127.0.0.1:{0}/trusted", port);
            m_listener.Prefixes.Add(String.Format("http://127.0.0.1:{0}/", port));
            m_listener.Start();
            m_thread = new Thread(Serve) { IsBackground = true };
            m_thread.Start();
        }

        private void Serve()
        {
            while (m_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = m_listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                Answer(context);
            }
        }

        private void Answer(HttpListenerContext context)
        {
            string answer;
            int status = 200;
            if (context.Request.HttpMethod != "POST" ||
                !context.Request.Url.AbsolutePath.TrimEnd('/').Equals("/trusted", StringComparison.OrdinalIgnoreCase))
            {
                status = 404;
                answer = "Not found";
            }
            else
            {
                string body;
                using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.ASCII))
                {
                    body = reader.ReadToEnd();
                }
                string username = HttpUtility.ParseQueryString(body)["username"];
                if (String.IsNullOrEmpty(username))
                {
                    answer = "-1";
                }
                else
                {
                    answer = String.Format("{0:x8}-{1}", Interlocked.Increment(ref m_nextTicket), Guid.NewGuid().ToString("N"));
                    this.Tickets[answer] = username;
                }
            }

            byte[] bytes = Encoding.ASCII.GetBytes(answer);
            context.Response.StatusCode = status;
            context.Response.ContentType = "text/plain";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        public void Dispose()
        {
            m_listener.Close();
        }
    }
}
