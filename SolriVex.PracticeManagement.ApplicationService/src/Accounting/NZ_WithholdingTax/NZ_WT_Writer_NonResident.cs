/*
 * Writes non-resident withholding tax data in one of two layouts. When the original certificate
 * table is present, each record is a fixed 370-character line built from padded fields, with
 * Trace.Assert checking the total. Otherwise comma-separated lines are written from the new
 * tables. The original certificate lines reuse the Form_Version of the single original header row,
 * and the _utils helper does all padding for the fixed-width lines.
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
    public class NZ_WT_Writer_NonResident : NZ_WT_Writer
    {
        /// <summary>
        /// Passes the form code "IR67" and the shared helper to the base writer.
        /// </summary>
        public NZ_WT_Writer_NonResident(NZ_WT_Utils utils) : base("IR67", utils)
        {
        }

        /// <summary>
        /// Field widths 5+3+8+9+74+30+30 add to 159, and 211 spaces fill the line to the 370 the
        /// assert expects. Int32.Parse throws on a non-numeric Form_Version, and "7" is written as
        /// "007". Name and address text is cut to width.
        /// </summary>
        protected override void WriteHeaderOriginal(Header_Information_OriginalRow headerData, StreamWriter streamWriter)
        {
            var textBuilder = new StringBuilder();
            textBuilder.Append("NRWTT");
            textBuilder.Append(_utils.PadInt(Int32.Parse(headerData.Form_Version), 3, NZ_WT_Utils.IncludeSign.None, nameof(headerData.Form_Version)));
            textBuilder.Append(_utils.PadInt(headerData.Certificate_Count, 8, NZ_WT_Utils.IncludeSign.None, "Certification Count"));
            textBuilder.Append(_utils.PadOrTruncateText(headerData.User_IRD_Nbr, 9));
            textBuilder.Append(_utils.PadOrTruncateText(headerData.Payer_Name, 74));
            textBuilder.Append(_utils.PadOrTruncateText(headerData.Payer_Address_1, 30));
            textBuilder.Append(_utils.PadOrTruncateText(headerData.Payer_Address_2, 30));
            textBuilder.Append(_utils.Spaces(211));
            System.Diagnostics.Trace.Assert(textBuilder.Length == 370, "Error generating IR67 header");
            streamWriter.WriteLine(textBuilder);
        }
        
        /// <summary>
        /// Fields go out unpadded and in this order. Totals are written in cents, with the "0"
        /// format rounding any remaining fraction: 123.45 becomes 12345, -12.5 becomes -1250, and
        /// zero stays "0".
        /// </summary>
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
            textBuilder.Append((headerData.Total_WTax * 100).ToString("0;-#"));
            textBuilder.Append(separator);
            textBuilder.Append((headerData.Total_Gross * 100).ToString("0;-#"));
            textBuilder.Append(separator);
            textBuilder.Append(headerData.Assessment_Status);
            textBuilder.Append(separator);
            textBuilder.Append(headerData.Form_Version);
            streamWriter.WriteLine(textBuilder);
        }

        /// <summary>
        /// Whether NRWT_Certificate_Details_Original is null decides the layout: fixed-width IR67T
        /// records come from the original rows, and comma-separated records come from the new rows.
        /// </summary>
        protected override void WriteCertificates(NZ_WT_DataSet data, StreamWriter streamWriter)
        {
            const string separator = ",";

            if (data.NRWT_Certificate_Details_Original != null)
            {
                foreach (var certificateRow in data.NRWT_Certificate_Details_Original)
                {
                    var textBuilder = new StringBuilder();
                    textBuilder.Append("IR67T");
                    // Single() throws unless the original header table holds exactly one row. The
                    // version is re-read for every certificate.
                    textBuilder.Append(_utils.PadInt(Int32.Parse(data.Header_Information_Original.Single().Form_Version), 3, NZ_WT_Utils.IncludeSign.None, nameof(Header_Information_OriginalRow.Form_Version)));
                    textBuilder.Append(_utils.PadOrTruncateText(certificateRow.Clt_IRD_Nbr, 9));
                    textBuilder.Append(_utils.PadOrTruncateText(certificateRow.Payee_Surname, 30));
                    textBuilder.Append(_utils.PadOrTruncateText(certificateRow.Payee_Given_Names, 30));
                    textBuilder.Append(_utils.PadOrTruncateText(certificateRow.Payee_Address_1, 30));
                    textBuilder.Append(_utils.PadOrTruncateText(certificateRow.Payee_Address_2, 30));
                    textBuilder.Append(_utils.PadOrTruncateText(certificateRow.Payee_Address_3, 30));
                    textBuilder.Append(_utils.PadOrTruncateText(certificateRow.Payee_Address_4, 30));
                    textBuilder.Append(_utils.PadOrTruncateText(certificateRow.Payee_Country_Code, 2));
                    // Return_Period must parse as an integer of at most eight digits; a six-digit
                    // value gets two leading zeros. nameof yields only "Return_Period" for the
                    // error text.
                    textBuilder.Append(_utils.PadInt(Int32.Parse(certificateRow.Return_Period), 8, NZ_WT_Utils.IncludeSign.None, nameof(Header_Information_NewRow.Return_Period)));
                    // Eleven 14-wide money fields follow. Only interest and the withheld amounts
                    // carry data, and the rest are zero. 1500.00 in Positive form is
                    // "+0000000150000".
                    textBuilder.Append(_utils.PadDecimal(0, 14, NZ_WT_Utils.IncludeSign.Positive, "Gross NRWI Div"));
                    textBuilder.Append(_utils.PadDecimal(certificateRow.Gross_NRWI_Paid, 14, NZ_WT_Utils.IncludeSign.Positive, "Gross NRWI Int"));
                    textBuilder.Append(_utils.PadDecimal(0, 14, NZ_WT_Utils.IncludeSign.Positive, "Gross NRWI Cult Roy"));
                    textBuilder.Append(_utils.PadDecimal(0, 14, NZ_WT_Utils.IncludeSign.Positive, "Gross NRWI Oth Roy"));
                    // Negative fields expect zero or less and write "-" followed by the magnitude:
                    // -150.00 gives "-0000000015000", and zero gives "-0000000000000".
                    textBuilder.Append(_utils.PadDecimal(0, 14, NZ_WT_Utils.IncludeSign.Negative, "NRWT Paid on Div"));
                    // NRWT_Withheld is written three times: as the interest tax, as the total and
                    // as the net figure.
                    textBuilder.Append(_utils.PadDecimal(certificateRow.NRWT_Withheld, 14, NZ_WT_Utils.IncludeSign.Negative, "NRWT Paid on Int"));
                    textBuilder.Append(_utils.PadDecimal(0, 14, NZ_WT_Utils.IncludeSign.Negative, "NRWT Paid on Cult Roy"));
                    textBuilder.Append(_utils.PadDecimal(0, 14, NZ_WT_Utils.IncludeSign.Negative, "NRWT Paid on Oth Roy"));
                    textBuilder.Append(_utils.PadDecimal(certificateRow.NRWT_Withheld, 14, NZ_WT_Utils.IncludeSign.Negative, "NRWT Paid Total"));
                    textBuilder.Append(_utils.PadDecimal(0, 14, NZ_WT_Utils.IncludeSign.Positive, "DWP Credits"));
                    textBuilder.Append(_utils.PadDecimal(certificateRow.NRWT_Withheld, 14, NZ_WT_Utils.IncludeSign.Negative, "NRWT Net"));
                    // An absent DOB is written as eight zeros so the field stays 8 wide.
                    textBuilder.Append(certificateRow.IsDOBNull() ? "00000000" : certificateRow.DOB.ToString("yyyyMMdd"));
                    // The trailing space brings 5+3+9+180+2+8+154+8 = 369 up to 370.
                    textBuilder.Append(' ');

                    System.Diagnostics.Trace.Assert(textBuilder.Length == 370, "Error generating IR67 row");
                    streamWriter.WriteLine(textBuilder);
                }
            }
            else
            {
                foreach (var certificateRow in data.NRWT_Certificate_Details_New)
                {
                    var textBuilder = new StringBuilder();
                    // Each new-format line starts with the indicator. "NRTP" rows also get the
                    // account number here and the long field tail below; other rows end after the
                    // phone field.
                    textBuilder.Append(certificateRow.Parent_Child_Indicator);
                    textBuilder.Append(separator);

                    if (certificateRow.Parent_Child_Indicator == "NRTP")
                    {
                        textBuilder.Append(certificateRow.Acct_Nbr);
                        textBuilder.Append(separator);
                    }

                    // Commas in the name become spaces so the value stays one field. The IRD
                    // number is filtered and space-padded to 9.
                    textBuilder.Append(certificateRow.Payee_Name.Replace(',', ' '));
                    textBuilder.Append(separator);
                    textBuilder.Append(_utils.PadOrTruncateText(certificateRow.Clt_IRD_Nbr, 9));
                    textBuilder.Append(separator);

                    // DOB is text here and is parsed with DateTime.Parse under the current
                    // culture, which throws on unreadable input. A year-1 result is left blank,
                    // and the separator is still written so the columns keep their positions.
                    if (!certificateRow.IsDOBNull() && certificateRow.DOB != "")
                    {
                        var DOB = DateTime.Parse(certificateRow.DOB);
                        if (DOB.Year != 1)
                        {
                            textBuilder.Append(DOB.ToString("yyyyMMdd"));
                        }
                    }
                    textBuilder.Append(separator);

                    // The four address lines are joined with single spaces into one field, and commas
                    // become spaces so the field does not split.
                    textBuilder.Append((certificateRow.Payee_Address_1 + " " + certificateRow.Payee_Address_2 + " " + certificateRow.Payee_Address_3 + " " + certificateRow.Payee_Address_4).Replace(',', ' '));
                    textBuilder.Append(separator);
                    textBuilder.Append(certificateRow.Payee_Email);
                    textBuilder.Append(separator);
                    textBuilder.Append(certificateRow.Payee_Phone);

                    if (certificateRow.Parent_Child_Indicator == "NRTP")
                    {
                        textBuilder.Append(separator);
                        textBuilder.Append(certificateRow.Payee_Country_Code);
                        textBuilder.Append(separator);
                        textBuilder.Append(certificateRow.Joint_Account_Indicator);
                        textBuilder.Append(separator);
                        textBuilder.Append(certificateRow.Number_Of_Account_Holders);
                        textBuilder.Append(separator);
                        // A null or empty amount leaves a blank field between separators.
                        // Gross_Interest "12.34" becomes 1234 cents, and any fraction of a cent is
                        // rounded by the format.
                        if (!certificateRow.IsGross_InterestNull() && certificateRow.Gross_Interest != "")
                        {
                            textBuilder.Append((decimal.Parse(certificateRow.Gross_Interest) * 100).ToString("0;-#"));
                        }
                        textBuilder.Append(separator);
                        if (!certificateRow.IsNRT_WithheldNull() && certificateRow.NRT_Withheld != "")
                        {
                            textBuilder.Append((decimal.Parse(certificateRow.NRT_Withheld) * 100).ToString("0;-#"));
                        }
                        textBuilder.Append(separator);
                        // The rate is scaled by 100 as a double, and the "0;#" format drops any
                        // minus sign, so a negative rate is written as its magnitude.
                        if (!certificateRow.IsNRT_RateNull() && certificateRow.NRT_Rate != "")
                        {
                            textBuilder.Append((double.Parse(certificateRow.NRT_Rate) * 100).ToString("0;#"));
                        }
                        textBuilder.Append(separator);
                        // The remaining dividend, royalty, share and date fields are copied as
                        // stored, in this fixed order, with no separator after Bonus_Issue.
                        textBuilder.Append(certificateRow.Gross_Dividend);
                        textBuilder.Append(separator);
                        textBuilder.Append(certificateRow.NRT_Deducted_From_Dividends);
                        textBuilder.Append(separator);
                        textBuilder.Append(certificateRow.NRT_Rate_Dividends);
                        textBuilder.Append(separator);
                        textBuilder.Append(certificateRow.Imputation_Credits);
                        textBuilder.Append(separator);
                        textBuilder.Append(certificateRow.Credit_Ratio);
                        textBuilder.Append(separator);
                        textBuilder.Append(certificateRow.AU_Exchange_Rate);
                        textBuilder.Append(separator);
                        textBuilder.Append(certificateRow.Gross_Royalties_Copyright);
                        textBuilder.Append(separator);
                        textBuilder.Append(certificateRow.NRT_Deducted_Royalties_Copyright);
                        textBuilder.Append(separator);
                        textBuilder.Append(certificateRow.NRT_Rate_Royalties_Copyright);
                        textBuilder.Append(separator);
                        textBuilder.Append(certificateRow.Gross_Royalties_Other);
                        textBuilder.Append(separator);
                        textBuilder.Append(certificateRow.NRT_Deducted_Royalties_Other);
                        textBuilder.Append(separator);
                        textBuilder.Append(certificateRow.NRT_Rate_Royalties_Other);
                        textBuilder.Append(separator);
                        textBuilder.Append(certificateRow.Shares);
                        textBuilder.Append(separator);
                        textBuilder.Append(certificateRow.Payment_Date);
                        textBuilder.Append(separator);
                        textBuilder.Append(certificateRow.Date_Dividend_Declared);
                        textBuilder.Append(separator);
                        textBuilder.Append(certificateRow.Bonus_Issue);
                    }

                    streamWriter.WriteLine(textBuilder);
                }
            }
        }
    }
}
