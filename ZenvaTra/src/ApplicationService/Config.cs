/*
 * Reads application settings by key from ConfigSection.Current and exposes them as typed static
 * properties, with a few fixed or computed values alongside. A missing key yields an empty string,
 * so each boolean flag read from a setting is false unless that setting is true in any letter
 * case.
 */
using System;
using System.Reflection;
using System.Runtime.Remoting;
using System.Web.Configuration;
using System.Web.Script.Serialization;
using SolriVex.PracticeManagement.ApplicationService.Security;
using SolriVex.Web.Config;
using SolriVex.PracticeManagement.ApplicationService.BringUps;
using SolriVex.Indexing;


namespace ZenvaTra.ApplicationService
{
	internal  class Config
	{
		//web.config values
		internal static string ApplicationServiceUrl {
			get {
				return GetAppSetting("ApplicationServiceUrl");
			}
		}

		internal static bool UseRemoting {
			get {
				return GetAppSetting("UseRemoting").ToLower() == "true";
			}
		}

		internal static bool IsRemoting {
			get {
				try {
					// Creates a SecurityManager and reports whether it came back as a remoting
					// proxy; any exception during construction reads as false.
					return RemotingServices.IsTransparentProxy(new SecurityManager());
				}
				catch {
					return false;
				}
			}
		}

		internal static bool VersionCheck {
			get {
				if (GetAppSetting("VersionCheck").ToUpper() == "TRUE") {
					return true;
				}
				else {
					return false;
				}

			}
		}

		//web.config values
		internal static string MailServer {
			get {
				return GetAppSetting("MailServer");
			}
		}

		internal static bool IsDebugMode {
			get {
				return GetAppSetting("IsDebugMode").ToLower() == "true";
			}
		}

		internal static bool IsDevelopmentServer {
			get {
				return GetAppSetting("IsDevelopmentServer").ToLower() == "true";
			}
		}

		internal static string SimulatedUser {
			get {
				return GetAppSetting("SimulatedUser");
			}
		}

		internal static string TestEmail {
			get {
				return GetAppSetting("TestEmail");
			}
		}

		internal static string TestMobile {
			get {
				return GetAppSetting("TestMobile");
			}
		}

		internal static string DMSTempRelativePath {
			get {
				// Fixed folder name under the site root; Common.TempPath and
				// Common.TempVirtualPath build their paths from it.
				return "Temp";
			}
		}


		internal static int MaxJSONLength {
			get {
				var serializer = new JavaScriptSerializer();
				// This is the default limit of a newly created serializer, not a value read from
				// configuration.
				return serializer.MaxJsonLength;
			}
		}


		/// <summary>
		/// Returns the AssemblyName (Product) version, if this changes, you must recompile -- it is the version attribute in the assemblyInfo.cs
		/// </summary>
		internal static string Version {
			get {
				var version = AssemblyName.GetAssemblyName(Assembly.GetExecutingAssembly().Location).Version.ToString();
				return version.Remove(version.LastIndexOf("."));
			}
		}



		public static string GetAppSetting(string key) {
			var element = ConfigSection.Current.Settings[key];
			if (element == null) {
				return string.Empty;
			}
			return element.Value;
		}


	}
}
