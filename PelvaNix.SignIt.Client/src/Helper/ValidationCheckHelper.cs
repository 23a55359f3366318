/*
 * Checks strings against two regular expressions: one for email addresses and one for hex colour
 * codes.
 */
using System.Text.RegularExpressions;

namespace PelvaNix.SignIt.Client.Helper
{
    internal static class ValidationCheckHelper
    {
        const string EmailRegularExpression = @"^[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?$";
        /// <summary>
        /// Accepts '#' followed by exactly three or six hex digits in either case: "#abc" and
        /// "#AABBCC" pass, "#abcd" fails.
        /// </summary>
        const string HexColorCodeRegularExpression = "^#(([0-9a-fA-F]{2}){3}|([0-9a-fA-F]){3})$";
        
        public static bool IsEmailValid(string emailAddress)
        {
            return Regex.IsMatch(emailAddress, EmailRegularExpression);
        }

        public static bool IsColorCodeValid(this string colorCode)
        {
            return Regex.IsMatch(colorCode, HexColorCodeRegularExpression);
        }
    }
}
