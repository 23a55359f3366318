/*
 * Gates remoting calls by authentication and session freshness. MethodAllowedBeforeLogin lets a
 * fixed set of login, parameter and label methods run without a token. GetTokenFromRPCResult pulls
 * the forms ticket out of a login result, and LoginTokenValid checks it, then optionally tests
 * whether the session is still current. The session criteria come from the database row "PROADM"
 * and are cached in lock-guarded fields. OnRemoteCallReceived refreshes them, and
 * InvalidateExistingSessions writes new criteria both to the database and to the cache.
 */
using System;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Web.Security;
using System.Xml.Serialization;
using SolriVex.PracticeManagement.ApplicationService.Parameters;
using SolriVex.PracticeManagement.ApplicationService.Systems;
using SolriVex.PracticeManagement.DataSets;
using SolriVex.Sinks.CredentialsSinks;

namespace SolriVex.PracticeManagement.ApplicationService.Security
{
	/// <summary>
	/// Authentication management.
	/// </summary>
	public class CredentialSinkAuthManager : IAuthSessionManager
	{
		/// <summary>
		/// Refreshes the cached session criteria on every incoming call, though the database itself
		/// is read at most once per SessionTrackingUpdatePeriod.
		/// </summary>
		public void OnRemoteCallReceived()
		{
			UpdateSessionCriteriaFromDB();
		}
		
		public bool MethodAllowedBeforeLogin(IMessage message)
		{
			var methodMessage = message as IMethodMessage;
			var methodInfo = methodMessage?.MethodBase;

			// If they have not indicated the method - refuse the call.
			if (methodInfo == null)
				return false;

			// Both lists are merged below and checked the same way, so a method on either list
			// passes without login here.
			var allowedAlways = new[]
				{
					new { Type = typeof(SecurityManager), MethodName = "Login" },
					new { Type = typeof(SecurityManager), MethodName = "LoginWithSSPI" },
					new { Type = typeof(SecurityManager), MethodName = "LoginWithSamlToken" },
					new { Type = typeof(SecurityManager), MethodName = "LoginWithAzureSSOToken" },
				new { Type = typeof(SecurityManager), MethodName = "GetAuthenticationParameters" },
                new { Type = typeof(SystemManager), MethodName = "CheckVersions" },
				};
			var allowedBeforeLogin = new[]
				{
					new { Type = typeof(ParametersManager), MethodName = "SearchByParType" },
					new { Type = typeof(ParametersManager), MethodName = "SearchByParTypeAndCode" },
					new { Type = typeof(ParametersManager), MethodName = "UpdateParameters" },
					new { Type = typeof(SecurityManager), MethodName = "CountLicences" },
					new { Type = typeof(SecurityManager), MethodName = "GetAuthorisationKey" },
					new { Type = typeof(General.GeneralManager), MethodName = "GetLabels" },
					new { Type = typeof(General.GeneralManager), MethodName = "GetContextHelpMappings" },
					new { Type = typeof(General.GeneralManager), MethodName = "GetHelpStrings" }
				};
			var allMethods = allowedAlways.Concat(allowedBeforeLogin);

			// Anonymous types with identical property names and types share one type whose Equals
			// compares values, so this matches on declaring type plus name; every overload of a
			// listed name is therefore allowed.
			if (allMethods.Contains(new { Type = methodInfo.DeclaringType, MethodName = methodInfo.Name }))
				return true;

			return false;
		}

		public string GetTokenFromRPCResult(IMethodReturnMessage message)
		{
			// Only a SecurityDataSet return with at least one Login row yields a ticket; any other
			// return value gives null.
			var loginInfo = message.ReturnValue as SecurityDataSet;
			if (loginInfo != null && loginInfo.Login.Rows.Count > 0)
				return loginInfo.Login[0].w_forms_auth_ticket;

			return null;
		}
		
		/// <summary>
		/// Verify that they are logged in and that their session is current.
		/// </summary>
		public AuthResult LoginTokenValid(string token, bool checkSessionIsCurrent, out object authTokenData)
		{
			FormsAuthenticationTicket authTicket;
			var validToken = new LoginTokens().IsValid(token, out authTicket);

			// Let the caller access the ticket.
			authTokenData = new AuthTokenData(authTicket);
			
			// authTokenData is filled before this check, so callers get it even on failure; its
			// string form is "null" when no ticket came back.
			if (!validToken || authTicket == null)
				return AuthResult.InvalidToken;

			// The session id is the user name plus issue time to the second, the same string
			// InvalidateExistingSessions stores as the exempted session.
			if (checkSessionIsCurrent && !SessionValid(authTicket.IssueDate, authTokenData.ToString()))
			{
				return AuthResult.OldSession;
			}
			return AuthResult.OK;
		}
		
		public void InvalidateExistingSessions(object authTokenData)
		{
			lock (_lock)
			{
				// Update parameters in DB.
				var now = DateTime.Now;
				var dbKey = "PROADM";
                var dbParams = ExtensibleParameter.FromDatabase<SessionTrackingParameters>(dbKey);
				dbParams.EarliestAllowedSession = now;
				// The caller's own session is exempted, so invalidation only ends other sessions
				// issued before now.
				dbParams.SessionAllowedToContinue = authTokenData.ToString();
				dbParams.Save(dbKey);

				// Update local parameters directly to avoid a delay while waiting for the
				// next polling of the DB.
				_lastSessionTrackingUpdate = now;
				// Setting the local fields and timestamp here also postpones the next database
				// poll by one update period.
				_earliestAllowedSession = dbParams.EarliestAllowedSession;
				_sessionAllowedToContinue = dbParams.SessionAllowedToContinue;
			}
		}

		/// <summary>
		/// Wraps the decoded ticket; its string form serves as the session identifier compared in
		/// SessionValid.
		/// </summary>
		public class AuthTokenData
		{
			public AuthTokenData(FormsAuthenticationTicket formsAuthTicket)
			{
				Ticket = formsAuthTicket;
			}

			public FormsAuthenticationTicket Ticket { get; }

			public override string ToString()
			{
				if (Ticket == null)
					return "null";

				return $"UserName={Ticket.Name}, Issued={Ticket.IssueDate:s}";
			}
		}

		/// <summary>
		/// Verify that the specified session is still current.
		/// </summary>
		private bool SessionValid(DateTime sessionStartTime, string sessionId)
		{
			lock (_lock)
			{
				var earliestAcceptableTime = _earliestAllowedSession;
				// The cutoff is never earlier than midnight today: with a stored cutoff of
				// yesterday 10:00, a ticket issued yesterday 23:00 fails while one issued today
				// 08:00 passes. Before any database read the cutoff is DateTime.MinValue, so it
				// becomes midnight.
				var firstTimeUsedToday = DateTime.Today;
				if (earliestAcceptableTime < firstTimeUsedToday)
					earliestAcceptableTime = firstTimeUsedToday;
				
				// A ticket older than the cutoff still passes if its identifier equals the
				// exempted session.
				return sessionStartTime >= earliestAcceptableTime ||
					   sessionId == _sessionAllowedToContinue;
			}
		}

		/// <summary>
		/// Update session parameters.
		/// </summary>
		private void UpdateSessionCriteriaFromDB()
		{
			lock (_lock)
			{
				// Update the local settings on a regular basis.
				if (!_lastSessionTrackingUpdate.HasValue || _lastSessionTrackingUpdate.Value.Add(SessionTrackingUpdatePeriod) < DateTime.Now)
				{
					// The timestamp is set before the read, so a failing read is not retried until
					// the period has passed, and the previous cached values stay in use.
					_lastSessionTrackingUpdate = DateTime.Now;

					var dbKey = "PROADM";
                    var dbParams = ExtensibleParameter.FromDatabase<SessionTrackingParameters>(dbKey);
					var version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
					// A changed assembly version moves the stored cutoff to now and clears the
					// exemption, ending every session issued earlier.
					if (dbParams.AppServiceVersion != version)
					{
						dbParams.AppServiceVersion = version;
						dbParams.EarliestAllowedSession = DateTime.Now;
						dbParams.SessionAllowedToContinue = "";
						dbParams.Save(dbKey);
					}

					_earliestAllowedSession = dbParams.EarliestAllowedSession;
					_sessionAllowedToContinue = dbParams.SessionAllowedToContinue;
				}
			}
		}

		/// <summary>
		/// Caps database polling at once a second.
		/// </summary>
		static readonly TimeSpan SessionTrackingUpdatePeriod = TimeSpan.FromSeconds(1);

		/// <summary>
		/// Guards the three cached fields below, which are shared by the per-call refresh,
		/// SessionValid and InvalidateExistingSessions.
		/// </summary>
		private readonly object _lock = new object();
		private DateTime? _lastSessionTrackingUpdate;
		private DateTime _earliestAllowedSession;
		private string _sessionAllowedToContinue;
	}
}
