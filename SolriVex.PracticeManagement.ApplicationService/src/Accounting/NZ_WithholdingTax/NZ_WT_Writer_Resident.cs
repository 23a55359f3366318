/*
 * Writes the IR15 resident withholding certificate file in one of two layouts. The fixed-width
 * layout comes from the Original header and certificate tables: every line is 228 characters, and
 * each field is padded, cut or zero-filled through the shared NZ_WT_Utils helpers. The
 * comma-separated layout comes from the New tables and writes the values largely as they stand,
 * except for cents conversion, comma stripping and date reformatting. Each override only appends
 * lines to the StreamWriter it is given.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using SolriVex.Common.ExtensionMethods;
using SolriVex.PracticeManagement.DataSets;
using static SolriVex.PracticeManagement.DataSets.NZ_WT_DataSet;

namespace SolriVex.PracticeManagement.ApplicationService.Accounting.NZ_WithholdingTax
{
    /// <summary>
    /// Writes the IR15 certificate file for resident payees, either as fixed-width lines of 228
    /// characters or as comma-separated lines.
    /// </summary>
    public class NZ_WT_Writer_Resident : NZ_WT_Writer
    {
        public NZ_WT_Writer_Resident(NZ_WT_Utils utils) : base("IR15", utils)
        {
        }

        protected override void WriteHeaderOriginal(Header_Information_OriginalRow headerData, StreamWriter streamWriter)
        {
            var textBuilder = new StringBuilder();
            // The trailing space makes the record type take five places, the same width as the
            // IR67 "NRWTT" prefix.
            textBuilder.Append("RWTT ");
            // Int32.Parse throws on non-integer text. PadInt in None mode asserts the value is not
            // negative and zero-fills it to three places, so "7" becomes "007".
            textBuilder.Append(_utils.PadInt(Int32.Parse(headerData.Form_Version), 3, NZ_WT_Utils.IncludeSign.None, nameof(headerData.Form_Version)));
            // The count is zero-filled to eight places, so 12 becomes "00000012". More than eight
            // digits throws.
            textBuilder.Append(_utils.PadInt(headerData.Certificate_Count, 8, NZ_WT_Utils.IncludeSign.None, "Certification Count"));
            // Disallowed characters are stripped before the value is cut or space-padded to nine
            // places.
            textBuilder.Append(_utils.PadOrTruncateText(headerData.User_IRD_Nbr, 9));
            textBuilder.Append(_utils.PadOrTruncateText(headerData.Payer_Name, 74));
            textBuilder.Append(_utils.PadOrTruncateText(headerData.Payer_Address_1, 30));
            textBuilder.Append(_utils.PadOrTruncateText(headerData.Payer_Address_2, 30));
            // The filler brings the header to 228: 5 + 3 + 8 + 9 + 74 + 30 + 30 + 69.
            textBuilder.Append(_utils.Spaces(69));
            System.Diagnostics.Trace.Assert(textBuilder.Length == 228, "Error generating IR15 header");
            streamWriter.WriteLine(textBuilder);
        }

        protected override void WriteHeaderNew(Header_Information_NewRow headerData, StreamWriter streamWriter)
        {
            const string separator = ",";

            var textBuilder = new StringBuilder();
            textBuilder.Append(headerData.Header_Record_Indicator);
            textBuilder.Append(separator);
            textBuilder.Append(headerData.User_IRD_Nbr);
            textBuilder.Append(separator);
            textBuilder.Append(headerData.Return_Period);
            textBuilder.Append(separator);
            textBuilder.Append(headerData.Contact_Name);
            textBuilder.Append(separator);
            textBuilder.Append(headerData.Contact_Information);
            textBuilder.Append(separator);
            // Amounts go out as whole cents, so 1234.5 becomes "123450". Under "0;-#" a zero
            // prints as "0".
            textBuilder.Append((headerData.Total_WTax * 100).ToString("0;-#"));
            textBuilder.Append(separator);
            textBuilder.Append((headerData.Total_Gross * 100).ToString("0;-#"));
            textBuilder.Append(separator);
            textBuilder.Append(headerData.Assessment_Status);
            textBuilder.Append(separator);
            textBuilder.Append(headerData.Form_Version);
            streamWriter.WriteLine(textBuilder);
        }
        
        protected override void WriteCertificates(NZ_WT_DataSet data, StreamWriter streamWriter)
        {
            const string separator = ",";

            // When the original certificate table is present it decides the layout, and the new
            // table is only read otherwise.
            if (data.RWT_Certificate_Details_Original != null)
            {
                foreach (var certificateRow in data.RWT_Certificate_Details_Original)
                {
                    var textBuilder = new StringBuilder();
                    textBuilder.Append("IR15T");
                    // Each row reads the form version again from the one original header row.
                    // Single() throws when there are no header rows or several.
                    textBuilder.Append(_utils.PadInt(Int32.Parse(data.Header_Information_Original.Single().Form_Version), 3, NZ_WT_Utils.IncludeSign.None, nameof(Header_Information_OriginalRow.Form_Version)));
                    textBuilder.Append(_utils.PadOrTruncateText(certificateRow.Clt_IRD_Nbr, 9));
                    // Commas in the name become spaces before the name is padded to 74 places.
                    textBuilder.Append(_utils.PadOrTruncateText(certificateRow.Payee_Name.Replace(',',' '), 74));
                    textBuilder.Append(_utils.PadOrTruncateText(certificateRow.Payee_Address_1, 30));
                    textBuilder.Append(_utils.PadOrTruncateText(certificateRow.Payee_Address_2, 30));
                    // Return_Period must parse as an int that fits in eight digits.
                    textBuilder.Append(_utils.PadInt(Int32.Parse(certificateRow.Return_Period), 8, NZ_WT_Utils.IncludeSign.None, nameof(Header_Information_NewRow.Return_Period)));
                    // PadDecimal truncates to cents and puts '+' in the first of 14 places, so
                    // 1234.5 becomes "+0000000123450".
                    textBuilder.Append(_utils.PadDecimal(certificateRow.Gross_RWI_Paid, 14, NZ_WT_Utils.IncludeSign.Positive, nameof(RWT_Certificate_Details_OriginalRow.Gross_RWI_Paid)));
                    // Negative mode asserts the value is zero or less, then writes '-' followed by
                    // the absolute cents. For example, -200.25 becomes "-0000000020025".
                    textBuilder.Append(_utils.PadDecimal(certificateRow.RWT_Withheld, 14, NZ_WT_Utils.IncludeSign.Negative, nameof(RWT_Certificate_Details_OriginalRow.RWT_Withheld)));
                    // These fixed fields (N, 00, 0000, eight zeros, 0000) add 19 characters that
                    // are not taken from the row.
                    textBuilder.Append('N');
                    textBuilder.Append("00");
                    textBuilder.Append("0000");
                    textBuilder.Append("00000000");
                    textBuilder.Append("0000");
                    // The account number is zero-padded to 21 digits, and PadInt throws if it is
                    // longer.
                    textBuilder.Append(_utils.PadInt(certificateRow.Acct_Nbr, 21, NZ_WT_Utils.IncludeSign.None, nameof(RWT_Certificate_Details_OriginalRow.Acct_Nbr)));
                    // The single trailing space brings the row to its full 228 characters.
                    textBuilder.Append(' ');
                    // Width check: 5 + 3 + 9 + 74 + 30 + 30 + 8 + 14 + 14 + 19 + 21 + 1 = 228.
                    System.Diagnostics.Trace.Assert(textBuilder.Length == 228, "Error generating IR15 row");
                    streamWriter.WriteLine(textBuilder);
                }
            }
            else
            {
                foreach (var certificateRow in data.RWT_Certificate_Details_New)
                {
                    var textBuilder = new StringBuilder();
                    // The indicator always comes first and decides whether the account and
                    // interest columns are written.
                    textBuilder.Append(certificateRow.Parent_Child_Indicator);
                    textBuilder.Append(separator);

                    // Only "RWTP" rows carry an account number and the interest columns.
                    if (certificateRow.Parent_Child_Indicator == "RWTP")
                    {
                        textBuilder.Append(certificateRow.Acct_Nbr);
                        textBuilder.Append(separator);
                    }

                    // Commas become spaces so the name stays one field in the comma-separated
                    // line.
                    textBuilder.Append(certificateRow.Payee_Name.Replace(',', ' '));
                    textBuilder.Append(separator);
                    // The IRD number is still stripped of disallowed characters and padded or cut
                    // to nine places in this layout.
                    textBuilder.Append(_utils.PadOrTruncateText(certificateRow.Clt_IRD_Nbr, 9));
                    textBuilder.Append(separator);

                    // An empty or null DOB, or one that parses to year 1, leaves the field empty
                    // but keeps its separator.
                    if (!certificateRow.IsDOBNull() && certificateRow.DOB != "")
                    {
                        // DateTime.Parse follows the current culture and throws on text it cannot
                        // read. Text such as "0001-01-01" parses to year 1, which is skipped
                        // below.
                        var DOB = DateTime.Parse(certificateRow.DOB);
                        if (DOB.Year != 1)
                        {
                            textBuilder.Append(DOB.ToString("yyyyMMdd"));
                        }
                    }
                    textBuilder.Append(separator);

                    // The four address parts are joined with single spaces. Null parts add nothing
                    // but their spaces remain, and commas become spaces so the joined text stays
                    // one field.
                    textBuilder.Append((certificateRow.Payee_Address_1 + " " + certificateRow.Payee_Address_2 + " " + certificateRow.Payee_Address_3 + " " + certificateRow.Payee_Address_4).Replace(',', ' '));
                    textBuilder.Append(separator);
                    textBuilder.Append(certificateRow.Payee_Email);
                    textBuilder.Append(separator);
                    textBuilder.Append(certificateRow.Payee_Phone);

                    // Rows with any other indicator end right after the phone number, with no
                    // trailing separator.
                    if (certificateRow.Parent_Child_Indicator == "RWTP")
                    {
                        textBuilder.Append(separator);
                        textBuilder.Append(certificateRow.Joint_Account_Indicator);
                        textBuilder.Append(separator);
                        textBuilder.Append(certificateRow.Number_Of_Account_Holders);
                        textBuilder.Append(separator);
                        if (!certificateRow.IsGross_InterestNull() && certificateRow.Gross_Interest != "")
                        {
                            // Gross interest is entered as decimal text and written in cents, so
                            // "12.5" becomes "1250". Empty or null leaves the field blank.
                            textBuilder.Append((decimal.Parse(certificateRow.Gross_Interest) * 100).ToString("0;-#"));
                        }
                        textBuilder.Append(separator);
                        if (!certificateRow.IsIPS_WithheldNull() && certificateRow.IPS_Withheld != "")
                        {
                            // IPS withheld follows the same rule: converted to cents when present,
                            // otherwise left blank with its separator kept.
                            textBuilder.Append((decimal.Parse(certificateRow.IPS_Withheld) * 100).ToString("0;-#"));
                        }
                        textBuilder.Append(separator);
                        // Under "0;#" a negative rate loses its sign, and the scaled value is
                        // printed with no decimals.
                        if (!certificateRow.IsIPS_RateNull() && certificateRow.IPS_Rate != "")
                        {
                            // The rate is scaled by 100, so "0.33" becomes "33".
                            textBuilder.Append((double.Parse(certificateRow.IPS_Rate) * 100).ToString("0;#"));
                        }
                    }

                    // Parent and child rows alike are written as one line each, in table order.
                    streamWriter.WriteLine(textBuilder);
                }
            }
        }
    }
}
