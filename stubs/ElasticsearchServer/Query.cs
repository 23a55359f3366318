// Part of the Elasticsearch stand-in (StandInServer.cs): an index's documents and field mappings, text analysis as the
// standard analyzer does it (words, lowercased), and the queries 020 sends, matched on the documents held: bool (must,
// filter, should, must_not, minimum_should_match), terms, range, query_string (terms, ? and * wildcards, "phrases",
// + and - clauses, backslash escapes; default_operator OR; with no fields, every field of the document) and the span
// queries span_term, span_or, span_near (slop, in_order) and span_not (pre, post).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ElasticsearchServer
{
    internal class Index
    {
        public readonly string Uuid = Guid.NewGuid().ToString("N");
        /// <summary>Field name to mapping type (text, keyword, long, float, boolean, date, object).</summary>
        public readonly Dictionary<string, string> Types = new Dictionary<string, string>();
        /// <summary>Keyword fields with the lowercase normalizer.</summary>
        public readonly HashSet<string> Lowercased = new HashSet<string>();
        public readonly Dictionary<string, Document> Documents = new Dictionary<string, Document>();
        public long SeqNo;
    }

    internal class Document
    {
        public string Id;
        public JObject Source;
        public long Version, SeqNo;
    }

    internal class SearchException : Exception
    {
        public readonly int Status;
        private readonly string _type, _index;

        public SearchException(int status, string type, string reason, string index = null) : base(reason)
        {
            Status = status;
            _type = type;
            _index = index;
        }

        public JObject ToJson()
        {
            var error = new JObject { ["type"] = _type, ["reason"] = Message };
            if (_index != null) error["index"] = _index;
            var json = (JObject)error.DeepClone();
            json.AddFirst(new JProperty("root_cause", new JArray(error)));
            return new JObject { ["error"] = json, ["status"] = Status };
        }
    }

    internal static class Query
    {
        private class Clause
        {
            public char Occur;
            public string Text;
            public bool Phrase;
            public Regex Wildcard;
        }

        private static readonly Regex Word = new Regex(@"[\p{L}\p{N}_]+(?:['.,][\p{L}\p{N}_]+)*");
        private static readonly string[] DateFormats = { "yyyy-MM-dd", "yyyy-MM-dd'T'HH:mm", "yyyy-MM-dd'T'HH:mm:ss", "yyyy-MM-dd'T'HH:mm:ss.FFFFFFF" };
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public static List<string> Analyse(string text) => Word.Matches(text).Cast<Match>().Select(m => m.Value.ToLowerInvariant()).ToList();

        private static string Text(JToken value) => value.Type == JTokenType.String ? (string)value : value.ToString(Formatting.None);

        /// <summary>A date as strict_date_optional_time (with an optional zone) or epoch milliseconds reads it, else null.</summary>
        private static DateTime? Date(JToken value)
        {
            if (value.Type == JTokenType.Integer) return Epoch.AddMilliseconds((long)value);
            var formats = DateFormats.Concat(DateFormats.Skip(1).Select(f => f + "K")).ToArray();
            return DateTime.TryParseExact(Text(value), formats, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out var date) ? date : (DateTime?)null;
        }

        /// <summary>
        /// Gives each field that has no mapping yet one from its value (dynamic mapping); returns why a value does not
        /// fit its field's type, or null.
        /// </summary>
        public static string MapFields(Index index, JObject source)
        {
            foreach (var property in source.Properties().Where(p => p.Value.Type != JTokenType.Null))
            {
                var value = property.Value;
                if (!index.Types.TryGetValue(property.Name, out var type))
                {
                    type = value.Type == JTokenType.Integer ? "long" : value.Type == JTokenType.Float ? "float" : value.Type == JTokenType.Boolean ? "boolean"
                        : value.Type == JTokenType.Object ? "object" : value.Type == JTokenType.String && Date(value) != null ? "date" : "text";
                    index.Types[property.Name] = type;
                }
                if ((type == "long" && !long.TryParse(Text(value), out _)) || (type == "float" && !double.TryParse(Text(value), NumberStyles.Float, CultureInfo.InvariantCulture, out _))
                    || (type == "date" && Date(value) == null))
                    return "failed to parse field [" + property.Name + "] of type [" + type + "]";
            }
            return null;
        }

        /// <summary>The terms a field of the document is indexed as, in position order.</summary>
        private static List<string> Terms(Index index, Document document, string field)
        {
            var value = document.Source[field];
            if (value == null || value.Type == JTokenType.Null) return new List<string>();
            var values = (value as JArray ?? new JArray(value)).Select(Text);
            index.Types.TryGetValue(field, out var type);
            if (type == "text") return values.SelectMany(Analyse).ToList();
            return values.Select(v => index.Lowercased.Contains(field) ? v.ToLowerInvariant() : v).ToList();
        }

        private static IEnumerable<JObject> Clauses(JToken clauses) =>
            clauses == null ? Enumerable.Empty<JObject>() : clauses is JArray array ? array.Cast<JObject>() : new[] { (JObject)clauses };

        private static JProperty FieldOf(JObject body) => body.Properties().First(p => p.Name != "boost" && p.Name != "_name");

        /// <summary>The score of the document for the query, or null when it does not match. No query matches all.</summary>
        public static double? Match(Index index, JObject query, Document document)
        {
            if (query == null || query.Count == 0) return 1;
            var clause = query.Properties().First();
            var body = (JObject)clause.Value;
            switch (clause.Name)
            {
                case "match_all":
                    return 1;
                case "bool":
                    return Bool(index, body, document);
                case "terms":
                    var field = FieldOf(body);
                    var wanted = new HashSet<string>(((JArray)field.Value).Select(Text));
                    return Terms(index, document, field.Name).Any(wanted.Contains) ? 1 : (double?)null;
                case "range":
                    return Range(index, FieldOf(body), document) ? 1 : (double?)null;
                case "query_string":
                    return QueryString(index, body, document);
                case "span_term":
                case "span_or":
                case "span_near":
                case "span_not":
                    var spans = Spans(index, query, document);
                    return spans.Count > 0 ? spans.Count : (double?)null;
                default:
                    throw new SearchException(400, "parsing_exception", "unknown query [" + clause.Name + "]");
            }
        }

        private static double? Bool(Index index, JObject body, Document document)
        {
            double score = 0;
            foreach (var query in Clauses(body["must"]))
            {
                var matched = Match(index, query, document);
                if (matched == null) return null;
                score += matched.Value;
            }
            if (Clauses(body["filter"]).Any(query => Match(index, query, document) == null)) return null;
            if (Clauses(body["must_not"]).Any(query => Match(index, query, document) != null)) return null;
            var should = Clauses(body["should"]).Select(query => Match(index, query, document)).ToList();
            var minimum = body["minimum_should_match"] != null ? (int)body["minimum_should_match"]
                : should.Count > 0 && !Clauses(body["must"]).Any() && !Clauses(body["filter"]).Any() ? 1 : 0;
            if (should.Count(s => s != null) < minimum) return null;
            return score + should.Sum(s => s ?? 0);
        }

        private static bool Range(Index index, JProperty field, Document document)
        {
            var value = document.Source[field.Name];
            if (value == null || value.Type == JTokenType.Null) return false;
            index.Types.TryGetValue(field.Name, out var type);
            Func<JToken, IComparable> key = t =>
            {
                if (type == "date") return Date(t) ?? throw new SearchException(400, "parse_exception", "failed to parse date field [" + Text(t) + "]");
                if (type == "long" || type == "float") return double.Parse(Text(t), CultureInfo.InvariantCulture);
                return Text(t);
            };
            var actual = key(value);
            foreach (var bound in ((JObject)field.Value).Properties().Where(b => b.Value.Type != JTokenType.Null))
            {
                var compared = actual.CompareTo(key(bound.Value));
                if ((bound.Name == "gte" && compared < 0) || (bound.Name == "gt" && compared <= 0) || (bound.Name == "lte" && compared > 0) || (bound.Name == "lt" && compared >= 0))
                    return false;
            }
            return true;
        }

        private static double? QueryString(Index index, JObject body, Document document)
        {
            var fields = body["fields"] is JArray given ? given.Select(f => ((string)f).Split('^')[0]).ToList() : document.Source.Properties().Select(p => p.Name).ToList();
            var all = string.Equals((string)body["default_operator"], "and", StringComparison.OrdinalIgnoreCase);
            double score = 0;
            bool required = false, optional = false, optionalMatched = false;
            foreach (var clause in ParseQueryString((string)body["query"]))
            {
                var matched = fields.Max(field => ClauseScore(index, document, field, clause));
                var occur = clause.Occur == ' ' && all ? '+' : clause.Occur;
                if (occur == '-' && matched > 0) return null;
                if (occur == '+' && matched == 0) return null;
                required |= occur == '+';
                optional |= occur == ' ';
                optionalMatched |= occur == ' ' && matched > 0;
                if (occur != '-') score += matched;
            }
            return optional && !optionalMatched && !required ? null : (double?)score;
        }

        /// <summary>How often the clause matches in the field (0: not at all); dates and other fields that cannot hold the text never match.</summary>
        private static int ClauseScore(Index index, Document document, string field, Clause clause)
        {
            if (!index.Types.TryGetValue(field, out var type) || type == "date" || type == "object") return 0;
            var terms = Terms(index, document, field);
            if (clause.Wildcard != null) return terms.Count(clause.Wildcard.IsMatch);
            var words = type == "text" ? Analyse(clause.Text) : new List<string> { index.Lowercased.Contains(field) ? clause.Text.ToLowerInvariant() : clause.Text };
            if (words.Count == 0) return 0;
            if (!clause.Phrase) return terms.Count(words.Contains);
            return Enumerable.Range(0, Math.Max(0, terms.Count - words.Count + 1)).Count(i => words.Select((w, j) => terms[i + j] == w).All(same => same));
        }

        private static List<Clause> ParseQueryString(string query)
        {
            var clauses = new List<Clause>();
            var failure = new SearchException(400, "query_shard_exception", "Failed to parse query [" + query + "]");
            for (var i = 0; i < query.Length;)
            {
                if (char.IsWhiteSpace(query[i]))
                {
                    i++;
                    continue;
                }
                var clause = new Clause { Occur = query[i] == '+' || query[i] == '-' ? query[i++] : ' ' };
                if (i < query.Length && query[i] == '"')
                {
                    var end = query.IndexOf('"', i + 1);
                    if (end < 0) throw failure;
                    clause.Text = query.Substring(i + 1, end - i - 1);
                    clause.Phrase = true;
                    i = end + 1;
                }
                else
                {
                    var text = new StringBuilder();
                    var pattern = new StringBuilder("^");
                    var wildcard = false;
                    for (; i < query.Length && !char.IsWhiteSpace(query[i]); i++)
                    {
                        var c = query[i];
                        if (c == '*' || c == '?')
                        {
                            wildcard = true;
                            pattern.Append(c == '*' ? ".*" : ".");
                            continue;
                        }
                        if (c == '\\' && ++i == query.Length) throw failure;
                        text.Append(query[i]);
                        pattern.Append(Regex.Escape(char.ToLowerInvariant(query[i]).ToString()));
                    }
                    clause.Text = text.ToString();
                    if (wildcard) clause.Wildcard = new Regex(pattern.Append('$').ToString());
                }
                if (clause.Text.Length == 0 && clause.Wildcard == null) throw failure;
                clauses.Add(clause);
            }
            if (clauses.Count == 0) throw failure;
            return clauses;
        }

        /// <summary>Where a span query matches in the document: field, start and end positions.</summary>
        private static List<(string Field, int Start, int End)> Spans(Index index, JObject query, Document document)
        {
            var clause = query.Properties().First();
            var body = (JObject)clause.Value;
            switch (clause.Name)
            {
                case "span_term":
                    var field = FieldOf(body);
                    var value = Text(field.Value is JObject term ? term["value"] : field.Value);
                    var terms = Terms(index, document, field.Name);
                    return Enumerable.Range(0, terms.Count).Where(i => terms[i] == value).Select(i => (field.Name, i, i + 1)).ToList();
                case "span_or":
                    return Clauses(body["clauses"]).SelectMany(q => Spans(index, q, document)).Distinct().ToList();
                case "span_near":
                    var found = new List<(string, int, int)>();
                    Near(Clauses(body["clauses"]).Select(q => Spans(index, q, document)).ToList(), new List<(string Field, int Start, int End)>(),
                        (int?)body["slop"] ?? 0, (bool?)body["in_order"] ?? true, found);
                    return found.Distinct().ToList();
                case "span_not":
                    var exclude = Spans(index, (JObject)body["exclude"], document);
                    int pre = (int?)body["pre"] ?? (int?)body["dist"] ?? 0, post = (int?)body["post"] ?? (int?)body["dist"] ?? 0;
                    return Spans(index, (JObject)body["include"], document)
                        .Where(s => !exclude.Any(e => e.Field == s.Field && e.End > s.Start - pre && e.Start < s.End + post)).ToList();
                default:
                    throw new SearchException(400, "parsing_exception", "span query must be of type span_term, span_or, span_near or span_not but was [" + clause.Name + "]");
            }
        }

        /// <summary>Every choice of one span per clause, in one field, within slop positions of each other (in order if asked).</summary>
        private static void Near(List<List<(string Field, int Start, int End)>> clauses, List<(string Field, int Start, int End)> chosen, int slop, bool inOrder, List<(string, int, int)> found)
        {
            if (chosen.Count == clauses.Count)
            {
                if (chosen.Count == 0) return;
                int start = chosen.Min(s => s.Start), end = chosen.Max(s => s.End);
                if (end - start - chosen.Sum(s => s.End - s.Start) <= slop) found.Add((chosen[0].Field, start, end));
                return;
            }
            foreach (var span in clauses[chosen.Count])
            {
                if (chosen.Count > 0 && (span.Field != chosen[0].Field || (inOrder && span.Start < chosen[chosen.Count - 1].End))) continue;
                chosen.Add(span);
                Near(clauses, chosen, slop, inOrder, found);
                chosen.RemoveAt(chosen.Count - 1);
            }
        }

        /// <summary>The value a hit is sorted on: dates in epoch milliseconds, numbers, keywords; null when missing.</summary>
        public static JValue SortValue(Index index, Document document, string field)
        {
            if (!index.Types.TryGetValue(field, out var type))
                throw new SearchException(400, "query_shard_exception", "No mapping found for [" + field + "] in order to sort on");
            if (type == "text")
                throw new SearchException(400, "illegal_argument_exception", "Text fields are not optimised for operations that require per-document field data like aggregations and sorting, so these operations are disabled by default. Please use a keyword field instead. Alternatively, set fielddata=true on [" + field + "] in order to load field data by uninverting the inverted index. Note that this can use significant memory.");
            var value = document.Source[field];
            if (value == null || value.Type == JTokenType.Null) return JValue.CreateNull();
            if (type == "date") return new JValue((long)(Date(value).Value - Epoch).TotalMilliseconds);
            if (type == "long" || type == "float") return new JValue(double.Parse(Text(value), CultureInfo.InvariantCulture));
            return new JValue(Terms(index, document, field).First());
        }
    }
}
