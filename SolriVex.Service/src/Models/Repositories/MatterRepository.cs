/*
 * Maps matter records between the practice-management data sets and the service's Matter model,
 * and runs a few direct SQL queries for per-user matter details. Reads and writes go through a new
 * MatterManager per call. Each write loads a Matters data set, copies the model onto its first row
 * in UpdateDataSet, and saves it. Reads turn Matters rows into models in dsToMatter.
 * GetMatterTasks, GetMatterLawyer and IsMatterClosed open their own connection through SqlManager
 * and use Dapper, keeping no state between calls.
 */
using SolriVex.Models;
using SolriVex.PracticeManagement.ApplicationService.Matter;
using SolriVex.PracticeManagement.DataSets;
using SolriVex.PracticeManagement.DataSets.DefaultValuesExtensions;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Dapper;
using SolriVex.Sql;

namespace SolriVex.Service.Models.Repositories
{
    public class MatterRepository
    {

        /// <summary>
        /// Passes every filter through to SearchByVarious unchanged and converts all returned
        /// Matters rows, so the result can be empty but is never null.
        /// </summary>
        public List<Matter> Get(int? matterNo = null, string clientNo = null, string lawyer = null, string workType = null, string workUnit = null,
            int maxRecords = 0, string filterUser = null, string filterUserClientWebAccess = null)
        {
            var applicationService = new MatterManager();
            MatterDataSet dataSet = applicationService.SearchByVarious(matterNo, clientNo, lawyer, workType, workUnit,
                maxRecords, filterUser, filterUserClientWebAccess);
            return dsToMatter(dataSet);
        }

        /// <summary>
        /// Unlike Get, this reads columns by name from the untyped rows returned by GetCwaMatters
        /// rather than from a typed Matters table.
        /// </summary>
        public IEnumerable<CwaMatter> GetCwaMatters(string user)
        {
            var applicationService = new MatterManager();
            // The Select is deferred, so the row-to-model conversion runs only when the caller
            // enumerates the result. Field<int> on MatterNo throws if that column holds DBNull;
            // the other fields are strings or nullable and accept null.
            var rtn = applicationService.GetCwaMatters(user).AsEnumerable().
                Select(c => new CwaMatter()
                {
                    ClientNo = c.Field<string>("ClientNo"),
                    LastActivity = c.Field<DateTime?>("LastActivity"),
                    Lawyer = c.Field<string>("Lawyer"),
                    MatterDescription = c.Field<string>("MatterDescription"),
                    MatterNo = c.Field<int>("MatterNo"),
                    Stage = c.Field<string>("Stage")
                });
            return rtn;
        }

        public IEnumerable<MatterTaskDto> GetMatterTasks(int matterNo, string user)
        {
            using (var connection = SqlManager.CreateConnection(true))
            {
                var dynamicParameters = new { MatterId = matterNo, UserId = user };

                var qryResult = connection.Query<MatterTaskDto>("usp_GetMatterTasks", dynamicParameters, commandType: CommandType.StoredProcedure)
                    .AsEnumerable();

                return qryResult;
            }

        }

        /// <summary>
        /// Returns null when the matter is not among the user's available matters or has no
        /// matching Resources row for its cma_ppl.
        /// </summary>
        public MatterLawyerDto GetMatterLawyer(int matterNo, string user)
        {
            using (var connection = SqlManager.CreateConnection(true))
            {
                var dynamicParameters = new { MatterId = matterNo, UserId = user };
                // Only the first row is used; the joins on cma_matter and re_res_no normally yield
                // at most one.
                var qryResult = connection.Query<MatterLawyerDto>(@"
                SELECT	re_descript      AS [Name]
	                ,	re_position      AS [Position]
	                ,	re_phone_no      AS [Phone]
	                ,	re_email_address AS [Email]
	                FROM dbo.fn_GetMatterIdsByUser(@UserId) AM      -- Available matters to the user only
	                JOIN Matter ON cma_matter = AM.ID
                               AND cma_matter = @MatterId           -- Filter down to one matter
	                JOIN Resources ON re_res_no = cma_ppl", dynamicParameters).FirstOrDefault();
                return qryResult;
            }
        }

        /// <summary>
        /// A matter that exists but is not visible to the user returns false, the same as an open
        /// matter, because no row comes back and FirstOrDefault gives default(bool).
        /// </summary>
        public bool IsMatterClosed(int matterNo, string user)
        {
            using (var connection = SqlManager.CreateConnection(true))
            {
                var dynamicParameters = new { MatterId = matterNo, UserId = user };
                // The query returns the single value 1 only when cma_date_cl is set, which Dapper
                // maps to true.
                var qryResult = connection.Query<bool>(@"
                SELECT	1
	                FROM dbo.fn_GetMatterIdsByUser(@UserId) AM      -- Available matters to the user only
	                JOIN Matter ON cma_matter = AM.ID
                               AND cma_matter = @MatterId           -- Filter down to one matter
							   AND cma_date_cl IS NOT NULL", dynamicParameters).FirstOrDefault();
                return qryResult;
            }
        }



        /// <summary>
        /// A null matter is rejected before any data access. MatterNo may be null here, since the
        /// number comes back from the save.
        /// </summary>
        public Matter Add(Matter matter, string userId)
        {

            if (matter == null)
            {
                throw new ArgumentNullException("matter");
            }

            var applicationService = new MatterManager();
            // GetMatter with no number supplies the data set for a new record; UpdateDataSet
            // writes to its first Matters row.
            var ds = applicationService.GetMatter();

            // The create flag makes UpdateDataSet apply SetDefaults before copying fields, so any
            // column the model does not set keeps its default value.
            UpdateDataSet(matter, ds, true);

            // The number returned by UpdateMatters is written back onto the model, so callers get
            // the saved identity.
            matter.MatterNo = applicationService.UpdateMatters(ds, userId);

            return matter;
        }

        /// <summary>
        /// Both a null model and a model without MatterNo are rejected with ArgumentNullException,
        /// because the existing row is loaded by that number.
        /// </summary>
        public Matter Update(Matter matter, string userId)
        {
            if (matter == null || matter.MatterNo == null)
            {
                throw new ArgumentNullException("matter");
            }

            var dataService = new MatterManager();
            MatterDataSet ds = dataService.GetMatter(
                matter.MatterNo.Value);

            // No create flag is passed, so defaults are not reapplied and the loaded row is
            // overwritten field by field.
            UpdateDataSet(matter, ds);

            dataService.UpdateMatters(ds, userId);
            return matter;
        }

        /// <summary>
        /// Looks the matter up first so that its stored ChangeDate can be sent with the delete
        /// request. A missing matter raises KeyNotFoundException instead of a silent no-op.
        /// </summary>
        public void Delete(int matterNo, string userId)
        {
            var ds_deletedRow = new DeleteDataSet();


            var dataService = new MatterManager();



            // SearchByVarious is called with only the matter number. Just the first converted
            // matter is used.
            var ds = dataService.SearchByVarious(matterNo);
            var matter = dsToMatter(ds).FirstOrDefault();

            if (matter != null && matter.MatterNo != null)
                ds_deletedRow.Delete.AddDeleteRow(matter.MatterNo.Value, matter.ChangeDate, userId);
            else
                throw new KeyNotFoundException("Failed to find Matter to delete");
            // The delete goes through DeleteMatter with a DeleteDataSet that holds exactly one
            // row.
            dataService.DeleteMatter(ds_deletedRow);

        }

        #region Private Methods

        /// <summary>
        /// Builds one Matter per Matters row. Nullable date and id columns are checked with the
        /// Is...Null helpers so that DBNull becomes null instead of throwing.
        /// </summary>
        private List<Matter> dsToMatter(MatterDataSet dsMatter)
        {
            var result = (from m in dsMatter.Matters
                          select new Matter
                          {
                              // The cma_status column fills both MatterSubStatus and SubStatus.
                              // The derived descriptions are read by column name and converted
                              // with ToString, so a DBNull value becomes an empty string.
                              MatterNo = m.cma_matter,
                              MatterDescription = m.cma_desc,
                              ReferredBy = m.cma_refer_by,
                              ClientId = m.cma_client,
                              DateOpened = m.Iscma_date_opNull() ? (DateTime?)null : m.cma_date_op,
                              DateClosed = m.Iscma_date_clNull()
                                ? (DateTime?)null
                                : m.cma_date_cl,
                              EstimatedFee = m.cma_est_fee,
                              Lawyer = m.cma_ppl,
                              WorkType = m.cma_work_typ,
                              DisbursementLimit = m.cma_disb_lim,
                              ChangeUser = m.cma_act_user,
                              ChargeType = m.cma_chg_type,
                              WorkUnit = m.cma_office,
                              TrustBankAccount = m.cma_trt_bank,
                              Scale = m.cma_scale,
                              Partner = m.cma_partner,
                              WIPLimit = m.cma_wip_limit,
                              ContactId = m.Iscma_contact_idNull() ? null : m.cma_contact_id,
                              SecurityLevel = m.cma_sec_level,
                              BillingEntity = m.Iscma_bill_entityNull() ? null : m.cma_bill_entity,
                              LimitDate = m.Iscma_limit_dateNull() ? (DateTime?)null : m.cma_limit_date,
                              Details = m.cma_details7,
                              BillingEntitySystem = m.cma_bill_key,
                              ClientReference = m.cma_client_ref,
                              BillingType = m.cma_bill_type,
                              ExpectedBillDate = m.Iscma_est_bill_dateNull() ? (DateTime?)null : m.cma_est_bill_date,
                              MatterSubStatus = m.cma_status,
                              AccountTo = m.Iscma_account_toNull() ? null : m.cma_account_to,
                              GSTExempt = m.cma_gst_exempt,
                              AlertFlag = m.cma_alert_flag,
                              MasterMatterNo = m.cma_master,
                              ChangeDate = m.cma_act_date,
                              ReferredByType = m.cma_refer_type,
                              Quantum = m.cma_quantum,
                              Paralegal = m.cma_paralegal,
                              SecurityType = m.cma_security_type,
                              FeeBasis = m.cma_fee_basis,
                              BillingFrequency = m.cma_bill_freq,
                              SubStatus = m.cma_status,
                              DerivedValues = new MatterDerivedValues
                              {
                                  Lawyer = m["wt_ppl_desc"].ToString(),
                                  WorkType = m["wt_wt_desc"].ToString(),
                                  ClientName = m["wt_client_name"].ToString(),
                                  SubStatus = m["wt_sub_status"].ToString()
                              }

                          });
            // Materialises the query so the data set is read once, here, not on each enumeration.
            return result.ToList();

        }


        /// <summary>
        /// Copies the model onto the first Matters row, so the data set must hold at least one row.
        /// Nullable dates become DBNull when null, while a null MatterNo or Quantum leaves the
        /// row's current value in place.
        /// </summary>
        private void UpdateDataSet(Matter matter, MatterDataSet ds, bool isCreate = false)
        {
            MatterDataSet.MattersRow dsRow = ds.Matters[0];
            if (isCreate)
            {
                // Defaults are applied before any field is assigned, so the model's values
                // overwrite them rather than the other way round.
                dsRow.SetDefaults();
            }
            // On create, the number is usually absent, so cma_matter keeps whatever the row
            // already holds.
            if (matter.MatterNo != null)
            {
                dsRow.cma_matter = matter.MatterNo.Value;
            }
            dsRow.cma_desc = matter.MatterDescription;
            dsRow.cma_refer_by = matter.ReferredBy;
            dsRow.cma_client = matter.ClientId;
            if (matter.DateOpened != null)
            {
                dsRow.cma_date_op = matter.DateOpened.Value;
            }
            else
            {
                dsRow.Setcma_date_opNull();
            }
            dsRow.cma_est_fee = matter.EstimatedFee;
            dsRow.cma_ppl = matter.Lawyer;
            dsRow.cma_work_typ = matter.WorkType;
            dsRow.cma_disb_lim = matter.DisbursementLimit;
            dsRow.cma_act_user = matter.ChangeUser;
            if (matter.DateClosed != null)
            {
                dsRow.cma_date_cl = matter.DateClosed.Value;
            }
            else
            {
                dsRow.Setcma_date_clNull();
            }
            dsRow.cma_chg_type = matter.ChargeType;
            dsRow.cma_office = matter.WorkUnit;
            dsRow.cma_trt_bank = matter.TrustBankAccount;
            dsRow.cma_scale = matter.Scale;
            dsRow.cma_partner = matter.Partner;
            dsRow.cma_wip_limit = matter.WIPLimit;
            dsRow.cma_contact_id = matter.ContactId;
            dsRow.cma_sec_level = matter.SecurityLevel;
            dsRow.cma_bill_entity = matter.BillingEntity;
            if (matter.LimitDate != null)
            {
                dsRow.cma_limit_date = matter.LimitDate.Value;
            }
            else
            {
                dsRow.Setcma_limit_dateNull();
            }
            dsRow.cma_details7 = matter.Details;
            dsRow.cma_bill_key = matter.BillingEntitySystem;
            dsRow.cma_client_ref = matter.ClientReference;
            dsRow.cma_bill_type = matter.BillingType;
            if (matter.ExpectedBillDate != null)
            {
                dsRow.cma_est_bill_date = matter.ExpectedBillDate.Value;
            }
            else
            {
                dsRow.Setcma_est_bill_dateNull();
            }
            dsRow.cma_status = matter.MatterSubStatus;
            dsRow.cma_account_to = matter.AccountTo;
            dsRow.cma_gst_exempt = matter.GSTExempt;
            dsRow.cma_alert_flag = matter.AlertFlag;
            dsRow.cma_master = matter.MasterMatterNo;
            dsRow.cma_refer_type = matter.ReferredByType;
            // A null Quantum keeps the existing or default value; it is not written as DBNull.
            if (matter.Quantum != null)
            {
                dsRow.cma_quantum = matter.Quantum.Value;
            }
            dsRow.cma_paralegal = matter.Paralegal;
            dsRow.cma_security_type = matter.SecurityType;
            dsRow.cma_fee_basis = matter.FeeBasis;
            dsRow.cma_bill_freq = matter.BillingFrequency;
            // This is the second write to cma_status in this method, so SubStatus wins over
            // MatterSubStatus when they differ. For example, MatterSubStatus "A" and SubStatus "B"
            // store "B".
            dsRow.cma_status = matter.SubStatus;
        }
        #endregion

    }
}
