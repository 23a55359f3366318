using System;
using System.IO;
using SolriVex.DocumentManagement.Helpers;
using SolriVex.DocumentManagement.Models;
using SolriVex.PracticeManagement.ApplicationService.Folios;

namespace SolriVex.DMS.Models
{
    /// <summary>
    /// Stores folios and their attachments through the application service's folio managers.
    /// </summary>
    public class FoliosRepository
    {
        /// <summary>
        /// Adds the folio record without validating the model, moves the attachment from the temp file
        /// into the docs directory and records its storage (finalised).
        /// </summary>
        /// <returns>The new folio number.</returns>
        public int AddFolioSkippingConstraintChecks(Folio folio, string user, string tempFilePath)
        {
            var foliosManager = new FoliosManager();
            var ds = foliosManager.GetNewFolioRecord();
            var row = ds.Folios[0];
            row.mfo_file_ind = folio.FileInd;
            row.mfo_matter = folio.FileNo;
            row.mfo_author = folio.Author;
            row.mfo_type = folio.DocumentType;
            row.mfo_info_type = folio.InfoType ?? "";
            row.wt_f_desc = folio.Precis;
            if (folio.ReferenceNo != null)
            {
                row.mfo_ref_no = folio.ReferenceNo;
            }
            foliosManager.UpdateFolios(ds, user);
            int folioNo = row.Folio_No;

            if (folio.HasAttachment)
            {
                string fileName = string.Format("{0}.{1}", folioNo, folio.AttachmentFileExtension);
                string target = Path.Combine(DmsConfig.DocsDirectory, fileName);
                File.Move(tempFilePath, target);
                new FoliosStorageManager().CreateFolioStorageRecord(user, folioNo, Environment.MachineName, target,
                    folio.AttachmentFileExtension, true, folio.ClientWebAccess, fileName, new FileInfo(target).Length, null, null, null);
            }

            return folioNo;
        }
    }
}
