/*
 * Binds the six general-ledger CSV columns by position, in the order account, date, reference,
 * narrative, amount and GST code, so header names play no part in matching.
 */
using System.Globalization;
using CsvHelper.Configuration;

namespace SolriVex.PracticeManagement.ApplicationService.GeneralLedger.CsvImport
{
    public sealed class FileDataMap : CsvClassMap<FileData>
    {
        public FileDataMap()
        {
            Map(m => m.Account).Index(0);
            Map(m => m.Date).Index(1)
                .TypeConverterOption(DateTimeStyles.AssumeLocal);
            Map(m => m.Reference).Index(2);
            Map(m => m.Description).Index(3)
                .TypeConverterOption(CultureInfo.InvariantCulture);
            // Currency style lets an amount carry a currency symbol, group separators and
            // parentheses for negatives.
            Map(m => m.Amount).Index(4)
                .TypeConverterOption(NumberStyles.Currency);
            Map(m => m.GstStatus).Index(5)
                .TypeConverter<GstStatusTypeConverter>();
        }
    }
}
