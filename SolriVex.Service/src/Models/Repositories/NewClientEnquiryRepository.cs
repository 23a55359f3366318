/*
 * Creates, updates and reads new-client enquiries through NewClientManager, mapping between
 * NewClientRow rows and the NewClientEnquiry model. Writes copy the model onto the first row with
 * UpdateDataRow and then call Save. Inside UpdateDataRow, sex and referral values are validated,
 * and a bad value is rejected with an HTTP 403 response thrown as HttpResponseException. Referral
 * types are stored as codes and read back as enum names through the ReferenceTypes conversions at
 * the end of the file.
 */
using SolriVex.Common.Enums;
using SolriVex.Common.ExtensionMethods;
using SolriVex.PracticeManagement.ApplicationService.NewClientEnquiry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web;
using System.Web.Http;

namespace SolriVex.Service.Models.Repositories
{
    public class NewClientEnquiryRepository
    {
        /// <summary>
        /// FetchNewRecord supplies the row that is filled in, and the enquiry number is read from
        /// that row after Save returns.
        /// </summary>
        public int Add(NewClientEnquiry newNce, string userId)
        {
            var appService = new NewClientManager();

            var ds = appService.FetchNewRecord(userId);

            UpdateDataRow(newNce, ds[0]);
            appService.Save(ds, userId);
            return ds[0].nce_enq_no;
        }

        public void Update(NewClientEnquiry updatedNce, string userId)
        {
            // The null model and the missing EnquiryNo are checked separately, so each raises its
            // own exception type and message.
            if (updatedNce == null) { throw new ArgumentNullException("updatedNce", "Cannot update new client enquiry with null object."); }
            if (updatedNce.EnquiryNo == null) { throw new ArgumentException("Cannot update new client enquiry without EnquiryNo specified.", "updatedNce.EnquiryNo"); }
            var appService = new NewClientManager();

            // An unknown enquiry number raises KeyNotFoundException before any field is changed.
            var ds = appService.SearchByEnquiryNo(updatedNce.EnquiryNo.Value);
            if (ds.Count == 0)
            {
                throw new KeyNotFoundException(String.Format("Could not find new client enquiry {0} to update.", updatedNce.EnquiryNo.Value));
            }

            UpdateDataRow(updatedNce, ds[0]);
            appService.Save(ds, userId);
        }

        public NewClientEnquiry Get(int enquiryNo)
        {
            var appService = new NewClientManager();
            var ds = appService.SearchByEnquiryNo(enquiryNo);
            return ConvertDataRowsToModel(ds).FirstOrDefault();
        }


        #region Private Methods

        /// <summary>
        /// The Y/N columns become booleans by case-insensitive comparison with "Y", so any other
        /// value, including "N", maps to false. The stored referral code is turned back into an
        /// enum name, and a code with no match becomes "Unknown:" plus the code, for example
        /// "Unknown:Q".
        /// </summary>
        private List<NewClientEnquiry> ConvertDataRowsToModel(IEnumerable<SolriVex.PracticeManagement.DataSets.NewClientDataSet.NewClientRow> nceRows)
        {
            return (from n in nceRows
                    select new NewClientEnquiry
                    {
                        EnquiryNo = n.nce_enq_no,
                        ChangeDate = n.nce_act_date,
                        ChangeUser = n.nce_act_user,
                        ClientId = n.nce_client,
                        Details = n.nce_details,
                        Email = n.nce_email,
                        EnquirerIsInjuredParty = n.nce_enq_inj_party.Equals("Y", StringComparison.OrdinalIgnoreCase),
                        NameFirst = n.nce_first_names,
                        PhoneMobile = n.nce_mobile_phone_number,
                        Phone = n.nce_phone_number,
                        AddressPostCode = n.nce_post_code,
                        Proceed = n.nce_proceed.Equals("Y", StringComparison.OrdinalIgnoreCase),
                        AddressState = n.nce_state,
                        AddressCountryCode = n.nce_country_code,
                        AddressCountryName = n.nce_country,
                        StatusId = n.nce_status,
                        StatusDate = n.nce_status_date,
                        AddressStreet = n.nce_street_address,
                        AddressStreetExtraInfo = n.nce_street_address_extra_info,
                        AddressSuburb = n.nce_suburb,
                        NameSurname = n.nce_surname,
                        NameTitle = n.nce_title,
                        EnquiryTypeId = n.nce_type,
                        WorkUnitId = n.nce_work_unit,
                        Sex = n.nce_gender,
                        ReferralType = GetRefCodeToType(n.nce_refer_type),
                        ReferralSource = n.nce_refer_code,
                        ReferralRemarks = n.nce_refer_remarks,
                        EstimatedFees = n.nce_est_fees
                    }).ToList();
        }

        /// <summary>
        /// Fields above the validation region are always overwritten, even with null. Sex,
        /// referral, remarks and fees are written only when the model supplies them, so a null
        /// value there leaves the stored value unchanged.
        /// </summary>
        private void UpdateDataRow(SolriVex.Service.Models.NewClientEnquiry nce, SolriVex.PracticeManagement.DataSets.NewClientDataSet.NewClientRow n)
        {
            if (nce.EnquiryNo != null)
                n.nce_enq_no = (int)nce.EnquiryNo;

            n.nce_act_user = nce.ChangeUser;
            n.nce_client = nce.ClientId;
            n.nce_details = nce.Details;
            n.nce_email = nce.Email;
            n.nce_enq_inj_party = nce.EnquirerIsInjuredParty ? "Y" : "N";
            n.nce_first_names = nce.NameFirst;
            n.nce_mobile_phone_number = nce.PhoneMobile;
            n.nce_phone_number = nce.Phone;
            n.nce_post_code = nce.AddressPostCode;
            n.nce_proceed = nce.Proceed ? "Y" : "N";
            n.nce_state = nce.AddressState;
            n.nce_country_code = nce.AddressCountryCode;
            n.nce_country = nce.AddressCountryName;
            n.nce_status = nce.StatusId;
            n.nce_status_date = nce.StatusDate;
            n.nce_street_address = nce.AddressStreet;
            n.nce_street_address_extra_info = nce.AddressStreetExtraInfo;
            n.nce_suburb = nce.AddressSuburb;
            n.nce_surname = nce.NameSurname;
            n.nce_title = nce.NameTitle;
            n.nce_type = nce.EnquiryTypeId;
            n.nce_work_unit = nce.WorkUnitId;

            #region API AT-255 Note field checks
            // Check sex data value is valid
            if (nce.Sex != null)
            {
                // The value is trimmed and upper-cased before it is checked and before it is
                // stored, so " f " passes and is saved as "F".
                if(!ValidateGender(nce.Sex))
                {
                    throw new HttpResponseException(new HttpRequestMessage().CreateErrorResponse(HttpStatusCode.Forbidden, "Invalid value for Sex"));
                }
                n.nce_gender = nce.Sex.Trim().ToUpper();
            }

            // Check referral types are valid
            if (nce.ReferralType != null || nce.ReferralSource != null)
            {
                // If both referral inputs are present but empty, no check runs and the empty
                // string is stored as the type.
                string restype = "";
                // If any update is not empty / null, apply validity check
                if (nce.ReferralType.IsNotNullOrEmpty() || nce.ReferralSource.IsNotNullOrEmpty())
                {
                    // A null ReferralType alongside a non-empty ReferralSource matches no enum
                    // name, so it is rejected here as an invalid referral code.
                    restype = GetRefTypeToCode(nce.ReferralType);
                    if (restype == null)
                    {
                        throw new HttpResponseException(new HttpRequestMessage().CreateErrorResponse(HttpStatusCode.Forbidden, "Invalid value for Referral Code"));
                    }

                    // Check Source exists
                    if (!ValidateResource(restype, nce.ReferralSource))
                    {
                        throw new HttpResponseException(new HttpRequestMessage().CreateErrorResponse(HttpStatusCode.Forbidden, "Invalid value for Referral Source"));
                    }
                }

                // Type and source are written together, so a partial referral update cannot leave
                // a code paired with a source of another kind.
                n.nce_refer_type = restype;
                n.nce_refer_code = nce.ReferralSource;
            }

            if (nce.ReferralRemarks != null)
                n.nce_refer_remarks = nce.ReferralRemarks;

            if (nce.EstimatedFees != null)
                n.nce_est_fees = (decimal)nce.EstimatedFees;
            #endregion
        }

        /// <summary>
        /// Checks the source against the store that matches the type code: "X" by entity lookup,
        /// "I" by resource number, "C" by an "RC" parameter code. Because of the &amp;&amp;
        /// short-circuit, each lookup runs only when its type matches, and any other code fails.
        /// </summary>
        private bool ValidateResource(string nceReferralType, string nceReferralSource)
        {
            // An empty type and an empty source together count as valid, meaning no referral.
            if(nceReferralType == string.Empty && nceReferralSource == string.Empty)
            {
                return true;
            }
            else if(nceReferralType == "X" && (new EntityRepository().Get(nceReferralSource) != null))
            {
                return true;
            }
            else if (nceReferralType == "I" &&
                (new PracticeManagement.ApplicationService.Resources.ResourcesManager().GetResourceByResourceNo(nceReferralSource).Resources.Rows.Count > 0) )
            {
                return true;
            }
            else if (nceReferralType == "C" &&
                    (new PracticeManagement.ApplicationService.Parameters.ParametersManager().SearchByParTypeAndCode("RC", nceReferralSource).Parameters.Count > 0))
            {
                return true;
            }
            return false;
        }

        private bool ValidateGender(string sex)
        {
            // Normalises the value the same way it is later stored, so the allowed set is M, F, N
            // or blank.
            sex = sex.Trim().ToUpper();
            if(sex=="M" || sex=="F" || sex == "N" || sex == string.Empty)
            {
                return true;
            }
            return false;
        }

        private string GetRefCodeToType(string code)
        {
            // The enum values are cast to nullable so that FirstOrDefault returns null when
            // nothing matches, instead of the enum's first member.
            var rt = Enum.GetValues(typeof(ReferenceTypes)).Cast<ReferenceTypes?>().FirstOrDefault(e => e.GetCode().Equals(code, StringComparison.InvariantCultureIgnoreCase));
            return rt.HasValue ? rt.ToString() : "Unknown:" + code;
        }

        private string GetRefTypeToCode(string refType)
        {
            // Matches the enum name case-insensitively, so "x" and "X" map alike. Returns null for
            // no match or a null input, which UpdateDataRow treats as invalid.
            var rt = Enum.GetValues(typeof(ReferenceTypes)).Cast<ReferenceTypes?>().FirstOrDefault(e => e.ToString().Equals(refType, StringComparison.InvariantCultureIgnoreCase));
            return rt.HasValue ? rt.Value.GetCode() : null;
        }
        #endregion
    }
}
