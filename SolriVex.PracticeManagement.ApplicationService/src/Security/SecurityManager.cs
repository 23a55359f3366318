/*
 * Provides the application service's security operations: searching and maintaining security rows,
 * login and logout for several login systems, single sign-on through SAML, Azure JWT and Windows
 * SSPI, licence-key and override-password checks, and permission queries. Nearly every method
 * opens a connection through SqlManager, runs one stored procedure, wraps a SystemException in
 * ServiceException and closes the connection in finally. Saves that touch several rows share one
 * transaction: the public overloads begin and commit it, and the internal overloads only use it.
 * All sign-on paths map an account to a user id through GetUserIDFromOSUser and end in the private
 * Login, and static fields hold state shared by every instance.
 */
#region Using

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IdentityModel.Tokens;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Net.Http;
using System.Security.Claims;
using System.Security.Cryptography.X509Certificates;
using SolriVex.Common.ExtensionMethods;
using SolriVex.LogProvider;
using SolriVex.PracticeManagement.ApplicationService.Exception;
using SolriVex.PracticeManagement.ApplicationService.General;
using SolriVex.PracticeManagement.ApplicationService.Parameters;
using SolriVex.PracticeManagement.ApplicationService.Resources;
using SolriVex.PracticeManagement.ApplicationService.Security;
using SolriVex.PracticeManagement.DataSets;
using SolriVex.Protect;
using SolriVex.Sinks.CredentialsSinks;
using SolriVex.Sql;
using SolriVex.Sql.Statements;
using SolriVex.Sql.Tokens;
using NLog;
using NSspi;
using NSspi.Contexts;
using NSspi.Credentials;
using Parameter = SolriVex.Sql.Tokens.Parameter;
using Statement = SolriVex.Sql.Statements.Statement;

#endregion

namespace SolriVex.PracticeManagement.ApplicationService.Security
{
	public class SecurityManager : MarshalByRefObject
	{
		private readonly Logger _logger = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Builds a new one-row SecurityDataSet whose row has blank strings, enquiry flag "Y", id 0
		/// and the current local time, so none of its columns is DBNull. Rows.Add leaves the row in
		/// the Added state, so passing the set to UpdateSecurity sends it with action "Add".
		/// </summary>
		internal SecurityDataSet GetNewSecurityRecord()
		{
			SecurityDataSet.SecurityRow row = null;

			var ds = new SecurityDataSet();
			row = ds.Security.NewSecurityRow();

			row.sec_act_date = DateTime.Now;
			row.sec_act_user = "";
			row.sec_def_user = "";
			row.sec_enquiry = "Y";
			row.sec_ID = 0;
			row.sec_label = "";
			row.sec_program = "";
			row.sec_type = "";
			row.sec_user_id = "";

			ds.Security.Rows.Add(row);

			return ds;
		}

		/// <summary>
		/// Runs a prepared search procedure on a new connection and fills only the Security table
		/// of a new dataset. Any connection already on the command is replaced. Every
		/// SystemException, SqlException included, is rethrown as ServiceException.
		/// </summary>
		private SecurityDataSet ExecuteSearch(StoredProcStatement sp)
		{
			var ds = new SecurityDataSet();
			IDbConnection conn = null;
			try
			{
				conn = SqlManager.CreateConnection(true);
				
				var cmd = sp.Command;
				cmd.Connection = conn;
				DbDataAdapter adapter = SqlManager.CreateDataAdapter(cmd);
				// DbDataAdapter.Fill opens a closed connection and closes it again, but leaves an
				// open connection open, so finally checks the state before closing.
				adapter.Fill(ds.Security);
			}
			catch(System.SystemException ex)
			{
				throw new SolriVex.PracticeManagement.ApplicationService.Exception.ServiceException("Security Search Error", ex);
			}
			finally
			{
				if (conn != null)
				{
					if (conn.State.Equals(ConnectionState.Open))
					{
						conn.Close();
					}
				}
			}

			return ds;
		}

		/// <summary>
		/// Returns the security rows the search procedure yields for one user id, using the shared
		/// ExecuteSearch path. AutoLoginEmailEddress calls this overload.
		/// </summary>
		public SecurityDataSet SearchByUser(string user_id)
		{
			StoredProcStatement sp = new StoredProcStatement("usp_sys_sec_SearchByUser");
			sp.Parameters.Add(new Parameter("p_sec_user_id", user_id));

			return ExecuteSearch(sp);
		}

		
		/// <summary>
		/// Calls the same procedure as the one-argument overload, adds p_follow_default_to_user,
		/// and fills the dataset's SecurityDataTable through SqlHelper.FillDataTable with the given
		/// error text.
		/// </summary>
		public SecurityDataSet SearchByUser(string userId, bool followDefaultToUser)
		{
			var parameters = new Dictionary<string, object>
			{
				{ "p_sec_user_id", userId },
				{ "p_follow_default_to_user", followDefaultToUser }
			};

			return SqlHelper.FillDataTable<SecurityDataSet, SecurityDataSet.SecurityDataTable>("usp_sys_sec_SearchByUser", parameters, "Unable to fetch security settings by user");
		}
	
		/// <summary>
		/// Returns the security rows of one sec_type through the shared ExecuteSearch path.
		/// </summary>
		public SecurityDataSet SearchByType(string sec_type)
		{
			StoredProcStatement sp = new StoredProcStatement("usp_sys_sec_SearchByType");
			sp.Parameters.Add(new Parameter("p_sec_type", sec_type));

			return ExecuteSearch(sp);
		}
	
		/// <summary>
		/// Saves resource changes and then security changes inside one transaction, so both are
		/// committed together or both are rolled back on a SystemException.
		/// ResourcesManager.UpdateResources and the internal UpdateSecurity both receive the open
		/// transaction.
		/// </summary>
		public void CopyUser(SecurityDataSet dsSecurity, ResourcesDataSet dsResources, string actUser)
		{
			IDbConnection conn = null;
			IDbTransaction tran = null;
			try
			{
				conn = SqlManager.CreateConnection(true);
				// BeginTransaction needs an open connection, so the connection returned by
				// CreateConnection is used without a separate Open call.
				tran = conn.BeginTransaction();

				var resMgr = new ResourcesManager();
				resMgr.UpdateResources(dsResources, tran);

				UpdateSecurity(dsSecurity,actUser,tran);

				tran.Commit();
				
				return;
			}
			catch(System.SystemException ex)
			{
				try
				{
					// If CreateConnection or BeginTransaction failed, tran is still null here. The
					// NullReferenceException is a SystemException and the empty catch swallows it,
					// so the caller still receives the original error wrapped below.
					tran.Rollback();
				}
				catch(System.SystemException)
				{}

				string msgError = "Unable to copy user";
				throw new SolriVex.PracticeManagement.ApplicationService.Exception.ServiceException(msgError,ex);
			}
			finally
			{
				if (conn != null)
				{
					if (conn.State.Equals(ConnectionState.Open))
					{
						conn.Close();
					}
				}
			}
		}

		/// <summary>
		/// Saves security rows in a transaction of their own. The row work is delegated to the
		/// internal overload, and the commit happens only if every row call succeeded.
		/// </summary>
		public void UpdateSecurity(SecurityDataSet dsSecurity, string actUser)
		{
			IDbConnection conn = null;
			IDbTransaction tran = null;
			try
			{
				conn = SqlManager.CreateConnection(true);
				tran = conn.BeginTransaction();

				UpdateSecurity(dsSecurity,actUser,tran);
				
				tran.Commit();
				
				return;
			}
			catch(System.SystemException ex)
			{
				try
				{
					// A failing rollback, including one on a null tran, is ignored so that the
					// ServiceException always carries the original exception.
					tran.Rollback();
				}
				catch { }
				throw new SolriVex.PracticeManagement.ApplicationService.Exception.ServiceException("Unable to update security", ex);
			}
			finally
			{
				if (conn != null)
				{
					if (conn.State.Equals(ConnectionState.Open))
					{
						conn.Close();
					}
				}
			}
		}

		/// <summary>
		/// Saves security rows and then the search-login assignments for selectedResource in one
		/// transaction, so a failure in either step rolls back both.
		/// </summary>
		public void UpdateSecurity(SecurityDataSet dsSecurity, string actUser, List<SearchLogin> searchLogins, string selectedResource )
		{
			IDbConnection conn = null;
			IDbTransaction tran = null;
			try
			{
				conn = SqlManager.CreateConnection(true);
				tran = conn.BeginTransaction();

				UpdateSecurity(dsSecurity, actUser, tran);
				var resMgr = new ResourcesManager();
				resMgr.UpdateSearchLoginsToResources(searchLogins, selectedResource, tran);
				tran.Commit();
				return;
			}
			catch (System.SystemException ex)
			{
				try
				{
					tran.Rollback();
				}
				catch { }
				throw new SolriVex.PracticeManagement.ApplicationService.Exception.ServiceException("Unable to update security", ex);
			}
			finally
			{
				if (conn != null)
				{
					if (conn.State.Equals(ConnectionState.Open))
					{
						conn.Close();
					}
				}
			}
		}

		/// <summary>
		/// Sends each changed row to the database on the caller's transaction and picks the action
		/// from RowState. Added rows get "Add" and a fresh activity date, Modified rows get
		/// "Modify", Deleted rows go to DeleteSecurity, and Unchanged or Detached rows are skipped.
		/// Nothing is committed and AcceptChanges is never called here, so the caller owns the
		/// transaction and the dataset keeps its pending states.
		/// </summary>
		internal void UpdateSecurity(SecurityDataSet dsSecurity, string actUser, IDbTransaction tran)
		{
			// Returns without using the transaction when the dataset has no Security table.
			if (dsSecurity.Security == null)
			{
				return;
			}
			
			foreach(SecurityDataSet.SecurityRow row in dsSecurity.Security.Rows)
			{
				StoredProcStatement sp = null;

				string action = "";
				switch(row.RowState)
				{
					case DataRowState.Added:
						action = "Add";
						// Only new rows are stamped with the current time. Modified rows send the
						// sec_act_date they already hold.
						row.sec_act_date = DateTime.Now;
						break;

					case DataRowState.Modified:
						action = "Modify";
						break;

					case DataRowState.Deleted:
						// Column values of a Deleted row can't be read through the current
						// version. RejectChanges restores the original values and the Unchanged
						// state, so sec_ID and sec_act_date become readable for the delete.
						row.RejectChanges();
						// Only a positive sec_ID leads to a database delete. Any other row is just
						// restored in the dataset and skipped.
						if (row.sec_ID > 0)
						{
							DeleteSecurity(GeneralManager.GetDeleteDataSet(row.sec_ID, row.sec_act_date, actUser),tran);
						}
						continue;

					default:
						continue;
				}

				sp = new StoredProcStatement("gsp_sys_sec_Update");
				sp.Parameters.Add(new Parameter("p_action", action));
				sp.Parameters.Add(new Parameter("p_sec_act_date", row.sec_act_date));
				sp.Parameters.Add(new Parameter("p_sec_act_user", row.sec_act_user));
				// sec_enquiry and sec_label are read through the untyped indexer, so a DBNull
				// value is passed on as is instead of making the typed property throw
				// StrongTypingException.
				sp.Parameters.Add(new Parameter("p_sec_enquiry", row["sec_enquiry"]));
				sp.Parameters.Add(new Parameter("p_sec_id", row.sec_ID));
				sp.Parameters.Add(new Parameter("p_sec_label", row["sec_label"]));
				sp.Parameters.Add(new Parameter("p_sec_program", row.sec_program));
				sp.Parameters.Add(new Parameter("p_sec_type", row.sec_type));
				sp.Parameters.Add(new Parameter("p_sec_user_id", row.sec_user_id));

				var cmd = sp.Command;
				// The command runs on the transaction's own connection and must also have
				// Transaction set. SqlClient rejects a command on a connection with a pending
				// local transaction when the command isn't enlisted in it.
				cmd.Connection = tran.Connection;
				cmd.Transaction = tran;

				SqlManager.ExecuteNonQuery(cmd);
			}
		}

		/// <summary>
		/// Issues one delete procedure call per row of the DeleteDataSet, passing action "Delete",
		/// id, activity date and acting user on the caller's transaction. An empty DeleteDataSet
		/// issues nothing, and no commit happens here.
		/// </summary>
		internal void DeleteSecurity(DeleteDataSet dds, IDbTransaction tran)
		{
			foreach(DeleteDataSet.DeleteRow row in dds.Delete.Rows)
			{
				StoredProcStatement sp = new StoredProcStatement("gsp_sys_sec_Delete");
				sp.Parameters.Add(new Parameter("p_action","Delete"));
				sp.Parameters.Add(new Parameter("p_sec_act_date",row.act_date));
				sp.Parameters.Add(new Parameter("p_sec_act_user",row.act_user));
				sp.Parameters.Add(new Parameter("p_sec_id",row.id));

				var cmd = sp.Command;
				cmd.Connection = tran.Connection;
				cmd.Transaction = tran;

				SqlManager.ExecuteNonQuery(cmd);
			}
		}

		/// <summary>
		/// Loads, inside one transaction, every security row of type 'A', then deletes each row
		/// whose sec_label equals module, recording userid as the acting user, and commits. Every
		/// delete runs on the same transaction as the search.
		/// </summary>
		public void RemoveSoftdocsLicenses(string module, string userid)
		{
			IDbConnection conn = null;
			IDbTransaction tran = null;
			SecurityDataSet ds = new SecurityDataSet();
			try
			{
				conn = SqlManager.CreateConnection(true);
				tran = conn.BeginTransaction();

				StoredProcStatement sp = new StoredProcStatement("usp_sys_sec_SearchByType");
				sp.Parameters.Add(new Parameter("p_sec_type", 'A'));

				var cmd = sp.Command;
				cmd.Connection = conn;
				cmd.Transaction = tran;

				DbDataAdapter adapter = SqlManager.CreateDataAdapter(cmd);
				adapter.Fill(ds.Security);

				foreach ( SecurityDataSet.SecurityRow row in ds.Security.Rows )
				{
					// The comparison is ordinal and case-sensitive, so a module name that differs
					// only in letter case matches no rows.
					if ( module == row.sec_label )
					{
						DeleteSecurity(GeneralManager.GetDeleteDataSet(row.sec_ID, row.sec_act_date, userid), tran);
					}
				}
				
				tran.Commit();
				return ;
			}
			catch(System.SystemException ex)
			{
				throw new SolriVex.PracticeManagement.ApplicationService.Exception.ServiceException("Failed to remove the security records for " + module, ex);
			}
			finally
			{
				if (conn != null)
				{
					if (conn.State.Equals(ConnectionState.Open))
					{
						conn.Close();
					}
				}
			}
		}

		/// <summary>
		/// Fills the LoginHistory table for one user and passes LoginDate and MaxRecords to the
		/// procedure as parameters.
		/// </summary>
		public LoginHistoryDataSet GetLoginHistoryByUserID(string UserID, DateTime LoginDate, int MaxRecords)
		{
			IDbConnection conn = null;
			LoginHistoryDataSet ds = new LoginHistoryDataSet();

			try
			{
				conn = SqlManager.CreateConnection(true);
				StoredProcStatement sp = new StoredProcStatement("usp_sys_log_SearchByUserID");
				sp.Parameters.Add(new Parameter("p_log_userid", UserID));
				sp.Parameters.Add(new Parameter("p_log_date", LoginDate));
				sp.Parameters.Add(new Parameter("p_max_records", MaxRecords));
				
				var cmd = sp.Command;
				cmd.Connection = conn;
	
				DbDataAdapter adapter = SqlManager.CreateDataAdapter(cmd);
				adapter.Fill(ds.LoginHistory);

				return ds;
			}
			catch(System.SystemException ex)
			{
				throw new SolriVex.PracticeManagement.ApplicationService.Exception.ServiceException("Failed to get login history", ex);
			}
			finally
			{
				if (conn != null)
				{
					if (conn.State.Equals(ConnectionState.Open))
					{
						conn.Close();
					}
				}
			}
		}

		/// <summary>
		/// Calls the login-history update procedure with action "Disable" for one record id,
		/// passing UserID as w_login_user.
		/// </summary>
		public void DisableUserLogin(int RecordID, string UserID)
		{
			IDbConnection conn = null;
			
			try
			{
				conn = SqlManager.CreateConnection(true);
				StoredProcStatement sp = new StoredProcStatement("srvupd_login_hi");
				sp.Parameters.Add(new Parameter("w_action", "Disable"));
				sp.Parameters.Add(new Parameter("w_ID", RecordID));
				sp.Parameters.Add(new Parameter("w_login_user", UserID));
			
				var cmd = sp.Command;
				cmd.Connection = conn;
				SqlManager.ExecuteNonQuery(cmd);
				return;
			}
			catch(System.SystemException ex)
			{
				throw new SolriVex.PracticeManagement.ApplicationService.Exception.ServiceException("Failed to disable user login", ex);
			}
			finally
			{
				conn.Close();
			}
		}

		/// <summary>
		/// Uses the same procedure as DisableUserLogin with action "DisableAll" and w_ID fixed at
		/// 0.
		/// </summary>
		public void DisableAllLogins(string UserID)
		{
			IDbConnection conn = null;

			try
			{
				conn = SqlManager.CreateConnection(true);
				StoredProcStatement sp = new StoredProcStatement("srvupd_login_hi");
				sp.Parameters.Add(new Parameter("w_action", "DisableAll"));
				sp.Parameters.Add(new Parameter("w_ID", 0));
				sp.Parameters.Add(new Parameter("w_login_user", UserID));
			
				var cmd = sp.Command;
				cmd.Connection = conn;
				SqlManager.ExecuteNonQuery(cmd);
				return;
			}
			catch(System.SystemException ex)
			{
				throw new SolriVex.PracticeManagement.ApplicationService.Exception.ServiceException("Failed to disable all logins", ex);
			}
			finally
			{
				conn.Close();
			}
		}

		/// <summary>
		/// Looks up the parameter of type "00" and code "LOCK". If one exists, the first match is
		/// deleted with UserID as the acting user; if none exists, the call does nothing.
		/// </summary>
		public void AllowLogins(string UserID)
		{
			ParametersManager parsMgr = new ParametersManager();
			ParametersDataSet parsDs = parsMgr.SearchByParTypeAndCode("00", "LOCK", true);	

			if (parsDs.Parameters.Rows.Count > 0)
			{
				parsMgr.DeleteParameter(SolriVex.PracticeManagement.ApplicationService.General.GeneralManager.GetDeleteDataSet(parsDs.Parameters[0].Par_ID, parsDs.Parameters[0].par_act_date, UserID));
			}		
		}

		/// <summary>
		/// Returns sec_program from the first row of type '0' among the user's security rows, or
		/// null when there is none. With unmodified false, a backslash value is reordered, and
		/// Split with a count of 2 splits only at the first backslash: "a\b\c" becomes "b\c-a".
		/// </summary>
		public string AutoLoginEmailEddress(string user_id, bool unmodified)
		{
			SecurityDataSet ds = this.SearchByUser(user_id);
			DataRow[] rows = ds.Security.Select("sec_type = '0'");
			string retVar = null;

			if (rows.Length > 0)
			{
				SecurityDataSet.SecurityRow row = (SecurityDataSet.SecurityRow) rows[0];
				retVar = row.sec_program;
				if (unmodified)
				{
					return retVar;
				}

				// Windows NT login format (domain\name) is returned as name-domain
				if (retVar.Contains('\\'))
				{
					string[] tokens = retVar.Split(new char[] { '\\' }, 2);
					string domainName = tokens[0];
					string tag = tokens[1];
					retVar = tag+  "-" + domainName;
				}
			}
			return retVar;
		}

		private string GetUserIDFromOSUser(string windowsNTLogin)
		{
			IDbConnection conn = null;

			try
			{
				conn = SqlManager.CreateConnection( true );

				LMLogger.WriteDebugLog( "Fetching LM User for Windows Account: " + windowsNTLogin, this._logger, "GetUserIDFromOSUser" );

				var sp = new StoredProcStatement( "usp_sys_sec_SearchByOSUser" );
				sp.Parameters.Add( new Parameter( "p_os_user", windowsNTLogin ) );

				var cmd = sp.Command;
				cmd.Connection = conn;

				// Computed before the first query so that the exception filter can limit the retry
				// to UPN-style names.
				var upnFormat = windowsNTLogin.Contains( '@' );

				try
				{
					return (string)SqlManager.ExecuteScalar( cmd );
				}
				catch (SqlException ex) when ( ex.Message.Contains("authorised") && upnFormat )
				{
					// Perhaps user has domain/user format instead then, lets try that
				}

				var upnTokens = windowsNTLogin.Split( new[] { '@' }, 2 );
				var user = upnTokens[ 0 ];
				var fqdn = upnTokens[ 1 ];
				var domain = fqdn.Split( new[] { '.' }, 2 )[0];
				var windowsNetworkLogin = domain + @"\" + user;

				((SqlParameter)cmd.Parameters[0]).Value = windowsNetworkLogin;

				return (string) SqlManager.ExecuteScalar( cmd );
			}
			catch(System.SystemException ex)
			{
				throw new SolriVex.PracticeManagement.ApplicationService.Exception.ServiceException("Failed to login.", ex);
			}
			finally
			{
				if (conn != null)
				{
					if (conn.State.Equals(ConnectionState.Open))
					{
						conn.Close();
					}
				}
			}
		}

		/// <summary>
		/// Runs the mobile or web login procedure with an already hashed password. It returns two
		/// output parameters as strings: the security classes (size 128) and the journal number
		/// (size 9).
		/// </summary>
		public void MobileWebLogin(string user, string hashedPassword, string computerName, string domain, string version, out string secClasses, out string journalNo)
		{
			IDbConnection conn = null;

			try
			{
				conn = SqlManager.CreateConnection(true);
				var sp = new StoredProcStatement("srvsys_lwblogin");
				sp.Parameters.Add(new SolriVex.Sql.Tokens.Parameter("w_user_id", user));
				sp.Parameters.Add(new Parameter("w_password", hashedPassword));
				sp.Parameters.Add(new Parameter("w_computer_name", computerName));
				sp.Parameters.Add(new Parameter("w_domain", domain));
				sp.Parameters.Add(new Parameter("w_version", version));
				var secClassesParameter = new Parameter("w_sec_class", string.Empty, ParameterDirection.Output, 128 );
				sp.Parameters.Add(secClassesParameter);
				var journalParameter = new Parameter("w_jrnl_no", string.Empty, ParameterDirection.Output, 9);
				sp.Parameters.Add(journalParameter);
				var cmd = sp.Command;
				cmd.Connection = conn;
				// SqlClient fills output parameters only after the data reader is closed, so the
				// reader is closed at once, before the values are read.
				SqlManager.ExecuteReader(cmd).Close();
				var secClassesOutput = cmd.Parameters["@w_sec_class"] as IDataParameter;
				secClasses = secClassesOutput.Value.ToString();
				secClassesOutput = cmd.Parameters["@w_jrnl_no"] as IDataParameter;
				journalNo = secClassesOutput.Value.ToString();
				return;
			}
			catch(System.SystemException ex)
			{
				throw new SolriVex.PracticeManagement.ApplicationService.Exception.ServiceException("Failed to login", ex);
			}
			finally
			{
				if (conn != null)
				{
					if (conn.State.Equals(ConnectionState.Open))
					{
						conn.Close();
					}
				}
			}
		}

		/// <summary>
		/// Fills the Login table, not the Security table, of a new SecurityDataSet from the
		/// login-info procedure, passing select = 1.
		/// </summary>
		public SecurityDataSet GetSessionVariablesForUser(string username)
		{
			var parameters = new Dictionary<string, object>
			{
				{ "userId", username },
				{ "select", 1 }
			};
			return SqlHelper.FillDataTable<SecurityDataSet, SecurityDataSet.LoginDataTable>("usp_GetSecurityLoginInfo", parameters, "Unable to retrieve data");
		}

		/// <summary>
		/// Passes "N" as the password-check flag and tags the attempt as WindowsClient before
		/// calling the core Login.
		/// </summary>
		public SecurityDataSet Login(string lmUserID, string password, string computerName, string userName, string domain, string version)
		{
			return Login(lmUserID, password, "N", computerName, userName, domain, version, LoginSystem.WindowsClient);
		}

		public AuthenticationParameters GetAuthenticationParameters(string username = null)
		{
			// A null username is replaced by "unknown", so FromDatabase always receives a non-null
			// argument.
			username = username ?? "unknown";
			return ExtensibleParameter.FromDatabase<AuthenticationParameters>( username );
		}

		/// <summary>
		///     Authenticates the users SAML token and logs them into SolriVex if successful.
		/// </summary>
		/// <param name="machineName"></param>
		/// <param name="version"></param>
		/// <param name="token"></param>
		/// <returns></returns>
		public SecurityDataSet LoginWithSamlToken( string machineName, string version, string token )
		{
			_logger.Debug( "Validating SAML Token" );
			var principal = ValidateSamlToken( token );
			_logger.Debug( "SAML Token valid, retreiving LM user name" );
			var loginName = GetUserIDFromOSUser( principal );
			string domain, userName;
			GetWindowsDomainAndUserName( principal, out domain, out userName );
			_logger.Debug( "Logging in as " + loginName + ", " + userName + ", " + domain );

			var loginResult = Login( loginName, "", "N", machineName, userName, domain, version, LoginSystem.WindowsClient );

			return loginResult;
		}

		/// <summary>
		/// Parses the JWT with JwtSecurityTokenHandler.ReadJwtToken and signs in the account named
		/// by its "upn" claim through the same lookup and Login path as the SAML flow. A token that
		/// cannot be parsed becomes an AzureSSOException with a fixed message.
		/// </summary>
		public SecurityDataSet LoginWithAzureSSOToken( string machineName, string version, string azureToken )
		{
			var tokenHandler = new JwtSecurityTokenHandler();
			JwtSecurityToken token;
			try
			{
				token = tokenHandler.ReadJwtToken( azureToken );
			}
			catch ( System.Exception ex )
			{
				throw new AzureSSOException("Login Failure - invalid Azure token.",ex);
			}

			try
			{
				// Only a claim whose type is exactly "upn" is used. An absent claim or an empty
				// value throws, and the catch below logs it and rethrows it as AzureSSOException
				// with the same message.
				var principalClaim = token.Claims.FirstOrDefault( c => c.Type == "upn" );

				if (principalClaim == null)
				{
					throw new System.Exception( "Login Failure - authentication result did not return a valid claim." );
				}

				var principal = principalClaim.Value;

				if (principal.IsNullOrEmpty())
				{
					throw new System.Exception( "Login Failure - authentication result did not return a valid account." );
				}

				var loginName = GetUserIDFromOSUser(principal);
				string domain, userName;
				GetWindowsDomainAndUserName(principal, out domain, out userName);
				_logger.Debug("Logging in as " + loginName + ", " + userName + ", " + domain);

				var loginResult = Login(loginName, "", "N", machineName, userName, domain, version, LoginSystem.WindowsClient);

				return loginResult;
			}
			catch ( System.Exception ex )
			{
				LMLogger.WriteErrorLog( ex, "Error in Login with Azure Token", this._logger, "LoginWithAzureSSOToken" );
				throw new AzureSSOException(ex.Message,ex);
			}
		}

		/// <summary>
		/// Static, so thumbprints looked up by one SecurityManager serve all others. The
		/// parameterless GetAdfsAllowedCertificateThumbprints uses it with the current
		/// authentication parameters as key.
		/// </summary>
		private static readonly ADFSAllowedCertificateThumbprintCache _adfsAllowedCertificateThumbprintsCache = new ADFSAllowedCertificateThumbprintCache();
		/// <summary>
		/// Loads the current authentication parameters under the name "unknown" and passes the
		/// overload below as the factory to the cache's GetOrAdd.
		/// </summary>
		private IEnumerable<string> GetAdfsAllowedCertificateThumbprints()
		{
			var authOptions = GetAuthenticationParameters();
			return _adfsAllowedCertificateThumbprintsCache.GetOrAdd( authOptions, authOptions2 => GetAdfsAllowedCertificateThumbprints( authOptions2 ) );
		}

		/// <summary>
		/// A configured fixed thumbprint takes precedence and becomes the only allowed value.
		/// Otherwise the thumbprints of all signing certificates returned by
		/// ADFSUtils.GetSigningCertificates for the configured server name are allowed.
		/// </summary>
		private IEnumerable<string> GetAdfsAllowedCertificateThumbprints(AuthenticationParameters authOptions)
		{
			if (authOptions.AdfsParameters.ADFSServerFixedCertificateThumbPrint.IsNotNullOrEmpty())
			{
				return new[] { authOptions.AdfsParameters.ADFSServerFixedCertificateThumbPrint };
			}

			var certList = _adfsUtils.GetSigningCertificates( authOptions.AdfsParameters.ADFSServerName );
			var retVar = certList.Select( c => c.Thumbprint ).ToList();
			return retVar;
		}

		private readonly ADFSUtils _adfsUtils = new ADFSUtils();
		/// <summary>
		/// Fetches the allowed thumbprints, deserializes the XML token, validates it against those
		/// thumbprints and returns the value of the first claim whose type contains
		/// "/identity/claims/upn". Every failure, an absent claim included, is rethrown as a plain
		/// Exception with message "Login Failure" and the cause as inner exception. That is not a
		/// ServiceException, and it reaches LoginWithSamlToken's caller unwrapped.
		/// </summary>
		private string ValidateSamlToken(string tokenXml)
		{
			try
			{
				var allowedCertificateThumbprints = GetAdfsAllowedCertificateThumbprints( );
				var token = _adfsUtils.DeserializeXmlToken(tokenXml);
				var claims = _adfsUtils.ValidateSamlToken(token, allowedCertificateThumbprints);
				var claim = claims.Claims.FirstOrDefault(c => c.Type.Contains("/identity/claims/upn"));
				if (claim == null)
				{
					throw new System.Exception("Login Failure - ADFS certificate valid, but does not contain UPN claim");
				}
				return claim.Value;
			}
			catch (System.Exception ex)
			{
				throw new System.Exception("Login Failure", ex);
			}
		}

		/// <summary>
		/// Runs SAML validation against a candidate ADFS server without logging in, and reports the
		/// outcome through its return value and message instead of throwing. The loaded parameters
		/// get the candidate server name and a cleared fixed thumbprint, but they are not saved
		/// here. The uncached overload is called, so the static thumbprint cache is neither read
		/// nor filled.
		/// </summary>
		public bool TestLoginWithSamlToken(string serverName, string tokenXml, out string message, out string certificateThumbprint)
		{
			_logger.Debug("Testing SAML Login options");
			try
			{
				var token = _adfsUtils.DeserializeXmlToken(tokenXml);
				bool retreivedMetadata = true;
				string[] certificateThumbprints = null;
				try
				{
					AuthenticationParameters authOptions = GetAuthenticationParameters( );
					authOptions.AdfsParameters.ADFSServerName = serverName;
					authOptions.AdfsParameters.ADFSServerFixedCertificateThumbPrint = "";
					certificateThumbprints = GetAdfsAllowedCertificateThumbprints(authOptions).ToArray() ;
				}
				catch (System.Exception ex)
				{
					_logger.Debug(ex, "Failed retrieving ADFS server metadata");
				}
				// When the server's certificates could not be fetched, validation falls back to
				// the thumbprint of the certificate that signed the token. A signing token that
				// isn't an X509SecurityToken makes the cast throw, and the outer catch turns that
				// into false.
				if (certificateThumbprints == null)
				{
					retreivedMetadata = false;
					var certificate = ((X509SecurityToken) token.Assertion.SigningToken).Certificate;
					certificateThumbprints = new[] {certificate.Thumbprint};
				}
				var claims = _adfsUtils.ValidateSamlToken( token, certificateThumbprints );
				var claim = claims.Claims.FirstOrDefault(c => c.Type.Contains("/identity/claims/upn"));
				if (claim == null)
				{
					message = "Login Failure - ADFS certificate valid, but does not contain UPN claim";
					certificateThumbprint = null;
					return false;
				}
				// Three results are possible: false when the UPN claim is absent, true with a null
				// thumbprint when the server certificates were fetched, and true with the fallback
				// thumbprint returned through certificateThumbprint when they were not.
				if (retreivedMetadata)
				{
					message = "Successfully authenticated with ADFS server.";
					certificateThumbprint = null;
					return true;
				}
				message = "Successfully authenticated with ADFS server, however SolriVex Application Server could not retrieve ADFS server metadata. Authentication can continue with these settings, but ADFS certificate updates must be disabled or managed manually."  ;
				certificateThumbprint = certificateThumbprints.FirstOrDefault();
				return true;
			}
			catch (System.Exception ex)
			{
				_logger.Debug(ex, "Test SAML Login failure");
				message = "Login Failure:\r\n" + ex.Message;
				certificateThumbprint = null;
				return false;
			}
		}

		/// <summary>
		/// Static, so successive calls with the same loginAttemptId find the same server context
		/// whichever SecurityManager instance receives them.
		/// </summary>
		private static readonly WindowsLoginContexts _windowsLoginContexts =  new WindowsLoginContexts();
		/// <summary>
		/// Keeps the server credential together with the context built on it, so DisposeContext can
		/// release both.
		/// </summary>
		private class WindowsLoginContext
		{
			public ServerCurrentCredential ServerCred { get; set; }
			public ServerContext ServerContext { get; set; }
		}
		private class WindowsLoginContexts
		{
			private readonly ConcurrentDictionary<Guid, WindowsLoginContext> _loginContexts = new ConcurrentDictionary<Guid, WindowsLoginContext>();
			/// <summary>
			/// Returns the context for an attempt id. On first use it creates a Negotiate server
			/// credential and a server context that asks for replay detection, sequence detection
			/// and integrity.
			/// </summary>
			public ServerContext GetContext(Guid loginAttemptId)
			{
				var context = _loginContexts.GetOrAdd( loginAttemptId, _ =>  {
					var serverCred = new ServerCurrentCredential( "Negotiate" );
					var serverContext = new ServerContext( serverCred, NSspi.Contexts.ContextAttrib.ReplayDetect | NSspi.Contexts.ContextAttrib.SequenceDetect | NSspi.Contexts.ContextAttrib.AcceptIntegrity, false );
					return new WindowsLoginContext
					{
						ServerCred = serverCred,
						ServerContext = serverContext
					};
				} );
				return context.ServerContext;
			}

			/// <summary>
			/// Removes the pair and disposes the context before its credential. An id with no
			/// entry, for example on a second call, does nothing.
			/// </summary>
			public void DisposeContext( Guid loginAttemptId )
			{
				if ( _loginContexts.TryRemove( loginAttemptId, out var context ) )
				{
					context.ServerContext.Dispose( );
					context.ServerCred.Dispose( );
				}
			}
		}

		/// <summary>
		/// Performs one round of a Negotiate handshake per call. The client's token goes to the
		/// server context for loginAttemptId, and any reply token is returned in authDataToReturn
		/// for the next round. ContinueNeeded returns null with testComplete false. OK ends the
		/// handshake and, unless test is set, logs in as the authenticated Windows account. Any
		/// other status throws SSPIException.
		/// </summary>
		public SecurityDataSet LoginWithSSPI( string machineName, string version, Guid loginAttemptId, byte[] authData, out byte[] authDataToReturn, bool test, out bool testComplete)
		{
			var serverContext = _windowsLoginContexts.GetContext( loginAttemptId );

			try
			{
				var result = serverContext.AcceptToken( authData, out authDataToReturn );

				if ( result == SecurityStatus.OK )
				{
					testComplete = true;
					// The name is read before DisposeContext, because that call disposes the
					// context that supplies it.
					var userName = serverContext.ContextUserName; // domain\user
					_windowsLoginContexts.DisposeContext( loginAttemptId );

					// In test mode a finished handshake also returns null, so callers tell success
					// from ContinueNeeded only by testComplete being true.
					if (test)
						return null;

					var loginName = GetUserIDFromOSUser(userName);
					string domain, convertedUserName;
					GetWindowsDomainAndUserName(userName, out domain, out convertedUserName);

					var loginResult = Login(loginName, "", "N", machineName, convertedUserName, domain, version, LoginSystem.WindowsClient);

					return loginResult;
				}
				
				if ( result == SecurityStatus.ContinueNeeded )
				{
					testComplete = false;
					return null;
				}
				
				throw new SSPIException("Failed to invoke Initialize Windows Authentication Context", result);
			}
			catch (System.Exception ex) when ( test && Environment.GetEnvironmentVariable("SolriVexCloudServer").IsNotNullOrEmpty() )
			{
				throw new SingleSignOnException("Cannot use Windows integrated security with SolriVex cloud servers", ex);
			}
		}

		private void GetWindowsDomainAndUserName(string domainAndUserName, out string domain, out string userName)
		{
			domain = string.Empty;
			userName = String.Empty;
			var tokens = domainAndUserName.Split('\\');
			if (tokens.Length == 2)
			{
				domain = tokens[0];
				userName = tokens[1];
				return;
			}

			tokens = domainAndUserName.Split('@');
			if (tokens.Length == 2)
			{
				userName = tokens[0];
				domain = tokens[1];
				return;
			}
			Trace.Assert(tokens.Length == 2, "Windows domain names are expected to be in Domain\\user or user@domain format");
		}

		/// <summary>
		/// Fixes the password-check flag to "N" and converts logSys to its code before calling the
		/// core Login.
		/// </summary>
		public SecurityDataSet Login(string userID, string password, string computerName, string computerUser, string computerDomain, string version, LoginSystem logSys)
		{
			return Login(userID, password, "N", computerName, computerUser, computerDomain, version, logSys);
		}

		/// <summary>
		/// Fixes the password-check flag to "N" and passes the logSys string on without checking it
		/// against the code table below.
		/// </summary>
		public SecurityDataSet Login(string userID, string password, string computerName, string computerUser, string computerDomain, string version, string logSys)
		{
			return Login(userID, password, "N", computerName, computerUser, computerDomain, version, logSys);
		}

		/// <summary>
		/// Only WindowsClient has an explicit value (0), and the other members follow in
		/// declaration order, so reordering them changes their numbers.
		/// </summary>
		public enum LoginSystem
		{
			WindowsClient = 0,
			Outlook,
			ClientWebAccess,
			iBench,
			BringUpWebBench,
			DMS
		}

		/// <summary>
		/// Two-way table between LoginSystem values and the short codes sent as w_login_system.
		/// Each of the six members and each code appears exactly once, so both lookups below find
		/// at most one match. A new enum member needs an entry here, or LoginSystemToString throws
		/// for it.
		/// </summary>
		private static List<Tuple<LoginSystem,string>> _loginSystemStrings = new List<Tuple<LoginSystem, string>>
        {
            new Tuple<LoginSystem, string>( LoginSystem.ClientWebAccess, "CWA" ),  
            new Tuple<LoginSystem, string>( LoginSystem.iBench, "IBENCH" ),
            new Tuple<LoginSystem, string>( LoginSystem.Outlook, "OUT" ),
            new Tuple<LoginSystem, string>( LoginSystem.WindowsClient, "WIN" ),
            new Tuple<LoginSystem, string>( LoginSystem.BringUpWebBench, "BUPBENCH" ),
            new Tuple<LoginSystem, string>( LoginSystem.DMS, "DMS" ),
        };
		
		/// <summary>
		/// Throws ApplicationException for a value without an entry, such as an integer cast to
		/// LoginSystem outside the declared members.
		/// </summary>
		public static string LoginSystemToString( LoginSystem logSys )
		{
			var matches = _loginSystemStrings.Where( l => l.Item1 == logSys );
			if (matches.Count() == 0)
				throw new ApplicationException("Unknown login system: " + logSys.ToString());
			var logSysAsString = matches.First().Item2;
			return logSysAsString;
		}

		/// <summary>
		/// The match is case-insensitive, so "win" and "WIN" both give WindowsClient. A code that
		/// isn't in the table throws ApplicationException.
		/// </summary>
		public static LoginSystem LoginSystemFromString( string logSys )
		{
			var matches = _loginSystemStrings.Where( l => l.Item2.Equals( logSys, StringComparison.OrdinalIgnoreCase ) );
			if (matches.Count() == 0)
				throw new ApplicationException("Unknown login system: " + logSys.ToString());
			var logSysAsString = matches.First().Item1;
			return logSysAsString;
		}

		/// <summary>
		/// Converts the enum to its code so that every login path ends in the string-based core
		/// Login.
		/// </summary>
		private SecurityDataSet Login(string lmUserID, string password, string checkPassword, string computerName, string userName, string domain, string version, LoginSystem logSys)
		{
			return Login(lmUserID, password, checkPassword, computerName, userName, domain, version, LoginSystemToString(logSys));
		}

		/// <summary>
		/// Per-instance tracker. Login consults it before and after each attempt, and the
		/// failed-login methods at the end of the class delegate to it.
		/// </summary>
		private readonly FailedLoginsTracker _failedLoginsTracker = new FailedLoginsTracker();
		/// <summary>
		/// Issues the ticket stored in w_forms_auth_ticket on a returned login row.
		/// </summary>
		private readonly LoginTokens _loginTokens = new LoginTokens();

		/// <summary>
		/// Shortens computer name, user name and domain to 30 characters, stops early when the
		/// tracker reports a lockout, then runs the login procedure into the Login table.
		/// Afterwards the organisation licence parameter is checked, and a key mismatch, an empty
		/// licence date or a licence date before today fails the login. When a SystemException is
		/// caught, the tracker's TooManyFailedLogins decides whether its message replaces the
		/// generic "Failed to login".
		/// </summary>
		private SecurityDataSet Login(string lmUserID, string password, string checkPassword, string computerName, string userName, string domain, string version, string logSys)
		{
			IDbConnection conn = null;
			var ds = new SecurityDataSet();

			//Maximum length of computer_name is 30 - truncate if longer
			if (computerName.Length > 30)
			{
				computerName = computerName.Substring(0, 30);
			}
			// Maximum length of user_name is 30 - truncate if longer
			if (userName.Length > 30)
			{
				userName = userName.Substring(0, 30);
			}
			// Maximum length of domain is 30 - truncate if longer
			if (domain.Length > 30)
			{
				domain = domain.Substring(0, 30);
			}

			// Check for too many failed login attempts
			string lockMessage;
			// Checked before any database work, so a locked-out user gets the tracker's message,
			// with no inner exception, and the login procedure never runs.
			if (_failedLoginsTracker.UserStillLockedOutFromPreviousFailedAttempts(lmUserID, out lockMessage))
			{
				throw new ServiceException(lockMessage, null);
			}

			try
			{
				conn = SqlManager.CreateConnection(true);
				var sp = new StoredProcStatement("srvsys_alogin");
				sp.Parameters.Add(new Parameter("w_userid", lmUserID));
				sp.Parameters.Add(new Parameter("w_password", password));
				sp.Parameters.Add(new Parameter("w_password_check", checkPassword));
				sp.Parameters.Add(new Parameter("w_computer_name", computerName));
				sp.Parameters.Add(new Parameter("w_user_name", userName));
				sp.Parameters.Add(new Parameter("w_domain", domain));
				sp.Parameters.Add(new Parameter("w_version", version));
				sp.Parameters.Add(new Parameter("w_login_system", logSys));
				var cmd = sp.Command;
				cmd.Connection = conn;

				var adapter = SqlManager.CreateDataAdapter(cmd);
				adapter.Fill(ds.Login);

				// An empty result isn't treated as an error here: the dataset comes back without
				// Login rows as long as the licence check passes.
				if (ds.Login.Rows.Count > 0)
				{
					ds.Login[0].w_user_id = lmUserID;
					ds.Login[0].w_forms_auth_ticket = _loginTokens.Create(lmUserID);
				}

				// check license authorisation validity against database
				var parameterManager = new ParametersManager();
				// Parameters[0] expects the "00"/"ORG" row to exist. Without it the indexer
				// throws, and the catch below reports the attempt as a failed login.
				SolriVex.PracticeManagement.DataSets.ParametersDataSet parametersDataSet = parameterManager.SearchByParTypeAndCode("00", "ORG");
				SolriVex.PracticeManagement.DataSets.ParametersDataSet.ParametersRow
					parameterRow = parametersDataSet.Parameters[0];
				int licenseKey = 0;
				// A blank or non-numeric Par_Acct1 leaves licenseKey at 0, so the check then fails
				// unless the recomputed key is also 0.
				try { licenseKey = int.Parse(parameterRow.Par_Acct1); }
				catch { }

				// The stored key must equal the key recomputed from the licence row: Par_Num3 as
				// agreement, Par_Date, par_details_1 as web users, Par_Num1 as users,
				// par_details_3 (blank counts as 0), Par_Num2 and the module list par_details7. A
				// licence date equal to today still passes.
				if (!licenseKey.Equals(
						GetAuthorisationKey(
							decimal.ToInt32(parameterRow.Par_Num3),
							parameterRow.Par_Date,
							int.Parse(parameterRow.par_details_1),
							decimal.ToInt32(parameterRow.Par_Num1),
							parameterRow.par_details_3 == "" ? 0 : int.Parse(parameterRow.par_details_3),
							parameterRow.Par_Num2,
							parameterRow.par_details7)) ||
				    parameterRow.IsPar_DateNull() ||
				    (parameterRow.Par_Date < DateTime.Today))
				{
					throw new ServiceException("WARNING:  Product authorisation details require updating");
				}
				
				return ds;
			}
			catch (System.SystemException ex)
			{
				string message;
				if (_failedLoginsTracker.TooManyFailedLogins(lmUserID, out message)) // could be the attempt that increases it to max
				{
					throw new ServiceException(message, null);
				}

				throw new ServiceException("Failed to login", ex);
			}
			finally
			{
				if (conn != null)
				{
					if (conn.State.Equals(ConnectionState.Open))
					{
						conn.Close();
					}
				}
			}
		}

		public void UpdateLoginHistory(string lmUserID, string computerName, string winUserName, string domain, string version, LoginSystem logSys)
		{
			UpdateLoginHistory(lmUserID, computerName, winUserName, domain, version, LoginSystemToString(logSys));
		}

		/// <summary>
		/// outlookMode true records the Outlook code, and false records the WindowsClient code.
		/// </summary>
		public void UpdateLoginHistory(string lmUserID, string computerName, string winUserName, string domain, string version, bool outlookMode)
		{
			LoginSystem outLogin = outlookMode ? LoginSystem.Outlook : LoginSystem.WindowsClient;
			UpdateLoginHistory(lmUserID, computerName, winUserName, domain, version, LoginSystemToString(outLogin));
		}

		/// <summary>
		/// Records one login-history entry through SqlHelper, passing logSys unchanged as
		/// p_login_system.
		/// </summary>
		public void UpdateLoginHistory(string lmUserID, string computerName, string winUserName, string domain, string version, string logSys)
		{
			var parameters = new Dictionary<string, object>
						{
							{ "p_userid", lmUserID },
							{ "p_computer_name", computerName },
							{ "p_win_user_name", winUserName },
							{ "p_domain", domain },
							{ "p_version", version },
							{ "p_login_system", logSys },
						};
			SqlHelper.ExecuteNonQuery("srvupd_LoginHistory", parameters, "Unable to execute query");
		}

		/// <summary>
		/// Sets process-wide state: the credential sink's session manager, and a session token for
		/// the document-management HTTP client created under the name "AppServer" with a 365-day
		/// lifetime.
		/// </summary>
		public static void InitializeRemotingSecurity()
		{
			SolriVex.Sinks.CredentialsSinks.CredentialsServerSink.AuthSessionManager = new CredentialSinkAuthManager();

			var tokenMgr = new LoginTokens();

			SolriVex.DocumentManagement.Client.Http.DmsClient.SetSessionToken(tokenMgr.Create("AppServer", TimeSpan.FromDays(365)));
		}

		/// <summary>
		/// Returns the ORG licence key joined by '|' to the current local time, encrypted for use
		/// in a URL. MembersSiteLogin splits this shape on '|' and checks the time part.
		/// </summary>
		public string CreateClientWebKey()
		{
			ParametersManager pMgr = new ParametersManager();

			string authorisationKey = pMgr.GetParAcct1("00", "ORG");
			if (string.IsNullOrEmpty(authorisationKey))
			{
				throw new ServiceException("License parameter has not been set.");
			}

			// Both DateTime.ToString here and DateTime.Parse in MembersSiteLogin use the current
			// culture, so the two sides need compatible culture settings for the timestamp to
			// parse.
			string timeStamp = authorisationKey + "|" + DateTime.Now.ToString();
			timeStamp = Cryptography.EncryptForUrl(timeStamp);
			return timeStamp;
		}

		/// <summary>
		/// Serializable result of MembersSiteLogin. Failures are reported through LoginOK,
		/// CriticalError and Error rather than by throwing.
		/// </summary>
		[Serializable]
		public class MembersSiteLoginResult
		{
			public bool LoginOK { get; set; }
			public bool CriticalError { get; set; }
			public System.Exception Error { get; set; }
			public string UserName { get; set; }
			public string DisplayName { get; set; }
			public string UserEmail { get; set; }
			public string Phone { get; set; }
			public int RequestsUnread { get; set; }
			public int RequestsTotal { get; set; }
			public string AuthorisationKey { get; set; }

			public MembersSiteLoginResult()
			{
				LoginOK = false;
				CriticalError = false;
				Error = null;
			}

			/// <summary>
			/// Builds key|value pairs separated by "||". Requests are written as unread/total, so 3
			/// unread of 10 gives "Requests|3/10". Key is a freshly encrypted
			/// AuthorisationKey|timestamp in the same shape CreateClientWebKey produces.
			/// </summary>
			public string SerializeForMembersSite()
			{
				return string.Format("user_login|{0}||display_name|{1}||user_email|{2}||Phone|{3}||Requests|{4}||Key|{5}", UserName, DisplayName, UserEmail, Phone,
					RequestsUnread.ToString() + "/" + RequestsTotal.ToString(), Cryptography.EncryptForUrl(AuthorisationKey + "|" + DateTime.Now));
			}
		}

		/// <summary>
		/// Reports every failure inside the try through the result rather than throwing. A
		/// non-blank key is decrypted and its timestamp checked before any database call, and a
		/// blank key sends an empty string as p_key. The first row of the procedure's result fills
		/// the user fields. No row, or a non-SQL error, is critical. A SqlException is critical
		/// only at class 16 or above.
		/// </summary>
		public MembersSiteLoginResult MembersSiteLogin(string computerName, string domain, string version, string key, string username = "", string password = "" )
		{
			MembersSiteLoginResult retValue = new MembersSiteLoginResult();
			IDbConnection conn = null;

			try
			{
				string decryptedKey = string.Empty;
				if (!string.IsNullOrWhiteSpace(key))
				{
					try
					{
						decryptedKey = Cryptography.Decrypt(key);
					}
					catch (System.Exception ex)
					{
						throw new ApplicationException("Key decryption error: " + ex.Message, ex);
					}

					string[] tokens = decryptedKey.Split('|');
					decryptedKey = tokens[0];
					// A decrypted value without '|' makes tokens[1] throw, and so does an
					// unparsable time. Both land in the outer catch as critical errors.
					var timestamp = DateTime.Parse(tokens[1]);
					// TimeSpan.Days is the whole-day part, truncated toward zero. A gap of 23
					// hours 59 minutes gives 0 and passes, while exactly 24 hours gives 1 and is
					// rejected as a non-critical failure.
					if (Math.Abs(timestamp.Subtract(DateTime.Now).Days) >= 1)
					{
						retValue.LoginOK = false;
						retValue.CriticalError = false;
						retValue.Error = new ApplicationException(string.Format("Timestamp '{0}' failed comparison against current time '{1}'.", timestamp.ToString(), DateTime.Now.ToString()));
						return retValue;
					}
				}


				conn = SqlManager.CreateConnection(true);
				var sp = new StoredProcStatement("srvsys_login_members_site");
				sp.Parameters.Add(new Parameter("p_key", decryptedKey));
				sp.Parameters.Add(new Parameter("p_login", username));
				sp.Parameters.Add(new Parameter("p_password", password));
				sp.Parameters.Add(new Parameter("p_version", version));
				sp.Parameters.Add(new Parameter("p_computer_name", computerName));
				sp.Parameters.Add(new Parameter("p_domain", domain));

				var cmd = sp.Command;
				cmd.Connection = conn;

				try
				{
					using (var reader = SqlManager.ExecuteReader(cmd))
					{
						if (reader.Read())
						{
							retValue.UserName = reader.GetString(0);
							retValue.DisplayName = reader.GetString(1);
							retValue.UserEmail = reader.GetString(2);
							retValue.Phone = reader.GetString(3);
							retValue.RequestsUnread = reader.GetInt32(4);
							retValue.RequestsTotal = reader.GetInt32(5);
							retValue.AuthorisationKey = reader.GetString(6);
							retValue.LoginOK = true;
						}
						else
						{
							retValue.LoginOK = false;
							retValue.CriticalError = true;
							retValue.Error = new System.Exception("Login members error - No row returned");
						}
					}
				}
				catch (SqlException sqlEx)
				{
					retValue.LoginOK = false;
					// Classes below 16 leave CriticalError false, so only LoginOK and Error mark
					// the failure.
					if (sqlEx.Class >= 16)
					{
						retValue.CriticalError = true;
					}
					retValue.Error = sqlEx;
				}
				catch (System.Exception ex)
				{
					retValue.LoginOK = false;
					retValue.CriticalError = true;
					retValue.Error = ex;
				}

				return retValue;
			}
			catch (System.Exception ex)
			{
				retValue.LoginOK = false;
				retValue.CriticalError = true;
				retValue.Error = ex;
				return retValue;
			}
			finally
			{
				if (conn != null)
				{
					if (conn.State.Equals(ConnectionState.Open))
					{
						conn.Close();
						conn = null;
					}
				}
			}
		}

		/// <summary>
		/// Returns true when the client-login procedure runs without any exception and false on
		/// every failure, so the cause of a failure isn't passed back.
		/// </summary>
		public bool WebLogin(string entityNumber, string password, string computerName, string domain, string version)
		{
			IDbConnection conn = null;
			bool result = false;
			try
			{
				conn = SqlManager.CreateConnection(true);
				var sp = new StoredProcStatement("srvsys_clogin");
				sp.Parameters.Add(new Parameter("w_entity_no", entityNumber));
				sp.Parameters.Add(new Parameter("w_password", password));
				sp.Parameters.Add(new Parameter("w_computer_name", computerName));
				sp.Parameters.Add(new Parameter("w_domain", domain));
				sp.Parameters.Add(new Parameter("w_version", version));

				var cmd = sp.Command;
				cmd.Connection = conn;

				SqlManager.ExecuteNonQuery(cmd);
				result = true;
			}
			catch
			{
				result = false;
			}
			finally
			{
				if (conn != null)
				{
					if (conn.State.Equals(ConnectionState.Open))
					{
						conn.Close();
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Logs out an entity number with session limit 0 and the fixed code "WEB", which isn't one
		/// of the codes in the LoginSystem table.
		/// </summary>
		public void WebLogout(string entityNumber)
		{
			IDbConnection conn = null;

			try
			{
				conn = SqlManager.CreateConnection(true);
				var sp = new StoredProcStatement("srvupd_alogout");
				sp.Parameters.Add(new Parameter("w_login_user", entityNumber));
				sp.Parameters.Add(new Parameter("w_session_max", 0));
				sp.Parameters.Add(new Parameter("w_login_system", "WEB"));

				var cmd = sp.Command;
				cmd.Connection = conn;

				SqlManager.ExecuteNonQuery(cmd);
			}
			catch(System.SystemException ex)
			{
				throw new SolriVex.PracticeManagement.ApplicationService.Exception.ServiceException("Failed to logout", ex);
			}
			finally
			{
				if (conn != null)
				{
					if (conn.State.Equals(ConnectionState.Open))
					{
						conn.Close();
					}
				}
			}
		}

		/// <summary>
		/// Logs out as WindowsClient.
		/// </summary>
		public void LogOut(string userId, int maxRecords)
		{
			LogOut(userId, maxRecords, LoginSystem.WindowsClient);
		}
		
		/// <summary>
		/// maxRecords is passed as w_session_max, and the login-system code comes from
		/// LoginSystemToString.
		/// </summary>
		public void LogOut(string userId, int maxRecords, LoginSystem logSys)
		{
			IDbConnection conn = null;

			try
			{
				conn = SqlManager.CreateConnection(true);
				var sp = new StoredProcStatement("srvupd_alogout");
				sp.Parameters.Add(new Parameter("w_login_user", userId));
				sp.Parameters.Add(new Parameter("w_session_max", maxRecords));
				sp.Parameters.Add(new Parameter("w_login_system", LoginSystemToString(logSys)));

				var cmd = sp.Command;
				cmd.Connection = conn;

				SqlManager.ExecuteNonQuery(cmd);
			}
			catch(System.SystemException ex)
			{
				throw new SolriVex.PracticeManagement.ApplicationService.Exception.ServiceException("Failed to logout", ex);
			}
			finally
			{
				if (conn != null)
				{
					if (conn.State.Equals(ConnectionState.Open))
					{
						conn.Close();
					}
				}
			}
		}

		/// <summary>
		/// Fills the LoginInfo table with the session data the init procedure returns for one user.
		/// </summary>
		public LoginInfoDataSet LoadSessionData(string UserID)
		{
			IDbConnection conn = null;
			LoginInfoDataSet ds = new LoginInfoDataSet();

			try
			{
				conn = SqlManager.CreateConnection(true);
				var sp = new StoredProcStatement("srvsys_zzinit");
				sp.Parameters.Add(new Parameter("w_login_user", UserID));
				
				var cmd = sp.Command;
				cmd.Connection = conn;

				DbDataAdapter adapter = SqlManager.CreateDataAdapter(cmd);
				adapter.Fill(ds.LoginInfo);

				return ds;
			}
			catch(System.SystemException ex)
			{
				throw new SolriVex.PracticeManagement.ApplicationService.Exception.ServiceException("Unable to load session data.", ex);
			}
			finally
			{
				if (conn != null)
				{
					if (conn.State.Equals(ConnectionState.Open))
					{
						conn.Close();
					}
				}
			}
		}

		/// <summary>
		/// Runs the base-settings procedure for a user and reads no result. It shares its error
		/// text with LoadSessionData, so the two can't be told apart by message alone.
		/// </summary>
		public void LoadBaseSettings(string UserID)
		{
			IDbConnection conn = null;
			
			try
			{
				conn = SqlManager.CreateConnection(true);
				var sp = new StoredProcStatement("srvsys_zzvbp");
				sp.Parameters.Add(new Parameter("w_login_user", UserID));

				var cmd = sp.Command;
				cmd.Connection = conn;
				SqlManager.ExecuteNonQuery(cmd);
				return ;
			}
			catch(System.SystemException ex)
			{
				throw new SolriVex.PracticeManagement.ApplicationService.Exception.ServiceException("Unable to load session data.", ex);
			}
			finally
			{
				if (conn != null)
				{
					if (conn.State.Equals(ConnectionState.Open))
					{
						conn.Close();
					}
				}
			}
		}

		/// <summary>
		/// Each expression-bodied property reads its value again on every access, the last three
		/// from SqlManager.
		/// </summary>
		public string BusinessLayerHost => System.Environment.MachineName;
	    public string DatabaseHost => SqlManager.DatabaseHost;
		public string DatabaseName => SqlManager.Database;
	    public bool IsDevelopmentDatabaseOnDevelopmentServer => SqlManager.IsDevelopmentDatabaseOnDevelopmentServer;

		/// <summary>
		/// Runs the licence-count procedure for a user and declares eight integer output parameters
		/// of size 5. The connection is created before the try, so a failure to connect propagates
		/// as is rather than as ServiceException.
		/// </summary>
		public void CountLicences(string UserId)
		{
			IDbConnection conn = SqlManager.CreateConnection(true);

			try
			{
				var sp = new StoredProcStatement("srvsys_license");
				sp.Parameters.Add(new Parameter("w_login_user", UserId));
				sp.Parameters.Add(new Parameter("w_user_count", 0, ParameterDirection.Output, 5));
				sp.Parameters.Add(new Parameter("w_licensed_count", 0, ParameterDirection.Output, 5));
				sp.Parameters.Add(new Parameter("w_ibench_user_count", 0, ParameterDirection.Output, 5));
				sp.Parameters.Add(new Parameter("w_ibench_licensed_count", 0, ParameterDirection.Output, 5));
				sp.Parameters.Add(new Parameter("w_bringup_web_bench_user_count", 0, ParameterDirection.Output, 5));
				sp.Parameters.Add(new Parameter("w_bringup_web_bench_licensed_count", 0, ParameterDirection.Output, 5));
				sp.Parameters.Add(new Parameter("w_client_web_access_user_count", 0, ParameterDirection.Output, 5));
				sp.Parameters.Add(new Parameter("w_client_web_access_licensed_count", 0, ParameterDirection.Output, 5));

				var cmd = sp.Command;
				cmd.Connection = conn;
				SqlManager.ExecuteReader(cmd);
			}
			catch(System.SystemException ex)
			{
				throw new SolriVex.PracticeManagement.ApplicationService.Exception.ServiceException("Failed to run license count", ex);
			}
			finally
			{
				if (conn.State.Equals(ConnectionState.Open))
				{
					conn.Close();
				}
			}		
		}

		/// <summary>
		/// Recomputes the licence key from the licence fields. Each comma-separated module label
		/// adds to modulesCount. An "SD" label longer than 7 characters adds 1000000 plus the
		/// number after "SD". Other labels add character codes weighted 1000, 100 and 1 for their
		/// first three characters, 100 and 1 for two characters, or the code alone for one. For
		/// example "AB" adds 65*100+66 = 6566, and "ABC" adds 65000+6600+67 = 71667. An empty label
		/// adds nothing.
		/// </summary>
		public int GetAuthorisationKey(int Agreement,
										DateTime LicenseDate,
										int WebUsers,
										int Users,
										int bringUpWebBenchUsers,
										int clientWebAccessUsers,
										string Modules)
		{
			string keyString = "";
			int modulesCount=0;
			int retValue = 0;

			foreach(string label in Modules.Split(','))
			{
				char[] c = label.ToCharArray();

				if(label.StartsWith("SD") && label.Length > 7)
				{
					modulesCount += 1000000 + Int32.Parse(label.Substring(2));
				}
				else if(label.Length > 2)
				{
					modulesCount += ((c[0]*1000) + (c[1]*100) + (c[2]));
				}
				else if(label.Length.Equals(2))
				{
					modulesCount += ((c[0] * 100) + (c[1]));
				}
				else if(label.Length.Equals(1))
				{
					modulesCount += (c[0]);
				}
			}

			// The licence date becomes a whole number of days since the fixed base date, rounded.
			TimeSpan diff = LicenseDate - new System.DateTime(1900, 1, 1);
			int days = int.Parse(Math.Round(diff.TotalDays).ToString());

			// Sums the fixed offset, the day count, the agreement number, every user count and the
			// module total.
			int ck=2415022 + days + (Users) + (Agreement) + (WebUsers) + modulesCount + (bringUpWebBenchUsers) + (clientWebAccessUsers);
			keyString = ck.ToString();

			keyString = keyString.PadLeft(12,'0');

			// The sum is padded to 12 digits, then digits 3–5, 9–11 and 6–8 are joined and parsed,
			// and digits 0–2 are dropped. For example 2417000 pads to "000002417000", which gives
			// "002", "000" and "417", so the result is 2000417.
			retValue=Int32.Parse(keyString.Substring(3,3) + keyString.Substring(9,3) + keyString.Substring(6,3));
			return retValue;	
		}

		#region Password

		/// <summary>
		/// Holds the last override computed by CheckPassword while hiding is off, exposed through
		/// Password.
		/// </summary>
		private string _password = "";

		public string Password { get { return _password; } }

		/// <summary>
		/// Hiding is on by default. Setting it to true also clears any stored override.
		/// </summary>
		private bool _passwordHide = true;
		public bool PasswordHide
		{
			set
			{
				_passwordHide = value;
				if(_passwordHide)
					_password = "";
			}
		}

		/// <summary>
		/// True when password equals the stored payroll password as a plain string, or when it
		/// matches the payroll override checked by CheckPassword with type "P". Row 0 of table 0 is
		/// read directly, so an empty result throws.
		/// </summary>
		public bool CheckPayrollPassword(string user, string password)
		{
			var gm = new GeneralManager();
			var pwdData = gm.PayrollPassword("get", user, string.Empty);
			string dbPwd = pwdData.Tables[0].Rows[0]["Password"].ToString();
			return (password == dbPwd || CheckPassword(password, "P"));
		}

		/// <summary>
		/// Compares a supplied hash with the hash of a prefix plus today's override. Type "P" uses
		/// "PAYROLL" with an unseeded override, "A" uses "ADMIN", and any other type uses the type
		/// followed by "A"; both of those use the seeded override. string.Equals is ordinal and
		/// case-sensitive. The override depends on the local date, so a value that matches today
		/// stops matching once the date changes.
		/// </summary>
		public bool CheckPassword(string EncriptedPassword, string PasswordType)
		{
			string value = "";
			string password = "";

			try
			{
				switch(PasswordType)
				{
					case "P":
						password = GenerateOverride("");
						value = ProtectLibrary.HashPasswordForStoringInConfigFile("PAYROLL" + password);
						break;
					case "A":
						password = GenerateOverride("1413914");
						value = ProtectLibrary.HashPasswordForStoringInConfigFile("ADMIN" + password);
						break;
					default:
						password = GenerateOverride("1413914");
						value = ProtectLibrary.HashPasswordForStoringInConfigFile(PasswordType + "A" + password);
						break;
				}

				//Check if hiding password
				if(!_passwordHide)
					_password = password;
			}
			catch(System.SystemException ex)
			{
				throw new SolriVex.PracticeManagement.ApplicationService.Exception.ServiceException("Failed to check password", ex);
			}

			if(EncriptedPassword.Equals(value))
				return true;
			return false;
		}

		/// <summary>
		/// Builds an override of up to 8 characters from the digits of today's local date in
		/// yyyyMMdd form plus each digit of seed. The digits are sorted ascending and multiplied by
		/// weights counting down from 9 to a floor of 1, a zero product is replaced by its weight,
		/// and the results are joined. The joined number modulo 9 is appended, and the last 8
		/// characters are kept. For digits 0, 1, 2 the products are 9, 8 and 14, so "9814" plus
		/// 9814 mod 9 = 4 gives "98144".
		/// </summary>
		private string GenerateOverride(string seed)
		{
			string password = "";
			string dt = DateTime.Today.ToString("yyyyMMdd");
			var list = new System.Collections.Generic.List<int>();

			for(int j=0;j<dt.Length;j++)
			{
				list.Add(Int32.Parse(dt.Substring(j,1)));
			}

			// Each seed character must be a digit, or Int32.Parse throws and CheckPassword wraps
			// the error in ServiceException.
			if(seed != "")
			{
				for(int j=0;j<seed.Length;j++)
				{
					list.Add(Int32.Parse(seed.Substring(j,1)));
				}
			}

			list.Sort();

			int m=9;
			for(int j=0;j<list.Count;j++)
			{
				int x=list[j] * m;
				list[j] = (x.Equals(0) ? m : x);
				m--;
				if(m<1) { m=1;}
				password += list[j].ToString();
			}

			// A joined string too long for Int64 makes Int64.Parse throw, and CheckPassword wraps
			// that in ServiceException too.
			long ins = Int64.Parse(password);
			long md = ins % 9;

			password += md.ToString();

			if(password.Length > 8)
				password = password.Substring(password.Length-8);

			return password;
		}
		#endregion

		/// <summary>
		/// Inserts every Program_Run_Log row, whatever its RowState, inside one transaction, so
		/// either all rows are written or, after the rollback attempt, none of them.
		/// </summary>
		public void AddProgramRunLog(SecurityDataSet dsSecurity)
		{
			IDbConnection conn = null;
			IDbTransaction tran = null;
			try
			{
				conn = SqlManager.CreateConnection(true);
				tran = conn.BeginTransaction();

				foreach(SecurityDataSet.Program_Run_LogRow row in dsSecurity.Program_Run_Log.Rows)
				{
					StoredProcStatement sp = new StoredProcStatement("usp_sys_sec_AddProgramRunLog");
					sp.Parameters.Add(new Parameter("p_prl_type", row.prl_type));
					sp.Parameters.Add(new Parameter("p_prl_prog_code", row.prl_prog_code));
					sp.Parameters.Add(new Parameter("p_prl_desc", row.prl_desc));
					sp.Parameters.Add(new Parameter("p_prl_sql", row.prl_sql));
					sp.Parameters.Add(new Parameter("p_prl_start_date", row.prl_start_date));
					// A null end date is sent as DBNull.Value, because reading the typed
					// prl_end_date of a null column would throw StrongTypingException.
					if(row.Isprl_end_dateNull())
						sp.Parameters.Add(new Parameter("p_prl_end_date", DBNull.Value));
					else
						sp.Parameters.Add(new Parameter("p_prl_end_date", row.prl_end_date));
					sp.Parameters.Add(new Parameter("p_prl_domain", row.prl_domain));
					sp.Parameters.Add(new Parameter("p_prl_computer_name", row.prl_computer_name));
					sp.Parameters.Add(new Parameter("p_prl_net_user_name", row.prl_net_user_name));
					sp.Parameters.Add(new Parameter("p_prl_version", row.prl_version));
					sp.Parameters.Add(new Parameter("p_prl_act_user", row.prl_act_user));

					var cmd = sp.Command;
					cmd.Connection = tran.Connection;
					cmd.Transaction = tran;

					SqlManager.ExecuteNonQuery(cmd);
				}

				tran.Commit();
			}
			catch(System.SystemException ex)
			{
				try
				{
					tran.Rollback();
				}
				catch
				{
				}
				throw new SolriVex.PracticeManagement.ApplicationService.Exception.ServiceException("Unable to add Program run log", ex);
			}
			finally
			{
				if (conn != null)
				{
					if (conn.State.Equals(ConnectionState.Open))
					{
						conn.Close();
					}
				}
			}
		}

		public DataSet FindProgram(string user_id, string program_name)
        {
			return FindProgram(user_id, program_name, "usp_sys_sec_FindProgram");
        }

		/// <summary>
		/// Uses the extended procedure and passes jaroThreshold, 0.7 by default, as
		/// p_jaro_threshold.
		/// </summary>
		public DataSet FindProgramEx(string user_id, string program_name, float jaroThreshold = 0.7f)
		{
			return FindProgram(user_id, program_name, "usp_sys_sec_FindProgramEx", jaroThreshold);
		}

		/// <summary>
		/// float.MinValue marks "no threshold", so the exact-match path never sends
		/// p_jaro_threshold, and FindProgramEx called with float.MinValue omits it too. Every
		/// result set goes into an untyped DataSet whose tables are named by DbDataAdapter.Fill.
		/// </summary>
		private DataSet FindProgram(string user_id, string program_name, string sp_name, float jaroThreshold = float.MinValue)
        {
			IDbConnection conn = null;
			DataSet ds = new DataSet();

			try
			{
				conn = SqlManager.CreateConnection(true);
				StoredProcStatement sp = new StoredProcStatement(sp_name);
				sp.Parameters.Add(new Parameter("p_user_id", user_id));
                sp.Parameters.Add(new Parameter("p_program_name", program_name));
		        if ( jaroThreshold != float.MinValue )
		        {
			        sp.Parameters.Add(new Parameter("p_jaro_threshold", jaroThreshold));
		        }


                var cmd = sp.Command;
				cmd.Connection = conn;

				DbDataAdapter adapter = SqlManager.CreateDataAdapter(cmd);
				adapter.Fill(ds);
			}
			catch(System.SystemException ex)
			{
				throw new SolriVex.PracticeManagement.ApplicationService.Exception.ServiceException("Failed to Find Program", ex);
			}
			finally
			{
				if (conn != null)
				{
					if (conn.State.Equals(ConnectionState.Open))
					{
						conn.Close();
					}
				}
			}

			return ds;
        }
        
		/// <summary>
		/// Calls fn_GetSecurityClass through a ReturnValue parameter of type String and size 512,
		/// then reads that parameter back. A DBNull result becomes an empty string through
		/// ToString.
		/// </summary>
		public string GetResourceSecurityClass(string resourceId)
		{
			string secValue = "";
			IDbConnection conn = null;

			try
			{
				conn = SqlManager.CreateConnection(true);
				StoredProcStatement sp = new StoredProcStatement("dbo.fn_GetSecurityClass");
				sp.Parameters.Add(new Parameter("p_user", resourceId));
				sp.Parameters.Add(new Parameter("retval", "", ParameterDirection.ReturnValue, DbType.String, 512));

				var cmd = sp.Command;
				cmd.Connection = conn;

				SqlManager.ExecuteNonQuery(cmd);
				IDataParameter param = cmd.Parameters["@retval"] as IDataParameter;
				secValue = param.Value.ToString();
			}
			catch(System.SystemException ex)
			{
				throw new SolriVex.PracticeManagement.ApplicationService.Exception.ServiceException("Security Search Error", ex);
			}
			finally
			{
				if (conn != null)
				{
					if (conn.State.Equals(ConnectionState.Open))
					{
						conn.Close();
					}
				}
			}

			return secValue;
		}

		/// <summary>
		/// Returns the procedure's scalar result as a string. CheckResourceSystemAccess treats it
		/// as a '|'-separated list.
		/// </summary>
		public string GetResourceSystemAccessTypes(string resourceId)
		{
			string accessTypes = string.Empty;
			IDbConnection conn = null;

			try
			{
				conn = SqlManager.CreateConnection(true);
				StoredProcStatement sp = new StoredProcStatement("usp_re_re_GetSystemAccessTypes");
				sp.Parameters.Add(new Parameter("p_re_res_no", resourceId));

				var cmd = sp.Command;
				cmd.Connection = conn;

				accessTypes  = (string)SqlManager.ExecuteScalar(cmd);
			}
			catch (System.SystemException ex)
			{
				throw new SolriVex.PracticeManagement.ApplicationService.Exception.ServiceException("Resource System Access Types Search Error", ex);
			}
			finally
			{
				if (conn != null)
				{
					if (conn.State.Equals(ConnectionState.Open))
					{
						conn.Close();
					}
				}
			}

			return accessTypes;
		}

		/// <summary>
		/// The scalar result is unboxed to bool. A null or non-bool value throws, and the error is
		/// reported as a ServiceException with the same message as GetResourceSystemAccessTypes.
		/// </summary>
		public bool ResourceIsAdmin(string resourceId)
		{
			bool isAdmin = false;
			IDbConnection conn = null;

			try
			{
				conn = SqlManager.CreateConnection(true);
				var sp = new StoredProcStatement( "srvsys_user_is_admin" );
				sp.Parameters.Add( new Parameter( "p_login_user", resourceId ) );

				var cmd = sp.Command;
				cmd.Connection = conn;

				isAdmin = (bool)SqlManager.ExecuteScalar( cmd );
			}
			catch ( System.SystemException ex )
			{
				throw new SolriVex.PracticeManagement.ApplicationService.Exception.ServiceException( "Resource System Access Types Search Error", ex );
			}
			finally
			{
				if ( conn != null )
				{
					if ( conn.State.Equals( ConnectionState.Open ) )
					{
						conn.Close();
					}
				}
			}

			return isAdmin;
		}

		/// <summary>
		/// Case-insensitive test for whole entries only: list "ab|CD" with type "cd" gives true,
		/// but type "C" gives false.
		/// </summary>
		public bool CheckResourceSystemAccess(string resourceId, string systemAccessType)
		{
		   var accessTypes  = GetResourceSystemAccessTypes(resourceId).ToUpper().Split('|');
		   bool hasAccess = accessTypes.Contains(systemAccessType.ToUpper() );
		   return hasAccess;
		}

		/// <summary>
		/// Returns the procedure's scalar bool. A null or non-bool result throws and becomes a
		/// ServiceException.
		/// </summary>
		public bool CheckMenuProgramAuthorisation(string resourceId, string programCode)
		{
			bool isAuthorised = false;
			IDbConnection conn = null;

			try
			{
				conn = SqlManager.CreateConnection(true);
				StoredProcStatement sp = new StoredProcStatement("usp_re_re_CheckMenuProgramAuthorisation");
				sp.Parameters.Add(new Parameter("p_user_id", resourceId));
				sp.Parameters.Add(new Parameter("p_prg_code", programCode));

				var cmd = sp.Command;
				cmd.Connection = conn;

				isAuthorised  = (bool)SqlManager.ExecuteScalar(cmd);
			}
			catch (System.SystemException ex)
			{
				throw new SolriVex.PracticeManagement.ApplicationService.Exception.ServiceException("Resource Check Menu Program Authorisation error", ex);
			}
			finally
			{
				if (conn != null)
				{
					if (conn.State.Equals(ConnectionState.Open))
					{
						conn.Close();
					}
				}
			}

			return isAuthorised;
		}

		/// <summary>
		/// Asks whether the resource may associate the file identified by fileInd and fileNo,
		/// unboxing the procedure's scalar result to bool.
		/// </summary>
		public bool CheckFolioFileAssociationPermission(string resourceId, string fileInd, int fileNo)
		{
			bool isPermitted = false;
			IDbConnection conn = null;

			try
			{
				conn = SqlManager.CreateConnection(true);
				StoredProcStatement sp = new StoredProcStatement("usp_re_re_CheckFolioFileAssociationPermission");
				sp.Parameters.Add(new Parameter("p_user_id", resourceId));
				sp.Parameters.Add(new Parameter("p_file_ind", fileInd));
				sp.Parameters.Add(new Parameter("p_file_no", fileNo));

				var cmd = sp.Command;
				cmd.Connection = conn;

				isPermitted = (bool)SqlManager.ExecuteScalar(cmd);
			}
			catch (System.SystemException ex)
			{
				throw new SolriVex.PracticeManagement.ApplicationService.Exception.ServiceException("Resource Check Folio Add Permission error", ex);
			}
			finally
			{
				if (conn != null)
				{
					if (conn.State.Equals(ConnectionState.Open))
					{
						conn.Close();
					}
				}
			}

			return isPermitted;
		}

		#region Failed logins

		/// <summary>
		/// Delegates to the same tracker method Login calls after a failed attempt, and msg
		/// receives the tracker's text.
		/// </summary>
		public bool TooManyFailedLogins(string userId, out string msg)
		{
			if (_failedLoginsTracker.TooManyFailedLogins(userId, out msg))
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Returns only the LoginAttempt value of the tracker's record for userName.
		/// </summary>
		public int GetLoginAttemptFromResources(string userName)
		{
			return _failedLoginsTracker.GetLoginAttemptFromResources(userName).LoginAttempt;
		}

		/// <summary>
		/// Calls the same tracker method as ClearLoginAttemptFromResources, so the two public
		/// methods have the same effect.
		/// </summary>
		public void ClearLoginAttempt(string userName)
		{
			_failedLoginsTracker.ClearLoginAttemptFromResources(userName);
		}

		/// <summary>
		/// Passes the given attempt count to the tracker, stamped with the current local time.
		/// </summary>
		public void UpdateInvalidLoginAttempts(string lmUserID, int noOfAttempts)
		{
			_failedLoginsTracker.UpdateLoginAttempts(lmUserID, noOfAttempts, DateTime.Now);
		}

		public void ClearLoginAttemptFromResources(string userId)
		{
			_failedLoginsTracker.ClearLoginAttemptFromResources(userId);
		}
		#endregion
	}
}
