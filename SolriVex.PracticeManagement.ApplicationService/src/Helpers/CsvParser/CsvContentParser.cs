/*
 * Parses CSV text into typed records using a CsvHelper class map, collecting row-level failures
 * rather than stopping at the first one. The string overload first sniffs the delimiter from the
 * first line, choosing between tab and comma, then hands off to the TextReader overload. Records
 * is replaced on every parse while Errors accumulates across calls, and records implementing
 * INumeratedLine are numbered as they are read.
 */
using CsvHelper;
using CsvHelper.Configuration;

namespace SolriVex.PracticeManagement.ApplicationService.Helpers.CsvParser
{
    public class CsvContentParser<TFormat, TFormatMap> 
        where TFormat : class
        where TFormatMap : CsvClassMap
    {
        public List<CsvImportError> Errors { get; private set; }
        public List<TFormat> Records { get; private set; }

        /// <summary>
        /// The content is read twice: one reader for delimiter detection and a fresh one for
        /// parsing.
        /// </summary>
        public bool Parse(string csvContent, bool hasHeaderRecord)
        {
            var delimeter = DetectStringDelimeter(new StringReader(csvContent), 1, new [] { '\t', ',' });
            using var reader = new StringReader(csvContent);
            return Parse(reader, hasHeaderRecord, delimeter);
        }
        
        public bool Parse(TextReader csvReader, bool hasHeaderRecord, string delimeter)
        {
            Records = new List<TFormat>();
            var err = new List<CsvImportError>();

            // Reading exceptions go to the callback, so a bad row is logged with its row number,
            // its fields joined by commas and the message, and reading carries on.
            var csvConfig = new CsvConfiguration
            {
                Delimiter = delimeter,
                HasHeaderRecord = hasHeaderRecord,
                SkipEmptyRecords = true,
                TrimFields = true,
                IgnoreReadingExceptions = true,
                ReadingExceptionCallback = (ex, row) =>
                {
                    err.Add(new CsvImportError
                    {
                        LineNo = row.Row,
                        Record = string.Join(",", row.CurrentRecord),
                        Error = ex.Message
                    });
                }
            };

            using (var csv = new CsvReader(csvReader, csvConfig))
            {
                csv.Configuration.RegisterClassMap<TFormatMap>();
                try
                {
                    // LineNo counts returned records from 1, not file rows, so a header row or
                    // skipped blank rows do not shift it.
                    var lineNo = 0;
                    while (csv.Read())
                    {
                        var record = csv.GetRecord<TFormat>();
                        if (record is INumeratedLine line)
                        {
                            line.LineNo = lineNo = lineNo + 1;
                        }
                        Records.Add(record);
                    }
                }
                catch (System.Exception ex)
                {
                    // A failure tagged with CsvHelper data ends the loop and becomes one error
                    // with no line number; any other exception propagates.
                    if (ex.Data.Contains("CsvHelper"))
                    {
                        err.Add(new CsvImportError { Error = ex.Data["CsvHelper"]!.ToString() });
                    }
                    else
                    {
                        throw;
                    }
                }
            }

            // Errors keeps entries from earlier calls, but the return value reflects only this
            // call's errors.
            if (Errors == null)
            {
                Errors = err;
            }
            else
            {
                Errors.AddRange(err);
            }

            return !err.Any();
        }
        
        /// <summary>
        /// Counts each separator outside quotes over the first rowCount lines and returns the most
        /// frequent; a tie goes to the earlier entry, so tab beats comma, and no hits yields a
        /// comma. For example a&lt;tab&gt;b,c&lt;tab&gt;d counts tab 2 and comma 1, returning tab.
        /// </summary>
        private static string DetectStringDelimeter(TextReader reader, int rowCount, IList<char> separators)
        {
            IList<int> separatorsCount = new int[separators.Count];

            var rows = 0;
            bool quoted = false, firstChar = true;
            while (rows < rowCount)
            {
                var ch = reader.Read();
                switch (ch)
                {
                    // End of input stops the scan even if fewer rows were seen.
                    case -1:
                        rows = rowCount;
                        break;
                    case '\n' when quoted:
                        break;
                    // A quote opens a quoted field only at the start of a field; inside one, a
                    // doubled quote is consumed as a literal and a single quote closes the field.
                    case 34:
                    {
                        if (quoted)
                        {
                            if (reader.Peek() != 34)
                            {
                                quoted = false;
                                break;
                            }
                            reader.Read();
                        }
                        else if (firstChar)
                            quoted = true;
                        break;
                    } 
                    default:
                    {
                        if (!quoted)
                        {
                            var position = separators.IndexOf((char)ch);
                            if (position != -1)
                            {
                                separatorsCount[position]++;
                                // A separator starts a new field, and continue skips the reset
                                // below so firstChar stays true.
                                firstChar = true;
                                continue;
                            }
                        }
                        // Only an unquoted newline ends a row; a newline inside quotes was already
                        // passed over above.
                        if (ch == 10)
                        {
                            rows++;
                            firstChar = true;
                            continue;
                        }

                        break;
                    }
                }
                if (firstChar)
                    firstChar = false;
            }

            var maxCount = separatorsCount.Max();

            return maxCount == 0 
                ? "," 
                : separators[separatorsCount.IndexOf(maxCount)].ToString();
        }
    }
}
