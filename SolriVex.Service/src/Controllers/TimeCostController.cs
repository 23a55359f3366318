/*
 * Carries the api/timeCost route prefix and a private TimeCostRepository created with each
 * controller instance.
 */
using System.Net.Http;
using System.Web.Http;
using SolriVex.Service.Models;
using SolriVex.Service.Models.Repositories;

namespace SolriVex.Service.Controllers
{
  [RoutePrefix("api/timeCost")]
  public class TimeCostController : ApiController
  {
    private readonly TimeCostRepository _costRepo = new TimeCostRepository();
  }
}
