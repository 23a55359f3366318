/*
 * Exposes one configurable set of stored procedures as add, update, get and delete operations on
 * JSON objects. JSON input is turned into a key/value dictionary for the base procedure runners,
 * and result rows are turned back into JObjects. An operation whose procedure name is blank throws
 * NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolriVex.Service.DataAccess.DataMapping;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;
using System.Dynamic;
using SolriVex.Service.DataAccess.Exceptions;
using SolriVex.Sql;
using System.Data;

namespace SolriVex.Service.DataAccess
{
    /// <summary>
    /// Ids travel as strings and models as JObjects; the configuration passed in decides which
    /// procedures and mapping table are used.
    /// </summary>
    public class Dynamics : DataAccessBase<string, JObject>
    {
        private DynamicsConfig _config;

        public Dynamics(string userId, DynamicsConfig config)
            : base(userId)
        {
            _config = config;
        }

        public override string Add(JObject itemToAdd)
        {
            if (string.IsNullOrWhiteSpace(_config.AddProc))
            {
                throw new NotSupportedException();
            }

            // Each top-level property becomes one input pair; duplicate keys cannot occur because
            // JObject property names are unique.
            var parameters = itemToAdd.ToDictionary<KeyValuePair<string, JToken>, string, object>(x => x.Key, x => x.Value.ToObject(typeof(object)));
            return RunAddProc(_config.AddProc, parameters, _config.TableForMetaMapping);
        }

        public override void Update(JObject itemToUpdate)
        {
            if (string.IsNullOrWhiteSpace(_config.UpdateProc))
            {
                throw new NotSupportedException();
            }

            var parameters = itemToUpdate.ToDictionary<KeyValuePair<string, JToken>, string, object>(x => x.Key, x => x.Value.ToObject(typeof(object)));

            // The JSON must carry an "id" property when the update procedure declares p_id.
            RunUpdateProc(_config.UpdateProc, parameters, _config.TableForMetaMapping);
        }

        public override IEnumerable<object> Get(IEnumerable<KeyValuePair<string, object>> inputParams)
        {
            if (string.IsNullOrWhiteSpace(_config.GetProc))
            {
                throw new NotSupportedException();
            }

            var results = RunProc(_config.GetProc, inputParams, null, _config.TableForMetaMapping);

            // The conversion is deferred, so each JObject is built only when the returned sequence
            // is enumerated.
            var jObejctResults = results.Select(o => JObject.FromObject(o));

            return jObejctResults;
        }

        public override IEnumerable<JObject> Get(string id)
        {
            if (string.IsNullOrWhiteSpace(_config.GetByIdProc))
            {
                throw new NotSupportedException();
            }

            // An empty input means the procedure may declare only p_id and p_userid; any other
            // parameter causes the under-post exception.
            var results = RunProc(_config.GetByIdProc, new KeyValuePair<string, object>[]{}, id, _config.TableForMetaMapping);

            var jObejctResults = results.Select(o => JObject.FromObject(o));

            return jObejctResults;
        }

        public override void Delete(string itemToDelete, DateTime concurrencyControlDate)
        {
            if (string.IsNullOrWhiteSpace(_config.DeleteProc))
            {
                throw new NotSupportedException();
            }

            var parameters = new List<KeyValuePair<string, object>>();

            parameters.Add(new KeyValuePair<string, object>("p_id", itemToDelete));
            parameters.Add(new KeyValuePair<string, object>("p_changedate", concurrencyControlDate));

            // The p_id pair is skipped by the runner because p_id is bound from the id argument,
            // p_changedate is matched to the procedure's parameter ignoring case, and no mapping
            // table is passed.
            RunProc(_config.DeleteProc, parameters, itemToDelete);
        }
    }
}
