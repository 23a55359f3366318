/*
 * Builds a relative link URL from the given parameters, extended by AddUrlViewParams, against
 * UrlUtils.LastAbsolutePath.
 */
using System.Linq;
using SolriVex.HttpUtils;
using SolriVex.HttpUtils.UrlParams;

namespace SolriVex.DMS.Tools
{
    public class RedirectHelper
    {
        // Params or only params for current document.
        public static string LinkUrl (UrlParam[] paramList) {
            return UrlUtils.CreateRelativeUrl(paramList.ToList().AddUrlViewParams(), UrlUtils.LastAbsolutePath, true);
        }
    }
}
