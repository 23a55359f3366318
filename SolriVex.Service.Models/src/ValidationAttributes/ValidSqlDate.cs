/*
 * Validation attribute that passes only a DateTime within SqlDateTime's range, or null when
 * AllowNull is set.
 */
namespace SolriVex.Service.Models.ValidationAttributes
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.Data.SqlTypes;

    public class ValidSqlDate : ValidationAttribute
    {
        public bool AllowNull { get; set; }

        public ValidSqlDate()
        {
            this.AllowNull = false;
        }

        public override string FormatErrorMessage(string name)
        {
            // This replaces any ErrorMessage given on the attribute with this range message.
            return string.Format("The {0} field must be between {1} and {2}", name, SqlDateTime.MinValue, SqlDateTime.MaxValue);
        }

        public override bool IsValid(object value)
        {
            if (this.AllowNull && value == null)
            {
                return true;
            }

            // This also catches null when AllowNull is false, and any value that is not a
            // DateTime, such as a string.
            if (!(value is DateTime))
            {
                return false;
            }

            var date = (DateTime)value;
            // SqlDateTime converts explicitly to DateTime for the comparison, and both bounds are
            // inclusive.
            if (date < (DateTime)SqlDateTime.MinValue || date > (DateTime)SqlDateTime.MaxValue)
            {
                return false;
            }

            return true;
        }
    }
}
