/*
 * Converts between GstStatus values and their text codes for CsvHelper: reading looks the code up
 * through GstStatuses.GetByCode, writing emits GetCode, and both directions report support for the
 * string and GstStatus types.
 */
using CsvHelper.TypeConversion;
using SolriVex.Common.Enums;

namespace SolriVex.PracticeManagement.ApplicationService.GeneralLedger.CsvImport
{
    public sealed class GstStatusTypeConverter : ITypeConverter
    {
        public string ConvertToString(TypeConverterOptions options, object value)
        {
            // Only a GstStatus value is accepted here; a value of any other type raises
            // CsvTypeConverterException.
            if (value.GetType() != typeof(GstStatus))
            {
                throw new CsvTypeConverterException($"Provided values is NOT GstStatus enum: {value}");
            }

            return ((GstStatus)value).GetCode();
        }

        public object ConvertFromString(TypeConverterOptions options, string text)
        {
            return GstStatuses.GetByCode(text)!;
        }

        public bool CanConvertFrom(Type type)
        {
            return new[] { typeof(string), typeof(GstStatus) }.Contains(type);
        }

        public bool CanConvertTo(Type type)
        {
            return new[] { typeof(string), typeof(GstStatus) }.Contains(type);
        }
    }
}
