/*
 * Models a contact entity: names, identifiers, phones, emails, three address blocks, and banking
 * and tax details, with DataAnnotations limits on the earlier properties only. Most string limits
 * are paired with Required(AllowEmptyStrings = true), which rejects null but accepts "", so a
 * caller filling an entity for validation must default unused text to an empty string. Properties
 * from ScaleOfCharges down carry no attributes and accept any value, including null.
 */
using SolriVex.Service.Models.ValidationAttributes;
using System;
using System.ComponentModel.DataAnnotations;

namespace SolriVex.Service.Models
{
    public class Entity
    {
        /// <summary>
        /// No attributes, so validation accepts a null or empty id.
        /// </summary>
        public string EntityID { get; set; }

        /// <summary>
        /// Required with AllowEmptyStrings false rejects null, "" and whitespace-only values; the
        /// type code is at most 3 characters.
        /// </summary>
        [StringLength(3)]
        [Required(AllowEmptyStrings = false)]
        public string EntityType { get; set; }

        /// <summary>
        /// Null fails, "" passes, and 31 characters fail the 30-character cap.
        /// </summary>
        [StringLength(30)]
        [Required(AllowEmptyStrings = true)]
        public string Title { get; set; }

        [StringLength(50)]
        [Required(AllowEmptyStrings = true)]
        public string FirstNames { get; set; }

        [StringLength(100)]
        [Required(AllowEmptyStrings = true)]
        public string Surname { get; set; }

        /// <summary>
        /// ShortName, MailingName1 and FormalSalutation have no attributes and so take any length
        /// or null.
        /// </summary>
        public string ShortName { get; set; }

        public string MailingName1 { get; set; }

        public string FormalSalutation { get; set; }

        [StringLength(1)]
        [Required(AllowEmptyStrings = true)]
        public string ReferralType { get; set; }

        /// <summary>
        /// Up to 9 characters, the same width used for ReferredBy and ClientId on Matter and for
        /// the ids on EntityRelationship.
        /// </summary>
        [StringLength(9)]
        [Required(AllowEmptyStrings = true)]
        public string ReferredBy { get; set; }

        [StringLength(8)]
        [Required(AllowEmptyStrings = true)]
        public string ClientManager { get; set; }

        [StringLength(50)]
        [Required(AllowEmptyStrings = true)]
        public string Remarks { get; set; }

        /// <summary>
        /// StringLength alone lets null through and caps the text at 80 characters; Position below
        /// follows the same rule.
        /// </summary>
        [StringLength(80)]
        public string Organisation { get; set; }

        [StringLength(80)]
        public string Position { get; set; }

        /// <summary>
        /// Required without StringLength: null fails, while "" and text of any length pass.
        /// </summary>
        [Required(AllowEmptyStrings = true)]
        public string Profile { get; set; }

        /// <summary>
        /// ValidSqlDate is set with AllowNull = true here to match the nullable property;
        /// DateofDeath further down has no attribute at all.
        /// </summary>
        [ValidSqlDate(AllowNull = true)]
        public DateTime? DateOfBirth { get; set; }

        [StringLength(50)]
        [Required(AllowEmptyStrings = true)]
        public string CompanyNo { get; set; }

        [StringLength(50)]
        [Required(AllowEmptyStrings = true)]
        public string BusinessNo { get; set; }

        /// <summary>
        /// Each of the six phone and fax numbers takes at most 18 characters and must be non-null,
        /// though "" is accepted.
        /// </summary>
        [StringLength(18)]
        [Required(AllowEmptyStrings = true)]
        public string PhoneBusiness { get; set; }

        [StringLength(18)]
        [Required(AllowEmptyStrings = true)]
        public string PhonePrivate { get; set; }

        [StringLength(18)]
        [Required(AllowEmptyStrings = true)]
        public string PhoneDirect { get; set; }

        [StringLength(18)]
        [Required(AllowEmptyStrings = true)]
        public string Fax { get; set; }

        [StringLength(18)]
        [Required(AllowEmptyStrings = true)]
        public string PhoneMobile { get; set; }

        [StringLength(18)]
        [Required(AllowEmptyStrings = true)]
        public string PhoneMobileAlternate { get; set; }

        /// <summary>
        /// The two email addresses and the website share a 128-character cap.
        /// </summary>
        [StringLength(128)]
        [Required(AllowEmptyStrings = true)]
        public string EmailAddress { get; set; }

        [StringLength(128)]
        [Required(AllowEmptyStrings = true)]
        public string EmailAddressAlternate { get; set; }

        [StringLength(128)]
        [Required(AllowEmptyStrings = true)]
        public string WebSite { get; set; }

        /// <summary>
        /// The nine per-channel comments each allow up to 100 characters and reject null.
        /// </summary>
        [StringLength(100)]
        [Required(AllowEmptyStrings = true)]
        public string PhoneBusinessComment { get; set; }

        [StringLength(100)]
        [Required(AllowEmptyStrings = true)]
        public string PhonePrivateComment { get; set; }

        [StringLength(100)]
        [Required(AllowEmptyStrings = true)]
        public string PhoneDirectComment { get; set; }

        [StringLength(100)]
        [Required(AllowEmptyStrings = true)]
        public string FaxComment { get; set; }

        [StringLength(100)]
        [Required(AllowEmptyStrings = true)]
        public string PhoneMobileComment { get; set; }

        [StringLength(100)]
        [Required(AllowEmptyStrings = true)]
        public string PhoneMobileAlternateComment { get; set; }

        [StringLength(100)]
        [Required(AllowEmptyStrings = true)]
        public string EmailAddressComment { get; set; }

        [StringLength(100)]
        [Required(AllowEmptyStrings = true)]
        public string EmailAddressAlternateComment { get; set; }

        [StringLength(100)]
        [Required(AllowEmptyStrings = true)]
        public string WebSiteComment { get; set; }

        /// <summary>
        /// Mailing, site and registered addresses use the same limits: 65 per street line, 50 for
        /// suburb, state and country, 12 for post code and 3 for country code.
        /// </summary>
        [StringLength(65)]
        [Required(AllowEmptyStrings = true)]
        public string AddressMailingStreetName1 { get; set; }

        [StringLength(65)]
        [Required(AllowEmptyStrings = true)]
        public string AddressMailingStreetName2 { get; set; }

        [StringLength(50)]
        [Required(AllowEmptyStrings = true)]
        public string AddressMailingSuburb { get; set; }

        [StringLength(12)]
        [Required(AllowEmptyStrings = true)]
        public string AddressMailingPostCode { get; set; }

        [StringLength(50)]
        [Required(AllowEmptyStrings = true)]
        public string AddressMailingState { get; set; }

        [StringLength(50)]
        [Required(AllowEmptyStrings = true)]
        public string AddressMailingCountry { get; set; }

        [StringLength(3)]
        [Required(AllowEmptyStrings = true)]
        public string AddressMailingCountryCode { get; set; }

        [StringLength(65)]
        [Required(AllowEmptyStrings = true)]
        public string AddressSiteStreetName1 { get; set; }

        [StringLength(65)]
        [Required(AllowEmptyStrings = true)]
        public string AddressSiteStreetName2 { get; set; }

        [StringLength(50)]
        [Required(AllowEmptyStrings = true)]
        public string AddressSiteSuburb { get; set; }

        [StringLength(12)]
        [Required(AllowEmptyStrings = true)]
        public string AddressSitePostCode { get; set; }

        [StringLength(50)]
        [Required(AllowEmptyStrings = true)]
        public string AddressSiteState { get; set; }

        [StringLength(50)]
        [Required(AllowEmptyStrings = true)]
        public string AddressSiteCountry { get; set; }

        [StringLength(3)]
        [Required(AllowEmptyStrings = true)]
        public string AddressSiteCountryCode { get; set; }

        [StringLength(65)]
        [Required(AllowEmptyStrings = true)]
        public string AddressRegisteredStreetName1 { get; set; }

        [StringLength(65)]
        [Required(AllowEmptyStrings = true)]
        public string AddressRegisteredStreetName2 { get; set; }

        [StringLength(50)]
        [Required(AllowEmptyStrings = true)]
        public string AddressRegisteredSuburb { get; set; }

        [StringLength(12)]
        [Required(AllowEmptyStrings = true)]
        public string AddressRegisteredPostCode { get; set; }

        [StringLength(50)]
        [Required(AllowEmptyStrings = true)]
        public string AddressRegisteredState { get; set; }

        [StringLength(50)]
        [Required(AllowEmptyStrings = true)]
        public string AddressRegisteredCountry { get; set; }

        [StringLength(3)]
        [Required(AllowEmptyStrings = true)]
        public string AddressRegisteredCountryCode { get; set; }

        /// <summary>
        /// Up to 4 characters, non-null, with "" accepted.
        /// </summary>
        [StringLength(4)]
        [Required(AllowEmptyStrings = true)]
        public string FirmClassificationCode { get; set; }

        /// <summary>
        /// Plain Required leaves AllowEmptyStrings false, so unlike the fields above an empty or
        /// whitespace-only user is rejected; InputBy follows the same rule.
        /// </summary>
        [StringLength(8)]
        [Required]
        public string ChangeUser { get; set; }

        /// <summary>
        /// Non-nullable, so an unset ChangeDate reaches the validator as DateTime.MinValue.
        /// </summary>
        [ValidSqlDate]
        public DateTime ChangeDate { get; set; }

        [StringLength(8)]
        [Required]
        public string InputBy { get; set; }


        /// <summary>
        /// From here down nothing is annotated, so lengths and nulls are not checked for any of
        /// these properties.
        /// </summary>
        public string ScaleOfCharges { get; set; }


        public string DxNumber { get; set; }


        public string DxTown { get; set; }


        public string AccountNo { get; set; }


        public string AccountName { get; set; }


        public string BranchName { get; set; }


        public string Bank { get; set; }


        public string Particulars { get; set; }


        public string AnalysisCode { get; set; }


        public string TaxNo1 { get; set; }


        public string PersonalSalutation { get; set; }


        public string ImpersonalSalutation { get; set; }


        public DateTime? VerifiedDate { get; set; }


        public string VerifiedBy { get; set; }


        public string Alias { get; set; }


        public string CustomerNo { get; set; }


        public string CreditTerms { get; set; }


        /// <summary>
        /// An int here, while BringUp carries FileNo as a string of up to 20 characters.
        /// </summary>
        public int FileNo { get; set; }



        /// <summary>
        /// Non-nullable, so an unset value is DateTime.MinValue rather than null.
        /// </summary>
        public DateTime InputDate { get; set; }


        public string EntityName { get; set; }


        public string GstExempt { get; set; }


        public string JointList { get; set; }


        public string PreferredSms { get; set; }


        public string PreferredDoc { get; set; }


        public string TaxCountry { get; set; }

        /// <summary>
        /// Nullable and unannotated, so ValidSqlDate is not applied to it as it is to DateOfBirth.
        /// </summary>
        public DateTime? DateofDeath { get; set; }


        public string RWT { get; set; }


        public string Reference { get; set; }


        /// <summary>
        /// TaxCountry2, TaxNo2, BusinessNo2 and CompanyNo2 parallel TaxCountry, TaxNo1, BusinessNo
        /// and CompanyNo, but of these only BusinessNo and CompanyNo carry the 50-character
        /// Required limits.
        /// </summary>
        public string GIIN { get; set; }
        public string TaxCountry2 { get; set; }
        public string TaxNo2 { get; set; }
        public string BusinessNo2 { get; set; }
        public string CompanyNo2 { get; set; }
    }
}
