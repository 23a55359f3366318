/*
 * Read-only parameter lookup under api/parameters. GET {type} returns the repository's list for a
 * type. GET or HEAD {type}/{code} returns a single parameter, or 404 when the repository gives
 * null.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using SolriVex.Service.Models;
using SolriVex.Service.Models.Repositories;

namespace SolriVex.Service.Controllers
{
	[RoutePrefix("api/parameters")]
	public class ParametersController : ApiController
	{
		private readonly ParameterRepository paramRepo = new ParameterRepository();

		[HttpGet]
		[Route("{type}")]
		public List<Parameter> Get(string type)
		{
			return paramRepo.Get(type);
		}

		[HttpGet]
		[HttpHead]
		[Route("{type}/{code}")]
		public Parameter Get(string type, string code)
		{
			// Both segments are free strings with no route constraint.
			Parameter param = paramRepo.Get(type, code);

			if (param == null)
			{
				throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.NotFound, "Parameter not found"));
			}

			return param;
		}
	}
}
