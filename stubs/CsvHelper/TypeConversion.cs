// Stand-in for CsvHelper's old (pre-3.0) type conversion API (see CsvReader.cs).
using System;
using System.Globalization;

namespace CsvHelper.TypeConversion
{
    public interface ITypeConverter
    {
        string ConvertToString(TypeConverterOptions options, object value);
        object ConvertFromString(TypeConverterOptions options, string text);
        bool CanConvertFrom(Type type);
        bool CanConvertTo(Type type);
    }

    public class TypeConverterOptions
    {
        public CultureInfo CultureInfo { get; set; }
        public DateTimeStyles? DateTimeStyle { get; set; }
        public NumberStyles? NumberStyle { get; set; }
    }

    public class CsvTypeConverterException : Exception
    {
        public CsvTypeConverterException(string message)
            : base(message)
        {
        }
    }

    /// <summary>Text to string, numbers, dates, booleans and enums, under the options' culture and styles.</summary>
    internal static class DefaultTypeConverter
    {
        internal static object ConvertFromString(TypeConverterOptions options, string text, Type type)
        {
            var underlying = Nullable.GetUnderlyingType(type);
            if (underlying != null)
            {
                if (string.IsNullOrWhiteSpace(text))
                    return null;
                type = underlying;
            }
            var culture = options.CultureInfo;
            if (type == typeof(string))
                return text;
            if (type == typeof(DateTime))
                return DateTime.Parse(text, culture, options.DateTimeStyle ?? DateTimeStyles.None);
            if (type.IsEnum)
                return Enum.Parse(type, text, true);
            if (type == typeof(decimal))
                return decimal.Parse(text, options.NumberStyle ?? NumberStyles.Number, culture);
            if (type == typeof(double) || type == typeof(float))
                return Convert.ChangeType(double.Parse(text, options.NumberStyle ?? NumberStyles.Float | NumberStyles.AllowThousands, culture), type, culture);
            if (type == typeof(int) || type == typeof(long) || type == typeof(short))
                return Convert.ChangeType(long.Parse(text, options.NumberStyle ?? NumberStyles.Integer, culture), type, culture);
            return Convert.ChangeType(text, type, culture);
        }
    }
}
