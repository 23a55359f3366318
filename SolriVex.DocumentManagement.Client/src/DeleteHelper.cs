using System.Windows.Forms;
using SolriVex.PracticeManagement.DataSets;

namespace SolriVex.DocumentManagement.Client
{
    public class DeleteHelper
    {
        /// <summary>
        /// Confirms if the user wants to delete the attachment
        /// </summary>
        /// <returns>Dialog result from Yes/No</returns>
        public static DialogResult ConfirmDelete()
        {
            return MessageBoxHelper.ShowYesNo(null, "Delete attachment(s), are you sure?", "Delete Attachment");
        }

        /// <summary>
        /// Deletes the specified attachment
        /// </summary>
        /// <param name="row">The folio document row</param>
        /// <param name="prompt">True in case of delete attachment/prompt</param>
        /// <param name="user">Current user</param>
        /// <returns></returns>
        public static bool DeleteAttachment(DmsDataSet.FolioDocumentRow row, bool prompt, string user)
        {
            if (row != null)
            {
                // A checked-out attachment is never deleted, even when the current user holds it;
                // the message says "You" in that case.
                if (CheckOutHelper.IsRowCheckedOut(row))
                {
                    var who = CheckOutHelper.IsCheckoutUser(row, user) ? "You" : row.fes_holder;
                    MessageBoxHelper.Show(
                        string.Format(
                            "Attachment {0} is checked out to {1}",
                            row.fs_id, who),
                        "Delete Attachment",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Information);
                    return false;
                }

                if (prompt)
                {
                    DialogResult rslt = DeleteHelper.ConfirmDelete();
                    if (rslt != DialogResult.Yes)
                    {
                        return false;
                    }
                }

                // A null row, a checked-out row or a declined prompt returns false without
                // contacting the server.
                return DmsClientUI.DeleteFolioAttachment(row.fs_server, row.fs_folio_no, row.fs_act_date, true);
            }
            return false;
        }
    }
}
