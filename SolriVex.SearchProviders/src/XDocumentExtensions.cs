using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel.Channels;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace SolriVex.SearchProviders
{
    /// <summary>
    /// <see cref="System.Xml.Linq.XDocument"/> extension methods.
    /// </summary>
    public static class XDocumentExtensions
    {
        /// <summary>
        /// Shared static state: it is set per call by GetSoapBodyRequestElement, so concurrent
        /// builds on different threads overwrite each other's limit.
        /// </summary>
        private static int? MAX_RECURSION_DEPTH { get; set; }
        private static XNamespace s = LegalSearchProviderResource.SOAPEnvelopeNamespace;
        private static XNamespace xsd = LegalSearchProviderResource.SOAPXMLSchemaNamespace;
        private static XNamespace xsi = LegalSearchProviderResource.SOAPXMLSchemaInstanceNamespace;
        private static XNamespace mssa = LegalSearchProviderResource.XMLSchemaMSSerializationArraysNamespace;

        #region enums

        /// <summary>
        /// Custom enum for spefiying options when serializing dictionary type items to soap request xml element.
        /// </summary>
        [Flags]
        public enum CreateXElementOptions
        {
            /// <summary>
            /// No options specified.
            /// </summary>
            None = 0,

            /// <summary>
            /// Add 'NIL' attribute to an element with null value.
            /// </summary>
            NilAttributeForNullValue = 1,

            /// <summary>
            /// Add namespace 'http://schemas.microsoft.com/2003/10/Serialization/Arrays' when serializing an array object.
            /// </summary>
            SerializationArrayNamespaceForArrays = 2,

            /// <summary>
            /// Add each collection or arrot item as a sperate xml element of the same namespace.
            /// </summary>
            CreateListItemsAsSeparateXmlElements = 4,
        }

        #endregion

        /// <summary>
        /// Returns one more than the largest number of dot-separated segments in any key, e.g. keys
        /// "A" and "A.B.C" give 3 + 1 = 4. An empty dictionary gives 1.
        /// </summary>
        static int? GetMaxRecursionDepth(IDictionary<string, object> input)
        {
            int maxRecursionDepth = 0;

            foreach (string key in input.Keys)
            {
                // Split on a key with no dots yields one segment, so every key counts as at least
                // depth 1.
                if (maxRecursionDepth < key.Split('.').GetLength(0))
                    maxRecursionDepth = key.Split('.').GetLength(0);
            }
            return ++maxRecursionDepth;
        }

        /// <summary>
        /// Gets the maximum xml dictionary reader quotas.
        /// </summary>
        /// <returns>
        /// The maximum xml dictionary reader quotas.
        /// </returns>
        public static XmlDictionaryReaderQuotas GetMaxXmlDictionaryReaderQuotas()
        {
            // Raises the string, array and per-read limits to int.MaxValue so large provider
            // replies are not rejected by the default quotas.
            return new XmlDictionaryReaderQuotas
            {
                MaxStringContentLength = int.MaxValue,
                MaxArrayLength = int.MaxValue,
                MaxBytesPerRead = int.MaxValue
            };
        }

        /// <summary>
        /// Returns an <see cref="System.Xml.Linq.XDocument"/> containing a <see cref="System.Xml.Linq.XElement"/> element
        /// with name matching the <paramref name="input"/> <see cref="System.ServiceModel.Channels.Message"/> body content xml root node.
        /// Tries to parse the <paramref name="input"/> <see cref="System.ServiceModel.Channels.Message"/> body content in to <see cref="System.Xml.Linq.XDocument"/> using <see cref="System.Xml.Linq.XDocument"/>.Load(input.GetReaderAtBodyContents()).
        /// If the parsing operation fails, returns a new <see cref="System.Xml.Linq.XDocument"/> instance containing a <see cref="System.Xml.Linq.XElement"/>
        /// with name matching the <paramref name="input"/> <see cref="System.ServiceModel.Channels.Message"/> xml root node and no parsed content.
        /// </summary>
        /// <param name="input"><see cref="System.ServiceModel.Channels.Message"/> type parameter used to create a new <see cref="System.Xml.Linq.XDocument"/> instance.</param>
        /// <returns><see cref="System.Xml.Linq.XDocument"/></returns>
        public static XDocument TryParseMessageToXDocument(Message input)
        {
            // Fallback document returned when the body cannot be read as XML, so callers always
            // get a root element rather than null.
            XDocument result = new XDocument(new XElement(LegalSearchProviderResource.XMLRootNode));
            try
            {
                XmlDocument doc = new XmlDocument();

                // The body reader can be consumed only once per message, so the message cannot be
                // read again after this call.
                doc.Load(input.GetReaderAtBodyContents());

                // Converted through XmlNodeReader so the result is a LINQ to XML document rather
                // than a DOM document.
                result = XDocument.Load(new XmlNodeReader(doc));
            }
            catch (XmlException)
            {
                //do nothing, not a valid xml element
            }

            return result;
        }

        /// <summary>
        /// Returns an <see cref="System.Xml.Linq.XDocument"/> containing a <see cref="System.Xml.Linq.XElement"/> from the <paramref name="input"/> string parsed as xml element.
        /// Tries to parse the <paramref name="input"/> string in to <see cref="System.Xml.Linq.XDocument"/> using <see cref="System.Xml.Linq.XDocument"/>.Parse(input).
        /// If the parsing operation fails, returns a new <see cref="System.Xml.Linq.XDocument"/> instance containing a blank <see cref="System.Xml.Linq.XElement"/> with name 'Root'.
        /// </summary>
        /// <param name="input"><see cref="string"/> type parameter used to create a new <see cref="System.Xml.Linq.XDocument"/> instance.</param>
        /// <returns><see cref="System.Xml.Linq.XDocument"/></returns>
        public static XDocument TryParseXDocument(string input)
        {
            // Fallback returned when parsing throws XmlException; other exceptions, such as one
            // for a null input, still propagate.
            XDocument result = new XDocument(new XElement(LegalSearchProviderResource.XMLRootNode));
            try
            {
                result = XDocument.Parse(input);
            }
            catch (XmlException)
            {
                //do nothing, not a valid xml element
            }

            return result;
        }

        /// <summary>
        /// Returns a <see cref="System.Xml.Linq.XElement"/> from a <see cref="System.Dictionary{TKey,TValue}"/> in a format
        /// that is compatible with any provided <paramref name="uri"/>.
        /// </summary>
        /// <param name="input"><see cref="System.Dictionary{TKey,TValue}"/> type parameter used to create a new <see cref="System.Xml.Linq.XElement"/> instance.</param>
        /// <param name="uri">Will be used as xml root element.</param>
        /// <param name="globalNamespace">Will be added to all xml anscestor nodes for a provided <paramref name="input"/>.</param>
        /// <param name="options">Controls how composite <paramref name="input"/> will be processed.</param>
        /// <returns><see cref="System.Xml.Linq.XElement"/></returns>
        public static XElement GetSoapRequestElement(Dictionary<string, object> input, string uri, string globalNamespace, CreateXElementOptions options)
        {
            // Declares the envelope prefix on the root so the body and its children serialize with
            // that prefix instead of repeating the namespace.
            return new XElement(@s + LegalSearchProviderResource.SOAP_EnvelopeElementName,
                new XAttribute(XNamespace.Xmlns + LegalSearchProviderResource.SOAPEnvelopeNamespacePrefix, s.NamespaceName),
                GetSoapBodyRequestElement(input, uri, globalNamespace, options));
        }

        /// <summary>
        /// Returns a <see cref="System.Xml.Linq.XElement"/> body from a <see cref="System.Dictionary{TKey,TValue}"/> in a format
        /// that is compatible with any provided <paramref name="uri"/>.
        /// </summary>
        /// <param name="input"><see cref="System.Dictionary{TKey,TValue}"/> type parameter used to create a new <see cref="System.Xml.Linq.XElement"/> instance.</param>
        /// <param name="uri">Will be used as xml root element.</param>
        /// <param name="globalNamespace">Will be added to all xml anscestor nodes for a provided <paramref name="input"/>.</param>
        /// <param name="options">Controls how composite <paramref name="input"/> will be processed.</param>
        /// <returns><see cref="System.Xml.Linq.XElement"/></returns>
        public static XElement GetSoapBodyRequestElement(Dictionary<string, object> input, string uri, string globalNamespace, CreateXElementOptions options)
        {
            // Shared across all recursive calls so each dotted key is emitted once, even when a
            // nested call already handled it.
            IList<string> processedItems = new List<string>();
            // Computed from the keys before recursion starts; ConvertInputToSoapRequestElement
            // compares its depth against this value.
            MAX_RECURSION_DEPTH = GetMaxRecursionDepth(input);

            // The request element and its descendants inherit this namespace through
            // parent.Name.Namespace.
            XNamespace ns = globalNamespace;
            return new XElement(@s + LegalSearchProviderResource.SOAPBodyElementName,
                new XAttribute(XNamespace.Xmlns + LegalSearchProviderResource.SOAPXMLSchemaInstanceNamespacePrefix, xsi.NamespaceName),
                new XAttribute(XNamespace.Xmlns + LegalSearchProviderResource.SOAPXMLSchemaNamespacePrefix, xsd.NamespaceName),
                ConvertInputToSoapRequestElement(new XElement(ns + uri), uri, input, 0, ref processedItems, uri, options));
        }

        /// <summary>
        /// Returns a <see cref="System.Xml.Linq.XElement"/> from a <see cref="System.Dictionary{TKey,TValue}"/> in a format
        /// that is compatible with any provided <paramref name="parentName"/>.
        /// </summary>
        /// <param name="parent"><see cref="System.Xml.Linq.XElement"/> type parameter used to create child elements.</param>
        /// <param name="parentName">Will be used as base name for child element.</param>
        /// <param name="input"><see cref="System.Dictionary{TKey,TValue}"/> type parameter used to create a new <see cref="System.Xml.Linq.XElement"/> instance.</param>
        /// <param name="recursionDepth">Input recursion depth</param>
        /// <param name="processedItems">keeps track of already processed items</param>
        /// <param name="uri">Will be used as xml root element.</param>
        /// <param name="options">Controls how composite <paramref name="input"/> will be processed.</param>
        /// <returns><see cref="System.Xml.Linq.XElement"/></returns>
        public static XElement ConvertInputToSoapRequestElement(XElement parent, string parentName, IDictionary<string, object> input, int recursionDepth, ref IList<string> processedItems, string uri, CreateXElementOptions options)
        {
            // Guards nesting against the limit from GetMaxRecursionDepth; the comparison uses the
            // shared static value.
            if (recursionDepth > MAX_RECURSION_DEPTH)
                throw new RecursionDepthExceededException(LegalSearchProviderResource.ExceptionMsg_RecursionDepthExceeded);

            Dictionary<string, object> processItem = new Dictionary<string, object>();
            foreach (KeyValuePair<string, object> item in input)
            {
                if (!processedItems.Contains(item.Key))
                {
                    // Below the root, the leading parent path prefix is stripped so only the
                    // remaining segments are walked, e.g. "Order.Item.Name" under parent "Order"
                    // gives "Item", "Name".
                    var elements = parent != null && parentName != uri && item.Key.StartsWith(string.Format("{0}.", parentName)) ? item.Key.Substring(parentName.Length + 1).Split('.') : item.Key.Split('.');

                    foreach (string child in elements)
                    {
                        // Full dotted path to the current segment, used to select the keys that
                        // belong under it.
                        StringBuilder parentElem = parent != null && parentName != uri ? new StringBuilder(string.Format("{0}.{1}", parentName, child)) : new StringBuilder(child);

                        // A segment with brackets, such as "Line[0]", marks an indexed collection
                        // member.
                        if (child.Contains('[') || child.Contains(']'))
                        {
                            // Get all those members of that array or list
                            IEnumerable<string> processArrayItems = input
                                .Where((i) => i.Key.StartsWith(parentElem.ToString().Remove(parentElem.ToString().LastIndexOf('['), (parentElem.ToString().LastIndexOf(']') - parentElem.ToString().LastIndexOf('[')) + 1) + "["))
                                .Select((i) => i.Key.Substring(0, i.Key.IndexOf(']', parentElem.ToString().LastIndexOf('[')) + 1)).Distinct();

                            foreach (string itm in processArrayItems)
                            {
                                processItem = input.Where((i) => i.Key.StartsWith(itm)).ToDictionary((i) => i.Key, (i) => i.Value);
                                // The element name drops the bracketed index, so "Line[0]" and
                                // "Line[1]" both become "Line" elements.
                                XElement ary = new XElement(parent.Name.Namespace + child.Remove(child.IndexOf('['), (child.IndexOf(']') - child.IndexOf('[')) + 1));

                                if ((options & CreateXElementOptions.SerializationArrayNamespaceForArrays) == CreateXElementOptions.SerializationArrayNamespaceForArrays)
                                    ary = new XElement(parent.Name.Namespace + child.Remove(child.IndexOf('['), (child.IndexOf(']') - child.IndexOf('[')) + 1),
                                                        new XAttribute(XNamespace.Xmlns + LegalSearchProviderResource.XMLSchemaMSSerializationArraysNamespacePrefix, mssa.NamespaceName),
                                                        new XAttribute(XNamespace.Xmlns + LegalSearchProviderResource.SOAPXMLSchemaInstanceNamespacePrefix, xsi));

                                // Each item is walked under its full indexed path, one level deeper.
                                parent.Add(ConvertInputToSoapRequestElement(ary, itm, processItem, recursionDepth + 1, ref processedItems, uri, options));
                            }
                            processItem = input.Where((i) => processArrayItems.Any((a) => i.Key.StartsWith(a))).ToDictionary((i) => i.Key, (i) => i.Value);
                            // The remaining segments were handled inside the recursive calls, so
                            // the segment loop stops here.
                            break;
                        }
                        else
                        {
                            // A segment that is not last becomes a wrapper element; the keys under
                            // it are handled recursively, and the loop stops.
                            if (elements.ToList().IndexOf(child) != (elements.Count() - 1))
                            {
                                processItem = input.Where(i => i.Key.StartsWith(parentElem.ToString() + ".")).ToDictionary(i => i.Key, i => i.Value);
                                parent.Add(ConvertInputToSoapRequestElement(new XElement(parent.Name.Namespace + child), parentElem.ToString(), processItem, recursionDepth + 1, ref processedItems, uri, options));
                                break;
                            }
                            else
                            {
                                // Leaf values normally take the parent's namespace.
                                XNamespace node = parent.Name.Namespace;
                                // Under an array item, whose path ends in its index.
                                if (parentName.EndsWith("]"))
                                {
                                    if ((options & CreateXElementOptions.SerializationArrayNamespaceForArrays) == CreateXElementOptions.SerializationArrayNamespaceForArrays)
                                        node = parent.Attributes().First((a) => a.IsNamespaceDeclaration && a.Value == mssa.NamespaceName).Value;
                                }

                                // Strings are IEnumerable too, so they are excluded to keep them
                                // as one value instead of one element per character.
                                if (options.HasFlag(CreateXElementOptions.CreateListItemsAsSeparateXmlElements) && item.Value is IEnumerable && item.Value.GetType() != typeof(string))
                                {
                                    foreach (object obj in (item.Value as IEnumerable))
                                    {
                                        // Each item is an element in the arrays namespace,
                                        // whatever namespace the parent uses.
                                        XElement add = new XElement(mssa + child, obj);

                                        if ((options & CreateXElementOptions.NilAttributeForNullValue) == CreateXElementOptions.NilAttributeForNullValue && obj == null)
                                            add.SetAttributeValue(xsi + LegalSearchProviderResource.XMLSchemaInstanceNilAttribute, true);

                                        parent.Add(add);
                                    }


                                    // The collection has been written item by item, so the single
                                    // element below is skipped.
                                    continue;
                                }

                                XElement element = new XElement(node + child, item.Value);
                                if ((options & CreateXElementOptions.NilAttributeForNullValue) == CreateXElementOptions.NilAttributeForNullValue && item.Value == null)
                                    element.SetAttributeValue(xsi + LegalSearchProviderResource.XMLSchemaInstanceNilAttribute, true);

                                parent.Add(element);
                            }
                        }
                    }
                    // Recorded after all of its segments are handled, so later iterations and
                    // recursive calls skip this key.
                    processedItems.Add(item.Key);
                }
            }
            return parent;
        }
    }
}
