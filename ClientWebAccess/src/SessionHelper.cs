/*
 * Gives typed string access to per-user values kept in ASP.NET session state under fixed keys.
 * Each property reads and writes the session directly, so the values last as long as the session
 * and are shared by every SessionHelper built over the same session.
 */
using System;
using System.Web.SessionState;
using SolriVex.DocumentManagement;
using SolriVex.PracticeManagement.ApplicationService.ClientAccess;
using SolriVex.PracticeManagement.ApplicationService.TemplateViews;

namespace ClientWebAccess
{
    public class SessionHelper
    {
        private HttpSessionState _sessionState;
        public SessionHelper(HttpSessionState sessionState)
        {
            _sessionState = sessionState;
        }
        public string EntityID
        {
            get
            {
                // Convert.ToString turns a missing key (null) into an empty string, so these
                // getters return an empty string rather than null.
                return Convert.ToString(_sessionState["EntityID"]);
            }
            set
            {
                _sessionState["EntityID"] = value;
            }
        }
        public string EntityName
        {
            get
            {
                return Convert.ToString(_sessionState["EntityName"]);
            }
            set
            {
                _sessionState["EntityName"] = value;
            }
        }
        public string ResourceName
        {
            get
            {
                return Convert.ToString(_sessionState["ResourceName"]);
            }
            set
            {
                _sessionState["ResourceName"] = value;
            }
        }
        public string ResourceID
        {
            get
            {
                return Convert.ToString(_sessionState["ResourceID"]);
            }
            set
            {
                _sessionState["ResourceID"] = value;
            }
        }
        public string TempDirectory
        {
            get
            {
                // When no directory is stored yet, falls back to the application's
                // TempDocDirectory and saves it into the session through the setter. Later reads
                // then use the saved value even if the application setting changes.
                string result = Convert.ToString(_sessionState["TempDirectory"]);
                if (string.IsNullOrEmpty(result))
                {
                    result = Global.ApplicationVariables.TempDocDirectory;
                    TempDirectory = result;
                }
                return result;
            }
            set
            {
                _sessionState["TempDirectory"] = value;
            }
        }
    }
}
