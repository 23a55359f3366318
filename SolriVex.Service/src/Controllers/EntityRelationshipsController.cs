using System;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Description;
using SolriVex.Service.Filters;
using SolriVex.Service.Models;
using SolriVex.Service.Models.Repositories;
using System.Collections.Generic;
using System.Linq;

namespace SolriVex.Service.Controllers
{
    [RoutePrefix("api/entityrelationships")]
    public class EntityRelationshipsController : ApiController
    {
        private EntityRelationshipsRepository _relationRepo = new EntityRelationshipsRepository();

        [Route("")]
        public HttpResponseMessage Post(EntityRelationship newRelationship)
        {
            // Exceptions from Add are not mapped to responses here; Web API's default error
            // handling applies.
            var relationshipId = _relationRepo.Add(newRelationship, User.Identity.Name);

            var response = Request.CreateResponse(HttpStatusCode.Created);
            // The anonymous property name must match the {relationshipId} route parameter, or
            // Url.Link cannot fill the template.
            response.Headers.Location = new Uri(Url.Link("EntityRelationshipGet", new { relationshipId }));

            return response;
        }

        [Route("{relationshipId}", Name = "EntityRelationshipGet")]
        [HttpGet, HttpHead]
        public EntityRelationship GetById(int relationshipId)
        {
            // Only the id filter is set; if several rows come back, the first one is returned.
            var relation = _relationRepo.Get(relationshipId, null, null, null).FirstOrDefault();
            if (relation == null)
            {
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.NotFound, "Entity relationship not found"));
            }

            return relation;
        }

        /// <summary>
        ///     Retrieves entity relationships based on search criteria.
        /// </summary>
        /// <param name="parentId">Filter on entity relationship parentID field. Can be entity Id or null.</param>
        /// <param name="childId">Filter on entity relationship childID field. Can be entity Id or null.</param>
        /// <param name="reasonId">Filter on entity relationship reasonID field.</param>
        [Route("")]
        [AllowNullParameters]
        public List<EntityRelationship> GetBySearch(string parentId = null, string childId = null, string reasonId = null)
        {
            // The id is null here, so the lookup goes by the three search filters, any of which
            // may be null.
            return _relationRepo.Get(null, parentId, childId, reasonId);
        }
    }
}
