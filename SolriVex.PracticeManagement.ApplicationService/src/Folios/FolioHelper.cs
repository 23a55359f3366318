/*
 * Builds folio file names by filling bracketed tokens in a format string with fields from the
 * folio's first data row, and turns one-letter file indicators into readable labels. The format is
 * either passed in or read from a type "00" parameter whose code is the ParamCode name. The folio
 * row comes from the caller's dataset or from a fresh lookup. Bookmark names get a longer precis
 * and keep their characters, while every other name has illegal characters stripped, and an empty
 * result falls back to the folio number.
 */
using SolriVex.Common.ExtensionMethods;
using SolriVex.DocumentManagement.Client.Http;
using SolriVex.PracticeManagement.ApplicationService.DMS;
using SolriVex.PracticeManagement.ApplicationService.Parameters;
using SolriVex.PracticeManagement.DataSets;
using System;
using System.IO;

namespace SolriVex.PracticeManagement.ApplicationService.Folios
{
    public class FolioHelper
    {
        /// <summary>
        /// Each member's name, through ToString(), is the parameter code looked up under type "00".
        /// BOOKMKNM also changes how the precis is cut and turns off character stripping.
        /// </summary>
        public enum ParamCode
        {
            FOLIO_ATT,
            CABFILNM,
            FOLFILNM,
            BOOKMKNM
        }

        /// <summary>
        /// Fallback format. For file indicator "M", matter 123 and folio 45 it gives
        /// "M00000123F00000045".
        /// </summary>
        public const string DEFAULT_FILE_FORMAT_STRING = "[file_ind][file_no_8]F[folio_no_8]";

        /// <summary>
        /// Any code not listed, null included, returns "Unknown File".
        /// </summary>
        public static string GetFileIndDescription(string fileInd)
        {
            switch (fileInd)
            {
                case "D":
                    return "Deed";
                case "P":
                    return "Employee";
                case "C":
                    return "Entity";
                case "M":
                    return "Matter";
                case "R":
                    return "Request";
                case "S":
                    return "Subject File";
                case "L":
                    return "Technical Library";
                case "Q":
                    return "New Client";
                default:
                    return "Unknown File";
            }
        }

        /// <summary>
        /// Requires the folio dataset, given or looked up, to hold at least one row, because only
        /// Folios[0] is read. overrideFileName prefers the stored fs_file_name, and fileExtension
        /// appends "." plus the trimmed fs_storage.
        /// </summary>
        public static string GetFileName(ParamCode paramCode, int folioNo, FoliosDataSet foliosDs, string userId, bool overrideFileName, bool fileExtension, bool useDefaultFormat, string customFormat = "")
        {
            string outputFile;
            string strFileNameFormat;
            // Only the exact empty string selects the parameter lookup; any other value is used as
            // the format itself.
            if (customFormat == "") // using a pre-defined file name format code
            {
                ParametersManager parMgr = new ParametersManager();
                ParametersDataSet parFileName = parMgr.SearchByParTypeAndCode("00", paramCode.ToString());
                // The lookup must match exactly one parameter row; zero or several rows leave the
                // format empty.
                strFileNameFormat = parFileName.Parameters.Count == 1 ? parFileName.Parameters[0].par_details_1 : "";
            }
            else // custom format is passed-in
            {
                strFileNameFormat = customFormat;
            }

            // When the format is still empty and useDefaultFormat is false, the token chain yields
            // an empty name, and the folio number is then used instead.
            if (strFileNameFormat.IsNullOrEmpty() & useDefaultFormat) strFileNameFormat = DEFAULT_FILE_FORMAT_STRING;

            FoliosManager fMgr = new FoliosManager();
            // Passing a dataset avoids a second database lookup for the same folio.
            var foliosDS = foliosDs ?? fMgr.SearchByFolioNo(folioNo, userId, false);
            // The stored name wins only when it has visible characters; a blank stored name falls
            // through to the format.
            if (overrideFileName && (foliosDS.Folios[0].fs_file_name).IsNotNullOrWhiteSpace())
            {
                outputFile = foliosDS.Folios[0].fs_file_name.Trim();
            }
            else
            {
                // Tokens not in this chain stay in the name as literal text. The _8 forms pad to
                // eight digits, so folio 45 becomes "00000045". A null service-request date falls
                // back to the creation date in both sr_date tokens.
                outputFile = strFileNameFormat.Replace("[file_ind]", foliosDS.Folios[0].mfo_file_ind)
                    .Replace("[file_ind_description]", GetFileIndDescription(foliosDS.Folios[0].mfo_file_ind))
                    .Replace("[file_no]", foliosDS.Folios[0].mfo_matter.ToString())
                    .Replace("[file_no_8]", foliosDS.Folios[0].mfo_matter.ToString("00000000"))
                    .Replace("[storage_id]", foliosDS.Folios[0].wt_1st_fs_id.ToString())
                    .Replace("[storage_id_8]", foliosDS.Folios[0].wt_1st_fs_id.ToString("00000000"))
                    .Replace("[folio_no]", folioNo.ToString()).Replace("[folio_no_8]", folioNo.ToString("00000000"))
                    .Replace("[info_type]", foliosDS.Folios[0].wt_info_desc.Trim())
                    .Replace("[act_date_ddmmyyyy]", foliosDS.Folios[0].mfo_act_date.ToString("ddMMyyyy"))
                    .Replace("[act_date_yyyymmdd]", foliosDS.Folios[0].mfo_act_date.ToString("yyyyMMdd"))
                    .Replace("[crt_date_ddmmyyyy]", foliosDS.Folios[0].mfo_date_crt.ToString("ddMMyyyy"))
                    .Replace("[sr_date_ddmmyyyy]",
                        foliosDS.Folios[0].Ismfo_date_srNull() ? foliosDS.Folios[0].mfo_date_crt.ToString("ddMMyyyy") : foliosDS.Folios[0].mfo_date_sr.ToString("ddMMyyyy"))
                    .Replace("[crt_date_dd/MM/yyyy]", foliosDS.Folios[0].mfo_date_crt.ToString("dd/MM/yyyy"))
                    .Replace("[sr_date_dd/MM/yyyy]",
                        foliosDS.Folios[0].Ismfo_date_srNull() ? foliosDS.Folios[0].mfo_date_crt.ToString("dd/MM/yyyy") : foliosDS.Folios[0].mfo_date_sr.ToString("dd/MM/yyyy"))
                    .Replace("[file_name]", foliosDS.Folios[0].fs_file_name.Trim())
                    .Replace("[version_no]", foliosDS.Folios[0].wt_ver_no.Trim())
                    .Replace("[version]", foliosDS.Folios[0].wt_version_no.Trim());

                // wt_text is read only when the format asks for a precis.
                if (outputFile.Contains("[precis]"))
                {
                    var text = foliosDS.Folios[0].wt_text;
                    if (paramCode == ParamCode.BOOKMKNM)
                    {
                        var periodIndex = text.IndexOf(".");
                        // A period past index 128, or a period at index 0 in text longer than 128,
                        // cuts at 128. A later period cuts just before it, so "Letter to client.
                        // Re" gives "Letter to client". With no period, or a leading period in
                        // short text, the whole text is kept.
                        var length = periodIndex > 128 || (periodIndex == 0 && text.Length > 128) ? 128 : periodIndex > 0 ? periodIndex : text.Length;
                        text = text.Substring(0, length);
                    }
                    else
                    {
                        // Text over 64 characters is cut to 64 and any trailing periods are
                        // removed; shorter text is kept unchanged.
                        if (text.Length > 64) text = text.Substring(0, 64).TrimEnd('.');
                    }

                    outputFile = outputFile.Replace("[precis]", text);
                }

            }
            // Bookmark names are kept as built; every other name goes through
            // StripIllegalCharacters.
            if (paramCode != ParamCode.BOOKMKNM)
            {
                outputFile = outputFile.StripIllegalCharacters();
            }
            // Catches both an empty format and a name that stripping emptied, so folio 45 gives
            // "45".
            if (outputFile.IsNullOrEmpty()) outputFile = folioNo.ToString();
            // Added after the fallback, so a storage value of "pdf" turns the fallback into
            // "45.pdf".
            if (fileExtension) outputFile = outputFile + "." + foliosDS.Folios[0].fs_storage.Trim();

            return outputFile;
        }

    }
}
