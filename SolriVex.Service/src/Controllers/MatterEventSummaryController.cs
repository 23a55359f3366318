/*
 * Answers GET api/matters/{matterno}/eventsummary with the event summaries that
 * MatterEventRepository returns for that matter number. A new repository is built for each call.
 */
using System.Collections.Generic;
using System.Web.Http;
using SolriVex.Service.Models;
using SolriVex.Service.Models.Repositories;

namespace SolriVex.Service.Controllers
{
  [Route("api/matters/{matterno}/eventsummary")]
  public class MatterEventSummaryController : ApiController
  {
    public List<MatterEventSummary> Get(int matterNo)
    {
      MatterEventRepository eventRepo = new MatterEventRepository();
      return eventRepo.GetEventSummary(matterNo);
    }
  }
}
