// Stand-in for an Elasticsearch 7 server's indexes: documents kept in memory per index, indexed, fetched and
// searched (match_all, match and term queries) as the server does it, without shards or persistence.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace ElasticsearchServer
{
    /// <summary>
    /// The indexes of the stand-in server and the documents they hold.
    /// </summary>
    public sealed class DocumentStore
    {
        #region Fields
        private readonly Dictionary<string, Dictionary<string, StoredDocument>> _indexes =
            new Dictionary<string, Dictionary<string, StoredDocument>>(StringComparer.Ordinal);
        private readonly object _sync = new object();
        private long _seqNo;
        #endregion

        #region Public Methods
        /// <summary>
        /// Indexes a document, creating the index on first use. Returns the bulk/index result item
        /// ("created" or "updated"), or an error item when the index name is invalid.
        /// </summary>
        public JObject Index(string index, string id, JObject source)
        {
            string reason = InvalidIndexNameReason(index);
            if (reason != null)
            {
                return Error(index, id, 400, "invalid_index_name_exception", reason);
            }

            lock (_sync)
            {
                Dictionary<string, StoredDocument> documents;
                if (!_indexes.TryGetValue(index, out documents))
                {
                    documents = new Dictionary<string, StoredDocument>(StringComparer.Ordinal);
                    _indexes.Add(index, documents);
                }

                id = id ?? Guid.NewGuid().ToString("N").Substring(0, 20);
                StoredDocument previous;
                bool exists = documents.TryGetValue(id, out previous);
                var document = new StoredDocument(source, exists ? previous.Version + 1 : 1, _seqNo++);
                documents[id] = document;

                return new JObject(
                    new JProperty("_index", index),
                    new JProperty("_type", "_doc"),
                    new JProperty("_id", id),
                    new JProperty("_version", document.Version),
                    new JProperty("result", exists ? "updated" : "created"),
                    new JProperty("_shards", new JObject(
                        new JProperty("total", 1), new JProperty("successful", 1), new JProperty("failed", 0))),
                    new JProperty("_seq_no", document.SeqNo),
                    new JProperty("_primary_term", 1),
                    new JProperty("status", exists ? 200 : 201));
            }
        }

        /// <summary>
        /// An error result item in the server's form.
        /// </summary>
        public static JObject Error(string index, string id, int status, string type, string reason)
        {
            return new JObject(
                new JProperty("_index", index),
                new JProperty("_type", "_doc"),
                new JProperty("_id", id),
                new JProperty("status", status),
                new JProperty("error", new JObject(
                    new JProperty("type", type),
                    new JProperty("reason", reason),
                    new JProperty("index", index))));
        }

        /// <summary>
        /// True when the index exists.
        /// </summary>
        public bool IndexExists(string index)
        {
            lock (_sync)
            {
                return _indexes.ContainsKey(index);
            }
        }

        /// <summary>
        /// Removes an index and its documents; false when there was none.
        /// </summary>
        public bool DeleteIndex(string index)
        {
            lock (_sync)
            {
                return _indexes.Remove(index);
            }
        }

        /// <summary>
        /// The get-document response, or null when the index or document is missing.
        /// </summary>
        public JObject Get(string index, string id)
        {
            lock (_sync)
            {
                Dictionary<string, StoredDocument> documents;
                StoredDocument document;
                if (!_indexes.TryGetValue(index, out documents) || !documents.TryGetValue(id, out document))
                {
                    return null;
                }

                return new JObject(
                    new JProperty("_index", index),
                    new JProperty("_type", "_doc"),
                    new JProperty("_id", id),
                    new JProperty("_version", document.Version),
                    new JProperty("_seq_no", document.SeqNo),
                    new JProperty("_primary_term", 1),
                    new JProperty("found", true),
                    new JProperty("_source", document.Source.DeepClone()));
            }
        }

        /// <summary>
        /// Runs a search body ({"query": ..., "from": n, "size": n}) over the named indexes (all when none
        /// are named; a trailing * matches by prefix) and returns the search response. Null when a named
        /// index is missing.
        /// </summary>
        public JObject Search(IList<string> indexNames, JObject body)
        {
            JObject query = body?["query"] as JObject ?? new JObject(new JProperty("match_all", new JObject()));
            int from = body?.Value<int?>("from") ?? 0;
            int size = body?.Value<int?>("size") ?? 10;

            lock (_sync)
            {
                var searched = new List<string>();
                foreach (string name in indexNames.DefaultIfEmpty("_all"))
                {
                    if (name == "_all" || name == "*")
                    {
                        searched.AddRange(_indexes.Keys);
                    }
                    else if (name.EndsWith("*", StringComparison.Ordinal))
                    {
                        string prefix = name.Substring(0, name.Length - 1);
                        searched.AddRange(_indexes.Keys.Where(k => k.StartsWith(prefix, StringComparison.Ordinal)));
                    }
                    else if (_indexes.ContainsKey(name))
                    {
                        searched.Add(name);
                    }
                    else
                    {
                        return null;
                    }
                }

                var hits = searched.Distinct()
                    .SelectMany(index => _indexes[index].Select(pair => new { Index = index, pair.Key, pair.Value }))
                    .Where(hit => Matches(query, hit.Value.Source))
                    .OrderBy(hit => hit.Value.SeqNo)
                    .ToList();

                var page = new JArray(hits.Skip(from).Take(size).Select(hit => new JObject(
                    new JProperty("_index", hit.Index),
                    new JProperty("_type", "_doc"),
                    new JProperty("_id", hit.Key),
                    new JProperty("_score", 1.0),
                    new JProperty("_source", hit.Value.Source.DeepClone()))));

                return new JObject(
                    new JProperty("took", 0),
                    new JProperty("timed_out", false),
                    new JProperty("_shards", new JObject(
                        new JProperty("total", searched.Count), new JProperty("successful", searched.Count),
                        new JProperty("skipped", 0), new JProperty("failed", 0))),
                    new JProperty("hits", new JObject(
                        new JProperty("total", new JObject(new JProperty("value", hits.Count), new JProperty("relation", "eq"))),
                        new JProperty("max_score", hits.Count > 0 ? (JToken)1.0 : JValue.CreateNull()),
                        new JProperty("hits", page))));
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Elasticsearch's rules for index names: lowercase, not starting with -, _ or +, none of
        /// \ / * ? " &lt; &gt; | space , #, and not . or ..
        /// </summary>
        private static string InvalidIndexNameReason(string index)
        {
            if (string.IsNullOrEmpty(index))
            {
                return "index name must not be empty";
            }

            if (index != index.ToLowerInvariant())
            {
                return "Invalid index name [" + index + "], must be lowercase";
            }

            if ("-_+".IndexOf(index[0]) >= 0)
            {
                return "Invalid index name [" + index + "], must not start with '_', '-', or '+'";
            }

            if (index.IndexOfAny("\\/*?\"<>| ,#".ToCharArray()) >= 0 || index == "." || index == "..")
            {
                return "Invalid index name [" + index + "], must not contain the characters [\\, /, *, ?, \", <, >, |,  , ,, #]";
            }

            return null;
        }

        /// <summary>
        /// match_all; term: the field's value equals the given one exactly; match: the field's text holds one
        /// of the query's words (lowercased words, as the standard analyser splits them).
        /// </summary>
        private static bool Matches(JObject query, JObject source)
        {
            JProperty clause = query.Properties().FirstOrDefault();
            if (clause == null || clause.Name == "match_all")
            {
                return true;
            }

            JProperty condition = (clause.Value as JObject)?.Properties().FirstOrDefault();
            if (condition == null)
            {
                throw new ArgumentException("[" + clause.Name + "] query malformed, no field");
            }

            JToken wanted = condition.Value is JObject options ? (options["value"] ?? options["query"]) : condition.Value;
            IEnumerable<JToken> values = FieldValues(source, condition.Name);

            switch (clause.Name)
            {
                case "term":
                    return values.Any(v => JToken.DeepEquals(v, wanted) || v.ToString() == wanted.ToString());
                case "match":
                    var words = new HashSet<string>(Words(wanted.ToString()));
                    return values.Any(v => Words(v.ToString()).Any(words.Contains));
                default:
                    throw new NotSupportedException("no [query] registered for [" + clause.Name + "]");
            }
        }

        /// <summary>
        /// The values at a dotted field path; an array on the way yields each element.
        /// </summary>
        private static IEnumerable<JToken> FieldValues(JToken token, string path)
        {
            IEnumerable<JToken> current = new[] { token };
            foreach (string part in path.Split('.'))
            {
                current = current
                    .SelectMany(t => t is JArray array ? array.Children() : (IEnumerable<JToken>)new[] { t })
                    .OfType<JObject>()
                    .Select(o => o[part])
                    .Where(t => t != null);
            }

            return current.SelectMany(t => t is JArray array ? array.Children() : (IEnumerable<JToken>)new[] { t })
                          .Where(t => t.Type != JTokenType.Null);
        }

        private static IEnumerable<string> Words(string text)
        {
            return Regex.Split(text.ToLowerInvariant(), @"[^\p{L}\p{N}_]+").Where(w => w.Length > 0);
        }
        #endregion

        #region Nested Types
        private sealed class StoredDocument
        {
            public StoredDocument(JObject source, long version, long seqNo)
            {
                Source = source;
                Version = version;
                SeqNo = seqNo;
            }

            public JObject Source { get; }

            public long Version { get; }

            public long SeqNo { get; }
        }
        #endregion
    }
}
