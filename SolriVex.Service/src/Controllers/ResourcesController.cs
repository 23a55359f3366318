/*
 * Lists resources and reads one by its string number, with 404 when the repository returns null.
 * PUT updates a resource under the caller's user name. Any update failure other than the id check
 * comes back as 500 with the exception message.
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
	[RoutePrefix("api/resources")]
	public class ResourcesController : ApiController
	{
		private readonly ResourceRepository resRepo = new ResourceRepository();

		[HttpGet]
		[Route("")]
		public List<Resource> Get()
		{
			return resRepo.Get();
		}

		[HttpGet]
		[HttpHead]
		[Route("{resourceNo}", Name="ResourceGet")]
		public Resource Get(string resourceNo)
		{
			Resource resource = resRepo.Get(resourceNo);

			if (resource == null)
			{
				throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.NotFound, "Resource not found"));
			}

			return resource;
		}


		[HttpPut]
		[Route("{resourceNo}")]
		public HttpResponseMessage Put(string resourceNo, Resource updatedResource)
		{
			try
			{
				// A blank or whitespace body ResourceNo is accepted and treated as the route's. A
				// non-blank one must equal the route value ignoring case: route "ab1" with body
				// "AB1" passes, while "AB2" gets 400.
				if (!string.IsNullOrWhiteSpace(updatedResource.ResourceNo) && !resourceNo.Equals(updatedResource.ResourceNo, StringComparison.OrdinalIgnoreCase))
				{
					throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.BadRequest, "Mismatched Ids."));
				}
				// Overwrites the body id with the route value, so the repository receives the
				// resource named in the URL, in the route's casing.
				updatedResource.ResourceNo = resourceNo;
				resRepo.Update(updatedResource, User.Identity.Name);
			}
			catch (HttpResponseException)
			{
				throw;
			}
			catch (System.Exception updateException)
			{
				throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, updateException.Message));
			}

			var response = new HttpResponseMessage(HttpStatusCode.OK);
			return response;
		}

	}
}
