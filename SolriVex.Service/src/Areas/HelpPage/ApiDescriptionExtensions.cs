using System.Linq;
using System.Text;
using System.Web;
using System.Web.Http;
using System.Web.Http.Description;

namespace SolriVex.Service.Areas.HelpPage
{
    public static class ApiDescriptionExtensions
    {
        /// <summary>
        /// Gets the friendly identifier for the <see cref="ApiDescription"/>.
        /// Each <see cref="ApiDescription"/> is associated with a friendly identifier which is used for indexing purpose and
        /// generating the links pointing to the individual <see cref="HelpPageApiModel"/>. You can use this method to
        /// customize the default behavior.
        /// </summary>
        /// <param name="description">The <see cref="ApiDescription"/>.</param>
        /// <returns>The friendly identifier. The default implementation appends the query parameters at the end of generated
        /// one with '_' as separator.</returns>
        public static string GetFriendlyId(this ApiDescription description)
        {
            // Splits off the query, e.g. "api/matters/{matterNo}?filterUser={filterUser}" with GET
            // gives "GET-api-matters-matterNo_filterUser".
            string[] parts = description.RelativePath.Split('?');
            string relativeUrlWithoutParameters = parts[0];
            string relativeUrlWithOnlyParameters = null;
            if (parts.Length > 1)
            {
                // Only the query keys are kept and joined by '_'. Their values are dropped.
                string[] queryParameters = HttpUtility.ParseQueryString(parts[1]).AllKeys;
                relativeUrlWithOnlyParameters = string.Join("_", queryParameters);
            }

            StringBuilder friendlyPathBuilder = new StringBuilder();
            friendlyPathBuilder.AppendFormat("{0}-{1}",
                description.HttpMethod.Method,
                relativeUrlWithoutParameters.Replace("/", "-").Replace("{", string.Empty).Replace("}", string.Empty));
            // Null means the path had no '?', so no trailing '_' is added.
            if (relativeUrlWithOnlyParameters != null)
            {
                friendlyPathBuilder.AppendFormat("_{0}", relativeUrlWithOnlyParameters);
            }

            return friendlyPathBuilder.ToString();
        }
    }
}
