/*
 * Serves the references of a matter under api/matters/{matterNo}/references: all of them for a
 * matter, one by id, and deletion by id with the caller's user name passed to the repository. A
 * KeyNotFoundException from the repository becomes 404 on single reads and deletes, and delete
 * answers any other exception with 500. Both responses carry the exception's message.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using SolriVex.Service.Models;
using SolriVex.Service.Models.Repositories;

namespace SolriVex.Service.Controllers
{
	[RoutePrefix("api/matters/{matterNo:int}/references")]
	public class MatterReferencesController : ApiController
	{
		private readonly MatterReferenceRepository
			matterRefRepo = new MatterReferenceRepository();

		[Route("")]
		public List<MatterReference> Get(int matterNo)
		{
			return matterRefRepo.GetByMatterNo(matterNo);
		}

		/// <summary>
		/// Named MatterReferenceGet so links can be generated to it with Url.Link; HEAD shares the
		/// lookup.
		/// </summary>
		[Route("{matterReferenceId:int}", Name = "MatterReferenceGet")]
		[HttpGet, HttpHead]
		public MatterReference Get(int matterNo, int matterReferenceId)
		{
			try
			{
				return matterRefRepo.Get(matterReferenceId);
			}
			catch (KeyNotFoundException ex)
			{
				throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.NotFound, ex.Message));
			}
		}

		[Route("{matterReferenceId:int}")]
		public HttpResponseMessage Delete(int matterNo, int matterReferenceId)
		{
			try
			{
				// Failures other than KeyNotFoundException still surface to the client, as a 500
				// with the message.
				matterRefRepo.Delete(matterReferenceId, User.Identity.Name);
			}
			catch (KeyNotFoundException ex)
			{
				throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.NotFound, ex.Message));
			}
			catch (System.Exception ex)
			{
				throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, ex.Message));
			}
			return new HttpResponseMessage(HttpStatusCode.OK);
		}
	}
}
