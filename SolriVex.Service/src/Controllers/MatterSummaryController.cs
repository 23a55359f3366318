/*
 * Two routes over MatterSummaryRepository.Get. The plain one passes matterNo plus the userId,
 * systemType and resourceType query values straight through. The V4 one fixes these to the
 * signed-in user name, "C" and null, and turns an empty result into 404.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using SolriVex.Service.Models;
using SolriVex.Service.Models.Repositories;

namespace SolriVex.Service.Controllers
{
	[RoutePrefix("api/matters/{matterNo:int}/summary")]
	public class MatterSummaryController : ApiController
	{
		MatterSummaryRepository _repo = new MatterSummaryRepository();

		/// <summary>
		/// These three strings have no default values, so Web API selects this action only when the
		/// request supplies them.
		/// </summary>
		[Route("")]
		public List<MatterSummaryValue> Get(int matterNo, string userId,
			 string systemType, string resourceType)
		{
			return _repo.Get(matterNo, userId, systemType, resourceType);
		}
	}

	[RoutePrefix("api/v4/matters/{matterNo:int}/summary")]
	public class MatterSummaryV4Controller : ApiController
	{
		MatterSummaryRepository _repo = new MatterSummaryRepository();

		[Route("")]
		public List<MatterSummaryValue> Get(int matterNo)
		{
			var result = _repo.Get(matterNo, User.Identity.Name, "C", null);

			// An empty list is the only not-found signal; the plain route returns it unchanged.
			if (result.Count == 0)
			{
				throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.NotFound, string.Format("Matter {0} not found.", matterNo)));
			}

			return result;
		}

	}

}
