/*
 * Returns a matter template by its type string at api/matterTemplates/{templateType}, for GET and
 * HEAD. A KeyNotFoundException from the repository becomes 404 and any other exception becomes
 * 500, both carrying the exception message.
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
	[RoutePrefix("api/matterTemplates")]
	public class MatterTemplatesController : ApiController
	{
		private readonly MatterTemplateRepository 
			matterTemplateRepo = new MatterTemplateRepository();

		/// <summary>
		/// templateType has no constraint, so any single path segment matches.
		/// </summary>
		[Route("{templateType}"), HttpGet, HttpHead]
		public MatterTemplate Get(string templateType)
		{
			MatterTemplate result = new MatterTemplate();
			try
			{
				result = matterTemplateRepo.Get(templateType);
			}
			catch (KeyNotFoundException ex)
			{
				throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.NotFound, ex.Message));
			}
			catch (System.Exception ex)
			{
				throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, ex.Message));
			}

			return result;
		}
	}
}
