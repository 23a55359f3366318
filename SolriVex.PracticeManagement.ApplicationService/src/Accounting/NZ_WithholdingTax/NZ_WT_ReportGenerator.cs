/*
 * Builds NZ withholding-tax certificate datasets for residents (RWT) or non-residents (NRWT), in
 * either an original or a new layout. The two public methods fix the residency flag and hand off
 * to GenerateReport. GenerateReport runs one of two stored procedures and removes the tables that
 * do not belong to the chosen layout and residency. It then copies the header row and each
 * certificate row into the result. Validation problems are not thrown: each row gets a warnings
 * column of newline-joined messages. A query that returns no certificates throws ServiceException
 * instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolriVex.Common.ExtensionMethods;
using SolriVex.PracticeManagement.ApplicationService.Exception;
using SolriVex.PracticeManagement.DataSets;

namespace SolriVex.PracticeManagement.ApplicationService.Accounting.NZ_WithholdingTax;

public class NZ_WT_ReportGenerator
{
    /// <summary>
    /// Shared helper used by every Generate method for the form-version check and for
    /// PadOrTruncateText on text columns.
    /// </summary>
    private readonly NZ_WT_Utils _utils = new();

    /// <summary>
    /// Resident report: passes nzResidents as true, so the RWT tables are kept and filled.
    /// </summary>
    public NZ_WT_DataSet GenerateRWTReport(bool originalFormat, string contact, bool originalQuery, DateTime dateFrom,
        DateTime dateTo)
    {
        return GenerateReport(true, originalFormat, contact, originalQuery, dateFrom, dateTo);
    }

    /// <summary>
    /// Non-resident report: passes nzResidents as false, so the NRWT tables are kept and filled.
    /// </summary>
    public NZ_WT_DataSet GenerateNRWTReport(bool originalFormat, string contact, bool originalQuery,
        DateTime dateFrom, DateTime dateTo)
    {
        return GenerateReport(false, originalFormat, contact, originalQuery, dateFrom, dateTo);
    }

    /// <summary>
    /// originalQuery picks both the stored procedure and the output layout. contact, originalFormat
    /// and the date range are sent only with the new-layout procedure; the original procedure
    /// ignores them.
    /// </summary>
    private NZ_WT_DataSet GenerateReport(bool nzResidents, bool originalFormat, string contact,
        bool originalQuery, DateTime dateFrom, DateTime dateTo)
    {
        // Only one of these is filled: rawData for the original query, nzWtData for the new one.
        NZ_WT_RawData rawData = new NZ_WT_RawData();
        NZ_WT_DataSet nzWtData = new NZ_WT_DataSet();
            
        string storedProcedureName; 
        if (originalQuery)
        {
            storedProcedureName = "srvcp_NZ_WT_Certificates";
            // The original procedure gets only the residency flag. The report code in the error
            // message (IR15 or IR67) also follows residency.
            SqlHelper.FillData(storedProcedureName, new Dictionary<string, object>
                {
                    { "p_nz_residents", nzResidents }
                },
                (dataAdapter) =>
                {
                    // The adapter names unnamed result sets "Table" and "Table1". These mappings
                    // route the certificates and header into the typed tables that the code below
                    // reads.
                    dataAdapter.TableMappings.Add("Table", rawData.CertificateRawData_Original.TableName);
                    dataAdapter.TableMappings.Add("Table1", rawData.Header_Information_Original.TableName);
                    dataAdapter.Fill(rawData);
                }, $"Unable to retrieve NZ RWT ({(nzResidents ? "IR15" : "IR67")}) report data");    
        }
        else
        {
            storedProcedureName = "srvcp_NZ_II_Certificates";
            SqlHelper.FillData(storedProcedureName, new Dictionary<string, object>
                {
                    { "p_nz_residents", nzResidents },
                    { "p_contact", contact },
                    { "p_original", originalFormat },
                    { "p_date_from", dateFrom },
                    { "p_date_to", dateTo }
                },
                (dataAdapter) =>
                {
                    // Residency decides which certificate table receives the first result set, so
                    // the other details table stays empty.
                    if (nzResidents)
                    {
                        dataAdapter.TableMappings.Add("Table", nzWtData.RWT_Certificate_Details_New.TableName);
                    }
                    else
                    {
                        dataAdapter.TableMappings.Add("Table", nzWtData.NRWT_Certificate_Details_New.TableName);
                    }
                    dataAdapter.TableMappings.Add("Table1", nzWtData.Header_Information_New.TableName);
                    dataAdapter.Fill(nzWtData);
                }, $"Unable to retrieve NZ Investment Income ({(nzResidents ? "IIR_RWT" : "IIR_NRWT")}) report data");
        }

        // A fresh dataset is pruned to the three tables for the chosen case. Original with
        // residents keeps Header_Information_Original, RWT_Certificate_Details_Original and
        // NRWT_Certificate_Details_Original minus the NRWT one. New with non-residents keeps
        // Header_Information_New and NRWT_Certificate_Details_New. Writers use the removed tables
        // to tell the layouts apart.
        NZ_WT_DataSet result = new NZ_WT_DataSet();
        if (originalQuery)
        {
            result.Tables.Remove(result.Header_Information_New);
            result.Tables.Remove(result.NRWT_Certificate_Details_New);
            result.Tables.Remove(result.RWT_Certificate_Details_New);
            if (nzResidents)
            {
                result.Tables.Remove(result.NRWT_Certificate_Details_Original);
            }
            else
            {
                result.Tables.Remove(result.RWT_Certificate_Details_Original);
            }
        }
        else
        {
            result.Tables.Remove(result.Header_Information_Original);
            result.Tables.Remove(result.NRWT_Certificate_Details_Original);
            result.Tables.Remove(result.RWT_Certificate_Details_Original);
            if (nzResidents)
            {
                result.Tables.Remove(result.NRWT_Certificate_Details_New);
            }
            else
            {
                result.Tables.Remove(result.RWT_Certificate_Details_New);
            }
        }
            
        if (originalQuery)
        {
            // This runs before the header is read. Single then needs exactly one header row and
            // throws on zero or several.
            if (rawData.CertificateRawData_Original.Count == 0)
                throw new ServiceException("No records available for date range selected");
            GenerateHeaderOriginal(
                rawData.Header_Information_Original.Single(),
                result);
            GenerateCertificatesOriginal(
                rawData, nzResidents,
                result);
        }
        else
        {
            // Only the table mapped above for this residency can hold rows, so this test amounts
            // to checking that one table.
            if (nzWtData.RWT_Certificate_Details_New.Count == 0 && nzWtData.NRWT_Certificate_Details_New.Count == 0)
                throw new ServiceException("No records available for date range selected");
            GenerateHeaderNew(
                nzWtData.Header_Information_New.Single(),
                result);
            if (nzResidents)
            {
                GenerateRWTCertificatesNew(
                    nzWtData.RWT_Certificate_Details_New,
                    result);
            }
            else
            {
                GenerateNRWTCertificatesNew(
                    nzWtData.NRWT_Certificate_Details_New,
                    result);
            }
        }
            
        return result;
    }

    /// <summary>
    /// Two message groups are kept. Each group gets a trailing hint line, added only if the group
    /// already has entries.
    /// </summary>
    private void GenerateHeaderNew(NZ_WT_DataSet.Header_Information_NewRow rawData, NZ_WT_DataSet result)
    {
        List<string> validationErrors = new();
        List<string> entityErrors = new();
            
        if (rawData.IsForm_VersionNull() || !_utils.ValidFormVersion(rawData.Form_Version))
        {
            validationErrors.Add("Form version configuration incorrect (must be 3 digits.)");
        }
            
        // The hint is added before the Contact_Information check. With a bad version and an empty
        // contact, the order is: version message, "Please check…", contact message, then any
        // entity messages.
        if (validationErrors.Any())
        {
            validationErrors.Add("Please check Trust Investment Options parameter.");
        }

        // User_IRD_Nbr is text here. int.Parse throws on non-numeric text, and the length test
        // flags fewer than 8 characters. For example, "1234567" is flagged and "12345678" passes.
        if (rawData.IsUser_IRD_NbrNull() || int.Parse(rawData.User_IRD_Nbr) <= 0 || rawData.User_IRD_Nbr.ToString().Length < 8)
        {
            entityErrors.Add("User_IRD_Nbr incorrect (must be 8 or 9 digits.)");
        }
        // Zero-pads to nine digits, so "12345678" becomes "012345678". A null value gives
        // "000000000".
        string userIrdNbr = (rawData.IsUser_IRD_NbrNull() ? 0 : int.Parse(rawData.User_IRD_Nbr)).ToString("000000000");

        if (entityErrors.Any())
        {
            entityErrors.Add("Please update details of the firm's entity.");
        }

        if (rawData.Contact_Information.IsNullOrEmpty())
        {
            validationErrors.Add("Contact Information not valid, phone number must be provided.");    
        }
            
        // Validation messages come before entity messages, one per line. The result is an empty
        // string when both lists are empty.
        string warnings = string.Join(Environment.NewLine, validationErrors.Concat(entityErrors));

        // Contact_Information is fitted to 74 characters. The other header fields are copied as
        // they are.
        NZ_WT_DataSet.Header_Information_NewRow newRow = result.Header_Information_New.AddHeader_Information_NewRow(
            rawData.Header_Record_Indicator,
            userIrdNbr,
            rawData.Return_Period,
            rawData.Contact_Name,
            _utils.PadOrTruncateText(rawData.Contact_Information, 74),
            rawData.Total_WTax,
            rawData.Total_Gross,
            rawData.Assessment_Status,
            rawData.Form_Version,
            rawData.Certificate_Count,
            rawData.cm_client_no,
            warnings
        );
    }

    /// <summary>
    /// Same shape as GenerateHeaderNew. Here User_IRD_Nbr is numeric, and payer name and address
    /// are also checked.
    /// </summary>
    private void GenerateHeaderOriginal(NZ_WT_RawData.Header_Information_OriginalRow rawData, NZ_WT_DataSet result)
    {
        List<string> validationErrors = new();
        List<string> entityErrors = new();
            
        if (rawData.IsForm_VersionNull() || !_utils.ValidFormVersion(rawData.Form_Version))
        {
            validationErrors.Add("Form version configuration incorrect (must be 3 digits.)");
        }
            
        if (validationErrors.Any())
        {
            validationErrors.Add("Please check Trust Investment Options parameter.");
        }
            
        // This check flags more than nine digits, not fewer than eight: 1234567890 is flagged,
        // 12345678 passes.
        if (rawData.IsUser_IRD_NbrNull() || rawData.User_IRD_Nbr <= 0 || rawData.User_IRD_Nbr.ToString().Length > 9)
        {
            entityErrors.Add("User_IRD_Nbr incorrect (must be 9 digits.)");
        }
        string userIrdNbr = (rawData.IsUser_IRD_NbrNull() ? 0 : rawData.User_IRD_Nbr).ToString("000000000");

        if (rawData.Payer_Name.IsNullOrEmpty())
        {
            entityErrors.Add("Firm name not set.");    
        }
            
        // Both of the first two address lines are required; either one empty adds the message.
        if (rawData.Payer_Address_1.IsNullOrEmpty() || rawData.Payer_Address_2.IsNullOrEmpty())
        {
            entityErrors.Add("Firm address invalid.");    
        }

        if (entityErrors.Any())
        {
            entityErrors.Add("Please update details of the firm's entity.");
        }
            
        string warnings = string.Join(Environment.NewLine, validationErrors.Concat(entityErrors));

        // Payer name is fitted to 74 characters and each address line to 30.
        NZ_WT_DataSet.Header_Information_OriginalRow newRow = result.Header_Information_Original.AddHeader_Information_OriginalRow(
            rawData.Form_Version,
            rawData.Certificate_Count,
            userIrdNbr,
            _utils.PadOrTruncateText(rawData.Payer_Name, 74),
            _utils.PadOrTruncateText(rawData.Payer_Address_1, 30),
            _utils.PadOrTruncateText(rawData.Payer_Address_2, 30),
            rawData.cm_client_no,
            warnings
        );
    }

    private void GenerateNRWTCertificatesNew(NZ_WT_DataSet.NRWT_Certificate_Details_NewDataTable sourceData, NZ_WT_DataSet result)
    {
        // Each certificate row gets a fresh error list, so warnings never carry over from one row
        // to the next.
        foreach (NZ_WT_DataSet.NRWT_Certificate_Details_NewRow sourceRow in sourceData)
        {
            List<string> entityErrors = new();
            // Zero passes this test; only negative numbers or text longer than nine characters are
            // flagged. Non-numeric text makes int.Parse throw.
            if (sourceRow.IsClt_IRD_NbrNull() || int.Parse(sourceRow.Clt_IRD_Nbr) < 0 || sourceRow.Clt_IRD_Nbr.ToString().Length > 9)
            {
                entityErrors.Add("Clt_IRD_Nbr incorrect (must be 9 digits.)");
            }

            string cltIrdNbr = (sourceRow.IsClt_IRD_NbrNull() ? 0 : int.Parse(sourceRow.Clt_IRD_Nbr)).ToString("000000000");
            string payeeName = sourceRow.IsPayee_NameNull() ? null : sourceRow.Payee_Name;
            // Splits at the first comma into at most two parts: "Smith, John" becomes "Smith" and
            // " John". A null name yields two null elements, so the check below flags it.
            string[] payeeNameSplit = payeeName?.Split(new[] { ',' }, 2) ?? new string[2];
            if (payeeNameSplit[0].IsNullOrEmpty())
            {
                entityErrors.Add("Payee name not valid.");
            }
                
            // The flag ends up true exactly when all four address lines are empty.
            bool payeeHasValidAddress = false;
            if (!(sourceRow.Payee_Address_1.IsNullOrEmpty()
                  && sourceRow.Payee_Address_2.IsNullOrEmpty()
                  && sourceRow.Payee_Address_3.IsNullOrEmpty()
                  && sourceRow.Payee_Address_4.IsNullOrEmpty()))
            {
                payeeHasValidAddress = false;
            }
            else
            {
                payeeHasValidAddress = true;
            }
                
            // && binds before ||. The message is added when (all address lines are empty and there
            // is no email or phone), or when the country code is empty on its own.
            if (payeeHasValidAddress && sourceRow.Payee_Email.IsNullOrEmpty() && sourceRow.Payee_Phone.IsNullOrEmpty() 
                || sourceRow.Payee_Country_Code.IsNullOrEmpty())
            {
                entityErrors.Add("Payee address not valid, or email or phone number have not been provided.");
            }
                
            // The hint goes in before the Parent check, so a missing Parent alone adds its message
            // without the hint.
            if (entityErrors.Any())
            {
                entityErrors.Add("Please update the entity details for this client.");
            }

            if (sourceRow.IsParentNull())
            {
                entityErrors.Add("Plural Entity requires Withholding Tax Party to be nominated.");
            }

            string warnings = string.Join(Environment.NewLine, entityErrors);

            string grossInterest;
            // Amounts arrive as text and are reformatted with N2 in the current culture, e.g.
            // "1234.5" becomes "1,234.50". Null or unparseable text becomes an empty string.
            if (double.TryParse(sourceRow.Gross_Interest, out double grossInterestDouble))
            {
                grossInterest = grossInterestDouble.ToString("N2");
            }
            else
            {
                grossInterest = "";
            }
            string NRTWithheld;
            if (double.TryParse(sourceRow.NRT_Withheld, out double NRTWithheldDouble))
            {
                NRTWithheld = NRTWithheldDouble.ToString("N2");
            }
            else
            {
                NRTWithheld = "";
            }
            string NRTRate;
            if (double.TryParse(sourceRow.NRT_Rate, out double NRTRateDouble))
            {
                NRTRate = NRTRateDouble.ToString("N2");
            }
            else
            {
                NRTRate = "";
            }

            // The payee name is fitted to 255 characters, email to 255, and phone and country code
            // to 30. Dividend, royalty and share fields are copied unchanged.
            NZ_WT_DataSet.NRWT_Certificate_Details_NewRow newRow = result.NRWT_Certificate_Details_New.AddNRWT_Certificate_Details_NewRow(
                _utils.PadOrTruncateText(sourceRow.Parent_Child_Indicator, 4),
                sourceRow.Acct_Nbr,
                _utils.PadOrTruncateText(payeeName, 255),
                cltIrdNbr,
                sourceRow.IsDOBNull() ? "" : sourceRow.DOB,
                sourceRow.Payee_Address_1,
                sourceRow.Payee_Address_2,
                sourceRow.Payee_Address_3,
                sourceRow.Payee_Address_4,
                _utils.PadOrTruncateText(sourceRow.Payee_Email, 255),
                _utils.PadOrTruncateText(sourceRow.Payee_Phone, 30),
                _utils.PadOrTruncateText(sourceRow.Payee_Country_Code, 30),
                sourceRow.Joint_Account_Indicator,
                sourceRow.Number_Of_Account_Holders,
                grossInterest,
                NRTWithheld,
                NRTRate,
                sourceRow.Gross_Dividend,
                sourceRow.NRT_Deducted_From_Dividends,
                sourceRow.NRT_Rate_Dividends,
                sourceRow.Imputation_Credits,
                sourceRow.Credit_Ratio,
                sourceRow.AU_Exchange_Rate,
                sourceRow.Gross_Royalties_Copyright,
                sourceRow.NRT_Deducted_Royalties_Copyright,
                sourceRow.NRT_Rate_Royalties_Copyright,
                sourceRow.Gross_Royalties_Other,
                sourceRow.NRT_Deducted_Royalties_Other,
                sourceRow.NRT_Rate_Royalties_Other,
                sourceRow.Shares,
                sourceRow.Payment_Date,
                sourceRow.Date_Dividend_Declared,
                sourceRow.Bonus_Issue,
                sourceRow.cm_client_no,
                sourceRow.Parent,
                sourceRow.Matter_No,
                sourceRow.cmi_min,
                warnings
            );

            // DOB was passed as "" to satisfy the Add method. This step turns that placeholder
            // back into a real null.
            if (sourceRow.IsDOBNull())
            {
                newRow.SetDOBNull();
            }
        }
    }

    /// <summary>
    /// Works like the NRWT version, with these differences: the whole payee name is checked,
    /// country code plays no part, the output has no dividend or royalty columns, and DOB stays as
    /// "" when null.
    /// </summary>
    private void GenerateRWTCertificatesNew(NZ_WT_DataSet.RWT_Certificate_Details_NewDataTable sourceData, NZ_WT_DataSet result)
    {
        foreach (NZ_WT_DataSet.RWT_Certificate_Details_NewRow sourceRow in sourceData)
        {
            List<string> entityErrors = new();
            if (sourceRow.IsClt_IRD_NbrNull() || int.Parse(sourceRow.Clt_IRD_Nbr) < 0 || sourceRow.Clt_IRD_Nbr.ToString().Length > 9)
            {
                entityErrors.Add("Clt_IRD_Nbr incorrect (must be 9 digits.)");
            }

            string cltIrdNbr = (sourceRow.IsClt_IRD_NbrNull() ? 0 : int.Parse(sourceRow.Clt_IRD_Nbr)).ToString("000000000");
            string payeeName = sourceRow.IsPayee_NameNull() ? null : sourceRow.Payee_Name;
            string[] payeeNameSplit = payeeName?.Split(new[] { ',' }, 2) ?? new string[2];
            if (payeeName.IsNullOrEmpty())
            {
                entityErrors.Add("Payee name not valid.");
            }
                
            bool payeeHasValidAddress = false;
            if (!(sourceRow.Payee_Address_1.IsNullOrEmpty()
                  && sourceRow.Payee_Address_2.IsNullOrEmpty()
                  && sourceRow.Payee_Address_3.IsNullOrEmpty()
                  && sourceRow.Payee_Address_4.IsNullOrEmpty()))
            {
                payeeHasValidAddress = false;
            }
            else
            {
                payeeHasValidAddress = true;
            }
                
            // The message is added only when all four address lines are empty and both email and
            // phone are empty.
            if (payeeHasValidAddress && sourceRow.Payee_Email.IsNullOrEmpty() && sourceRow.Payee_Phone.IsNullOrEmpty())
            {
                entityErrors.Add("Payee address, email or phone number must be provided.");
            }
                
            if (entityErrors.Any())
            {
                entityErrors.Add("Please update the entity details for this client.");
            }

            if (sourceRow.IsParentNull())
            {
                entityErrors.Add("Plural Entity requires Withholding Tax Party to be nominated.");
            }

            string warnings = string.Join(Environment.NewLine, entityErrors);

            // Same N2 reformatting as the NRWT amounts; unparseable values become an empty string.
            string grossInterest;
            if (double.TryParse(sourceRow.Gross_Interest, out double grossInterestDouble))
            {
                grossInterest = grossInterestDouble.ToString("N2");
            }
            else
            {
                grossInterest = "";
            }
            string IPSWithheld;
            if (double.TryParse(sourceRow.IPS_Withheld, out double IPSWithheldDouble))
            {
                IPSWithheld = IPSWithheldDouble.ToString("N2");
            }
            else
            {
                IPSWithheld = "";
            }
            string IPSRate;
            if (double.TryParse(sourceRow.IPS_Rate, out double IPSRateDouble))
            {
                IPSRate = IPSRateDouble.ToString("N2");
            }
            else
            {
                IPSRate = "";
            }
                
            NZ_WT_DataSet.RWT_Certificate_Details_NewRow newRow = result.RWT_Certificate_Details_New.AddRWT_Certificate_Details_NewRow(
                _utils.PadOrTruncateText(sourceRow.Parent_Child_Indicator, 4),
                sourceRow.Acct_Nbr,
                _utils.PadOrTruncateText(payeeName, 255),
                cltIrdNbr,
                sourceRow.IsDOBNull() ? "" : sourceRow.DOB,
                sourceRow.Payee_Address_1,
                sourceRow.Payee_Address_2,
                sourceRow.Payee_Address_3,
                sourceRow.Payee_Address_4,
                _utils.PadOrTruncateText(sourceRow.Payee_Email, 255),
                _utils.PadOrTruncateText(sourceRow.Payee_Phone, 30),
                sourceRow.Joint_Account_Indicator,
                sourceRow.Number_Of_Account_Holders,
                grossInterest,
                IPSWithheld,
                IPSRate,
                sourceRow.cm_client_no,
                sourceRow.Parent,
                sourceRow.Matter_No,
                sourceRow.cmi_min,
                warnings
            );
        }
    }
        
    /// <summary>
    /// Builds certificates in the original layout. Residency chooses both the checks and the target
    /// table.
    /// </summary>
    private void GenerateCertificatesOriginal(
        NZ_WT_RawData sourceData,
        bool nzResidents,
        NZ_WT_DataSet result)
    {
        foreach (NZ_WT_RawData.CertificateRawData_OriginalRow sourceRow in sourceData.CertificateRawData_Original)
        {
            List<string> entityErrors = new();
            // Clt_IRD_Nbr is numeric here, so no parse can fail. Zero passes and more than nine
            // digits is flagged.
            if (sourceRow.IsClt_IRD_NbrNull() || sourceRow.Clt_IRD_Nbr < 0 || sourceRow.Clt_IRD_Nbr.ToString().Length > 9)
            {
                entityErrors.Add("Clt_IRD_Nbr incorrect (must be 9 digits.)");
            }

            string cltIrdNbr = (sourceRow.IsClt_IRD_NbrNull() ? 0 : sourceRow.Clt_IRD_Nbr).ToString("000000000");
            string payeeName = sourceRow.IsPayee_NameNull() ? null : sourceRow.Payee_Name;
            string[] payeeNameSplit =  payeeName?.Split(new [] { ',' }, 2) ?? new string[2];
            if (nzResidents)
            {
                if (payeeName.IsNullOrEmpty())
                {
                    entityErrors.Add("Payee name not valid.");
                }

                if (sourceRow.Payee_Address_1.IsNullOrEmpty() || sourceRow.Payee_Address_2.IsNullOrEmpty())
                {
                    entityErrors.Add("Payee address not valid.");
                }
            }
            else
            {
                if (payeeNameSplit[0].IsNullOrEmpty())
                {
                    entityErrors.Add("Payee name not valid.");
                }
                    
                if (sourceRow.Payee_Address_1.IsNullOrEmpty() || sourceRow.Payee_Address_2.IsNullOrEmpty() || sourceRow.Payee_Address_3.IsNullOrEmpty() || sourceRow.Payee_Address_4.IsNullOrEmpty() || sourceRow.Payee_Country_Code.IsNullOrEmpty())
                {
                    entityErrors.Add("Payee address not valid.");
                }
            }

            if (entityErrors.Any())
            {
                entityErrors.Add("Please update the entity details for this client.");
            }

            // The sign checks come after the hint, so they never add it. Interest must not be
            // negative and tax withheld must not be positive: a withheld amount of -12.50 passes.
            if (sourceRow.Gross_RWI_Paid < 0)
            {
                entityErrors.Add("Interest paid must be a positive amount");
            }
                
            if (sourceRow.RWT_Withheld > 0)
            {
                entityErrors.Add("Tax Withheld must be a negative amount");
            }

            string warnings = string.Join(Environment.NewLine, entityErrors);

            if (nzResidents)
            {
                // Commas in the name become spaces before fitting to 74 characters, so
                // "Smith,John" becomes "Smith John".
                result.RWT_Certificate_Details_Original.AddRWT_Certificate_Details_OriginalRow(
                    cltIrdNbr, 
                    _utils.PadOrTruncateText(payeeName?.Replace(',', ' '), 74),
                    _utils.PadOrTruncateText(sourceRow.Payee_Address_1, 30),
                    _utils.PadOrTruncateText(sourceRow.Payee_Address_2, 30),
                    sourceRow.Return_Period,
                    sourceRow.Gross_RWI_Paid,
                    sourceRow.RWT_Withheld,
                    sourceRow.Acct_Nbr,
                    sourceRow.cm_client_no,
                    warnings
                );
            }
            else
            {
                // The name is split into two 30-character fields: "Smith,John" becomes "Smith" and
                // "John". A name with no comma leaves the second field "".
                NZ_WT_DataSet.NRWT_Certificate_Details_OriginalRow newRow = result.NRWT_Certificate_Details_Original.AddNRWT_Certificate_Details_OriginalRow(
                    cltIrdNbr,
                    _utils.PadOrTruncateText(payeeNameSplit[0], 30),
                    _utils.PadOrTruncateText(payeeNameSplit.Length > 1 ? payeeNameSplit[1] : "", 30),
                    _utils.PadOrTruncateText(sourceRow.Payee_Address_1, 30),
                    _utils.PadOrTruncateText(sourceRow.Payee_Address_2, 30),
                    _utils.PadOrTruncateText(sourceRow.Payee_Address_3, 30),
                    _utils.PadOrTruncateText(sourceRow.Payee_Address_4, 30),
                    _utils.PadOrTruncateText(sourceRow.Payee_Country_Code, 30),
                    sourceRow.Return_Period,
                    sourceRow.Gross_RWI_Paid,
                    sourceRow.RWT_Withheld,
                    sourceRow.Acct_Nbr,
                    sourceRow.IsDOBNull() ? new DateTime() : sourceRow.DOB,
                    sourceRow.cm_client_no,
                    warnings
                );
                // The default DateTime was only a placeholder for the Add call; it is replaced
                // here by a null DOB.
                if (sourceRow.IsDOBNull())
                {
                    newRow.SetDOBNull();
                }
            }
        }
    }
}
