// Stand-in for the Web API help-page template's HelpController (Microsoft.AspNet.WebApi.HelpPage, a source package
// that no registry serves): only its index, which lists the service's API descriptions from ApiExplorer with the
// documentation of the configured provider (HelpPageConfig's XmlDocumentationProvider); its view is Views/Help/Index.aspx.
using System.Web.Http;
using System.Web.Mvc;

namespace SolriVex.Service.Areas.HelpPage.Controllers
{
    /// <summary>The controller that will handle requests for the help page.</summary>
    public class HelpController : Controller
    {
        public HelpController()
            : this(GlobalConfiguration.Configuration)
        {
        }

        public HelpController(HttpConfiguration config)
        {
            Configuration = config;
        }

        public HttpConfiguration Configuration { get; private set; }

        public ActionResult Index()
        {
            ViewBag.DocumentationProvider = Configuration.Services.GetDocumentationProvider();
            return View(Configuration.Services.GetApiExplorer().ApiDescriptions);
        }
    }
}
