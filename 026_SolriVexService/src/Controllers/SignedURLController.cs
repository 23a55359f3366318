using System.Web.Http;

namespace SolriVex.Service.Controllers
{
    [AllowAnonymous]
    public class SignedURLController : ApiController
    {
    }
}
