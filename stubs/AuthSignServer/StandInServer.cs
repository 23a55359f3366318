// Stand-in for the remote sign-in server and e-signing service that 011 (auth client) and 012 (signing
// client) call; neither can be had here. One small HTTP server on 127.0.0.1 that keeps what it was sent
// and answers from it. This file holds the sign-in calls (Bearer tokens for all else):
//   POST /connect/token                           password grant (Basic client credentials)
//   POST /secure/api/v1/client/login              create a login (Bearer token from /connect/token)
// StandInServer.Signing.cs holds the e-signing service's calls, StandInServer.Orders.cs the order service's.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AuthSignServer
{
    public sealed partial class StandInServer : IDisposable
    {
        public class Login
        {
            public int Id, PartyId;
            public string Username, Password, Name, Email, Phone;
            public bool IsAdmin;
        }

        private readonly HttpListener _listener = new HttpListener();
        private readonly ConcurrentDictionary<string, Login> _tokens = new ConcurrentDictionary<string, Login>();
        private int _nextId = 1000;

        public ConcurrentDictionary<string, Login> Logins { get; } = new ConcurrentDictionary<string, Login>();
        public string Url { get; }

        /// <summary>Listens on 127.0.0.1:port (0 takes a free port) with one login already there; each
        /// signer of a document is charged feePerSigner.</summary>
        public StandInServer(int port, string username, string password, decimal feePerSigner = 0)
        {
            FeePerSigner = feePerSigner;
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Url = "http://127.0.0.1:" + port;
            AddLogin(new Login { Username = username, Password = password, Name = username, IsAdmin = true });
            _listener.Prefixes.Add(Url + "/");
            _listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        private Login AddLogin(Login login)
        {
            login.Id = Interlocked.Increment(ref _nextId);
            login.PartyId = login.Id + 50000;
            return Logins.TryAdd(login.Username, login) ? login : null;
        }

        /// <summary>An access token for a login, as /connect/token gives it.</summary>
        public string IssueToken(string username)
        {
            var token = Guid.NewGuid().ToString("N");
            _tokens[token] = Logins[username];
            return token;
        }

        private void Listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = _listener.GetContext(); }
                catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(_ => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            int status;
            object reply;
            try
            {
                string body;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
                status = Route(context.Request, body, out reply);
            }
            catch (Exception ex)
            {
                status = 500;
                reply = new { Message = ex.Message };
            }
            var bytes = reply == null ? new byte[0] : reply as byte[] ?? Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(reply));
            context.Response.StatusCode = status;
            context.Response.ContentType = reply is byte[] ? "application/octet-stream" : "application/json";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private int Route(HttpListenerRequest request, string body, out object reply)
        {
            var path = request.Url.AbsolutePath.TrimEnd('/');
            var auth = request.Headers["Authorization"] ?? "";
            reply = null;

            if (request.HttpMethod == "POST" && path == "/connect/token")
            {
                if (!auth.StartsWith("Basic ")) { reply = new { error = "invalid_client" }; return 401; }
                var form = body.Split('&').Select(p => p.Split('=')).ToDictionary(p => WebUtility.UrlDecode(p[0]), p => WebUtility.UrlDecode(p.Length > 1 ? p[1] : ""));
                if (form.TryGetValue("grant_type", out var grant) && grant == "password" && form.TryGetValue("username", out var user)
                    && Logins.TryGetValue(user, out var login) && form.TryGetValue("password", out var password) && password == login.Password)
                {
                    reply = new { access_token = IssueToken(user), expires_in = 3600, token_type = "Bearer", refresh_token = Guid.NewGuid().ToString("N") };
                    return 200;
                }
                reply = new { error = "invalid_grant", error_description = "invalid username or password" };
                return 400;
            }

            if (path == "/orders" || path.StartsWith("/orders/")) return RouteOrders(request, path, auth, out reply);

            if (!auth.StartsWith("Bearer ") || !_tokens.ContainsKey(auth.Substring(7))) { reply = new { Message = "Authorization has been denied for this request." }; return 401; }

            if (request.HttpMethod == "POST" && path == "/secure/api/v1/client/login")
            {
                var json = JObject.Parse(body);
                var username = (string)json["username"];
                if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty((string)json["password"]))
                {
                    reply = new { ModelState = new Dictionary<string, string[]> { { "Username", new[] { "Username and password are required." } } } };
                    return 400;
                }
                var login = AddLogin(new Login { Username = username, Password = (string)json["password"], Name = (string)json["name"], Email = (string)json["email"], IsAdmin = (bool?)json["isAdmin"] ?? false });
                if (login == null)
                {
                    reply = new { ModelState = new Dictionary<string, string[]> { { "Username", new[] { "Username " + username + " is already taken." } } } };
                    return 400;
                }
                reply = new { errors = new string[0], data = new { id = login.Id, partyId = login.PartyId, username = login.Username, name = login.Name, isAdmin = login.IsAdmin, email = login.Email, phone = login.Phone } };
                return 200;
            }

            return RouteSigning(request, body, _tokens[auth.Substring(7)], out reply);
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
