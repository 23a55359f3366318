/*
 * Provides general string, collection and date helpers: Y/N conversion, numeric checks and
 * parsing, IRD formatting, file-extension and file-name checks, file-name cleaning, and inclusive
 * date ranges. `ToInt` and `ToIRD` both rely on `IsInteger` as their gate.
 * `StripIllegalCharacters` uses the same allowed characters that `IsValidFileName` accepts, and
 * invents a name when nothing usable remains.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace SolriVex.Common.ExtensionMethods
{
    public static class ExtensionMethods
    {
        /// <summary>
        /// Converts YesNo string to bool.
        /// If the string is not Y or N, throws a InvalidCastException
        /// </summary>
        public static bool ConvertFromYNToBool(this string progressBool)
        {
            // The comparison ignores case, so "y" and "Y" give true, "n" and "N" give false, and
            // anything else, including an empty string, throws.
            if (!progressBool.Equals("y", StringComparison.InvariantCultureIgnoreCase) && !progressBool.Equals("n", StringComparison.InvariantCultureIgnoreCase))
            {
                throw new InvalidCastException("Error when attempting to convert y or n to bool - source string did not equal y or n");
            }

            return progressBool.Equals("y", StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Converts a boolean to a YesNo compatible string
        /// </summary>
        public static string ConvertBoolToYNString(this bool flag)
        {
            return flag ? "Y" : "N";
        }

        public static bool IsInteger(this string value)
        {
            // Matches one or more digits, commas or dots, optionally preceded by any number of
            // hyphens, for example "42", "-7" or "--1,000.5".
            return Regex.IsMatch(value, @"^-*[0-9,\.]+$");
        }

        public static int ToInt(this string value)
        {
            if (!IsInteger(value))
            {
                throw new InvalidCastException("Cannot convert non-numeric string to int");
            }

            // `int.Parse` uses the current culture with integer number styles.
            return int.Parse(value);
        }

        public static string ToIRD(this string value)
        {
            // Only 8 or 9 character numeric strings are accepted. For example, "12345678" parses
            // to 12345678, and the format pads it to nine digits, giving "012-345-678".
            if ((value.Length != 8 && value.Length != 9) || !IsInteger(value))
            {
                throw new InvalidCastException("Cannot convert to IRD due to unknown format");
            }

            return string.Format("{0:000-000-000}", value.ToInt());
        }

        public static bool IsNullOrEmpty<T>(this IEnumerable<T> value)
        {
            // A null sequence counts as empty, and `Any()` reads at most one element.
            return value == null || !value.Any();
        }

        public static bool IsNotNullOrEmpty<T>(this IEnumerable<T> value)
        {
            return !value.IsNullOrEmpty();
        }

        public static bool IsDesiredFileFormat(this string value, string desiredFileFormat)
        {
            // A dot anywhere after the first character, as in "tar.gz" or "a.pdf", makes the
            // result false at once. A leading dot, as in ".pdf", is kept, and a bare "pdf" gets
            // one added. So "Report.PDF" with "pdf" compares ".PDF" to ".pdf", ignoring case, and
            // returns true.
            if (desiredFileFormat.LastIndexOf('.') > 0)
            {
                return false;
            }

            if (desiredFileFormat.LastIndexOf('.') < 0)
            {
                desiredFileFormat = "." + desiredFileFormat;
            }

            return String.Equals(Path.GetExtension(value), desiredFileFormat, StringComparison.OrdinalIgnoreCase);
        }

        public static bool IsNotNullOrWhiteSpace(this string value)
        {
            return !string.IsNullOrWhiteSpace(value);
        }

        public static string ToShortDisplayDate(this DateTime dateTime)
        {
            // In a custom format, "/" is replaced by the current culture's date separator.
            return dateTime.ToString("dd/MM/yyyy");
        }

        public static bool IsValidFileName(this string value)
        {
            // An empty name passes. Otherwise only word characters, dots, spaces, hyphens and
            // parentheses are allowed, the same set that `StripIllegalCharacters` keeps.
            if (value.Length == 0)
            {
                return true;
            }
            return Regex.IsMatch(value, @"^[\w. \-\(\)]+$");
        }

        /// <summary>
        /// Strips illegal characters from a string - this is implemented with a whitelist rather
        /// than a blacklist for safety
        /// </summary>
        public static string StripIllegalCharacters(this string value)
        {
            //Remove any newline/carriage return
            string filename = Regex.Replace(value, @"[^\w\. \-\(\)]|\r\n|\r|\n", string.Empty).Trim();

            string filenameNoExt = Path.GetFileNameWithoutExtension(filename);
            const char dot = '.';
            // An extension counts only when the last dot is followed by at least one character, so
            // "file." has none.
            bool hasExtension = filename.Contains(dot) && filename.Substring(filename.LastIndexOf(dot)).Length > 1;

            // Here the name is replaced with a current-time stamp, keeping any extension. For
            // example, "???.pdf" is stripped to ".pdf", which has an empty base name, so it
            // becomes the timestamp followed by ".pdf".
            if (filename.Length == 0 || filenameNoExt.Trim().IsNullOrEmpty())
            {
                filename = hasExtension ? DateTime.Now.ToString("yyyyMMddhhmmssfff") + filename.Substring(filename.LastIndexOf('.')) : DateTime.Now.ToString("yyyyMMddhhmmssfff");
            }
            return filename.Trim();
        }

        public static bool IsInRange(this DateTime value, DateTime fromDate, DateTime toDate)
        {
            // Both ends are inclusive and the time of day is compared too, so a `toDate` at
            // midnight excludes later times on that day.
            return value >= fromDate && value <= toDate;
        }
    }
}
