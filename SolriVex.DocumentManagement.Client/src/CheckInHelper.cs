/*
 * Checks a folio attachment back into the DMS after validating it with CheckOutHelper and
 * FinaliseHelper. CheckInIfCheckedOut reloads the folio's rows from FoliosStorageManager. It calls
 * CheckIn only for a reloaded row whose fs_id matches and which this user has checked out to an
 * existing file on this machine, passing the date from the caller's row. CheckIn runs a fixed
 * series of guards, each of which shows an error and returns false; it then may confirm, marks the
 * file as checking in, and uploads it through DmsClientUI. On success it deletes the local copy
 * and clears the row's checkout columns; upload exceptions are shown and turned into false.
 */
using System;
using NLog;
using SolriVex.PracticeManagement.ApplicationService.Folios;
using SolriVex.PracticeManagement.DataSets;

namespace SolriVex.DocumentManagement.Client
{
    public static class CheckInHelper
    {
        #region Private Members

        /// <summary>
        /// One logger shared by both methods; the debug lines trace which exit each call takes.
        /// </summary>
        private static Logger log = LogManager.GetCurrentClassLogger();

        #endregion Private Members

        /// <summary>
        /// Checks in the specified dataset folio attachment if it is checked out by the specified user
        /// </summary>
        /// <param name="row"></param>
        /// <param name="prompt"></param>
        /// <param name="user"></param>
        /// <returns></returns>
        public static bool CheckInIfCheckedOut(DmsDataSet.FolioDocumentRow row, bool prompt, string user)
        {
            log.Debug("CheckInIfCheckedOut started");
            if (row == null)
            {
                log.Debug("CheckInIfCheckedOut argument null row");
                throw new ArgumentNullException("row");
            }
            // An empty user string also throws ArgumentNullException, not ArgumentException.
            if (user == null || user.Length == 0)
            {
                log.Debug("CheckInIfCheckedOut argument null user");
                throw new ArgumentNullException("user");
            }

            // Stays false when no reloaded row qualifies, so a row checked out on another machine
            // or missing on disk returns false without any message.
            bool rval = false;

            var man = new FoliosStorageManager();
            log.Debug("CheckInIfCheckedOut folio: " + row.fs_folio_no.ToString());
            // The folio is searched again so the checkout state tested is the stored one rather
            // than the caller's row; if several reloaded rows matched, the last CheckIn result
            // would be returned.
            foreach (DmsDataSet.FolioDocumentRow newRow in man.SearchByFolio(row.fs_folio_no).FolioDocument)
            {
                log.Debug("CheckInIfCheckedOut dataset newRow.fs_id: " + newRow.fs_id.ToString() + ", row.fs_id: " + row.fs_id.ToString());
                if (newRow.fs_id == row.fs_id && (CheckOutHelper.IsCheckoutUserAndIsAttachmentVisibleOnThisMachine(newRow, user)))
                {
                    // The reloaded row goes to CheckIn, so its checkout data is cleared and not
                    // the caller's row; only the date comes from the caller's row.
                    rval = CheckIn(newRow, prompt, user, row.fs_act_date);
                    log.Debug("CheckInIfCheckedOut rval: " + rval.ToString());
                }
            }

            return rval;
        }

        /// <summary>
        /// Checks in the specified dataset folio attachment
        /// </summary>
        /// <param name="row"></param>
        /// <param name="prompt"></param>
        /// <param name="user"></param>
        /// <param name="date"></param>
        /// <returns></returns>
        public static bool CheckIn(DmsDataSet.FolioDocumentRow row, bool prompt, string user, DateTime date)
        {
            log.Debug("CheckIn");
            if (row == null)
            {
                log.Debug("CheckIn argument null row");
                throw new ArgumentNullException("row");
            }
            if (user == null || user.Length == 0)
            {
                log.Debug("CheckIn argument null user");
                throw new ArgumentNullException("user");
            }

            // The guards run in this order (finalised, not checked out, wrong user, missing file),
            // and the first one that fails decides the message shown.
            if (FinaliseHelper.IsRowFinalised(row))
            {
                log.Debug("CheckIn finalised");
                MessageBoxHelper.ShowError(null, string.Format("Attachment {0} has been finalised", row.fs_id), "Check In");
                return false;
            }
            if (!CheckOutHelper.IsRowCheckedOut(row))
            {
                log.Debug("CheckIn not checked out");
                MessageBoxHelper.ShowError(null, string.Format("Attachment {0} is not checked out", row.fs_id), "Check In");
                return false;
            }
            if (!CheckOutHelper.IsCheckoutUser(row, user))
            {
                log.Debug("CheckIn not checkout user");
                MessageBoxHelper.ShowError(null, string.Format("You do not have permission to check in attachment {0}", row.fs_id), "Check In");
                return false;
            }
            // fes_location holds the "[machine]path" form that CheckOutHelper checks against;
            // ExtractPath yields the local file path that must exist here.
            var fileName = PathHelper.ExtractPath(row.fes_location);
            if (!System.IO.File.Exists(fileName))
            {
                log.Debug("CheckIn file does not exist");
                MessageBoxHelper.ShowError(null, string.Format("Attachment {0} does not exist", fileName), "Check In");
                return false;
            }
            // With prompt false no confirmation is asked, so callers that already confirmed a
            // batch go straight to upload.
            if (prompt)
            {
                var dialogResult = MessageBoxHelper.ShowYesNo(null, "Check in attachment(s), are you sure?", "Check In");
                if (dialogResult != System.Windows.Forms.DialogResult.Yes)
                {
                    log.Debug("CheckIn user cancelled");
                    return false;
                }
            }

            // The resolved local path is stored as LocalPath on the object that
            // DocInfoHelper.Convert returns for this row, before the upload.
            DocInfoHelper.Convert(row).LocalPath = fileName;
            // The checking-in marker for this file is created before the upload starts.
            CheckOutControlHelper.CreateCheckingInFile(fileName);
            try
            {
                // When the upload returns false, the local file and checkout data are left as they
                // are and false is returned with no message from this method.
                if (DmsClientUI.CheckInFolioAttachment(row.fs_server, row.fs_folio_no, fileName, date, true))
                {
                    log.Debug("CheckIn deleting local dms file");
                    // The local copy is deleted only after a successful upload, so a failed
                    // check-in leaves the user's edited file in place.
                    CheckOutControlHelper.DeleteLocalDMSFile(fileName, true, true);
                    log.Debug("CheckIn clearing checkout data");
                    // This sets wt_checked_out to "N" and blanks holder, location and date on the
                    // in-memory row only.
                    CheckOutHelper.ClearCheckoutData(row);
                    return true;
                }
            }
            catch (Exception ex)
            {
                // Any exception from the marker, upload or cleanup is logged and shown, and the
                // method returns false.
                log.Debug(ex, "CheckIn exception");
                MessageBoxHelper.ShowError(null, ex.Message, "Check In");
            }
            return false;
        }
    }
}
