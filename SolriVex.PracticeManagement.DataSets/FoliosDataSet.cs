using System;
using System.Data;
using SolriVex.DocumentManagement.Models;

namespace SolriVex.PracticeManagement.DataSets.ModelConverters
{
    public static class FolioModelConverter
    {
        /// <summary>
        /// The DMS model of a Folios row. Y/N flags become bools; a null column leaves the model's
        /// default, except the nullable dates and numbers, which stay null.
        /// </summary>
        public static Folio FromDataRow(FoliosDataSet.FoliosRow row)
        {
            var t = (FoliosDataSet.FoliosDataTable)row.Table;
            var folio = new Folio();
            folio.Id = Value(row, t.Folio_NoColumn, folio.Id);
            folio.ChangeDate = Value(row, t.mfo_act_dateColumn, folio.ChangeDate);
            folio.ChangeUser = Value(row, t.mfo_act_userColumn, folio.ChangeUser);
            folio.Author = Value(row, t.mfo_authorColumn, folio.Author);
            folio.ClientWebAccess = Flag(row, t.mfo_client_web_accessColumn, folio.ClientWebAccess);
            folio.Discoverable = Flag(row, t.mfo_discoverableColumn, folio.Discoverable);
            folio.FileInd = Value(row, t.mfo_file_indColumn, folio.FileInd);
            folio.FileNo = Value(row, t.mfo_matterColumn, folio.FileNo);
            folio.Important = Flag(row, t.mfo_importanceColumn, folio.Important);
            folio.Privileged = Flag(row, t.mfo_privilegedColumn, folio.Privileged);
            folio.RegisterType = Value(row, t.mfo_reg_typeColumn, folio.RegisterType);
            folio.SecurityLevel = Value(row, t.mfo_sec_levelColumn, folio.SecurityLevel);
            folio.ToFrom = Value(row, t.mfo_to_fromColumn, folio.ToFrom);
            folio.DocumentType = Value(row, t.mfo_typeColumn, folio.DocumentType);
            folio.InfoType = Value(row, t.mfo_info_typeColumn, folio.InfoType);
            folio.DateCreated = Value(row, t.mfo_date_crtColumn, folio.DateCreated);
            folio.DateSentReceived = Value<DateTime?>(row, t.mfo_date_srColumn, null);
            folio.Precis = Value(row, t.wt_textColumn, folio.Precis);
            folio.Destroyed = Flag(row, t.mfo_destroyedColumn, folio.Destroyed);
            folio.DestroyedDate = Value<DateTime?>(row, t.mfo_date_destroyedColumn, null);
            folio.DestroyedByUserId = Value(row, t.mfo_destroyed_userColumn, folio.DestroyedByUserId);
            folio.Disclosed = Flag(row, t.mfo_disclosedColumn, folio.Disclosed);
            folio.DisclosedDate = Value<DateTime?>(row, t.mfo_date_disclosedColumn, null);
            folio.RetentionType = Value(row, t.mfo_retention_typeColumn, folio.RetentionType);
            folio.RetentionDate = Value<DateTime?>(row, t.mfo_ret_dateColumn, null);
            folio.BasedOnFolioId = Value<int?>(row, t.mfo_based_on_fol_noColumn, null);
            folio.OriginalFolio = Flag(row, t.mfo_orig_folColumn, folio.OriginalFolio);
            folio.OriginalFolioId = Value(row, t.mfo_orig_fol_noColumn, folio.OriginalFolioId);
            folio.VersionNo = Value(row, t.mfo_ver_noColumn, folio.VersionNo);
            folio.ArchiveDirectory = Value(row, t.mfo_archive_directoryColumn, folio.ArchiveDirectory);
            folio.DateLastMovement = Value<DateTime?>(row, t.mfo_date_trfColumn, null);
            folio.WorkflowTemplate = Value(row, t.mfo_eventColumn, folio.WorkflowTemplate);
            folio.WorkflowTask = Value(row, t.mfo_event_taskColumn, folio.WorkflowTask);
            folio.WorkflowEvent = Value(row, t.mfo_event_typeColumn, folio.WorkflowEvent);
            folio.WorkflowMilestone = Flag(row, t.mfo_milestone_flagColumn, folio.WorkflowMilestone);
            folio.Location = Value(row, t.mfo_locationColumn, folio.Location);
            folio.MemoAmount = Value(row, t.mfo_memo_amountColumn, folio.MemoAmount);
            folio.PartNo = Value<int?>(row, t.mfo_part_noColumn, null);
            folio.NoPrint = Value(row, t.mfo_printColumn, "") == "N";
            folio.ReferenceNo = Value(row, t.mfo_ref_noColumn, folio.ReferenceNo);
            folio.Status = Value(row, t.mfo_statusColumn, folio.Status);
            folio.TimeWorked = Value(row, t.mfo_timeColumn, folio.TimeWorked);
            folio.HasAttachment = Flag(row, t.wt_attachmentsColumn, folio.HasAttachment);
            return folio;
        }

        private static T Value<T>(DataRow row, DataColumn column, T fallback) => row.IsNull(column) ? fallback : (T)row[column];

        private static bool Flag(DataRow row, DataColumn column, bool fallback) => row.IsNull(column) ? fallback : ((string)row[column]).ToUpper() == "Y";
    }
}

namespace SolriVex.PracticeManagement.DataSets.Classes
{
    public static class FolioHelper
    {
        /// <summary>The folder of one folio under the DMS client's checkout and read-only paths.</summary>
        public static string GetFolioSubDir(int folioId)
        {
            return folioId.ToString();
        }
    }
}
