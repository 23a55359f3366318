// Stand-in for the Elasticsearch 7.17 server that 020 (SolriVex.Indexing) indexes folios into and searches through
// NEST 7.17.5; no search server can be had here. One small HTTP server on 127.0.0.1 that keeps its indices in memory
// and answers only the calls NEST makes for 020:
//   GET  /                                the product check NEST makes first (version 7.17.5, X-elastic-product header)
//   HEAD /                                the ping
//   HEAD, PUT, DELETE /{index}            whether the index exists, create it (mappings.properties), delete it
//   POST /_bulk, /{index}/_bulk           index and delete actions; indexing into a new index creates it with
//                                         dynamic mappings (text, long, float, boolean, date)
//   GET, POST /{index}/_count             how many documents match the query
//   GET, POST /{index}/_search            the query (Query.cs) over the documents held; sort, from, size,
//                                         track_scores; scroll (keep-alive honoured) and filter_path
//   POST, DELETE /_search/scroll          the next page of a scroll; clearing scrolls
// Errors come back as Elasticsearch writes them: {"error":{"root_cause":[...],"type":...,"reason":...},"status":...}.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ElasticsearchServer
{
    public sealed class StandInServer : IDisposable
    {
        private class Hit
        {
            public Document Doc;
            public double Score;
            public JArray Sort;
        }

        private class Scroll
        {
            public string Index;
            public List<Hit> Rest;
            public int Size, Total;
            public bool Sorted, TrackScores;
            public DateTime Expires;
        }

        private const int MaxResultWindow = 10000;
        private readonly HttpListener _listener = new HttpListener();
        private readonly object _gate = new object();
        private readonly Dictionary<string, Index> _indices = new Dictionary<string, Index>();
        private readonly Dictionary<string, Scroll> _scrolls = new Dictionary<string, Scroll>();

        public string Url { get; }

        /// <summary>Listens on 127.0.0.1:port (0 takes a free port), with no index yet.</summary>
        public StandInServer(int port)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Url = "http://127.0.0.1:" + port;
            _listener.Prefixes.Add(Url + "/");
            _listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        private void Listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = _listener.GetContext(); }
                catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(_ => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            int status;
            JToken reply;
            try
            {
                string body;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
                lock (_gate) status = Route(context.Request, body, out reply);
            }
            catch (SearchException ex)
            {
                status = ex.Status;
                reply = ex.ToJson();
            }
            catch (JsonException ex)
            {
                status = 400;
                reply = new SearchException(400, "parse_exception", ex.Message).ToJson();
            }
            catch (Exception ex)
            {
                status = 500;
                reply = new SearchException(500, "exception", ex.Message).ToJson();
            }
            var bytes = reply == null || context.Request.HttpMethod == "HEAD" ? new byte[0] : Encoding.UTF8.GetBytes(reply.ToString(Formatting.None));
            context.Response.StatusCode = status;
            context.Response.Headers["X-elastic-product"] = "Elasticsearch";
            context.Response.ContentType = "application/json; charset=UTF-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        /// <summary>JSON as Elasticsearch reads it: date-like strings stay strings.</summary>
        internal static JObject Parse(string json)
        {
            using (var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None })
                return JObject.Load(reader);
        }

        private int Route(HttpListenerRequest request, string body, out JToken reply)
        {
            var method = request.HttpMethod;
            var parts = request.Url.AbsolutePath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString).ToArray();
            var isBulk = parts.LastOrDefault() == "_bulk";
            var json = string.IsNullOrWhiteSpace(body) || isBulk ? new JObject() : Parse(body);
            var query = request.QueryString;
            reply = null;

            if (parts.Length == 0)
            {
                if (method == "GET")
                {
                    reply = new JObject
                    {
                        ["name"] = Environment.MachineName,
                        ["cluster_name"] = "elasticsearch",
                        ["cluster_uuid"] = "stand-in",
                        ["version"] = new JObject { ["number"] = "7.17.5", ["build_flavor"] = "default", ["build_type"] = "tar", ["lucene_version"] = "8.11.1", ["minimum_wire_compatibility_version"] = "6.8.0", ["minimum_index_compatibility_version"] = "6.0.0-beta1" },
                        ["tagline"] = "You Know, for Search"
                    };
                }
                return 200;
            }
            if (isBulk && parts.Length <= 2)
            {
                reply = Bulk(parts.Length == 2 ? parts[0] : null, body);
                return 200;
            }
            if (parts.Length == 2 && parts[0] == "_search" && parts[1] == "scroll")
            {
                if (method == "DELETE") return ClearScroll(json, query, out reply);
                reply = NextPage(json, query);
                return 200;
            }
            if (parts.Length == 1 && !parts[0].StartsWith("_"))
            {
                switch (method)
                {
                    case "HEAD":
                        return _indices.ContainsKey(parts[0]) ? 200 : 404;
                    case "PUT":
                        reply = CreateIndex(parts[0], json);
                        return 200;
                    case "DELETE":
                        GetIndex(parts[0]);
                        _indices.Remove(parts[0]);
                        reply = new JObject { ["acknowledged"] = true };
                        return 200;
                }
            }
            if (parts.Length == 2 && (method == "GET" || method == "POST"))
            {
                switch (parts[1])
                {
                    case "_count":
                        reply = new JObject { ["count"] = Matches(GetIndex(parts[0]), json["query"] as JObject).Count, ["_shards"] = Shards() };
                        return 200;
                    case "_search":
                        reply = Search(parts[0], json, query);
                        return 200;
                }
            }
            reply = new JObject { ["error"] = "no handler found for uri [" + request.Url.PathAndQuery + "] and method [" + method + "]", ["status"] = 405 };
            return 405;
        }

        private static JObject Shards() => new JObject { ["total"] = 1, ["successful"] = 1, ["skipped"] = 0, ["failed"] = 0 };

        private static void CheckName(string name)
        {
            if (name != name.ToLowerInvariant())
                throw new SearchException(400, "invalid_index_name_exception", "Invalid index name [" + name + "], must be lowercase", name);
            if (name.IndexOfAny(@"\/*?""<>| ,#:".ToCharArray()) >= 0 || "-_+".IndexOf(name[0]) >= 0)
                throw new SearchException(400, "invalid_index_name_exception", "Invalid index name [" + name + "], must not contain the characters [\\, /, *, ?, \", <, >, |,  , ,, #, :] nor start with [-, _, +]", name);
        }

        private Index GetIndex(string name)
        {
            if (_indices.TryGetValue(name, out var index)) return index;
            throw new SearchException(404, "index_not_found_exception", "no such index [" + name + "]", name);
        }

        private JObject CreateIndex(string name, JObject json)
        {
            CheckName(name);
            if (_indices.TryGetValue(name, out var existing))
                throw new SearchException(400, "resource_already_exists_exception", "index [" + name + "/" + existing.Uuid + "] already exists", name);
            var index = new Index();
            foreach (var property in (json["mappings"]?["properties"] as JObject ?? new JObject()).Properties())
            {
                var analyzer = (string)property.Value["analyzer"];
                if (analyzer != null && analyzer != "standard")
                    throw new SearchException(400, "mapper_parsing_exception", "Failed to parse mapping [_doc]: analyzer [" + analyzer + "] has not been configured in mappings", name);
                var normalizer = (string)property.Value["normalizer"];
                if (normalizer != null && normalizer != "lowercase")
                    throw new SearchException(400, "mapper_parsing_exception", "Failed to parse mapping [_doc]: normalizer [" + normalizer + "] not found for field [" + property.Name + "]", name);
                index.Types[property.Name] = (string)property.Value["type"] ?? "object";
                if (normalizer != null) index.Lowercased.Add(property.Name);
            }
            _indices[name] = index;
            return new JObject { ["acknowledged"] = true, ["shards_acknowledged"] = true, ["index"] = name };
        }

        private JObject Bulk(string defaultIndex, string body)
        {
            var lines = body.Split('\n').Where(l => l.Trim().Length > 0).ToList();
            var items = new JArray();
            var errors = false;
            for (var i = 0; i < lines.Count; i++)
            {
                var action = Parse(lines[i]).Properties().First();
                var name = (string)action.Value["_index"] ?? defaultIndex;
                var id = (string)action.Value["_id"];
                if (name == null)
                    throw new SearchException(400, "action_request_validation_exception", "Validation Failed: 1: index is missing;");
                JObject item;
                switch (action.Name)
                {
                    case "index":
                        if (++i == lines.Count)
                            throw new SearchException(400, "illegal_argument_exception", "The bulk request must be terminated by a newline [\\n]");
                        item = IndexDocument(name, id ?? Guid.NewGuid().ToString("N"), Parse(lines[i]));
                        break;
                    case "delete":
                        item = DeleteDocument(name, id);
                        break;
                    default:
                        throw new SearchException(400, "illegal_argument_exception", "Malformed action/metadata line [" + (i + 1) + "], expected one of [index, delete] but found [" + action.Name + "]");
                }
                errors |= item["error"] != null;
                items.Add(new JObject { [action.Name] = item });
            }
            return new JObject { ["took"] = 1, ["errors"] = errors, ["items"] = items };
        }

        private static JObject Item(string index, string id, int status, SearchException error = null)
        {
            var item = new JObject { ["_index"] = index, ["_type"] = "_doc", ["_id"] = id, ["status"] = status };
            if (error != null)
            {
                item["error"] = error.ToJson()["error"];
                ((JObject)item["error"]).Remove("root_cause");
            }
            return item;
        }

        private JObject IndexDocument(string name, string id, JObject source)
        {
            try
            {
                CheckName(name);
            }
            catch (SearchException ex)
            {
                return Item(name, id, ex.Status, ex);
            }
            if (!_indices.TryGetValue(name, out var index)) _indices[name] = index = new Index();
            var failure = Query.MapFields(index, source);
            if (failure != null)
                return Item(name, id, 400, new SearchException(400, "mapper_parsing_exception", failure + " in document with id '" + id + "'", name));
            index.Documents.TryGetValue(id, out var old);
            var document = new Document { Id = id, Source = source, Version = (old?.Version ?? 0) + 1, SeqNo = index.SeqNo++ };
            index.Documents[id] = document;
            var item = Item(name, id, old == null ? 201 : 200);
            item["_version"] = document.Version;
            item["result"] = old == null ? "created" : "updated";
            item["_seq_no"] = document.SeqNo;
            item["_primary_term"] = 1;
            return item;
        }

        private JObject DeleteDocument(string name, string id)
        {
            if (!_indices.TryGetValue(name, out var index))
                return Item(name, id, 404, new SearchException(404, "index_not_found_exception", "no such index [" + name + "]", name));
            var found = index.Documents.TryGetValue(id, out var old) && index.Documents.Remove(id);
            var item = Item(name, id, found ? 200 : 404);
            item["_version"] = (old?.Version ?? 0) + 1;
            item["result"] = found ? "deleted" : "not_found";
            item["_seq_no"] = index.SeqNo++;
            item["_primary_term"] = 1;
            return item;
        }

        private static List<Hit> Matches(Index index, JObject query)
        {
            var hits = new List<Hit>();
            foreach (var document in index.Documents.Values)
            {
                var score = Query.Match(index, query, document);
                if (score != null) hits.Add(new Hit { Doc = document, Score = score.Value });
            }
            return hits;
        }

        private JObject Search(string name, JObject json, NameValueCollection query)
        {
            var index = GetIndex(name);
            int from = (int?)json["from"] ?? int.Parse(query["from"] ?? "0"), size = (int?)json["size"] ?? int.Parse(query["size"] ?? "10");
            var keepAlive = query["scroll"] ?? (string)json["scroll"];
            if (keepAlive != null && from > 0)
                throw new SearchException(400, "action_request_validation_exception", "Validation Failed: 1: using [from] is not allowed in a scroll context;");
            if (from + size > MaxResultWindow)
                throw new SearchException(400, "illegal_argument_exception", "Result window is too large, from + size must be less than or equal to: [" + MaxResultWindow + "] but was [" + (from + size) + "].", name);
            var hits = Matches(index, json["query"] as JObject);
            var sorted = Sort(index, hits, json["sort"]);
            var trackScores = !sorted || (bool?)json["track_scores"] == true;
            var response = Page(name, hits.Count, hits.Skip(from).Take(size).ToList(), sorted, trackScores);
            if (keepAlive != null)
            {
                var id = Convert.ToBase64String(Guid.NewGuid().ToByteArray());
                _scrolls[id] = new Scroll { Index = name, Rest = hits.Skip(from + size).ToList(), Size = size, Total = hits.Count, Sorted = sorted, TrackScores = trackScores, Expires = DateTime.UtcNow + KeepAlive(keepAlive) };
                response.AddFirst(new JProperty("_scroll_id", id));
            }
            return FilterPath(response, query["filter_path"]);
        }

        /// <summary>Orders the hits by the sort given (else by score), returning whether a sort was given.</summary>
        private static bool Sort(Index index, List<Hit> hits, JToken sort)
        {
            var keys = new List<Tuple<string, bool>>();
            foreach (var key in sort == null ? new JArray() : sort as JArray ?? new JArray(sort))
            {
                if (key.Type == JTokenType.String)
                {
                    keys.Add(Tuple.Create((string)key, (string)key == "_score"));
                    continue;
                }
                foreach (var property in ((JObject)key).Properties())
                {
                    var order = (string)(property.Value.Type == JTokenType.String ? property.Value : property.Value["order"]);
                    keys.Add(Tuple.Create(property.Name, order == null ? property.Name == "_score" : order == "desc"));
                }
            }
            var byScore = keys.Count == 0;
            if (byScore) keys.Add(Tuple.Create("_score", true));
            foreach (var hit in hits)
                hit.Sort = new JArray(keys.Select(k => k.Item1 == "_score" ? new JValue(hit.Score) : Query.SortValue(index, hit.Doc, k.Item1)));
            hits.Sort((x, y) =>
            {
                for (var i = 0; i < keys.Count; i++)
                {
                    JValue a = (JValue)x.Sort[i], b = (JValue)y.Sort[i];
                    if (a.Value == null || b.Value == null)
                    {
                        if (a.Value != b.Value) return a.Value == null ? 1 : -1;
                        continue;
                    }
                    var compared = a.CompareTo(b);
                    if (compared != 0) return keys[i].Item2 ? -compared : compared;
                }
                return x.Doc.SeqNo.CompareTo(y.Doc.SeqNo);
            });
            return !byScore;
        }

        private static JObject Page(string index, int total, List<Hit> page, bool sorted, bool trackScores)
        {
            var hits = new JArray();
            foreach (var hit in page)
            {
                var json = new JObject { ["_index"] = index, ["_type"] = "_doc", ["_id"] = hit.Doc.Id, ["_score"] = trackScores ? (JToken)hit.Score : null, ["_source"] = hit.Doc.Source };
                if (sorted) json["sort"] = hit.Sort;
                hits.Add(json);
            }
            return new JObject
            {
                ["took"] = 1,
                ["timed_out"] = false,
                ["_shards"] = Shards(),
                ["hits"] = new JObject
                {
                    ["total"] = new JObject { ["value"] = total, ["relation"] = "eq" },
                    ["max_score"] = trackScores && page.Count > 0 ? (JToken)page.Max(h => h.Score) : null,
                    ["hits"] = hits
                }
            };
        }

        private static TimeSpan KeepAlive(string time)
        {
            var unit = new string(time.SkipWhile(char.IsDigit).ToArray());
            var value = double.Parse(time.Substring(0, time.Length - unit.Length));
            switch (unit)
            {
                case "d": return TimeSpan.FromDays(value);
                case "h": return TimeSpan.FromHours(value);
                case "m": return TimeSpan.FromMinutes(value);
                case "s": return TimeSpan.FromSeconds(value);
                case "ms": return TimeSpan.FromMilliseconds(value);
                default: throw new SearchException(400, "parse_exception", "failed to parse setting [scroll] with value [" + time + "] as a time value: unit is missing or unrecognized");
            }
        }

        private JObject NextPage(JObject json, NameValueCollection query)
        {
            foreach (var expired in _scrolls.Where(s => s.Value.Expires < DateTime.UtcNow).Select(s => s.Key).ToList()) _scrolls.Remove(expired);
            var id = (string)json["scroll_id"] ?? query["scroll_id"];
            if (id == null)
                throw new SearchException(400, "action_request_validation_exception", "Validation Failed: 1: scrollId is missing;");
            if (!_scrolls.TryGetValue(id, out var scroll))
                throw new SearchException(404, "search_context_missing_exception", "No search context found for id [" + id + "]");
            var keepAlive = (string)json["scroll"] ?? query["scroll"];
            if (keepAlive != null) scroll.Expires = DateTime.UtcNow + KeepAlive(keepAlive);
            var page = scroll.Rest.Take(scroll.Size).ToList();
            scroll.Rest.RemoveRange(0, page.Count);
            var response = Page(scroll.Index, scroll.Total, page, scroll.Sorted, scroll.TrackScores);
            response.AddFirst(new JProperty("_scroll_id", id));
            return FilterPath(response, query["filter_path"]);
        }

        private int ClearScroll(JObject json, NameValueCollection query, out JToken reply)
        {
            var given = json["scroll_id"];
            var ids = given is JArray array ? array.Select(t => (string)t).ToList() : new List<string> { (string)given ?? query["scroll_id"] };
            ids.RemoveAll(id => id == null);
            if (ids.Count == 0)
                throw new SearchException(400, "action_request_validation_exception", "Validation Failed: 1: no scroll ids specified;");
            if (ids.Contains("_all")) ids = _scrolls.Keys.ToList();
            var freed = ids.Count(id => _scrolls.Remove(id));
            reply = new JObject { ["succeeded"] = true, ["num_freed"] = freed };
            return freed > 0 ? 200 : 404;
        }

        /// <summary>Keeps only the parts of the response that a filter_path ("hits.hits._id,took", "*" for any name) names.</summary>
        private static JObject FilterPath(JObject response, string filterPath)
        {
            if (string.IsNullOrEmpty(filterPath)) return response;
            var paths = filterPath.Split(',').Select(p => p.Trim().Split('.')).ToList();
            return Filter(response, paths, 0) as JObject ?? new JObject();
        }

        private static JToken Filter(JToken token, List<string[]> paths, int depth)
        {
            if (token is JArray array)
            {
                var items = array.Select(item => Filter(item, paths, depth)).Where(item => item != null).ToList();
                return items.Count > 0 ? new JArray(items) : null;
            }
            if (!(token is JObject json)) return null;
            var kept = new JObject();
            foreach (var property in json.Properties())
            {
                var matching = paths.Where(p => p[depth] == "*" || p[depth] == property.Name).ToList();
                if (matching.Any(p => p.Length == depth + 1))
                    kept[property.Name] = property.Value;
                else if (matching.Count > 0 && Filter(property.Value, matching, depth + 1) is JToken value)
                    kept[property.Name] = value;
            }
            return kept.Count > 0 ? kept : null;
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
