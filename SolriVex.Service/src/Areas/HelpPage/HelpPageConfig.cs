using System.Web;
using System.Web.Http;
using System.Net.Http.Headers;

namespace SolriVex.Service.Areas.HelpPage
{
    /// <summary>
    /// Use this class to customize the Help Page.
    /// For example you can set a custom <see cref="System.Web.Http.Description.IDocumentationProvider"/> to supply the documentation
    /// or you can provide the samples for the requests/responses.
    /// </summary>
    public static class HelpPageConfig
    {
        /// <summary>
        /// Needs HttpContext.Current to be non-null, because the XML path is resolved through its
        /// Server.
        /// </summary>
        public static void Register(HttpConfiguration config)
        {
            // The help page reads member documentation from App_Data/XmlDocument.xml under the
            // application root.
            config.SetDocumentationProvider(new XmlDocumentationProvider(HttpContext.Current.Server.MapPath("~/App_Data/XmlDocument.xml")));

            //// Use a preset object directly as the sample for all actions that support a media
            //// type, regardless of the body parameter or return type. The lines below avoid display of binary content.
            //// The BsonMediaTypeFormatter (if available) is not used to serialize the TextSample object.
            config.SetSampleForMediaType(
                new TextSample("Binary JSON content. See http://bsonspec.org for details."),
                new MediaTypeHeaderValue("application/bson"));
        }
    }
}
