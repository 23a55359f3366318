/*
 * Returns a new Uri with one query parameter added and the existing ones kept. The current query
 * is parsed into a NameValueCollection, the new pair is appended, and the query string is rebuilt
 * with every key and value URL-encoded. Adding a name that already exists does not replace it; the
 * name is then repeated, once for each value.
 */
using System;
using System.Collections.Specialized;
using System.Text;
using System.Web;

namespace SolriVex.Web.Helpers
{
    public static class UriExtensions
    {
        public static Uri AddQueryParam(this Uri uri, string name, string value)
        {
            // UriBuilder keeps the scheme, host, port, path and fragment of the input; only Query
            // is replaced below.
            var httpValueCollection = new UriBuilder(uri);

            // Create Collection
            NameValueCollection queryParams = HttpUtility.ParseQueryString(uri.Query);
            // Add appends rather than sets, so adding a=2 to ?a=1 gives a=1&a=2.
            queryParams.Add(name, value);
            if (queryParams.Count == 0)
            {
                httpValueCollection.Query = string.Empty;
            }
            else
            {
                var sb = new StringBuilder();

                for (int i = 0; i < queryParams.Count; i++)
                {
                    string queryName = queryParams.GetKey(i);
                    queryName = HttpUtility.UrlEncode(queryName);
                    // ParseQueryString gives a null key for a bare token such as "?flag"; such an
                    // entry is written as its value alone, with no "name=".
                    string prefix = (null != queryName) ? (queryName + "=") : string.Empty;
                    string[] queryValues = queryParams.GetValues(i);
                    if (sb.Length > 0)
                    {
                        sb.Append('&');
                    }

                    if (null == queryValues || queryValues.Length == 0)
                    {
                        sb.Append(prefix);
                    }
                    else
                    {
                        if (queryValues.Length == 1)
                        {
                            sb.Append(prefix);
                            sb.Append(HttpUtility.UrlEncode(queryValues[0]));
                        }
                        else
                        {
                            // Several values under one key become separate name=value pairs joined
                            // by '&', not a single comma-separated value.
                            for (int j = 0; j < queryValues.Length; j++)
                            {
                                if (j > 0)
                                {
                                    sb.Append('&');
                                }

                                sb.Append(prefix);
                                sb.Append(HttpUtility.UrlEncode(queryValues[j]));
                            }
                        }
                    }
                }

                // UriBuilder adds the leading '?' when the rebuilt string is assigned.
                httpValueCollection.Query = sb.ToString();
            }

            return httpValueCollection.Uri;
        }
    }
}
