using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Dispatcher;
using System.Web.Http.Hosting;
using Newtonsoft.Json.Linq;
using SolriVex.Service;
using SolriVex.Service.Controllers;
using Xunit;

/// <summary>
/// The start-up's Web API registration (WebApiConfig.Register) in an in-memory server, with the generic data
/// access configured in the SQL Server stand-in's service_get_config.
/// </summary>
public class StartUpTests : IClassFixture<SqlServerFixture>
{
    private readonly SqlServerFixture _sql;

    public StartUpTests(SqlServerFixture sql)
    {
        _sql = sql;
    }

    [Fact]
    public void ConfiguredServicePathSelectsTheDataAccessControllerBehindTheAuthorizeFilter()
    {
        _sql.Execute("INSERT INTO Service_Config VALUES ('widgets', 'widgets', 'usp_widgets_get', '', '', '', '')");
        var config = new HttpConfiguration();
        WebApiConfig.Register(config);
        config.EnsureInitialized();
        using (var server = new HttpServer(config))
        using (var client = new HttpClient(server))
        {
            var request = new HttpRequestMessage(HttpMethod.Get, "http://localhost/api/widgets");
            request.Properties[HttpPropertyKeys.HttpRouteDataKey] = config.Routes.GetRouteData(request);
            var descriptor = config.Services.GetHttpControllerSelector().SelectController(request);
            Assert.Equal(typeof(DataAccessController<string, JObject>), descriptor.ControllerType);

            Assert.Equal(HttpStatusCode.Unauthorized, client.GetAsync("http://localhost/api/widgets").Result.StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, client.GetAsync("http://localhost/api/gadgets").Result.StatusCode);
        }
    }
}
