/*
 * Creates and reads new client enquiries under api/nce. POST adds one under the caller's user name
 * and answers 201 with a Location from the NCEGet route. GET or HEAD by number answers 404 when
 * the repository returns null.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using SolriVex.Service.Models;
using SolriVex.Service.Models.Repositories;

namespace SolriVex.Service.Controllers
{
	[RoutePrefix("api/nce")]
	public class NewClientEnquiryController : ApiController
	{
		private readonly NewClientEnquiryRepository 
			_nceRepo = new NewClientEnquiryRepository();

		[Route("")]
		public HttpResponseMessage Post(NewClientEnquiry newNce)
		{
			var enquiryNo = _nceRepo.Add(newNce, User.Identity.Name);

			var response = Request.CreateResponse(HttpStatusCode.Created);
			// The anonymous property name enquiryNo must match the route parameter for Url.Link to
			// fill it.
			response.Headers.Location = new Uri(Url.Link("NCEGet", new { enquiryNo }));
			return response;
		}

		[Route("{enquiryNo:int}", Name = "NCEGet"), HttpGet, HttpHead]
		public NewClientEnquiry Get(int enquiryNo)
		{
			var newNce = _nceRepo.Get(enquiryNo);

			if (newNce == null)
			{
				throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.NotFound, "New client enquiry not found"));
			}

			return newNce;
		}
	}
}
