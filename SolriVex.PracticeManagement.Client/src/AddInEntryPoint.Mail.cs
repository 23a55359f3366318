using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Office.Interop.Outlook;
using SolriVex.Common;
using SolriVex.DocumentManagement.Client.Http;
using SolriVex.PracticeManagement.ApplicationService.DMS;
using SolriVex.PracticeManagement.ApplicationService.Folios;
using SolriVex.PracticeManagement.ApplicationService.Parameters;
using SolriVex.PracticeManagement.ApplicationService.Resources;
using SolriVex.PracticeManagement.DataSets;
using SolriVex.PracticeManagement.DataSets.ModelConverters;
using SolriVex.PracticeManagement.OutlookAddIn.Common;
using SolriVex.PracticeManagement.OutlookAddIn.Common.Exceptions;

namespace SolriVex.PracticeManagement.OutlookAddIn.Client
{
    /// <summary>
    /// Mail: filing sent and received mail as folios of their file, and keeping the mail of Outlook in step with the
    /// folios filed (each filing is recorded by the mail's hash, which the sync matches in the folders).
    /// </summary>
    public partial class AddInEntryPoint
    {
        /// <summary>A SolriVex mail is sent only to a file that exists.</summary>
        public void Application_ItemSend(ref object item, ref bool cancel)
        {
            var mail = new MailItemWrapper((MailItem)item);
            if (mail.FolioCreate || mail.AddBringup)
            {
                string description = "", workflowTemplate = "";
                var canConnect = false;
                if (!ValidateFile(mail.FileInd, mail.FileNo.ToString(), ref description, ref canConnect, ref workflowTemplate))
                {
                    Globals.ShowError("The file " + mail.FileInd + mail.FileNo + " of this mail was not found.");
                    cancel = true;
                }
            }
        }

        /// <summary>
        /// A SolriVex mail arrived in Sent Items: it is filed as an outgoing folio of its file, and a bring-up is added
        /// where the mail asks for one.
        /// </summary>
        public void Folder_ItemAdd(ref Folder folder, ref object item)
        {
            var mail = new MailItemWrapper((MailItem)item);
            if (mail.FolioCreate)
            {
                FileMail(mail.OutlookMailItem, mail.FileInd, mail.FileNo, "O", mail.OutlookMailItem.To, mail.FolioImportant, mail.FolioDiscoverable);
            }
            if (mail.AddBringup)
            {
                AddBringup(mail.FileInd, mail.FileNo, mail.OutlookMailItem.Subject);
            }
        }

        /// <summary>Files a mail that arrived as an incoming folio of the file.</summary>
        public void SaveEmailToFolio(MailItem mail, string fileInd, string fileNo)
        {
            int number;
            if (!int.TryParse(fileNo, out number))
            {
                throw new SolriVexAddInException("'" + fileNo + "' is not a file number.");
            }
            FileMail(mail, fileInd, number, "I", mail.SenderName, false, false);
        }

        /// <summary>
        /// The folio of the mail (its subject the text) with the mail as its document, and the filing recorded for the
        /// sync.
        /// </summary>
        private int FileMail(MailItem mail, string fileInd, int fileNo, string regType, string toFrom, bool important, bool discoverable)
        {
            string description = "", workflowTemplate = "";
            var canConnect = false;
            if (!ValidateFile(fileInd, fileNo.ToString(), ref description, ref canConnect, ref workflowTemplate))
            {
                throw new SolriVexAddInException("The mail '" + mail.Subject + "' was not filed: its file " + fileInd + fileNo + " was not found.");
            }
            var dms = DmsClientInstancesManager.GetClientForFileAssociation(fileInd, fileNo);
            if (dms == null)
            {
                throw new SolriVexAddInException("The mail '" + mail.Subject + "' was not filed: no DMS service is set up for file " + fileInd + fileNo + ".");
            }

            var manager = new FoliosManager();
            var folios = manager.GetNewFolioRecord();
            var folio = folios.Folios[0];
            folio.mfo_file_ind = fileInd;
            folio.mfo_matter = fileNo;
            folio.mfo_reg_type = regType;
            folio.mfo_author = Username;
            folio.mfo_act_user = Username;
            folio.mfo_to_from = toFrom ?? "";
            folio.mfo_importance = important ? "Y" : "N";
            folio.mfo_discoverable = discoverable ? "Y" : "N";
            folio.mfo_date_sr = mail.ReceivedTime;
            folio.wt_text = mail.Subject ?? "";
            var folioNo = manager.UpdateFolios(folios, Username);
            StoreMail(dms, mail, folio, folioNo);
            manager.UpdateFolioForOutlookSync("I", Username, GetMessageHash(mail), folioNo, mail.ReceivedTime);
            return folioNo;
        }

        /// <summary>
        /// Gives the folio the mail as its document: saved as Outlook saves a mail (.msg, named by its subject) and
        /// stored by the DMS service, its checksum the mail's hash, by which the sync finds the folio of a mail.
        /// </summary>
        private void StoreMail(DmsClient dms, MailItem mail, FoliosDataSet.FoliosRow folio, int folioNo)
        {
            var saved = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".msg");
            mail.SaveAs(saved, OlSaveAsType.olMSG);
            try
            {
                var model = FolioModelConverter.FromDataRow(folio);
                model.Id = folioNo;
                model.AttachmentFileExtension = "msg";
                var name = new string((mail.Subject ?? "").Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c).ToArray()).Trim();
                model.OverrideFileName = name.Length == 0 ? "Mail" : name.Substring(0, Math.Min(name.Length, 64));
                model.AttachmentCheckSum = GetMessageHash(mail);
                model.AttachmentMailSentOn = mail.ReceivedTime;
                TaskHelper.ExecuteSync(() => dms.UploadNewFolioWithAttachment(model, saved));
            }
            finally
            {
                File.Delete(saved);
            }
        }

        /// <summary>What identifies a mail in every folder it is in: a hash of its subject, recipients and sending time.</summary>
        public string GetMessageHash(object mailItem)
        {
            var mail = (MailItem)mailItem;
            var text = mail.Subject + "\n" + mail.To + "\n" + mail.ReceivedTime.ToString("yyyy-MM-dd HH:mm:ss");
            using (var sha = SHA1.Create())
            {
                return string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("x2")));
            }
        }

        /// <summary>Whether the server keeps mail in step with folios: the system parameter 00/EMAILSYNC flagged Y.</summary>
        public bool GetEmailFolioSyncFlag()
        {
            var parameter = new ParametersManager().SearchByParTypeAndCode("00", "EMAILSYNC").Parameters.FirstOrDefault();
            return parameter != null && string.Equals(parameter.Par_Flag, "Y", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>The user's folders kept in step: the resource's sync option, I(nbox), O(utbox) or B(oth).</summary>
        public EmailSyncOptions SyncEmailOptionsForUser()
        {
            var resource = new ResourcesManager().GetResourceByResourceNo(Username).Resources.FirstOrDefault();
            var option = resource == null || resource.Isre_sync_emailsNull() ? "" : resource.re_sync_emails.Trim().ToUpper();
            switch (option.Length > 0 ? option[0] : ' ')
            {
                case 'I': return EmailSyncOptions.Inbox;
                case 'O': return EmailSyncOptions.Outbox;
                case 'B': return EmailSyncOptions.Both;
                default: return EmailSyncOptions.None;
            }
        }

        /// <summary>The filings since the user's last sync; the time of this fetch comes back for FoliosSyncDone.</summary>
        public List<FolioData> GetFoliosToBeSynced(ref DateTime latestDataFetchedOn)
        {
            var rows = new FoliosManager().GetFoliosToBeSynced(Username, out latestDataFetchedOn).Tables[0].AsEnumerable();
            return rows.Select(r => new FolioData
            {
                FolioHash = r.Field<string>("fos_checksum"),
                FolioNo = r.Field<int>("fos_folio_no"),
                Action = r.Field<string>("fos_action"),
                EmailSentDate = r.Field<DateTime>("fos_email_sent_date"),
                ProcessedInbox = "N",
                ProcessedSentItems = "N",
            }).ToList();
        }

        public void FoliosSyncDone(DateTime latestDataFetchedOn)
        {
            new FoliosManager().UpdateOutlookSyncTime(Username, latestDataFetchedOn);
        }

        /// <summary>The folio stored with each mail hash that the user may see; 0 for a mail with none.</summary>
        public Dictionary<string, int> GetFolioNoByEmailCheckSum(List<string> checkSums)
        {
            var manager = new FoliosManager();
            return checkSums.Distinct().ToDictionary(c => c,
                c => manager.GetFoliosByMailChecksum(_secLevels, Username, c).Folios.Select(f => f.Folio_No).FirstOrDefault());
        }
    }
}
