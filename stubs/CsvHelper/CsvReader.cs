// Stand-in for CsvHelper's old (pre-3.0) reading API, which no served CsvHelper version has: only
// the members that the application service's CSV imports call, written from those callers.
// Reads delimited text (quoted fields, doubled quotes, line breaks inside quotes) into records
// through the registered class maps.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using CsvHelper.Configuration;

namespace CsvHelper
{
    /// <summary>The record being read: its number in the file (1-based, a header counts) and its fields.</summary>
    public interface ICsvReaderRow
    {
        int Row { get; }
        string[] CurrentRecord { get; }
        string GetField(int index);
    }

    public class CsvReader : ICsvReaderRow, IDisposable
    {
        private readonly TextReader _reader;
        private readonly Dictionary<Type, object> _records = new Dictionary<Type, object>();
        private bool _headerSkipped;

        public CsvReader(TextReader reader, CsvConfiguration configuration)
        {
            _reader = reader;
            Configuration = configuration;
        }

        public CsvConfiguration Configuration { get; }
        public int Row { get; private set; }
        public string[] CurrentRecord { get; private set; }

        public string GetField(int index)
        {
            return CurrentRecord[index];
        }

        /// <summary>
        /// Moves to the next record and converts it with every registered class map. A record that
        /// does not convert is passed to ReadingExceptionCallback and skipped when
        /// IgnoreReadingExceptions is set; otherwise the error is thrown.
        /// </summary>
        public bool Read()
        {
            while (ReadRecord())
            {
                if (Configuration.HasHeaderRecord && !_headerSkipped)
                {
                    _headerSkipped = true;
                    continue;
                }
                if (Configuration.SkipEmptyRecords && Array.TrueForAll(CurrentRecord, string.IsNullOrEmpty))
                    continue;
                try
                {
                    _records.Clear();
                    foreach (var map in Configuration.Maps)
                        _records[map.RecordType] = map.CreateRecord(this);
                    return true;
                }
                catch (Exception ex) when (Configuration.IgnoreReadingExceptions)
                {
                    Configuration.ReadingExceptionCallback?.Invoke(ex, this);
                }
            }
            return false;
        }

        public T GetRecord<T>() where T : class
        {
            return _records.TryGetValue(typeof(T), out var record) ? (T)record : (T)Configuration.MapFor(typeof(T)).CreateRecord(this);
        }

        /// <summary>Splits the next record into fields; false at the end of the text.</summary>
        private bool ReadRecord()
        {
            var fields = new List<string>();
            var field = new StringBuilder();
            bool quoted = false, wasQuoted = false, any = false;
            var delimiter = Configuration.Delimiter;
            int c;
            while ((c = _reader.Read()) != -1)
            {
                any = true;
                var ch = (char)c;
                if (quoted)
                {
                    if (ch != '"')
                        field.Append(ch);
                    else if (_reader.Peek() == '"')
                        field.Append((char)_reader.Read());
                    else
                        quoted = false;
                }
                else if (ch == '"' && field.ToString().Trim().Length == 0)
                {
                    field.Clear();
                    quoted = wasQuoted = true;
                }
                else if (ch == delimiter[0] && Matches(delimiter))
                {
                    fields.Add(Finish(field, wasQuoted));
                    field.Clear();
                    wasQuoted = false;
                }
                else if (ch == '\r' || ch == '\n')
                {
                    if (ch == '\r' && _reader.Peek() == '\n')
                        _reader.Read();
                    break;
                }
                else
                    field.Append(ch);
            }
            if (!any)
                return false;
            fields.Add(Finish(field, wasQuoted));
            Row++;
            CurrentRecord = fields.ToArray();
            return true;
        }

        /// <summary>True when the rest of a delimiter longer than one character follows (and is consumed).</summary>
        private bool Matches(string delimiter)
        {
            for (var i = 1; i < delimiter.Length; i++)
                if (_reader.Peek() != delimiter[i])
                    return false;
                else
                    _reader.Read();
            return true;
        }

        private string Finish(StringBuilder field, bool wasQuoted)
        {
            var text = field.ToString();
            return Configuration.TrimFields && !wasQuoted ? text.Trim() : text;
        }

        public void Dispose()
        {
            _reader.Dispose();
        }
    }
}
