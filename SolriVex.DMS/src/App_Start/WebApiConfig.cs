using System.Web.Http;
using SolriVex.DMS.FileUpload;
using SolriVex.DMS.Filters;
using SolriVex.PracticeManagement.ApplicationService.Security;
using SolriVex.Web.Helpers;

namespace SolriVex.DMS
{
    public static class WebApiConfig
    {
        public static void Register(HttpConfiguration config)
        {
            config.MapHttpAttributeRoutes();

            // Multipart uploads (metadata and files) and JSON bodies read into FileUpload<T>.
            config.Formatters.Insert(0, new FileUploadMediaTypeFormatter());

            config.Filters.Add(new AuthorizationFilter(WebService.DMS));
            config.Filters.Add(new DenyNullParametersAttribute());
            config.Filters.Add(new ModelValidationFilter());
            config.Filters.Add(new ElmahWebApiFilter());
        }
    }
}
