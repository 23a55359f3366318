using System.Text.RegularExpressions;

namespace ZenvaTra.ApplicationService
{
	/// <summary>
	/// Used to help with parsing of null-able values
	/// </summary>
	internal static class Parse
	{
		///<summary>
		/// Returns the integer value if successfully parsable otherwise returns the default supplied
		///</summary>
		///<param name="val">Value to be parsed</param>
		///<param name="defaultVal">Value if not successfully parsed</param>
		///<returns>An integer value of the string if parsable, otherwise the default supplied</returns>
		internal static int ToInt(string val, int defaultVal = -1) {
			int retVal = defaultVal;
			if (!string.IsNullOrEmpty(val)) {
				// TryParse writes 0 on failure, so the default must be restored here.
				if (!int.TryParse(val, out retVal)) {
					retVal = defaultVal;
				}
			}
			return retVal;
		}

		///<summary>
		/// Removes any whitespace from within a string
		///</summary>
		///<param name="val">The string to have whitespace removed</param>
		///<returns>A string wil no whitespace</returns>
		internal static string RemoveWhitespace(this string val) {
			// val must be non-null. \s also matches tabs and line breaks.
			var re = new Regex(@"\s+");	//Remove whitespace
			return re.Replace(val, "");
		}

		///<summary>
		/// Returns the v  alue as a string were successfully parsable, otherwise returns the default supplied
		///</summary>
		///<param name="val">An object which can be converted to a string</param>
		///<param name="defaultVal">The default value you wish to return if the object is null</param>
		///<returns>The string value of the onject given or the default value supplied</returns>
		internal static string ToString(object val, string defaultVal = "") {
			// Only null gets the default; DBNull goes through ToString and gives "".
			if (val == null) {
				return defaultVal;
			}
			return val.ToString();
		}

		///<summary>
		/// Returns true if the value supplied is not null, DbNull or empty when it is converted back to a string.
		///</summary>
		///<param name="val">The object to be tested</param>
		///<returns>true if the value has meaning false if it is null or empty</returns>
		internal static bool IsValue(this object val) {
			// Null and DBNull have no value. A string that is empty after removing whitespace also
			// has none.
			if (val == null || System.Convert.IsDBNull(val)) {
				return false;
			}
			try {
				var val2 = RemoveWhitespace(val.ToString());
				return !string.IsNullOrEmpty(val2) && !string.IsNullOrWhiteSpace(val2);
			}
			catch {
				// If ToString throws, the object is still treated as having a value.
				return true;
			}
			
		}
	}
}
