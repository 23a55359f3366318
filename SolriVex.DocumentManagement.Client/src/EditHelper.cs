using System;
using System.Linq;
using System.Windows.Forms;
using SolriVex.DocumentManagement.Models;
using SolriVex.PracticeManagement.ApplicationService.Folios;
using SolriVex.PracticeManagement.DataSets;
using NLog;
using SolriVex.Common.ExtensionMethods;

namespace SolriVex.DocumentManagement.Client
{
    public static class EditHelper
    {

        #region Private Members

        private static NLog.Logger log = LogManager.GetCurrentClassLogger();

        #endregion

        #region Public Methods

        /// <summary>
        /// Checkout takes precedence: a checked-out row is editable only by its checkout user,
        /// whatever its referral or finalised state. A referred row is editable only by the
        /// referred user. Any other row is editable unless finalised. A null row gives false.
        /// </summary>
        public static bool CanEdit(DmsDataSet.FolioDocumentRow row, string user)
        {
            bool result = false;
            if (row != null)
            {
                if (CheckOutHelper.IsRowCheckedOut(row))
                {
                    if (CheckOutHelper.IsCheckoutUser(row, user))
                    {
                        result = true;
                    }
                }
                else
                {
                    if (ReferralsHelper.IsRowReferred(row))
                    {
                        result = ReferralsHelper.IsReferredUser(row, user);
                    }
                    else
                    {
                        result = !FinaliseHelper.IsRowFinalised(row);
                    }
                }
            }
            
            return result;
        }

        /// <summary>
        /// Edits an attachment if possible and returns a value of true on success, false otherwise.
        /// Finalised documents, documents checked out to another user and documents referred to another user are rejected.
        /// If a later version of the folio exists the user is asked to confirm. A document checked out to the user is opened
        /// from its checkout location; otherwise the method downloads a local copy of the attachment, sets the custom document
        /// properties and opens the attachment in the DocumentViewer.
        /// </summary>
        /// <param name="row">A FolioDocumentRow instance of the attachment to be edited.</param>
        /// <param name="user">The database user.</param>
        /// <returns>a Boolean value indicating success</returns>
        public static bool Edit(DmsDataSet.FolioDocumentRow row, string user)
        {
            if (row == null)
            {
                return false;
            }
            
            //Check if document has been finalised
            if (FinaliseHelper.IsRowFinalised(row))
            {
                MessageBoxHelper.Show(string.Format("Attachment {0} has been finalised", row.fs_id), "Edit Attachment",
                                      MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return false;
            }

            //Check if later version folio exists
            FoliosManager foliosManager = new FoliosManager();
            // The && means the prompt appears only when a later version exists; answering No
            // aborts the edit.
            if (foliosManager.CheckIfLaterVersionFolioExists(row.fs_folio_no) &&
                MessageBoxHelper.Show("A later version of the folio for this document exists, are you sure you want to edit this version?", 
                                      "Later Version Exists", 
                                      MessageBoxButtons.YesNo, 
                                      MessageBoxIcon.Question) == DialogResult.No)
            {
                return false;
            }

            if (CheckOutHelper.IsRowCheckedOut(row))
            {
                if (!CheckOutHelper.IsCheckoutUser(row, user))
                {
                    MessageBoxHelper.Show(string.Format("Attachment {0} is checked out to {1}", row.fs_id, row.fes_holder), "Edit Attachment",
                                          MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    return false;
                }

                // A row checked out to this user opens from its checkout location, with no
                // download and no property refresh.
                if (DocumentViewer.Show(PathHelper.ExtractPath(row.fes_location), false))
                {
                    return true;
                }

                return false;
            }

            // Only reached for rows that are not checked out, so a referral blocks anyone but the
            // referred user.
            if (ReferralsHelper.IsRowReferred(row) && !ReferralsHelper.IsReferredUser(row, user))
            {
                MessageBoxHelper.Show(string.Format("Attachment {0} has been referred to {1}", row.fs_id, row.wt_referred_to), "Edit Attachment",
                                      MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return false;
            }

            string fileName = DmsClientUI.DownloadFolioAttachment(row.fs_server, row.fs_folio_no, true, true, string.Empty, user, string.Empty);
            // An empty name or a missing file ends the edit before any property change or viewer
            // call.
            if (string.IsNullOrWhiteSpace(fileName) || !System.IO.File.Exists(fileName))
            {
                return false;
            }

            //Check file type and fix custom doc props
            if (LMCustomDocumentProperties.SupportedWordFileType(row.fs_storage))
            {
                //Remove zero length without re-uploading variable
                LMCustomDocumentProperties.GetNewFileIfZeroSize(fileName, true);

                //Set CDP's
                LMCustomDocumentProperties customDocumentProperties = new LMCustomDocumentProperties();
                customDocumentProperties.FileName = fileName;
                // The same FoliosManager supplies the folio data written into the Word properties.
                customDocumentProperties.SetWordProperties(foliosManager.SearchByFolioNo(row.fs_folio_no, user, false),
                                                           CustomPropertyMode.EditPrompt, user);
                customDocumentProperties.RefreshFieldsAndToc(false);
            }

            if (DocumentViewer.Show(fileName, false))
            {
                //Auto accept reupload alert for docx files
                if (fileName.IsDesiredFileFormat(".docx"))
                {
                    // Runs only after the viewer opened the file, and only for .docx files.
                    WordHelper.ClickMessageBoxYesButton();
                }

                // The row keeps the downloaded path only when the viewer opened it.
                row.fes_location = fileName;
                return true;
            }

            return false;
        }

        #endregion

    }
}
