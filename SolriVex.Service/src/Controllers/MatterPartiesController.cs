/*
 * Serves the parties of a matter under api/matters/{matterNo}/parties: the whole list for a
 * matter, a single party by id, and deletion by id with the caller's user name passed to the
 * repository. Single reads and deletes turn the repository's KeyNotFoundException into 404, and
 * delete turns any other exception into 500. Both error responses carry the exception message.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using SolriVex.Service.Models;
using SolriVex.Service.Models.Repositories;

namespace SolriVex.Service.Controllers
{
	[RoutePrefix("api/matters/{matterNo:int}/parties")]
	public class MatterPartiesController : ApiController
	{
		private readonly MatterPartyRepository
		matterPartyRepo = new MatterPartyRepository();

		[Route("")]
		public List<MatterParty> Get(int matterNo)
		{
			return matterPartyRepo.GetByMatterNo(matterNo);
		}

		/// <summary>
		/// Named MatterPartyGet so Url.Link can address it; HEAD runs the same lookup as GET.
		/// </summary>
		[Route("{matterPartyId:int}", Name = "MatterPartyGet")]
		[HttpGet, HttpHead]
		public MatterParty Get(int matterNo, int matterPartyId)
		{
			try
			{
				return matterPartyRepo.Get(matterPartyId);
			}
			catch (KeyNotFoundException ex)
			{
				throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.NotFound, ex.Message));
			}
		}



		[Route("{matterPartyId:int}")]
		public HttpResponseMessage Delete(int matterNo, int matterPartyId)
		{
			try
			{
				matterPartyRepo.Delete(matterPartyId, User.Identity.Name);
			}
			catch (KeyNotFoundException ex)
			{
				throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.NotFound, ex.Message));
			}
			catch (System.Exception ex)
			{
				throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, ex.Message));
			}
			// Reached only when the repository call returned without throwing.
			return new HttpResponseMessage(HttpStatusCode.OK);
		}
	}
}
