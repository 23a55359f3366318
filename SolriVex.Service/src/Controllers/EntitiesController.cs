/*
 * Exposes create, update, delete and read of entities under api/entities, passing each request to
 * one EntityRepository and turning its results and exceptions into status codes. Writes pass the
 * caller's identity name to the repository. Post builds its Location header from the route named
 * EntityGet, which is this class's Get action. A KeyNotFoundException becomes 404, and any other
 * exception becomes 500 carrying the exception message.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Description;
using SolriVex.Service.Models;
using SolriVex.Service.Models.Repositories;
using SolriVex.Service.Config;

namespace SolriVex.Service.Controllers
{
    [RoutePrefix("api/entities")]
    public class EntitiesController : ApiController
    {
        private EntityRepository entityRepo = new EntityRepository();

        [Route("")]
        public HttpResponseMessage Post(Entity entity)
        {
            HttpResponseMessage response = new HttpResponseMessage(HttpStatusCode.Created);
            try
            {
                // The entity returned by Add replaces the posted one, and its EntityID decides the
                // outcome. A non-empty ID gives 201 with a Location pointing at Get. An empty ID
                // leaves no Location and switches the status to 500.
                entity = entityRepo.Add(entity, User.Identity.Name);
                if (!String.IsNullOrEmpty(entity.EntityID))
                {
                    string uri = Url.Link("EntityGet", new {entityId = entity.EntityID});
                    response.Headers.Location = new Uri(uri);
                }
                else
                    response.StatusCode = HttpStatusCode.InternalServerError;

                return response;
            }
            catch (Exception e)
            {
                // Any exception from Add or from building the link ends here as 500 with the
                // exception message.
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, e.Message));

            }
        }

        [Route("{entityId}")]
        public HttpResponseMessage Put(string entityId, Entity entity)
        {
            try
            {
                // The body must carry an ID equal to the route's. String.Compare is
                // case-sensitive, so route a1 with body A1 gets 400, as does a body with no ID.
                if (String.IsNullOrEmpty(entity.EntityID) || String.Compare(entity.EntityID, entityId) != 0)
                {
                    throw new HttpResponseException(
                        Request.CreateErrorResponse(
                            HttpStatusCode.BadRequest,
                            "Mismatched Ids."));
                }
                entityRepo.Update(entity, User.Identity.Name);
            }
            catch (HttpResponseException)
            {
                // Sits before the general catch so the 400 above passes through unchanged instead
                // of being rewrapped as 500.
                throw;
            }
            catch (System.Collections.Generic.KeyNotFoundException e)
            {
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.NotFound, e.Message));
            }
            catch (Exception e)
            {
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, e.Message));
            }

            return new HttpResponseMessage(HttpStatusCode.OK);
        }
        
        [Route("{entityId}")]
        public HttpResponseMessage Delete(string entityId)
        {
            try
            {
                entityRepo.Delete(entityId, User.Identity.Name);
            }
            catch (System.Collections.Generic.KeyNotFoundException e)
            {
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.NotFound, e.Message));
            }
            catch (Exception e)
            {
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, e.Message));
            }

            return new HttpResponseMessage(HttpStatusCode.OK);
        }

        /// <summary>
        /// Post builds its Location URL from the route name EntityGet, so renaming it breaks Post.
        /// HEAD requests run the same lookup.
        /// </summary>
        [Route("{entityId}", Name = "EntityGet")]
        [HttpGet, HttpHead]
        public Entity Get(string entityId)
        {
            Entity entity;

            try
            {
                entity = entityRepo.Get(entityId);
            }
            catch (System.Collections.Generic.KeyNotFoundException e)
            {
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.NotFound, e.Message));
            }
            catch (Exception e)
            {
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, e.Message));
            }

            // A null result without an exception is also reported as 404, so both ways the
            // repository can signal a missing entity look the same to the client.
            if (entity == null)
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.NotFound, "Entity not found"));

            return entity;
        }
    }
}
