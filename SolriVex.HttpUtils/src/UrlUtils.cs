using System.Collections.Generic;
using System.Linq;
using System.Web;
using SolriVex.HttpUtils.UrlParams;

namespace SolriVex.HttpUtils
{
    /// <summary>
    /// Builds links relative to the current request.
    /// </summary>
    public static class UrlUtils
    {
        /// <summary>The absolute path of the current request.</summary>
        public static string LastAbsolutePath => HttpContext.Current.Request.Url.AbsolutePath;

        /// <summary>The path followed by the parameters as a query string; encode escapes names and values.</summary>
        public static string CreateRelativeUrl(List<UrlParam> paramList, string path, bool encode)
        {
            var query = string.Join("&", paramList.Select(p => encode
                ? HttpUtility.UrlEncode(p.Name) + "=" + HttpUtility.UrlEncode(p.Value)
                : p.Name + "=" + p.Value));
            return query.Length == 0 ? path : path + "?" + query;
        }

        /// <summary>Adds the current request's query-string parameters that the list does not set itself.</summary>
        public static List<UrlParam> AddUrlViewParams(this List<UrlParam> paramList)
        {
            var query = HttpContext.Current.Request.QueryString;
            foreach (string name in query.AllKeys.Where(k => k != null && paramList.All(p => p.Name != k)))
            {
                paramList.Add(new UrlParam { Name = name, Value = query[name] });
            }
            return paramList;
        }
    }
}
