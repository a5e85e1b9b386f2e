// Stand-in for the online services' (TELLAVO) web service methods on 127.0.0.1 only: CreateTicket (login),
// QueryContentXml (user-generated content by id) and ReadMetadata (profile stat definitions), whatever service
// path they are called under, with form-encoded parameters, answering XML from an OnlineServicesStore.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;

namespace TELLAVOServer
{
    /// <summary>
    /// HTTP server answering the online services' web service methods.
    /// </summary>
    public sealed class OnlineServicesServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private Thread _thread;

        /// <summary>
        /// A server that will listen on http://127.0.0.1:port/.
        /// </summary>
        public OnlineServicesServer(int port)
        {
            Address = new Uri("http://127.0.0.1:" + port + "/");
            _listener.Prefixes.Add(Address.ToString());
        }

        public Uri Address { get; }

        public OnlineServicesStore Store { get; } = new OnlineServicesStore();

        public void Start()
        {
            _listener.Start();
            _thread = new Thread(Listen) { IsBackground = true, Name = "Online services" };
            _thread.Start();
        }

        public void Stop()
        {
            if (_listener.IsListening)
            {
                _listener.Stop();
                _thread?.Join(5000);
            }
        }

        public void Dispose()
        {
            Stop();
            _listener.Close();
        }

        private void Listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception) when (!_listener.IsListening)
                {
                    return;
                }
                catch (HttpListenerException)
                {
                    continue;
                }

                ThreadPool.QueueUserWorkItem(_ => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            int status = 200;
            XDocument body;
            try
            {
                string text;
                using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                {
                    text = reader.ReadToEnd();
                }

                NameValueCollection form = HttpUtility.ParseQueryString(request.HttpMethod == "GET" ? request.Url.Query.TrimStart('?') : text);
                string method = request.Url.Segments.Last().Trim('/');
                switch (method)
                {
                    case "CreateTicket":
                        body = CreateTicket(form);
                        break;
                    case "QueryContentXml":
                        body = QueryContentXml(form);
                        break;
                    case "ReadMetadata":
                        body = ReadMetadata(form);
                        break;
                    default:
                        status = 404;
                        body = new XDocument(new XElement("Error", "Unknown web method '" + method + "'."));
                        break;
                }
            }
            catch (Exception ex) when (ex is FormatException || ex is Newtonsoft.Json.JsonException || ex is InvalidCastException)
            {
                status = 400;
                body = new XDocument(new XElement("Error", ex.Message));
            }

            HttpListenerResponse response = context.Response;
            response.StatusCode = status;
            response.ContentType = "text/xml; charset=utf-8";
            byte[] bytes = Encoding.UTF8.GetBytes(body.Declaration + body.ToString(SaveOptions.DisableFormatting));
            response.ContentLength64 = bytes.Length;
            try
            {
                response.OutputStream.Write(bytes, 0, bytes.Length);
                response.Close();
            }
            catch (HttpListenerException)
            {
                // The client went away.
            }
        }

        /// <summary>
        /// Status 1 and the given content, or status 0 and an error code.
        /// </summary>
        private static XDocument Response(XNamespace ns, string errorCode, params object[] content)
        {
            var response = new XElement(ns + "Response", new XElement(ns + "Status", errorCode == null ? 1 : 0));
            if (errorCode != null)
            {
                response.Add(new XElement(ns + "Error", new XAttribute("Code", errorCode)));
            }
            else
            {
                response.Add(content);
            }

            return new XDocument(new XDeclaration("1.0", "utf-8", null), response);
        }

        private XDocument CreateTicket(NameValueCollection form)
        {
            XNamespace ns = "CreateTicketResponse";
            string ticket = Store.Login(form["username"], form["password"], form["titleName"],
                                        int.Parse(form["platformId"] ?? "0", CultureInfo.InvariantCulture));
            return ticket == null
                ? Response(ns, "AuthenticationFailed")
                : Response(ns, null,
                    new XElement(ns + "Ticket", ticket),
                    new XElement(ns + "SecsUntilExpiration", (int)Store.TicketLifetime.TotalSeconds));
        }

        /// <summary>
        /// contentQueryName ScGetContent with contentQueryParams {"contentids": [...], "Offset": n, "Count": n}:
        /// the content of contentType with those ids, and the player accounts of their authors.
        /// </summary>
        private XDocument QueryContentXml(NameValueCollection form)
        {
            XNamespace ns = "QueryContentXml";
            if (Store.FindTicket(form["ticket"]) == null)
            {
                return Response(ns, "AuthenticationFailed");
            }

            if (form["contentQueryName"] != "ScGetContent")
            {
                return Response(ns, "UnknownQuery");
            }

            JObject parameters = JObject.Parse(form["contentQueryParams"] ?? "{}");
            IEnumerable<string> ids = (parameters["contentids"] as JArray ?? new JArray()).Select(id => (string)id);
            int offset = (int?)parameters["Offset"] ?? 0;
            int count = (int?)parameters["Count"] ?? int.MaxValue;
            IList<Content> contents = Store.GetContent(form["contentType"], ids, offset, count);

            var accounts = contents.Select(c => c.UserId).Distinct()
                .Select(userId => new { UserId = userId, UserName = Store.GetPlayerName(userId) })
                .Where(account => account.UserName != null)
                .Select(account => new XElement(ns + "PlayerAccount",
                    new XAttribute("UserId", account.UserId), new XAttribute("UserName", account.UserName)));

            return Response(ns, null,
                new XElement(ns + "Result",
                    new XAttribute("Count", contents.Count),
                    new XElement(ns + "Results", contents.Select(c => new XElement(ns + "Result",
                        new XElement(ns + "Content",
                            new XElement(ns + "Metadata",
                                new XElement(ns + "ContentId", c.ContentId),
                                new XElement(ns + "ContentName", c.Name),
                                c.Description == null ? null : new XElement(ns + "Description", c.Description),
                                new XElement(ns + "IsPublished", c.IsPublished),
                                new XElement(ns + "PlatformId", c.PlatformId),
                                new XElement(ns + "UserId", c.UserId),
                                new XElement(ns + "DataJson", c.DataJson)),
                            new XElement(ns + "Ratings",
                                new XAttribute("Average", c.AverageRating.ToString(CultureInfo.InvariantCulture))))))),
                    new XElement(ns + "PlayerAccounts", accounts)));
        }

        /// <summary>
        /// The profile stat definitions of the ticket's platform.
        /// </summary>
        private XDocument ReadMetadata(NameValueCollection form)
        {
            XNamespace ns = "ReadMetadataResponse";
            Ticket ticket = Store.FindTicket(form["ticket"]);
            if (ticket == null)
            {
                return Response(ns, "AuthenticationFailed");
            }

            return Response(ns, null,
                new XElement(ns + "Metadata", Store.GetStats(ticket.PlatformId).Select(s => new XElement(ns + "Stat",
                    new XAttribute("Id", s.Id), new XAttribute("Name", s.Name ?? ""), new XAttribute("Type", s.Type ?? ""),
                    new XAttribute("Default", s.Default ?? ""), new XAttribute("Comment", s.Comment ?? "")))));
        }
    }
}
