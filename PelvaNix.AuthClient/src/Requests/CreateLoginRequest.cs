/*
 * Collects the fields for a new login through chained setters, then Execute posts them as JSON to
 * the host's client login endpoint with a bearer token and turns the reply into a
 * CreateLoginResponse. The async HTTP calls are blocked on, so Execute runs synchronously. A 400
 * reply yields field errors from ModelState. Any other status yields either the body's errors list
 * or the created login's data. Any exception is reported as a single error string rather than
 * thrown.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Linq;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using PelvaNix.AuthClient.Responses;

namespace PelvaNix.AuthClient.Requests
{
    public class CreateLoginRequest
    {
        /// <summary>
        /// Supplies only the Host used to build the endpoint address.
        /// </summary>
        private readonly BaseRequest _baseRequest;
        private string _username;
        private string _password;
        private string _name;
        private string _email;
        private string _phone;
        private bool _isAdmin;

        internal CreateLoginRequest(BaseRequest baseRequest)
        {
            _baseRequest = baseRequest;
        }

        public CreateLoginRequest SetCredentials(string username, string password)
        {
            // A null or empty string both raise ArgumentNullException. If this setter is never
            // called, the body carries null username and password.
            if (string.IsNullOrEmpty(username)) throw new ArgumentNullException(nameof(username));
            if (string.IsNullOrEmpty(password)) throw new ArgumentNullException(nameof(password));

            _username = username;
            _password = password;
            return this;
        }

        public CreateLoginRequest SetName(string name)
        {
            _name = name;
            return this;
        }

        public CreateLoginRequest SetEmail(string email)
        {
            _email = email;
            return this;
        }

        public CreateLoginRequest SetPhone(string phone)
        {
            _phone = phone;
            return this;
        }

        public CreateLoginRequest SetAdmin(bool isAdmin)
        {
            _isAdmin = isAdmin;
            return this;
        }

        public CreateLoginResponse Execute(string accessToken)
        {
            string uri = _baseRequest.Host.TrimEnd('/') + "/secure/api/v1/client/login";

            using (HttpClient client = new HttpClient())
            {
                // A request that runs past 60 seconds throws, and the catch below turns that into
                // an error response.
                client.Timeout = TimeSpan.FromSeconds(60.0);

                HttpRequestMessage httpRequest = new HttpRequestMessage(HttpMethod.Post, uri);
                httpRequest.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
                httpRequest.Content = new StringContent(JsonConvert.SerializeObject(new
                {
                    username = _username,
                    password = _password,
                    name = _name,
                    email = _email,
                    phone = _phone,
                    isAdmin = _isAdmin
                }));
                httpRequest.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                httpRequest.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                try
                {
                    var response = client.SendAsync(httpRequest);
                    // Wait blocks the calling thread. A failed send surfaces as an exception whose
                    // Message becomes the returned error.
                    response.Wait();
                    var reader = response.Result.Content.ReadAsStringAsync();
                    reader.Wait();
                    // Only status 400 is read as validation errors. Every other status, including
                    // server errors, takes the else branch.
                    if (response.Result.StatusCode == HttpStatusCode.BadRequest)
                    {
                        var obj = ((JObject)JsonConvert.DeserializeObject(reader.Result)).Value<dynamic>();
                        // A body such as {"ModelState":{"Email":["Invalid","Too long"]}} becomes
                        // the single error "Email: Invalid". Only the first message per key is
                        // kept, and an empty array gives "Email: ".
                        System.Collections.Generic.IDictionary<string, string[]> modelState = ((System.Collections.Generic.IDictionary<string, string[]>)(obj.ModelState.ToObject<System.Collections.Generic.IDictionary<string, string[]>>()));
                        return new CreateLoginResponse
                        {
                            Errors = modelState.Select(x => string.Format("{0}: {1}", x.Key, x.Value.Length > 0 ? x.Value[0] : string.Empty)).ToArray()
                        };
                    }
                    else
                    {
                        var obj = ((JObject)JsonConvert.DeserializeObject(reader.Result)).Value<dynamic>();
                        // A missing errors property counts as an empty list, so the reply is
                        // treated as a success.
                        string[] errors = (obj.errors ?? new Newtonsoft.Json.Linq.JArray()).ToObject<string[]>();
                        if (errors.Length == 0)
                        {
                            // The data values are dynamic and are converted to the property types
                            // at run time. A missing data object or a mismatched type throws and
                            // lands in the catch.
                            return new CreateLoginResponse
                            {
                                LoginId = obj.data.id,
                                PartyId = obj.data.partyId,
                                Username = obj.data.username,
                                Name = obj.data.name,
                                IsAdmin = obj.data.isAdmin,
                                Email = obj.data.email,
                                Phone = obj.data.phone
                            };
                        }
                        else
                        {
                            return new CreateLoginResponse { Errors = errors };
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Non-JSON bodies and missing ModelState also end here, leaving LoginId and
                    // the other fields unset.
                    var resp = new CreateLoginResponse();
                    resp.Errors = new string[] { ex.Message };
                    return resp;
                }

            }
        }

    }
}
