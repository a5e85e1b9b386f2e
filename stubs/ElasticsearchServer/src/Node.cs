// Stand-in for an Elasticsearch 7 server node: its REST interface on 127.0.0.1 only (root info, _bulk, index,
// get and exists of a document, index exists/delete, _search), answering from a DocumentStore.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ElasticsearchServer
{
    /// <summary>
    /// An HTTP server on 127.0.0.1 that speaks the part of the Elasticsearch 7 REST API that the
    /// NEST client uses to index and find documents.
    /// </summary>
    public sealed class Node : IDisposable
    {
        #region Constants
        private const string Version = "7.17.5";
        #endregion

        #region Fields
        private readonly HttpListener _listener = new HttpListener();
        private Thread _thread;
        #endregion

        #region Constructors
        /// <summary>
        /// A node that will listen on http://127.0.0.1:port/.
        /// </summary>
        public Node(int port)
        {
            Address = new Uri("http://127.0.0.1:" + port + "/");
            _listener.Prefixes.Add(Address.ToString());
        }
        #endregion

        #region Properties
        /// <summary>
        /// The address the node listens at.
        /// </summary>
        public Uri Address { get; }

        /// <summary>
        /// The node's indexes and documents.
        /// </summary>
        public DocumentStore Store { get; } = new DocumentStore();
        #endregion

        #region Public Methods
        /// <summary>
        /// Starts listening and answering requests on a background thread.
        /// </summary>
        public void Start()
        {
            _listener.Start();
            _thread = new Thread(Listen) { IsBackground = true, Name = "Elasticsearch node" };
            _thread.Start();
        }

        /// <summary>
        /// Stops listening.
        /// </summary>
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
        #endregion

        #region Private Methods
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
            int status;
            JToken body;
            try
            {
                string text;
                using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                {
                    text = reader.ReadToEnd();
                }

                // Only the path is read, so query-string parameters such as refresh, pretty or
                // filter_path are ignored here, while Elasticsearch honours them.
                string[] path = request.Url.AbsolutePath.Trim('/').Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries)
                                       .Select(Uri.UnescapeDataString).ToArray();
                body = Route(request.HttpMethod, path, text, out status);
            }
            catch (Exception ex) when (ex is JsonException || ex is ArgumentException || ex is NotSupportedException)
            {
                status = 400;
                body = ErrorBody(ex is JsonException ? "parse_exception" : "parsing_exception", ex.Message, status);
            }
            catch (Exception ex)
            {
                status = 500;
                body = ErrorBody("exception", ex.Message, status);
            }

            HttpListenerResponse response = context.Response;
            response.StatusCode = status;
            response.ContentType = "application/json; charset=UTF-8";
            response.AddHeader("X-elastic-product", "Elasticsearch");
            byte[] bytes = request.HttpMethod == "HEAD" || body == null
                ? new byte[0]
                : Encoding.UTF8.GetBytes(body.ToString(Formatting.None));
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

        private JToken Route(string method, string[] path, string text, out int status)
        {
            status = 200;
            bool read = method == "GET" || method == "HEAD";
            bool write = method == "POST" || method == "PUT";

            if (path.Length == 0 && read)
            {
                return Info();
            }

            int bulk = Array.IndexOf(path, "_bulk");
            if (bulk >= 0 && write)
            {
                return Bulk(bulk > 0 ? path[0] : null, text);
            }

            int search = Array.IndexOf(path, "_search");
            if (search >= 0 && (read || method == "POST"))
            {
                var indexes = search > 0 ? path[0].Split(',') : new string[0];
                JObject result = Store.Search(indexes, ParseObject(text));
                if (result == null)
                {
                    status = 404;
                    return ErrorBody("index_not_found_exception", "no such index [" + path[0] + "]", status);
                }

                return result;
            }

            if (path.Length == 1 && method == "HEAD")
            {
                status = Store.IndexExists(path[0]) ? 200 : 404;
                return null;
            }

            if (path.Length == 1 && method == "DELETE")
            {
                status = Store.DeleteIndex(path[0]) ? 200 : 404;
                return status == 200
                    ? new JObject(new JProperty("acknowledged", true))
                    : ErrorBody("index_not_found_exception", "no such index [" + path[0] + "]", status);
            }

            if (path.Length >= 2 && path[1] == "_doc")
            {
                string id = path.Length > 2 ? path[2] : null;
                if (write && (id != null || method == "POST"))
                {
                    JObject result = Store.Index(path[0], id, ParseObject(text) ?? new JObject());
                    status = result.Value<int>("status");
                    result.Remove("status");
                    return result;
                }

                if (read && id != null)
                {
                    // A missing index is answered here the same as a missing document, with found
                    // false and status 404. Elasticsearch instead answers a missing index with an
                    // index_not_found_exception error.
                    JObject document = Store.Get(path[0], id);
                    status = document == null ? 404 : 200;
                    return document ?? new JObject(
                        new JProperty("_index", path[0]), new JProperty("_type", "_doc"),
                        new JProperty("_id", id), new JProperty("found", false));
                }
            }

            // Every route not matched above ends here with 405. That includes PUT /index, which
            // creates an index in Elasticsearch, and DELETE /index/_doc/id, which deletes a
            // document there. This stub does neither.
            status = 405;
            return ErrorBody("illegal_argument_exception",
                             "Incorrect HTTP method for uri [/" + string.Join("/", path) + "] and method [" + method + "]", status);
        }

        /// <summary>
        /// The newline-delimited bulk body: an action line ({"index"|"create": {"_index", "_id"}}) then, for
        /// those, a document line. Each item is answered on its own; "errors" tells whether any failed.
        /// </summary>
        private JObject Bulk(string defaultIndex, string text)
        {
            var items = new JArray();
            bool errors = false;
            string[] lines = text.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries)
                                 .Where(l => l.Trim().Length > 0).ToArray();

            for (int i = 0; i < lines.Length; i++)
            {
                JProperty action = JObject.Parse(lines[i]).Properties().First();
                var meta = (JObject)action.Value;
                string index = meta.Value<string>("_index") ?? defaultIndex;
                string id = meta.Value<string>("_id");
                JObject item;

                // Only the index and create actions are accepted. A bulk body with an update or
                // delete action fails as a whole with 400. Elasticsearch accepts both of those
                // actions and answers each one as its own item.
                if (action.Name != "index" && action.Name != "create")
                {
                    throw new ArgumentException("Malformed action/metadata line [" + (i + 1) + "], unsupported action [" + action.Name + "]");
                }

                if (++i >= lines.Length)
                {
                    throw new ArgumentException("The bulk request must be terminated by a newline [\\n]");
                }

                try
                {
                    if (action.Name == "create" && id != null && Store.Get(index ?? string.Empty, id) != null)
                    {
                        item = DocumentStore.Error(index, id, 409, "version_conflict_engine_exception",
                                                   "[" + id + "]: version conflict, document already exists");
                    }
                    else
                    {
                        item = Store.Index(index, id, JObject.Parse(lines[i]));
                    }
                }
                catch (JsonException ex)
                {
                    item = DocumentStore.Error(index, id, 400, "mapper_parsing_exception", "failed to parse: " + ex.Message);
                }

                errors |= item["error"] != null;
                items.Add(new JObject(new JProperty(action.Name, item)));
            }

            return new JObject(
                new JProperty("took", 0),
                new JProperty("errors", errors),
                new JProperty("items", items));
        }

        private JObject Info()
        {
            return new JObject(
                new JProperty("name", Environment.MachineName),
                new JProperty("cluster_name", "elasticsearch"),
                new JProperty("cluster_uuid", "_na_"),
                new JProperty("version", new JObject(
                    new JProperty("number", Version),
                    new JProperty("build_flavor", "default"),
                    new JProperty("build_type", "tar"),
                    new JProperty("lucene_version", "8.11.1"),
                    new JProperty("minimum_wire_compatibility_version", "6.8.0"),
                    new JProperty("minimum_index_compatibility_version", "6.0.0-beta1"))),
                new JProperty("tagline", "You Know, for Search"));
        }

        private static JObject ParseObject(string text)
        {
            return string.IsNullOrWhiteSpace(text) ? null : JObject.Parse(text);
        }

        private static JObject ErrorBody(string type, string reason, int status)
        {
            var cause = new JObject(new JProperty("type", type), new JProperty("reason", reason));
            return new JObject(
                new JProperty("error", new JObject(
                    new JProperty("root_cause", new JArray(cause)),
                    new JProperty("type", type),
                    new JProperty("reason", reason))),
                new JProperty("status", status));
        }
        #endregion
    }
}
