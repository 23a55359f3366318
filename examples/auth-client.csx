// Example for 011 (README): sign in, then create a login. The host is the stand-in's (stubs/AuthSignServer).
using PelvaNix.AuthClient.Requests;

var host = Environment.GetEnvironmentVariable("HOST") ?? "http://127.0.0.1:8085";
var signIn = Api.Authenticate(host, "client", "client-secret").ResourceOwnerFlow().Execute("admin", "secret");
Console.WriteLine("sign-in: " + signIn.StatusCode + ", token " + signIn.AccessToken);
var login = Api.CreateUser(host).SetCredentials("jane", "pa55word").SetName("Jane Citizen").SetEmail("jane@example.com").Execute(signIn.AccessToken);
Console.WriteLine("login: " + login.LoginId + " " + login.Username + " " + string.Join("; ", login.Errors));
