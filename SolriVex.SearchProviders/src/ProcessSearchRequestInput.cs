/*
 * Turns a flat dictionary whose keys are dot-separated paths, optionally with bracketed index
 * segments, into an indented JSON object string. ReturnJSON sets a depth limit from the longest
 * key, opens the root object and hands the dictionary to ReturnJSONFromInput. ReturnJSONFromInput
 * recurses once per nested object or array element, sharing one JsonTextWriter and one list of
 * finished keys. Keys that share a prefix are grouped under one object. The overload that takes a
 * namespace also puts that namespace in front of the type-name value.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace SolriVex.SearchProviders
{
    /// <summary>
    /// Process Search Request Input Parameters
    /// </summary>
    public class ProcessSearchRequestInput
    {
        /// <summary>
        /// Set only by the two-argument ReturnJSON and never cleared, so a later one-argument call
        /// on the same instance still applies it.
        /// </summary>
        private string ModelNamespace { get; set; }
        private int? MAX_RECURSION_DEPTH { get; set; }
        /// <summary>
        /// Gets Max Recursion Depth
        /// </summary>
        /// <returns>Integer indicating Max Recursion Depth</returns>
        private int? GetMaxRecursionDepth(IDictionary<string, string> input)
        {
            // Counts segments split on '.', so brackets add no depth: keys "A.B.C" and "D" give 3,
            // returned as 4; an empty dictionary gives 1.
            int maxRecursionDepth = 0;
            foreach (string key in input.Keys)
            {
                if (maxRecursionDepth < key.Split('.').GetLength(0)) { maxRecursionDepth = key.Split('.').GetLength(0); }
            }
            return maxRecursionDepth = maxRecursionDepth + 1;
        }

        /// <summary>
        /// Returns a JSON Object with required Model Namespace from Input Dictionary parameter
        /// </summary>
        /// <returns>JSON Object as String</returns>
        public string ReturnJSON(IDictionary<string, string> input, string modelNamespace)
        {
            ModelNamespace = modelNamespace;
            return ReturnJSON(input);
        }

        /// <summary>
        /// Returns a JSON Object formatted with a standard Namespace from Input Dictionary paramter
        /// </summary>
        /// <returns>JSON Object as String</returns>
        public string ReturnJSON(IDictionary<string, string> input)
        {
            // Recomputed on every call from the current input.
            MAX_RECURSION_DEPTH = GetMaxRecursionDepth(input);

            StringBuilder stringBuilder = new StringBuilder();

            JsonTextWriter writer = new JsonTextWriter(new StringWriter(stringBuilder))
            {
                Formatting = Formatting.Indented
            };

            writer.WriteStartObject();
            // Shared by reference across all recursion levels, so keys written by a nested call
            // are skipped when an outer loop reaches them.
            IList<string> processedItems = new List<string>();
            ReturnJSONFromInput(input, null, ref writer, 0, ref processedItems);
            writer.WriteEndObject();
            // Closing flushes the writer's output into stringBuilder before the text is read.
            writer.Close();
            writer = null;

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Core Function to process input parameters into JSON
        /// </summary>
        private void ReturnJSONFromInput(IDictionary<string, string> input, string parent, ref JsonTextWriter writer, int recursionDepth, ref IList<string> processedItems)
        {
            // Depth rises by one per nested object or array element; going past the limit throws.
            if (recursionDepth > MAX_RECURSION_DEPTH) { throw new RecursionDepthExceededException(LegalSearchProviderResource.ExceptionMsg_RecursionDepthExceeded); }

            IDictionary<string, string> parentDict = new Dictionary<string, string>();
            foreach (KeyValuePair<string, string> parentPair in input)
            {
                // Skips keys already written, whether earlier at this level or by a nested call
                // that took the whole prefix group.
                if (!processedItems.Contains(parentPair.Key))
                {
                    // Only the leading "parent." is removed from the key; later occurrences stay.
                    string[] nodeArray = parent != null && parentPair.Key.StartsWith(string.Format("{0}.", parent))
                        ? parentPair.Key.Substring(parent.Length + 1).Split('.')
                        : parentPair.Key.Split('.');

                    foreach (string node in nodeArray)
                    {
                        StringBuilder parentElem = parent != null
                            ? new StringBuilder(string.Format("{0}.{1}", parent, node))
                            : new StringBuilder(node);

                        if (node.Contains('[') || node.Contains(']'))
                        {
                            // Drops the bracketed index, so node "Items[0]" becomes property
                            // "Items".
                            writer.WritePropertyName(node.Remove(node.IndexOf('['), node.IndexOf(']') - node.IndexOf('[') + 1));

                            writer.WriteStartArray();
                            // Finds the distinct element prefixes of this array: for parentElem
                            // "Items[0]" and keys "Items[0].Id" and "Items[1].Id", it yields
                            // "Items[0]" and "Items[1]", each cut after its closing bracket.
                            IEnumerable<string> processArrayItems = input.Where(i => i.Key.StartsWith(parentElem.ToString()
                                .Remove(parentElem.ToString().LastIndexOf('['), parentElem.ToString().LastIndexOf(']') - parentElem.ToString().LastIndexOf('[') + 1) + "["))
                                .Select(i => i.Key.Substring(0, i.Key.IndexOf(']', parentElem.ToString().LastIndexOf('[')) + 1)).Distinct();
                            foreach (string itm in processArrayItems)
                            {
                                writer.WriteStartObject();
                                // Each element gets its own object, built from only the keys under
                                // its prefix, with that prefix passed as parent.
                                parentDict = input.Where(i => i.Key.StartsWith(itm)).ToDictionary(i => i.Key, i => i.Value);
                                ReturnJSONFromInput(parentDict, itm, ref writer, recursionDepth + 1, ref processedItems);
                                writer.WriteEndObject();
                            }
                            writer.WriteEndArray();

                            parentDict = input.Where(i => processArrayItems.Any(a => i.Key.StartsWith(a))).ToDictionary(i => i.Key, i => i.Value);
                            // The recursion has already written this key's remaining segments, so
                            // the node loop stops here.
                            break;
                        }
                        else
                        {
                            if (nodeArray.ToList().IndexOf(node) != nodeArray.Count() - 1)
                            {
                                // Takes every key under this path, so "Filter.Name" and
                                // "Filter.Type" are written together inside one "Filter" object
                                // and then skipped by this loop.
                                parentDict = input.Where(i => i.Key.StartsWith(parentElem.ToString() + ".")).ToDictionary(i => i.Key, i => i.Value);

                                writer.WritePropertyName(node);
                                writer.WriteStartObject();
                                ReturnJSONFromInput(parentDict, parentElem.ToString(), ref writer, recursionDepth + 1, ref processedItems);
                                writer.WriteEndObject();
                                break;
                            }
                            else
                            {
                                writer.WritePropertyName(node);

                                // With a namespace set and the segment matching the resource's
                                // type key name (case ignored), the namespace is put in front of
                                // the value: namespace "Models" and value "Query" give
                                // "Models.Query".
                                if (!string.IsNullOrEmpty(ModelNamespace) && string.Equals(node, LegalSearchProviderResource.SearchRequestDictionaryKeyName_JSONType, System.StringComparison.OrdinalIgnoreCase))
                                {
                                    writer.WriteValue(string.Format("{0}.{1}", ModelNamespace, parentPair.Value));
                                }
                                else
                                {
                                    writer.WriteValue(parentPair.Value);
                                }
                            }
                        }
                    }
                    // Marks the key as done in the shared list, so no level writes it again.
                    processedItems.Add(parentPair.Key);
                }
            }
        }
    }
}
