using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace SolriVex.Indexing.Errors
{
    /// <summary>
    /// Reads Elasticsearch error reasons of the form
    /// "SearchPhaseExecutionException[...; nested: QueryParsingException[[index] Failed to parse query [a*b]]; ...]".
    /// </summary>
    public static class ErrorParser
    {
        private static readonly Regex ErrorStart = new Regex(@"(\w+(?:Exception|Error))\[");
        private static readonly Regex LeadingIndexName = new Regex(@"^\s*\[[^\]]*\]\s*");

        /// <summary>
        /// Every "Type[message]" in the text, outer ones first; the message runs to the bracket that
        /// closes the type's own bracket (or to the end of the text).
        /// </summary>
        public static IEnumerable<ElasticSearchError> FromErrorString(string errorString)
        {
            foreach (Match match in ErrorStart.Matches(errorString))
            {
                var start = match.Index + match.Length;
                var depth = 1;
                var end = start;
                for (; end < errorString.Length; end++)
                {
                    if (errorString[end] == '[') depth++;
                    else if (errorString[end] == ']' && --depth == 0) break;
                }

                yield return new ElasticSearchError
                {
                    ErrorType = match.Groups[1].Value,
                    Message = errorString.Substring(start, end - start)
                };
            }
        }

        /// <summary>Drops the "[index_name]" that a QueryParsingException message starts with.</summary>
        public static string RemoveIndexNameFromQueryParsingException(string message)
        {
            return LeadingIndexName.Replace(message, string.Empty, 1);
        }
    }
}
