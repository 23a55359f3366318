/*
 * Web API surface for matters. Under api/matters it creates, updates, deletes and reads matters by
 * number or by search; V4 routes read CWA matters, folios, tasks, an upload URL and contact
 * details for one matter. MatterRepository and FolioRepository do the work, and most calls pass
 * them the caller's User.Identity.Name. The controller maps KeyNotFoundException to 404 and other
 * exceptions to 500 with their message. It also checks that the route id and body id agree on PUT,
 * and builds absolute links from the named routes MatterGet and GetFolioAttachment.
 */
using SolriVex.Models.Folio;
using SolriVex.Service.Filters;
using SolriVex.Service.Models;
using SolriVex.Service.Models.Repositories;
using SolriVex.Web.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;

namespace SolriVex.Service.Controllers
{
    /// <summary>
    /// Only actions with relative routes get this prefix; routes starting with ~ below replace it
    /// entirely.
    /// </summary>
    [RoutePrefix("api/matters")]

    public class MattersController : ApiController
    {
        /// <summary>
        /// Both repositories live as long as the controller instance, which Web API creates per
        /// request by default.
        /// </summary>
        private readonly MatterRepository _matterRepo = new MatterRepository();
        private readonly FolioRepository _folioRepository = new FolioRepository();

        [Route("")]
        public HttpResponseMessage Post(Matter matter)
        {
            // Starts as 201 and is changed to 500, with no Location header, when Add returns a
            // matter without a MatterNo.
            var response = new HttpResponseMessage(HttpStatusCode.Created);
            Matter outputMatter = null;
            try
            {
                outputMatter = _matterRepo.Add(matter, User.Identity.Name);
                if (outputMatter.MatterNo.HasValue)
                {
                    // Location is an absolute link through the MatterGet route; for example,
                    // MatterNo 1234 yields a URL ending in api/matters/1234.
                    response.Headers.Location = new Uri(Url.Link("MatterGet", new { matterNo = outputMatter.MatterNo.Value }));
                }
                else
                {
                    response.StatusCode = HttpStatusCode.InternalServerError;
                }
            }
            catch (System.Exception createException)
            {
                // Any exception while adding or building the link is answered as 500 carrying the
                // exception message.
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, createException.Message));
            }

            return response;
        }

        [Route("{matterNo:int}")]
        public HttpResponseMessage Put(int matterNo, Matter matter)
        {
            try
            {
                // The body must carry a MatterNo equal to the route's, and a missing one counts as
                // a mismatch. For example, PUT api/matters/12 with MatterNo 13 or null gets 400
                // before the repository is called.
                if (!matter.MatterNo.HasValue || matterNo != matter.MatterNo.Value)
                {
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.BadRequest, "Mismatched Ids."));
                }
                _matterRepo.Update(matter, User.Identity.Name);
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

        [Route("{matterNo:int}")]
        public HttpResponseMessage Delete(int matterNo)
        {
            try
            {
                // The caller's user name goes to the repository with the number; a
                // KeyNotFoundException from it means no such matter and becomes 404.
                _matterRepo.Delete(matterNo, User.Identity.Name);
            }
            catch (KeyNotFoundException ex)
            {
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.NotFound, ex.Message));
            }
            catch (System.Exception ex)
            {
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, ex.Message));
            }

            var response = new HttpResponseMessage(HttpStatusCode.OK);
            return response;
        }

        [AllowNullParameters]
        [Route("{matterNo:int}", Name = "MatterGet")]
        [HttpGet, HttpHead]
        public Matter Get(int matterNo,
                          string filterUser = null,
                          string filterUserCWA = null)
        {
            List<Matter> matters;
            try
            {
                // Uses the same repository call as GetBySearch, with the matter number set, the
                // search criteria null and maxRecords 0. filterUser and filterUserCWA come from
                // the query string.
                matters = _matterRepo.Get(matterNo, null, null, null, null, 0, filterUser, filterUserCWA);
            }
            catch (KeyNotFoundException ex)
            {
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.NotFound, ex.Message));
            }
            catch (System.Exception ex)
            {
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, ex.Message));
            }

            // An empty result is also 404, with a message naming the number; if several matters
            // come back, only the first is returned.
            if (matters.Count == 0)
            {
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.NotFound,
                    string.Format("Matter {0} not found", matterNo)));
            }

            return matters.First();
        }

        [AllowNullParameters]
        [Route("")]
        public List<Matter> GetBySearch(string clientId = null,
                                        string lawyer = null,
                                        string workType = null,
                                        string workUnit = null,
                                        int maxRecords = 0,
                                        string filterUser = null,
                                        string filterUserCWA = null)
        {
            // Every criterion is an optional query value, so GET api/matters with no query passes
            // null for the number and criteria and 0 for maxRecords.
            return _matterRepo.Get(null, clientId, lawyer, workType, workUnit, maxRecords, filterUser, filterUserCWA);
        }

        [Route("~/api/V4/matters/CwaMatters")]
        public IEnumerable<CwaMatter> GetCwaMatters()
        {
            // The result depends only on the caller's user name.
            return _matterRepo.GetCwaMatters(User.Identity.Name);
        }

        [Route("~/api/V4/matters/{matterNo:int}/Folios")]
        public IEnumerable<FolioDTO> GetMatterFolios(int matterNo)
        {
            // The Url is set on a clone rather than on mf. A folio with an empty or null Url gets
            // null; any other gets an absolute link to the GetFolioAttachment route with its Id as
            // folioNo. Select is deferred, so the clones are built when the response is enumerated
            // for serialisation.
            return _folioRepository.GetMatterFolios(matterNo, User.Identity.Name)
                .Select(mf =>
                {
                    var fc = mf.Clone();
                    fc.Url = string.IsNullOrEmpty(mf.Url) ? null : Url.Link("GetFolioAttachment", new { folioNo = mf.Id });
                    return fc;
                }
                );
        }


        [Route("~/api/V4/matters/{matterNo:int}/Tasks")]
        public IEnumerable<MatterTaskDto> GetMatterTasks(int matterNo)
        {
            return _matterRepo.GetMatterTasks(matterNo, User.Identity.Name);
        }


        [Route("~/api/V4/matters/{matterNo:int}/foliouploadurl")]
        public Uri GetUploadUrl(int matterNo)
        {
            // Asks for a Matter-container upload URL for this number, scoped to the caller, with
            // Constants.UrlAuthorizeTime passed as the time argument.
            return _folioRepository.GetUploadUrl(FolioContainerType.Matter, matterNo, User.Identity.Name, Constants.UrlAuthorizeTime);
        }


        [Route("~/api/V4/matters/{matterNo:int}/Contact")]
        public MatterContactDto GetMatterContact(int matterNo)
        {
            // Two separate repository reads; file upload is enabled exactly when IsMatterClosed
            // returns false.
            var lawyer = _matterRepo.GetMatterLawyer(matterNo, User.Identity.Name);
            var isClosed = _matterRepo.IsMatterClosed(matterNo, User.Identity.Name);
            return new MatterContactDto
            {
                Lawyer = lawyer,
                IsFileUploadEnabled = !isClosed
            };
        }
    }
}
