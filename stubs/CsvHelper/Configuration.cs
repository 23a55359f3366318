// Stand-in for CsvHelper's old (pre-3.0) configuration and class-map API (see CsvReader.cs).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using CsvHelper.TypeConversion;

namespace CsvHelper.Configuration
{
    public class CsvConfiguration
    {
        internal readonly List<CsvClassMap> Maps = new List<CsvClassMap>();

        public string Delimiter { get; set; } = ",";
        public bool HasHeaderRecord { get; set; } = true;
        public bool SkipEmptyRecords { get; set; }
        public bool TrimFields { get; set; }
        public bool IgnoreReadingExceptions { get; set; }
        public Action<Exception, ICsvReaderRow> ReadingExceptionCallback { get; set; }
        public CultureInfo CultureInfo { get; set; } = CultureInfo.CurrentCulture;

        public void RegisterClassMap<TMap>() where TMap : CsvClassMap
        {
            var map = Activator.CreateInstance<TMap>();
            map.Configuration = this;
            Maps.RemoveAll(m => m.RecordType == map.RecordType);
            Maps.Add(map);
        }

        internal CsvClassMap MapFor(Type recordType)
        {
            return Maps.FirstOrDefault(m => m.RecordType == recordType)
                ?? throw new InvalidOperationException("No class map is registered for " + recordType.Name + ".");
        }
    }

    /// <summary>How the fields of a record fill an object of RecordType.</summary>
    public abstract class CsvClassMap
    {
        internal readonly List<CsvPropertyMap> PropertyMaps = new List<CsvPropertyMap>();
        internal CsvConfiguration Configuration;

        internal abstract Type RecordType { get; }

        internal object CreateRecord(ICsvReaderRow row)
        {
            var record = Activator.CreateInstance(RecordType);
            foreach (var map in PropertyMaps)
            {
                string text = null;
                try
                {
                    object value;
                    if (map.Converter != null)
                        value = map.Converter(row);
                    else
                    {
                        text = row.GetField(map.FieldIndex);
                        value = map.ConvertFromString(text, Configuration.CultureInfo);
                    }
                    map.Property.SetValue(record, value);
                }
                catch (Exception ex)
                {
                    ex.Data["CsvHelper"] = $"Row: '{row.Row}' Field Index: '{map.FieldIndex}' Field Name: '{map.Property.Name}' Field Value: '{text}'";
                    throw;
                }
            }
            return record;
        }
    }

    public abstract class CsvClassMap<T> : CsvClassMap
    {
        internal override Type RecordType => typeof(T);

        /// <summary>Maps a property; its field is the map's position unless Index says otherwise.</summary>
        protected CsvPropertyMap Map(Expression<Func<T, object>> expression)
        {
            var body = expression.Body is UnaryExpression unary ? unary.Operand : expression.Body;
            var map = new CsvPropertyMap((PropertyInfo)((MemberExpression)body).Member, PropertyMaps.Count);
            PropertyMaps.Add(map);
            return map;
        }
    }

    public class CsvPropertyMap
    {
        internal readonly PropertyInfo Property;
        internal int FieldIndex;
        internal Func<ICsvReaderRow, object> Converter;
        private readonly TypeConverterOptions _options = new TypeConverterOptions();
        private ITypeConverter _typeConverter;

        internal CsvPropertyMap(PropertyInfo property, int fieldIndex)
        {
            Property = property;
            FieldIndex = fieldIndex;
        }

        public CsvPropertyMap Index(int index)
        {
            FieldIndex = index;
            return this;
        }

        public CsvPropertyMap TypeConverterOption(DateTimeStyles style)
        {
            _options.DateTimeStyle = style;
            return this;
        }

        public CsvPropertyMap TypeConverterOption(NumberStyles style)
        {
            _options.NumberStyle = style;
            return this;
        }

        public CsvPropertyMap TypeConverterOption(CultureInfo cultureInfo)
        {
            _options.CultureInfo = cultureInfo;
            return this;
        }

        public CsvPropertyMap TypeConverter<TConverter>() where TConverter : ITypeConverter, new()
        {
            _typeConverter = new TConverter();
            return this;
        }

        /// <summary>The value is computed from the whole record instead of read from one field.</summary>
        public CsvPropertyMap ConvertUsing<TValue>(Func<ICsvReaderRow, TValue> convert)
        {
            Converter = row => convert(row);
            return this;
        }

        internal object ConvertFromString(string text, CultureInfo defaultCulture)
        {
            var options = new TypeConverterOptions
            {
                CultureInfo = _options.CultureInfo ?? defaultCulture,
                DateTimeStyle = _options.DateTimeStyle,
                NumberStyle = _options.NumberStyle
            };
            return _typeConverter != null ? _typeConverter.ConvertFromString(options, text) : DefaultTypeConverter.ConvertFromString(options, text, Property.PropertyType);
        }
    }
}
