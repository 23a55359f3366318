/*
 * A validation attribute that accepts only DateTime values inside the SQL Server datetime range.
 * AllowNull defaults to false, so null fails unless a property sets it. The error message names
 * the field and both range limits.
 */
namespace SolriVex.DocumentManagement.Models.ValidationAttributes
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.Data.SqlTypes;

    public class ValidSqlDate : ValidationAttribute
    {
        public Boolean AllowNull { get; set; }

        public ValidSqlDate()
        {
            AllowNull = false;
        }

        public override string FormatErrorMessage(string name)
        {
            return string.Format(
                "The {0} field must be between  {1} and {2}",
                name, 
                SqlDateTime.MinValue,
                SqlDateTime.MaxValue);
        }

        /// <summary>
        /// Null passes only when AllowNull is set. Any other non-DateTime value fails. A boxed
        /// DateTime? that holds a value arrives as a DateTime. For example, 1700-01-01 fails
        /// because it is earlier than SqlDateTime.MinValue, 1753-01-01.
        /// </summary>
        public override bool IsValid(object value)
        {
            if (AllowNull && value == null)
                return true;
            if (!(value is DateTime))
                return false;
            var date = (DateTime)value;
            if (date < (DateTime)SqlDateTime.MinValue || 
                date > (DateTime)SqlDateTime.MaxValue)
            {
                return false;
            }
            return true;
        }
    }
}
