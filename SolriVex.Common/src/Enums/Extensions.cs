/*
 * Reads the `Code`, `Description` and `NzDescription` attributes placed on enum members, and falls
 * back to the member name when an attribute is absent. The per-enum `GetByCode` helpers compare
 * against `GetCode`'s result, and `GetAllValues` lists every member of a given enum type.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace SolriVex.Common.Enums
{
    public static class Extensions
    {
        /// <summary>
        /// Looks up the member's field by its name, then picks a text in this order: the NZ
        /// description if one is asked for and present, then `Description`, then the member name.
        /// </summary>
        public static string GetDescription(this Enum value, bool resolveNzDescriptions = false)
        {
            var field = value.GetType().GetField(value.ToString());
            var descriptionAttribute = field.GetCustomAttribute(typeof(DescriptionAttribute), false);
            var nzDescriptionAttribute = field.GetCustomAttribute(typeof(NzDescriptionAttribute), false);

            string description;
            // For example, `GstStatus.IncomeGstFree` with `true` gives "Zero-rated Income", while
            // `GstStatus.IncomeTaxable` with `true` has no NZ attribute and gives "Taxable
            // Income".
            if (resolveNzDescriptions && nzDescriptionAttribute != null)
            {
                description = ((NzDescriptionAttribute)nzDescriptionAttribute).Description;
            }
            else if (descriptionAttribute != null)
            {
                description = ((DescriptionAttribute)descriptionAttribute).Description;
            }
            else
            {
                description = value.ToString();
            }

            return description;
        }

        /// <summary>
        /// A member without a `Code` attribute yields its own name, so `SimplifiedPeriod.Current`
        /// gives "Current".
        /// </summary>
        public static string GetCode(this Enum value)
        {
            var codeAttribute = value.GetType().GetField(value.ToString()).GetCustomAttribute(typeof(CodeAttribute), false);
            if (codeAttribute == null)
            {
                return value.ToString();
            }

            return ((CodeAttribute)codeAttribute).Code;
        }

        public static TEnum[] GetAllValues<TEnum>()
            where TEnum : struct, IConvertible, IComparable, IFormattable
        {
            // The generic constraint cannot limit `TEnum` to enums, so a struct such as `int`
            // passes compile time and is rejected here at run time.
            if (!typeof(TEnum).IsEnum)
            {
                throw new ArgumentException("The generic type must be an enumerated type");
            }

            return Enum.GetValues(typeof(TEnum)).Cast<TEnum>().ToArray();
        }
    }
}
