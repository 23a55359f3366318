/*
 * Collects helpers shared by the application service: JSON builders over dictionaries and ADO.NET
 * rows, file path, extension and MIME lookups, and small string formatters. JSON is produced with
 * JavaScriptSerializer. Results are flat objects of strings keyed by name, or row objects keyed by
 * row index. The path helpers rely on HttpContext.Current and Config.DMSTempRelativePath, so they
 * only work while a request is being served.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Script.Serialization;
using SolriVex.Web.Config;


namespace ZenvaTra.ApplicationService
{
	/// <summary>
	/// Internal Static Class for common minor routines
	/// </summary>
	internal static class Common
	{

		internal enum MessageType
		{
			prompt,
			success,
			warning,
			error
		}

		/// <summary>
		/// Used for composing the error JSON so it can be returned to the javascript AJAX client caller
		/// </summary>
		internal static string ToJSONDialog(MessageType messageType, String message) {
			// Produces, for example, {"DialogType":"error","Message":"Disk full"}; the enum member
			// name is written as is, in lower case.
			return ToJSON("DialogType", messageType.ToString(), "Message", message);
		}

		public static string TempPath {
			get {

				// Builds the physical temp folder path under the site root and creates the folder
				// on first use. On success the caller gets the folder path. When creation fails
				// and the folder is still absent, the string returned is a JSON error dialog
				// rather than a path.
				string SubPath = System.IO.Path.Combine(HttpContext.Current.Request.PhysicalApplicationPath, Config.DMSTempRelativePath);
				try {
					if (!System.IO.Directory.Exists(SubPath)) {
						System.IO.Directory.CreateDirectory(SubPath);
					}
					return SubPath;
				}
				catch (Exception ex) {
					string message = string.Empty;
					if (!System.IO.Directory.Exists(SubPath)) {
						message = Common.ToJSONDialog(MessageType.error, "Please check the application has been configured as per installation notes including relevant permissions");
					}
					else {
						Common.ToJSONDialog(MessageType.error, ex.Message);
					}
					return message;
				}
			}
		}

		public static string ImagePath {
			get {
				return System.IO.Path.Combine(HttpContext.Current.Request.PhysicalApplicationPath, "Styles", "images");
			}
		}

		public static string TempVirtualPath {
			get {
				string SubPath = Config.DMSTempRelativePath.Replace("\\", "/");
				// For example Temp becomes ../Temp/. The replace collapses any doubled slash, so a
				// value ending in a backslash still yields a single trailing slash.
				SubPath = "../" + SubPath + "/";
				SubPath = SubPath.Replace("//", "/");
				return SubPath;
			}
		}


		/// <summary>
		/// Outer bounds passed to the bring-up searches when no date filter is wanted.
		/// </summary>
		public static DateTime minDate = new DateTime(1900, 1, 1);
		public static DateTime maxDate = new DateTime(9999, 12, 29);


		public static string DataTableToJSON(System.Data.DataTable t, params string[] columnNames) {

			// The output has one entry per row, keyed by the row index as text, and each entry
			// maps column name to text, e.g. {"0":{"Name":"A"},"1":{"Name":"B"}}.
			var RowsDict = new Dictionary<string, object>();
			var i = 0;
			foreach (System.Data.DataRow r in t.Rows) {
				var ColsDict = new Dictionary<string, object>();

				// When no names are given, the list is filled from the table's columns on the
				// first row and reused for the rows after it.
				if (columnNames == null || columnNames.Length == 0) {
					columnNames = t.Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToArray();
				}

				foreach (var col in columnNames) {
					var ColValue = r[col];
					// Non-null dates become short date text in the server's current culture. The
					// replace then strips a literal " 12:00AM" from any value's text, and DBNull
					// becomes an empty string.
					if (t.Columns[col].DataType.Name == "DateTime" && !Convert.IsDBNull(ColValue)) {
						ColValue = ((DateTime)ColValue).ToShortDateString();
					}
					var ColValue2 = ColValue.ToString();
					ColValue2 = ColValue2.Replace(" 12:00AM", "");
					ColsDict.Add(col, ColValue2);
				}
				RowsDict.Add(i.ToString(), ColsDict);
				i++;
			}
			var serializer = new JavaScriptSerializer();
			StringBuilder sb = new StringBuilder();
			serializer.Serialize(RowsDict, sb);
			return sb.ToString();
		}

		/// <summary>
		/// A call to DataTableToJSON(t) with no names binds here rather than to the params
		/// overload, so it is this variant, without the " 12:00AM" stripping, that runs.
		/// </summary>
		public static string DataTableToJSON(System.Data.DataTable t) {

			var RowsDict = new Dictionary<string, object>();
			var i = 0;
			foreach (System.Data.DataRow r in t.Rows) {
				var ColsDict = new Dictionary<string, object>();

				foreach (DataColumn col in t.Columns) {
					Object value = r[col];
					if (col.DataType.Name == "DateTime" && !Convert.IsDBNull(value)) {
						DateTime d = (DateTime)value;
						value = d.ToShortDateString();
					}
					ColsDict.Add(col.ColumnName, value.ToString());
				}
				RowsDict.Add(i.ToString(), ColsDict);
				i++;
			}
			var serializer = new JavaScriptSerializer();
			StringBuilder sb = new StringBuilder();
			serializer.Serialize(RowsDict, sb);
			return sb.ToString();
		}

		public static string DataRowToJSON(DataRow r, params string[] timeStampColumns) {
			var ColsDict = new Dictionary<string, object>();
			foreach (DataColumn col in r.Table.Columns) {
				Object ColValue = r[col];
				// Date columns named in timeStampColumns keep their full ToString text with the
				// time. The result is a single object, not keyed by row.
				if (col.DataType.Name == "DateTime" && !timeStampColumns.Contains(col.ColumnName) && !Convert.IsDBNull(ColValue)) {
					ColValue = ((DateTime)ColValue).ToShortDateString();
				}
				ColsDict.Add(col.ColumnName, ColValue.ToString());
			}
			var serializer = new JavaScriptSerializer();
			return serializer.Serialize(ColsDict);
		}

		internal static decimal ToDecimal(string val) {
			// An empty string counts as zero. Spaces are removed first, so "1 234.50" parses as
			// 1234.50. Thousands separators and the currency symbol follow the current culture,
			// and no sign is allowed, so a leading minus makes Parse throw.
			if (val.Length == 0) {
				return 0;
			}
			return decimal.Parse(val.Replace(" ", ""), System.Globalization.NumberStyles.AllowDecimalPoint | System.Globalization.NumberStyles.AllowThousands | System.Globalization.NumberStyles.AllowCurrencySymbol);
		}

		internal static string GetExension(string filePath) {
			// FileInfo.Extension includes the leading period, e.g. ".pdf".
			var file = new FileInfo(filePath);
			return file.Extension;
		}

		internal static string RemoveExtension(string file) {
			int ind = file.LastIndexOf('.');
			// The check ind > 0 leaves names that only start with a period, like ".config",
			// unchanged; "a.b.txt" becomes "a.b".
			if (ind > 0) {
				file = file.Remove(ind);
			}
			return file;
		}


		
		internal static string GetMimeType(string extension) {
			// Matches upper-cased names without a period, so "pdf" and "PDF" both work; anything
			// unknown falls back to application/octet-stream.
			switch (extension.ToUpper()) {
				case "PDF" :
					return "application/pdf";

				case "RTF" :
				case "DOC" :
				case "DOCX" :
					return "application/vnd.ms-word";

				case "XLS" :
				case "XLSX" :
					return "application/vnd.ms-excel";

				case "PPT" :
				case "PPTX" :
					return "application/vnd.ms-powerpoint";

				case "MPP" :
				case "MPPX" :
					return "application/vnd.ms-project";

				case "HTM" :
				case "HTML" :
				case "MHTML" :
					return "text/html";

				case "XHTML" :
					return "application/xhtml";

				case "XML" :
				case "CSV" :
				case "TXT":
				case "INI":
					return "text/plain";

				case "JPG" :
				case "JPEG" :
					return "image/JPEG";

				case "PNG" :
				case "BMP" :
				case "GIF" :
					// The caller's casing is kept, so "png" gives image/png and "PNG" gives
					// image/PNG.
					return "image/" + extension;

				case "TIF" :
				case "TIFF" :
					return "image/tiff";

				case "MSG" :
					return "text/html";

				default :
					return "application/octet-stream";
			}
		}

		internal static string ToJSON(params string[] nameValuePairs) {
			var dict = new Dictionary<string, string>();
			// Reads the arguments as name, value pairs, and a trailing unpaired name is dropped:
			// ("a","1","b") gives {"a":"1"}. Null values become empty strings, and a repeated name
			// throws from Dictionary.Add.
			for (var i = 0; i < nameValuePairs.Length - 1; i += 2) {
				var value = String.IsNullOrEmpty(nameValuePairs[i + 1]) ? "" : nameValuePairs[i + 1].ToString();
				dict.Add(nameValuePairs[i], value);
			}
			return ToJSON(dict);
		}

		internal static string ToJSON(Dictionary<string, string> nameValuePairs) {
			var serializer = new JavaScriptSerializer();
			return serializer.Serialize(nameValuePairs);
		}


		internal static string Delimit(string delimiter, params string[] strings) {
			// Entries that are empty or only whitespace are skipped, so Delimit(" ", "Sydney", "",
			// "2000") gives "Sydney 2000".
			return String.Join(delimiter, strings.Where(s => !string.IsNullOrEmpty(s.Trim())));
		}


		internal static string ToHtmlAddress(string streetName1, string streetName2, string suburb, string country, string postcode) {
			// Returns empty when the street lines, suburb and postcode are all empty; a country on
			// its own does not make an address.
			if (String.IsNullOrEmpty(streetName1 + streetName2 + suburb + postcode)) {
				return string.Empty;
			}

			if (string.IsNullOrEmpty(country.Trim())) {
				country = "Australia";
			}
			string ret;

			// Each street line goes on its own line, and suburb, postcode and country share the
			// last, e.g. "1 High St<br />Sydney 2000 Australia".
			ret = Delimit("<br />", streetName1, streetName2, Delimit(" ", suburb, postcode, country));
			return ret;
		}

		internal static string GetSearchDefaults() {
			var nvp = new Dictionary<string, string>();
			// Reaches the client as {"SessionMaxRecords":"n"}, with the number as text.
			nvp.Add("SessionMaxRecords", StateHelper.SessionMaxRecords.ToString());
			var serializer = new JavaScriptSerializer();
			var dflts = serializer.Serialize(nvp);
			nvp = null;
			return dflts;
		}

		/// <summary>
		/// Get the corresponding image for the extension given 
		/// </summary>
		/// <param name="extension">The extension of which to retrieve an image</param>
		/// <returns>A string relative for the url for the image</returns>
		internal static string GetImageUrlForFileType(string extension) {

			extension = extension.Replace(".", "");	//remove the period
			string FullImagePath = System.IO.Path.Combine(ImagePath, extension + ".png"); //The physical full path to the image
			String RelativeUrl = "../Styles/images/" + extension + ".png";
			// An extension gets its own icon only if a matching png exists in Styles/images;
			// ".pdf" maps to ../Styles/images/pdf.png when that file is present.
			if (File.Exists(FullImagePath)) {
				return RelativeUrl;
			}
			else {		
				return "../Styles/images/text.png";	//return a generic image
			}
		}

		/// <summary>
		/// Converts the physicalPath to a relative or absolute path depending on the fullPath parameter
		/// </summary>
		/// <param name="physicalPath">The physicalPath to convert into a virtualPath </param>
		/// <param name="fullPath">True if wanted as a fully qualified url.</param>
		/// <returns>A string containing the path</returns>
		internal static string PhysicalToVirtualPath(string physicalPath, bool fullPath = false) {
			string appPath = string.Empty;
			// Both branches strip the application's physical root from the path and turn
			// backslashes into forward slashes. The full form prefixes scheme, host, port and
			// application path, and the relative form prefixes ../ and the application path.
			if (fullPath) {
				var PortNumber = ":" + HttpContext.Current.Request.Url.Port;
				if (PortNumber == ":") {
					PortNumber = string.Empty;
				}
				appPath = HttpContext.Current.Request.Url.Scheme + "://"		//Brings through the HTTP/S portion of the URL
					+ HttpContext.Current.Request.Url.Host						//Brings the Server portion of the URL
					+ PortNumber												//When not occupying port 80, the port number of the server
					+ "/"														//The creation of the virtual Path (under wwwroot) separator
					+ HttpContext.Current.Request.ApplicationPath.TrimEnd('/')	//The application path from Wwwroot
					+ physicalPath.Replace(HttpContext.Current.Server.MapPath("~"), "").Replace('\\', '/');	// Choosing only the path referred and cleaning the slashes
			}
			else {
				appPath = "../" + HttpContext.Current.Request.ApplicationPath.TrimEnd('/') + physicalPath.Replace(HttpContext.Current.Server.MapPath("~"), "").Replace('\\', '/'); //To be opened in the relative path
			}
			return appPath;
		}

	}
}
