/*
 * Exposes generic REST endpoints that forward HTTP requests to the DataAccessBase given to the
 * constructor, for one model type and its id type. Each action runs its work in a task started by
 * Task.Factory.StartNew and turns the outcome into a response: 200 with data for reads, 201 with a
 * Location header for creates, 400 with the model-state errors when binding or validation failed,
 * and 200 for updates and deletes.
 */
using SolriVex.Service.DataAccess;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Controllers;

namespace SolriVex.Service.Controllers
{
    public class DataAccessController<TIdType, TModelType> : ApiController
    {
        DataAccessBase<TIdType, TModelType> _dao;

        public DataAccessController(DataAccessBase<TIdType, TModelType> dao)
        {
            _dao = dao;
        }

        public virtual Task<HttpResponseMessage> Get()
        {
            return Task.Factory.StartNew(() =>
            {
                // Each query-string pair becomes a filter entry with its value typed as object,
                // and the whole sequence is handed to the data-access Get.
                var queryString = Request.GetQueryNameValuePairs().Select(p =>
                                                                     new KeyValuePair<string, object>(p.Key, p.Value));
                return Request.CreateResponse(HttpStatusCode.OK, _dao.Get(queryString));
            });

        }

        public virtual Task<HttpResponseMessage> Get(TIdType id)
        {
            return Task.Factory.StartNew(() =>
            {
                return Request.CreateResponse(HttpStatusCode.OK, _dao.Get(id));
            });

        }

        public virtual Task<HttpResponseMessage> Post([FromBody] TModelType value)
        {
            return Task.Factory.StartNew(() =>
            {
                // Validation is checked before anything reaches the data layer, so an invalid body
                // never gets as far as Add.
                if (!ModelState.IsValid)
                {
                    return Request.CreateErrorResponse(HttpStatusCode.BadRequest, ModelState);
                }

                TIdType newId = _dao.Add(value);

                // The Location header points at the new item, built from the DefaultApi route and
                // the id that Add returned.
                var response =
                    new HttpResponseMessage(HttpStatusCode.Created)
                    {
                        Headers =
                            {
                                Location =
                                    new Uri(Url.Link("DefaultApi", new { id = newId }))
                            }
                    };
                return response;
            });

        }

        public virtual Task<HttpResponseMessage> Put(TIdType id, [FromBody] TModelType value)
        {
            return Task.Factory.StartNew(() =>
            {

                if (!ModelState.IsValid)
                {
                    return Request.CreateErrorResponse(HttpStatusCode.BadRequest, ModelState);
                }

                _dao.Update(value);
                return Request.CreateResponse(HttpStatusCode.OK);
            });

        }

        public virtual Task<HttpResponseMessage> Delete(TIdType id)
        {
            return Task.Factory.StartNew(() =>
            {
                // Along with the id, the delete receives a date-time that ConcurrencyControl reads
                // from the current request.
                _dao.Delete(id, ConcurrencyControl.GetDateTimeFromRequest(Request));
                return Request.CreateResponse(HttpStatusCode.OK);
            });

        }

    }


}
