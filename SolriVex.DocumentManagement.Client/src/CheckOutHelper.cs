using System;
using NLog;
using SolriVex.Common;
using SolriVex.PracticeManagement.ApplicationService.Folios;
using SolriVex.PracticeManagement.ApplicationService.Exception;
using SolriVex.PracticeManagement.DataSets;
using SolriVex.DocumentManagement.Models;
using SolriVex.PracticeManagement.ApplicationService.DMS;
using System.IO;

namespace SolriVex.DocumentManagement.Client
{
    public static class CheckOutHelper
    {
        #region Private Members

        private static Logger log = LogManager.GetCurrentClassLogger();

        #endregion Private Members

        /// <summary>
        /// Returns the checked out state of the specified row
        /// </summary>
        /// <param name="row"></param>
        /// <returns></returns>
        public static bool IsRowCheckedOut(DmsDataSet.FolioDocumentRow row)
        {
            // The flag compares against "y" ignoring case, so "Y" and "y" both mean checked out;
            // null or any other value means not checked out.
            log.Debug("IsRowCheckedOut row.wt_checked_out: " + row?.wt_checked_out);
            return row != null && String.Compare(row.wt_checked_out, "y", true) == 0;
        }

        /// <summary>
        /// Returns true when the user has checked out the attachment corresponding to the provided data set row
        /// </summary>
        /// <param name="row"></param>
        /// <param name="user"></param>
        /// <returns></returns>
        public static bool IsCheckoutUser(DmsDataSet.FolioDocumentRow row, string user)
        {
            bool rval = false;
            if (row != null && IsRowCheckedOut(row))
            {
                // The holder match ignores case; a row that is not checked out never matches,
                // whatever its holder.
                rval = String.Compare(row.fes_holder, user, true) == 0;
            }

            return rval;
        }

        /// <summary>
        /// Returns true when the user has checked out the attachment corresponding to the provided data set row and the attachment is visible on this machine
        /// </summary>
        /// <param name="row"></param>
        /// <param name="user"></param>
        /// <returns></returns>
        public static bool IsCheckoutUserAndIsAttachmentVisibleOnThisMachine(DmsDataSet.FolioDocumentRow row, string user)
        {
            log.Debug("IsCheckoutUserAndIsAttachmentVisibleOnThisMachine started");
            bool rval = false;
            if (row != null && IsRowCheckedOut(row))
            {
                log.Debug("IsCheckoutUserAndIsAttachmentVisibleOnThisMachine row is checked out, row.fes_holder: " + row.fes_holder + ", user: " + user);
                if (String.Compare(row.fes_holder, user, true) == 0)
                {
                    var strFileName = PathHelper.ExtractPath(row.fes_location);
                    log.Debug("IsCheckoutUserAndIsAttachmentVisibleOnThisMachine strFileName: " + strFileName);
                    // A location counts as local only when it equals exactly "[MACHINE]path", for
                    // example "[PC01]C:\\dms\\a.docx" on machine PC01; the comparison is
                    // case-sensitive.
                    var location = string.Format("[{0}]{1}", Environment.MachineName, strFileName);
                    log.Debug("IsCheckoutUserAndIsAttachmentVisibleOnThisMachine location: " + location);
                    if (location == row.fes_location)
                    {
                        log.Debug("IsCheckoutUserAndIsAttachmentVisibleOnThisMachine checking for file existence");
                        // The file must also exist, so a checkout by this user on this machine
                        // whose file was removed returns false.
                        if (File.Exists(strFileName))
                        {
                            log.Debug("IsCheckoutUserAndIsAttachmentVisibleOnThisMachine file exists");
                            rval = true;
                        }
                    }
                }
            }

            return rval;
        }

        /// <summary>
        /// Clears the checked out data of the specified row
        /// </summary>
        /// <param name="row"></param>
        public static void ClearCheckoutData(DmsDataSet.FolioDocumentRow row)
        {
            // This only changes the in-memory row; nothing is written back to the store here.
            if (row != null)
            {
                row.wt_checked_out = "N";
                row.fes_location = String.Empty;
                row.Setfes_dateNull();
                row.fes_holder = String.Empty;
            }
        }

        /// <summary>
        /// Gets the checkout records of the specified user
        /// </summary>
        /// <param name="user"></param>
        /// <param name="maxRecords"></param>
        /// <returns></returns>
        public static DmsDataSet GetCheckoutRecords(string user, int maxRecords)
        {
            var rval = new DmsDataSet();
            // On a service error an empty dataset is returned after the error is shown, so callers
            // cannot tell a failure from having no checkouts.
            try
            {
                var man = new FoliosStorageManager();
                rval = man.GetCheckoutRecords(user, maxRecords);
            }
            catch (ServiceException ex)
            {
                ExceptionHelper.Show(ex, "Get Checkout Records Failed");
            }
            return rval;
        }

        /// <summary>
        /// Undoes the checkout of the specified attachment
        /// </summary>
        /// <param name="storageId"></param>
        /// <param name="localPath"></param>
        /// <param name="silent"></param>
        /// <param name="user"></param>
        /// <returns></returns>
        public static bool UndoCheckout(int storageId, string localPath, Boolean silent, string user)
        {
            var rval = false;
            try
            {
                var man = new FoliosStorageManager();
                // The server undo runs first; if it throws a ServiceException the local file is
                // kept and false is returned.
                man.UndoCheckout(storageId, user);

                // Other exception types are not caught here and reach the caller.
                CheckOutControlHelper.DeleteLocalDMSFile(localPath, true, silent);
                rval = true;
            }
            catch (ServiceException ex)
            {
                if (!silent)
                {
                    ExceptionHelper.Show(ex, "Undo Checkout");
                }
            }
            return rval;
        }

        /// <summary>
        /// Undoes the checkout of the specified attachment (using a folio key)
        /// </summary>
        /// <param name="folioNo"></param>
        /// <param name="prompt"></param>
        /// <param name="user"></param>
        /// <returns></returns>
        public static bool UndoCheckout(int folioNo, bool prompt, string user)
        {
            var man = new FoliosStorageManager();
            // Only the first row of the folio is acted on: every path inside the loop returns,
            // except a failed undo, which moves on to the next row.
            foreach (DmsDataSet.FolioDocumentRow row in man.SearchByFolio(folioNo).FolioDocument)
            {
                if (!IsRowCheckedOut(row))
                {
                    MessageBoxHelper.ShowError(null, string.Format("Attachment {0} is not checked out", row.fs_id), "Undo Checkout");
                    return false;
                }

                if (!IsCheckoutUser(row, user))
                {
                    MessageBoxHelper.ShowError(null,
                        string.Format("You do not have permission to undo checkout for attachment {0}", row.fs_id),
                        "Undo Checkout");
                    return false;
                }

                if (prompt)
                {
                    // This prompt goes through Show, not ShowYesNo, so its caption is passed in
                    // full and gets no prefix.
                    if (MessageBoxHelper.Show("Undo Checkout restores the selected folio to its original version, any changes made will be lost. Do you want to continue?",
                        "SolriVex Undo Checkout", System.Windows.Forms.MessageBoxButtons.YesNo) != System.Windows.Forms.DialogResult.Yes)
                    {
                        return false;
                    }
                }

                if (UndoCheckout(row.fs_id, PathHelper.ExtractPath(row.fes_location), false, user))
                {
                    ClearCheckoutData(row);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Undoes the checkout of the specified attachment
        /// </summary>
        /// <param name="row"></param>
        /// <param name="prompt"></param>
        /// <param name="user"></param>
        /// <returns></returns>
        public static bool UndoCheckout(DmsDataSet.FolioDocumentRow row, bool prompt, string user)
        {
            if (row == null)
            {
                return false;
            }
            // Only the folio number is taken from the row, so the undo works on the freshly loaded
            // rows of that folio.
            return UndoCheckout(row.fs_folio_no, prompt, user);
        }
    }
}
