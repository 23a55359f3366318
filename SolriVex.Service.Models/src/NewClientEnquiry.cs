/*
 * Enquiry record whose data-annotation attributes describe what a validator accepts. Most text
 * fields use Required with AllowEmptyStrings true, so null fails but an empty string passes.
 * Details, StatusId, EnquiryTypeId and ChangeUser also reject blank strings. The referral fields
 * and Sex carry only length caps, so null passes. ChangeDate, when set, must fall within the SQL
 * Server date range.
 */
namespace SolriVex.Service.Models
{
    using System;
    using System.ComponentModel.DataAnnotations;

    using SolriVex.Service.Models.ValidationAttributes;

    public class NewClientEnquiry
    {
        /// <summary>
        /// This has no attribute, so null passes validation.
        /// </summary>
        public int? EnquiryNo { get; set; }

        [StringLength(24)]
        [Required(AllowEmptyStrings = true)]
        public string NameTitle { get; set; }

        [StringLength(30)]
        [Required(AllowEmptyStrings = true)]
        public string NameFirst { get; set; }

        [StringLength(50)]
        [Required(AllowEmptyStrings = true)]
        public string NameSurname { get; set; }

        [StringLength(128)]
        [Required(AllowEmptyStrings = true)]
        public string AddressStreet { get; set; }

        [StringLength(128)]
        [Required(AllowEmptyStrings = true)]
        public string AddressStreetExtraInfo { get; set; }

        [StringLength(50)]
        [Required(AllowEmptyStrings = true)]
        public string AddressSuburb { get; set; }

        [StringLength(12)]
        [Required(AllowEmptyStrings = true)]
        public string AddressPostCode { get; set; }

        [StringLength(50)]
        [Required(AllowEmptyStrings = true)]
        public string AddressState { get; set; }

        [StringLength(3)]
        [Required(AllowEmptyStrings = true)]
        public string AddressCountryCode { get; set; }

        [StringLength(50)]
        [Required(AllowEmptyStrings = true)]
        public string AddressCountryName { get; set; }

        [StringLength(9)]
        [Required(AllowEmptyStrings = true)]
        public string ClientId { get; set; }

        /// <summary>
        /// Whitespace-only text fails because AllowEmptyStrings is false; the text may run up to
        /// 2048 characters.
        /// </summary>
        [StringLength(2048)]
        [Required(AllowEmptyStrings = false)]
        public string Details { get; set; }

        public bool EnquirerIsInjuredParty { get; set; }

        public bool Proceed { get; set; }

        /// <summary>
        /// This must be exactly one non-blank character, since the cap is 1 and blank strings are
        /// rejected.
        /// </summary>
        [StringLength(1)]
        [Required(AllowEmptyStrings = false)]
        public string StatusId { get; set; }

        /// <summary>
        /// Unlike ChangeDate, this has no ValidSqlDate, so an unset value of DateTime.MinValue
        /// passes here.
        /// </summary>
        public DateTime StatusDate { get; set; }

        [StringLength(4)]
        [Required(AllowEmptyStrings = false)]
        public string EnquiryTypeId { get; set; }

        [StringLength(4)]
        [Required(AllowEmptyStrings = true)]
        public string WorkUnitId { get; set; }

        [StringLength(18)]
        [Required(AllowEmptyStrings = true)]
        public string Phone { get; set; }

        [StringLength(18)]
        [Required(AllowEmptyStrings = true)]
        public string PhoneMobile { get; set; }

        [StringLength(128)]
        [Required(AllowEmptyStrings = true)]
        public string Email { get; set; }

        /// <summary>
        /// Null is accepted, but a set value below SqlDateTime.MinValue, such as default(DateTime),
        /// fails.
        /// </summary>
        [ValidSqlDate(AllowNull = true)]
        public DateTime? ChangeDate { get; set; }

        [StringLength(8)]
        [Required(AllowEmptyStrings = false)]
        public string ChangeUser { get; set; }

        /// <summary>
        /// From here through ReferralRemarks only a length cap applies, so null and empty strings
        /// both pass.
        /// </summary>
        [StringLength(1)]
        public string Sex { get; set; }

        [StringLength(8)]
        public string ReferralType { get; set; }

        [StringLength(9)]
        public string ReferralSource { get; set; }

        [StringLength(128)]
        public string ReferralRemarks { get; set; }

        /// <summary>
        /// This is unvalidated, so null and negative amounts both pass.
        /// </summary>
        public decimal? EstimatedFees { get; set; }
    }
}
