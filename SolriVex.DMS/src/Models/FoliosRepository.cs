using System;
using System.IO;
using System.Linq;
using SolriVex.DocumentManagement.Helpers;
using SolriVex.DocumentManagement.Models;
using SolriVex.PracticeManagement.ApplicationService.Folios;
using SolriVex.PracticeManagement.DataSets;

namespace SolriVex.DMS.Models
{
    /// <summary>
    /// Stores folios and their attachments through the application service's folio managers. A folio's file lies
    /// under the docs directory in the folio's own folder (FolioHelper.GetFolioSubDir), named by its number.
    /// </summary>
    public class FoliosRepository
    {
        /// <summary>The server the stored files of this service are recorded under (Folios_Storage.fs_server).</summary>
        public static string Server => Environment.MachineName;

        /// <summary>
        /// Adds the folio record without validating the model, moves the attachment from the temp file
        /// into the docs directory and records its storage.
        /// </summary>
        /// <returns>The new folio number.</returns>
        public int AddFolioSkippingConstraintChecks(Folio folio, string user, string tempFilePath)
        {
            var foliosManager = new FoliosManager();
            var ds = foliosManager.GetNewFolioRecord();
            var row = ds.Folios[0];
            var folioNo = row.Folio_No;
            ToDataRow(folio, row);
            row.Folio_No = folioNo;
            foliosManager.UpdateFolios(ds, user);
            folioNo = row.Folio_No;

            if (folio.HasAttachment)
            {
                AddAttachment(folioNo, folio, tempFilePath, user);
            }

            return folioNo;
        }

        /// <summary>Gives the new folio the file uploaded with its model, named as the model names it.</summary>
        public void AddAttachment(int folioNo, Folio folio, string file, string user)
        {
            AddAttachment(folioNo, file, folio.AttachmentFileExtension, folio.AttachmentFileName ?? folio.OverrideFileName,
                folio.AttachmentClientWebAccessVisible, folio.AttachmentCheckSum, folio.AttachmentMailSentOn, null, user);
        }

        /// <summary>Saves the model over the folio's record, as read at the model's change date.</summary>
        public void UpdateFolio(int folioNo, Folio folio, string user)
        {
            var foliosManager = new FoliosManager();
            var ds = foliosManager.GetFoliosRecord(folioNo);
            ToDataRow(folio, ds.Folios[0]);
            ds.Folios[0].Folio_No = folioNo;
            foliosManager.UpdateFolios(ds, user);
        }

        /// <summary>Where the file of a folio with this extension is kept.</summary>
        public static string AttachmentPath(int folioNo, string extension)
        {
            return Path.Combine(DmsConfig.DocsDirectory, SolriVex.PracticeManagement.DataSets.Classes.FolioHelper.GetFolioSubDir(folioNo), folioNo + "." + extension.TrimStart('.'));
        }

        /// <summary>Moves (or copies, when keepSource) the file into the folio's folder and records its storage.</summary>
        public void AddAttachment(int folioNo, string sourcePath, string extension, string fileName, bool clientWebAccess, string checksum,
            DateTime? mailSentOn, int? mailAttachmentCount, string user, bool keepSource = false)
        {
            string target = AttachmentPath(folioNo, extension);
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            File.Copy(sourcePath, target, true);
            if (!keepSource) File.Delete(sourcePath);
            new FoliosStorageManager().CreateFolioStorageRecord(user, folioNo, Server, target, extension, false, clientWebAccess,
                fileName, new FileInfo(target).Length, checksum, mailSentOn, mailAttachmentCount);
        }

        /// <summary>The folio's first stored file with its check-out, or null.</summary>
        public static DmsDataSet.FolioDocumentRow GetAttachment(int folioNo)
        {
            return new FoliosStorageManager().SearchByFolio(folioNo).FolioDocument.FirstOrDefault();
        }

        /// <summary>The values of the DMS model on a folio row (FolioModelConverter.FromDataRow the other way).</summary>
        private static void ToDataRow(Folio folio, FoliosDataSet.FoliosRow row)
        {
            Func<bool, string> flag = b => b ? "Y" : "N";
            row.mfo_act_date = folio.ChangeDate;
            row.mfo_author = folio.Author ?? "";
            row.mfo_client_web_access = flag(folio.ClientWebAccess);
            row.mfo_discoverable = flag(folio.Discoverable);
            row.mfo_file_ind = folio.FileInd;
            row.mfo_matter = folio.FileNo;
            row.mfo_importance = flag(folio.Important);
            row.mfo_privileged = flag(folio.Privileged);
            row.mfo_reg_type = folio.RegisterType;
            row.mfo_sec_level = folio.SecurityLevel ?? "";
            row.mfo_to_from = folio.ToFrom ?? "";
            row.mfo_type = folio.DocumentType ?? "";
            row.mfo_info_type = folio.InfoType ?? "";
            row.mfo_date_crt = folio.DateCreated;
            row["mfo_date_sr"] = (object)folio.DateSentReceived ?? DBNull.Value;
            row.wt_text = folio.Precis ?? "";
            row.mfo_destroyed = flag(folio.Destroyed);
            row["mfo_date_destroyed"] = (object)folio.DestroyedDate ?? DBNull.Value;
            row.mfo_destroyed_user = folio.DestroyedByUserId ?? "";
            row.mfo_disclosed = flag(folio.Disclosed);
            row["mfo_date_disclosed"] = (object)folio.DisclosedDate ?? DBNull.Value;
            row.mfo_retention_type = folio.RetentionType;
            row["mfo_ret_date"] = (object)folio.RetentionDate ?? DBNull.Value;
            row["mfo_based_on_fol_no"] = (object)folio.BasedOnFolioId ?? DBNull.Value;
            row.mfo_orig_fol = flag(folio.OriginalFolio);
            row.mfo_orig_fol_no = folio.OriginalFolioId;
            row.mfo_ver_no = folio.VersionNo;
            row.mfo_archive_directory = folio.ArchiveDirectory ?? "";
            row["mfo_date_trf"] = (object)folio.DateLastMovement ?? DBNull.Value;
            row.mfo_event = folio.WorkflowTemplate ?? "";
            row.mfo_event_task = folio.WorkflowTask ?? "";
            row.mfo_event_type = folio.WorkflowEvent ?? "";
            row.mfo_milestone_flag = flag(folio.WorkflowMilestone);
            row.mfo_location = folio.Location ?? "";
            row.mfo_memo_amount = folio.MemoAmount;
            row["mfo_part_no"] = (object)folio.PartNo ?? DBNull.Value;
            row.mfo_print = folio.NoPrint ? "N" : "Y";
            row.mfo_ref_no = folio.ReferenceNo ?? "";
            row.mfo_status = folio.Status ?? "";
            row.mfo_time = folio.TimeWorked;
        }
    }
}
