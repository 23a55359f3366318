/*
 * Formatting and checking helpers for the withholding-tax export. They validate a form version,
 * decide whether a data set carries export errors, and turn numbers and text into fixed-width
 * fields. PadDecimal goes through PadInt, and PadOrTruncateText strips characters before padding
 * with Spaces, so every text field is filtered and sized the same way.
 */
using SolriVex.Common.ExtensionMethods;
using SolriVex.PracticeManagement.DataSets;
using System;
using System.Linq;
using System.Text;

namespace SolriVex.PracticeManagement.ApplicationService.Accounting.NZ_WithholdingTax
{
    public class NZ_WT_Utils
    {
        public enum IncludeSign { Positive, Negative, None }

        /// <summary>
        /// Accepts only text that Int32.TryParse reads as 1 to 999. Leading zeros pass because the
        /// length test runs on the parsed number, so "007" gives 7 and is valid, while "1000" and
        /// "0" fail.
        /// </summary>
        public bool ValidFormVersion(string formVersionString)
        {
            int formVersionNumber;
            var parsed = Int32.TryParse(formVersionString, out formVersionNumber);
            if (!parsed)
            {
                return false; // Value not a valid integer  
            }
            if (!(formVersionNumber > 0))
            {
                return false; // Value not a positive integer  
            }
            if (formVersionNumber.ToString().Length > 3)
            {
                return false; // Value not a 3 digit integer  
            }
            return true;
        }

        /// <summary>
        /// Null data counts as having errors. When origHeaders passes IsNotNullOrEmpty, only the
        /// original header, RWT and NRWT tables are searched for a row with Export_Errors;
        /// otherwise only the new tables are searched, so errors in the set not chosen are ignored.
        /// </summary>
        public bool ErrorsExist(NZ_WT_DataSet data)
        {
            if (data == null)
                return true;

            var origHeaders = data.Header_Information_Original;
            var origDomestic = data.RWT_Certificate_Details_Original;
            var origForeign = data.NRWT_Certificate_Details_Original;
            var newHeaders = data.Header_Information_New;
            var newDomestic = data.RWT_Certificate_Details_New;
            var newForeign = data.NRWT_Certificate_Details_New;

            if (origHeaders.IsNotNullOrEmpty())
            {
                if (!origHeaders.Any(hr => hr.Export_Errors.IsNotNullOrEmpty()))
                    if (origDomestic == null || !origDomestic.Any(cr => cr.Export_Errors.IsNotNullOrEmpty()))
                        return origForeign != null && origForeign.Any(cr => cr.Export_Errors.IsNotNullOrEmpty());

                return true;
            }

            if (!newHeaders.Any(hr => hr.Export_Errors.IsNotNullOrEmpty()))
                if (newDomestic == null || !newDomestic.Any(cr => cr.Export_Errors.IsNotNullOrEmpty()))
                    return newForeign != null && newForeign.Any(cr => cr.Export_Errors.IsNotNullOrEmpty());

            return true;
        }

        /// <summary>
        /// Builds the sign, then zero padding, then the digits of the absolute value. For example,
        /// 1234 at length 14 with Positive gives "+0000000001234", and -500 at length 6 with
        /// Negative gives "-00500". A sign that does not match the value only raises a
        /// Trace.Assert, while a result longer than length throws.
        /// </summary>
        public string PadInt(int input, int length, IncludeSign includeSign, string fieldName)
        {
            var signChar = "";
            switch (includeSign)
            {
                case IncludeSign.Positive:
                    signChar = "+";
                    System.Diagnostics.Trace.Assert(input >= 0, "Attempt to export file with a negative value in a field that expects a positive");
                    break;
                case IncludeSign.Negative:
                    signChar = "-";
                    System.Diagnostics.Trace.Assert(input <= 0, "Attempt to export file with a positive value in a field that expects a negative");
                    break;
                case IncludeSign.None:
                    signChar = "";
                    System.Diagnostics.Trace.Assert(input >= 0, "Attempt to export file with a negative value in a field that has no sign");
                    break;
            }

            var numberPart = Math.Abs(input).ToString();

            if (signChar.Length + numberPart.Length > length)
                throw new System.Exception("Invalid data for file export, " + fieldName + " is too big");

            return signChar + new string('0', length - signChar.Length - numberPart.Length) + numberPart;
        }

        /// <summary>
        /// Converts to cents and drops the rest toward zero, so 12.345 becomes 1234. A cent value
        /// outside the int range makes the cast throw.
        /// </summary>
        public string PadDecimal(decimal amount, int length, IncludeSign includeSign, string fieldName)
        {
            return this.PadInt((int)(amount * 100), length, includeSign, fieldName);
        }

        /// <summary>
        /// Length is measured after invalid characters are removed, so "Ann~Lee" with length 9
        /// gives "AnnLee" plus three spaces. Without padding, a short value is returned as it is
        /// and the field is not fixed width.
        /// </summary>
        public string PadOrTruncateText(string input, int length, bool applyPadding = true)
        {
            input = input ?? "";
            input = RemoveInvalidCharsForAlphaNumField(input);

            if (input.Length > length)
            {
                return input.Substring(0, length);
            }
            else if (applyPadding)
            {
                return input + Spaces(length - input.Length);
            }
            else
            {
                return input;
            }
        }

        public string Spaces(int count)
        {
            return new string(' ', count);
        }

        private string RemoveInvalidCharsForAlphaNumField(string input)
        {
            // Any Unicode letter or digit is kept; other characters such as ~, [, ] and \ are
            // dropped.
            var allowedNonAlphaNumChars = " !@#$%^&*(){}`-_=+|;:,<.>/?'";
            var sb = new StringBuilder();
            foreach (var letter in input)
            {
                if (Char.IsLetterOrDigit(letter) || allowedNonAlphaNumChars.Contains(letter))
                {
                    sb.Append(letter);
                }
            }
            return sb.ToString();
        }
    }
}
