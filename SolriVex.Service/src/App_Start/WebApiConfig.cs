using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Dispatcher;
using Newtonsoft.Json.Linq;
using SolriVex.Service.Config;
using SolriVex.Service.Controllers;
using SolriVex.DMS.Filters;
using SolriVex.Service.DataAccess;
using SolriVex.PracticeManagement.ApplicationService.Security;
using SolriVex.Web.Helpers;

namespace SolriVex.Service
{
    public static class WebApiConfig
    {
        public static void Register(HttpConfiguration config)
        {
            // This service's own controllers only: 016, whose file transfer pieces it takes, holds the DMS service's.
            config.Services.Replace(typeof(IAssembliesResolver), new ServiceAssemblies());
            config.MapHttpAttributeRoutes();
            config.Routes.MapHttpRoute("DefaultApi", "api/{controller}/{id}", new { id = RouteParameter.Optional });
            // A folio posted to a signed upload URL comes as the DMS service's uploads do (metadata and file, FileUpload<T>).
            config.Formatters.Insert(0, new SolriVex.DMS.FileUpload.FileUploadMediaTypeFormatter());

            // Every action needs a signed-in user unless it allows anonymous callers.
            config.Filters.Add(new AuthorizeAttribute());
            // The signed-in user's system access decides which routes of this service they may call.
            config.Filters.Add(new AuthorizationFilter(WebService.Integration));
            // A body that breaks its model's validation attributes (a required field missing) is refused with 400.
            config.Filters.Add(new ModelValidationFilter());

            config.Services.Replace(typeof(IHttpControllerSelector), new DataAccessControllerSelector(config));
        }
    }

    public class ServiceAssemblies : IAssembliesResolver
    {
        public ICollection<Assembly> GetAssemblies() => new[] { typeof(WebApiConfig).Assembly };
    }

    /// <summary>
    /// Gives "api/{servicePath}" of each LMServiceConfig.DataAccessConfigs row to the generic
    /// DataAccessController over a Dynamics object running that row's procedures; other
    /// requests are selected as usual.
    /// </summary>
    public class DataAccessControllerSelector : DefaultHttpControllerSelector
    {
        private readonly HttpConfiguration _configuration;

        public DataAccessControllerSelector(HttpConfiguration configuration) : base(configuration)
        {
            _configuration = configuration;
        }

        public override HttpControllerDescriptor SelectController(HttpRequestMessage request)
        {
            string controllerName = GetControllerName(request);
            var config = controllerName == null ? null
                : LMServiceConfig.DataAccessConfigs.FirstOrDefault(c => string.Equals(c.ServicePath, controllerName, System.StringComparison.OrdinalIgnoreCase));
            return config == null ? base.SelectController(request) : new DataAccessControllerDescriptor(_configuration, config);
        }

        private class DataAccessControllerDescriptor : HttpControllerDescriptor
        {
            private readonly DynamicsConfig _dynamicsConfig;

            public DataAccessControllerDescriptor(HttpConfiguration configuration, ConfigData config)
                : base(configuration, config.ServicePath, typeof(DataAccessController<string, JObject>))
            {
                _dynamicsConfig = new DynamicsConfig
                {
                    GetProc = config.GetProc,
                    GetByIdProc = config.GetByIdProc,
                    AddProc = config.AddProc,
                    UpdateProc = config.UpdateProc,
                    DeleteProc = config.DeleteProc,
                    TableForMetaMapping = config.TableForMeta
                };
            }

            public override IHttpController CreateController(HttpRequestMessage request)
            {
                string user = request.GetRequestContext()?.Principal?.Identity?.Name;
                return new DataAccessController<string, JObject>(new Dynamics(user, _dynamicsConfig));
            }
        }
    }
}
