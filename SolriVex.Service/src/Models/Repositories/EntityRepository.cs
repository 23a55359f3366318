/*
 * Converts client entities between EntityManager's EntityDetailsDataSet and the Entity model, with
 * get, add, update and delete. Add and Update both fill the first Entity row of a manager-supplied
 * dataset through UpdateDataSet and then save it. Get maps only the first returned row through
 * dsToEntity. UpdateDataSet writes only some of the columns that dsToEntity reads, so on Update
 * unwritten columns such as banking, tax and salutation keep their stored values, and on Add they
 * keep whatever the new-record dataset held. Delete refuses entities that EntityWhereUsed reports
 * as in use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolriVex.PracticeManagement.ApplicationService.Entity;
using SolriVex.PracticeManagement.DataSets;

namespace SolriVex.Service.Models.Repositories
{
    public class EntityRepository
    {
        /// <summary>
        /// One manager instance is shared by every method except Get, which creates its own.
        /// </summary>
        EntityManager entityMgr = new EntityManager();

        public Entity Get(string clientNo)
        {
            var ds = new EntityManager().GetEntityDetails(clientNo);
            return dsToEntity(ds);
        }

        /// <summary>
        /// Reads the first Entity row by index, so an unknown clientNo throws instead of returning
        /// a default number.
        /// </summary>
        public int GetEntityFileNo(string clientNo)
        {
            var ds = entityMgr.GetEntityDetails(clientNo);

            return ds.Entity[0].cm_file_no;
        }

        /// <summary>
        /// Starts from the new-record dataset returned for the user, which must already hold a row
        /// because UpdateDataSet writes into Entity[0]. The client number returned by
        /// AddEntityDetails is written into the model passed in, and that same object is returned.
        /// </summary>
        public Entity Add(Entity entity, string userId)
        {
            if (entity == null)
            {
                throw new ArgumentNullException(nameof(entity));
            }

            var ds = entityMgr.GetNewEntityDetails(userId);

            // populate dataset with data from entity model
            UpdateDataSet(entity, ds);

            string clientNo = entityMgr.AddEntityDetails(ds, userId);

            entity.EntityID = clientNo;

            return entity;
        }

        /// <summary>
        /// Loads the stored record by entity.EntityID, overwrites the mapped columns and saves. The
        /// same model object comes back, and values the save changes (such as the change date) are
        /// not copied into it.
        /// </summary>
        public Entity Update(Entity entity, string userId)
        {
            if (entity == null)
            {
                throw new ArgumentNullException(nameof(entity));
            }

            var ds = entityMgr.GetEntityDetails(entity.EntityID);

            UpdateDataSet(entity, ds);

            entityMgr.UpdateEntityDetails(ds, userId);

            return entity;
        }

        public void Delete(string clientNo, string userId)
        {
            var entityRow = entityMgr.GetEntityDetails(clientNo).Entity.FirstOrDefault();
            if (entityRow is null)
            {
                throw new KeyNotFoundException("Failed to find Entity to delete");
            }

            // Blank or whitespace-only entries are dropped. For example, "", "Matters" and " "
            // leave only "Matters", so the delete is refused with "Locations in use : Matters". If
            // every entry is blank, the delete goes ahead.
            var locationsInUse = entityMgr.EntityWhereUsed(clientNo, false).Where(p => !string.IsNullOrWhiteSpace(p));
            if (locationsInUse.Count() > 0)
            {
                // At least one of these was non-empty so the entity is NOT good to be deleted.

                throw new InvalidOperationException($"Entity is in use and cannot be deleted. Locations in use : {String.Join(", ",locationsInUse)}");
            }

            DeleteDataSet deleteDataSet = new DeleteDataSet();
            // The delete request carries the row's cm_ID and its stored change date, not the
            // client number.
            deleteDataSet.Delete.AddDeleteRow(entityRow.cm_ID, entityRow.cm_act_date, userId);

            entityMgr.DeleteEntity(deleteDataSet);
        }

        /// <summary>
        /// Writes into the first Entity row only, and throws if the dataset has none. A null
        /// DateOfBirth becomes a DB null through Setcm_dob1Null, because the typed setter cannot
        /// take null. Date of death, verified date and the other nullable fields are not written
        /// here.
        /// </summary>
        private void UpdateDataSet(Entity entity, EntityDetailsDataSet ds)
        {
            EntityDetailsDataSet.EntityRow row = ds.Entity[0];

            row.cm_client_no = entity.EntityID;
            row.cm_type = entity.EntityType;
            row.cm_title1 = entity.Title;
            row.cm_ch_name1 = entity.FirstNames;
            row.cm_surname1 = entity.Surname;

            row.cm_refer_by = entity.ReferredBy;
            row.cm_refer_type = entity.ReferralType;

            row.cm_client_manager = entity.ClientManager;
            row.cm_remarks = entity.Remarks;

            row.cm_profile7 = entity.Profile;

            if (entity.DateOfBirth.HasValue)
            {
                row.cm_dob1 = entity.DateOfBirth.Value;
            }
            else
            {
                row.Setcm_dob1Null();
            }

            row.cm_acn = entity.CompanyNo;
            row.cm_abn = entity.BusinessNo;
            row.cm_bus_phone = entity.PhoneBusiness;
            row.cm_prv_phone = entity.PhonePrivate;
            row.cm_fax_no = entity.Fax;
            row.cm_dir_phone = entity.PhoneDirect;
            row.cm_mobile_phone = entity.PhoneMobile;
            row.cm_email_address = entity.EmailAddress;
            row.cm_website = entity.WebSite;

            row.cm_mobile_phone1 = entity.PhoneMobileAlternate;
            row.cm_email_address1 = entity.EmailAddressAlternate;

            row.cm_bus_phone_comment = entity.PhoneBusinessComment;
            row.cm_prv_phone_comment = entity.PhonePrivateComment;
            row.cm_dir_phone_comment = entity.PhoneDirectComment;
            row.cm_fax_no_comment = entity.FaxComment;
            row.cm_mobile_phone_comment = entity.PhoneMobileComment;
            row.cm_mobile_phone1_comment = entity.PhoneMobileAlternateComment;
            row.cm_email_address_comment = entity.EmailAddressComment;
            row.cm_email_address1_comment = entity.EmailAddressAlternateComment;
            row.cm_website_comment = entity.WebSiteComment;



            row.cm_mstreet_name1 = entity.AddressMailingStreetName1;
            row.cm_mstreet_name2 = entity.AddressMailingStreetName2;
            row.cm_msuburb = entity.AddressMailingSuburb;
            row.cm_mpost_code = entity.AddressMailingPostCode;
            row.cm_mstate = entity.AddressMailingState;
            row.cm_mcountry = entity.AddressMailingCountry;
            row.cm_mcountry_code = entity.AddressMailingCountryCode;

            row.cm_sstreet_name1 = entity.AddressSiteStreetName1;
            row.cm_sstreet_name2 = entity.AddressSiteStreetName2;
            row.cm_ssuburb = entity.AddressSiteSuburb;
            row.cm_spost_code = entity.AddressSitePostCode;
            row.cm_sstate = entity.AddressSiteState;
            row.cm_scountry = entity.AddressSiteCountry;
            row.cm_scountry_code = entity.AddressSiteCountryCode;

            row.cm_rstreet_name1 = entity.AddressRegisteredStreetName1;
            row.cm_rstreet_name2 = entity.AddressRegisteredStreetName2;
            row.cm_rsuburb = entity.AddressRegisteredSuburb;
            row.cm_rpost_code = entity.AddressRegisteredPostCode;
            row.cm_rstate = entity.AddressRegisteredState;
            row.cm_rcountry = entity.AddressRegisteredCountry;
            row.cm_rcountry_code = entity.AddressRegisteredCountryCode;

            row.cm_firm_classification = entity.FirmClassificationCode;

            // Both audit users come from the model, so the caller has to set InputBy and
            // ChangeUser; neither is filled from userId here.
            row.cm_ins_user = entity.InputBy;
            row.cm_act_user = entity.ChangeUser;
        }

        /// <summary>
        /// Returns null when the dataset has no Entity rows, and maps only the first row when there
        /// are several. The three nullable dates are null-checked before reading, because a typed
        /// getter throws on a null column.
        /// </summary>
        private Entity dsToEntity(EntityDetailsDataSet dsEntity)
        {
            return dsEntity.Entity.Select(e => new Entity
            {
                EntityID = e.cm_client_no,
                EntityType = e.cm_type,
                Title = e.cm_title1,
                FirstNames = e.cm_ch_name1,
                Surname = e.cm_surname1,
                ShortName = e.cm_sname,
                MailingName1 = e.cm_name,
                EntityName = e.cm_init_name,
                ReferralType = e.cm_refer_type,
                ReferredBy = e.cm_refer_by,
                ClientManager = e.cm_client_manager,
                Remarks = e.cm_remarks,
                Profile = e.cm_profile7,
                DateOfBirth = !e.Iscm_dob1Null() ? e.cm_dob1 : (DateTime?)null,
                DateofDeath = !e.Iscm_dod1Null() ? e.cm_dod1 : (DateTime?)null,
                Organisation = e.cm_address1,
                FormalSalutation = e.cm_salutatn,
                Position = e.cm_ext_name,
                PersonalSalutation = e.cm_salutatn1,
                ImpersonalSalutation = e.cm_salutatn2,
                Alias = e.cm_alias,
                CustomerNo = e.cm_customer_no,
                CreditTerms = e.cm_credit_terms,
                FileNo = e.cm_file_no,
                VerifiedDate = !e.Iscm_verified_dateNull() ? e.cm_verified_date : (DateTime?)null,
                VerifiedBy = e.cm_verified_user,
                JointList = e.cm_joint_list,
                PreferredSms = e.cm_pref_sms,
                PreferredDoc = e.cm_pref_doc,
                RWT = e.cm_rwt,
                Reference = e.cm_db_reference,

                PhoneBusiness = e.cm_bus_phone,
                PhonePrivate = e.cm_prv_phone,
                Fax = e.cm_fax_no,
                PhoneDirect = e.cm_dir_phone,
                PhoneMobile = e.cm_mobile_phone,
                EmailAddress = e.cm_email_address,
                WebSite = e.cm_website,

                PhoneMobileAlternate = e.cm_mobile_phone1,
                EmailAddressAlternate = e.cm_email_address1,

                PhoneBusinessComment = e.cm_bus_phone_comment,
                PhonePrivateComment = e.cm_prv_phone_comment,
                PhoneDirectComment = e.cm_dir_phone_comment,
                FaxComment = e.cm_fax_no_comment,
                PhoneMobileComment = e.cm_mobile_phone_comment,
                PhoneMobileAlternateComment = e.cm_mobile_phone1_comment,
                EmailAddressComment = e.cm_email_address_comment,
                EmailAddressAlternateComment = e.cm_email_address1_comment,
                WebSiteComment = e.cm_website_comment,

                AddressMailingStreetName1 = e.cm_mstreet_name1,
                AddressMailingStreetName2 = e.cm_mstreet_name2,
                AddressMailingSuburb = e.cm_msuburb,
                AddressMailingPostCode = e.cm_mpost_code,
                AddressMailingState = e.cm_mstate,
                AddressMailingCountry = e.cm_mcountry,
                AddressMailingCountryCode = e.cm_mcountry_code,

                AddressSiteStreetName1 = e.cm_sstreet_name1,
                AddressSiteStreetName2 = e.cm_sstreet_name2,
                AddressSiteSuburb = e.cm_ssuburb,
                AddressSitePostCode = e.cm_spost_code,
                AddressSiteState = e.cm_sstate,
                AddressSiteCountry = e.cm_scountry,
                AddressSiteCountryCode = e.cm_scountry_code,

                AddressRegisteredStreetName1 = e.cm_rstreet_name1,
                AddressRegisteredStreetName2 = e.cm_rstreet_name2,
                AddressRegisteredSuburb = e.cm_rsuburb,
                AddressRegisteredPostCode = e.cm_rpost_code,
                AddressRegisteredState = e.cm_rstate,
                AddressRegisteredCountry = e.cm_rcountry,
                AddressRegisteredCountryCode = e.cm_rcountry_code,

                FirmClassificationCode = e.cm_firm_classification,

                ChangeDate = e.cm_act_date,
                InputDate = e.cm_ins_date,
                InputBy = e.cm_ins_user,
                ChangeUser = e.cm_act_user,

                AccountNo = e.cm_db_acct,
                AccountName = e.cm_db_name,
                BranchName = e.cm_db_br,
                Bank = e.cm_db_bank,
                Particulars = e.cm_db_particulars,
                AnalysisCode = e.cm_db_analysis,

                ScaleOfCharges = e.cm_scale,
                DxNumber = e.cm_dx_no,
                DxTown = e.cm_dx_town,
                CompanyNo = e.cm_acn,
                BusinessNo = e.cm_abn,
                BusinessNo2 = e.cm_abn2,
                CompanyNo2 = e.cm_acn2,
                GIIN = e.cm_global_intermediary_id_no,
                TaxCountry = e.cm_tax_country,
                TaxCountry2 = e.cm_tax_country2,
                TaxNo2 = e.cm_tax_file_no2,
                TaxNo1 = e.cm_tax_file_no,
                GstExempt = e.cm_gst_exempt
            }).FirstOrDefault();
        }
    }
}
