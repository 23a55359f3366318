/*
 * Lets any caller, signed in or not, end the forms-authentication session through GET api/logout,
 * which answers 204 with no body.
 */
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web.Security;

namespace SolriVex.Service.Controllers
{
	[AllowAnonymous]
	public class LoginController : ApiController
	{
		[HttpGet, Route("~/api/logout")]
		public HttpResponseMessage LogOut()
		{
			FormsAuthentication.SignOut();
			return Request.CreateResponse(HttpStatusCode.NoContent);
		}
	}
}
