/*
 * Finds files under a checkout folder that none of the user's checkout records point to, and
 * returns each one as a synthetic FolioDocument row. GetOrphanedAttachments fetches the user's
 * checkout records and lists every file under the folder, recursing into subfolders. It skips
 * files in a folder named "control", hidden files, and files that IsFileInDataSet matches to a
 * record, then builds a row for each remaining file.
 */
using System;
using System.Linq;
using System.IO;
using SolriVex.PracticeManagement.DataSets;

namespace SolriVex.DocumentManagement.Client
{
    public static class OrphanAttachmentsHelper
    {
        /// <summary>
        /// Linear scan comparing the full file path, case-insensitively, to the local path taken
        /// from each row's fes_location; returns true at the first match.
        /// </summary>
        private static bool IsFileInDataSet(DmsDataSet source, string fileName)
        {
            var rval = false;

            foreach (DmsDataSet.FolioDocumentRow row in source.FolioDocument)
            {
                var localPath = PathHelper.ExtractPath(row.fes_location);
                if (String.Compare(fileName, localPath, true) == 0)
                {
                    rval = true;
                    break;
                }
            }

            return rval;
        }

        public static DmsDataSet GetOrphanedAttachments(string user, string checkOutPath)
        {
            // If this lookup fails, GetCheckoutRecords shows the error and returns an empty set,
            // so every non-skipped file would then be listed as orphaned.
            var data = CheckOutHelper.GetCheckoutRecords(user, 0);

            var files = Directory.GetFiles(checkOutPath, "*", SearchOption.AllDirectories);
            var rval = new DmsDataSet();
            int attachId = 0;
            foreach (var file in files)
            {
                var fileDirectory = Path.GetDirectoryName(file);

                // Only the file's immediate folder name is tested, case-insensitively, e.g.
                // C:\co\Control\a.tmp is skipped but C:\co\Control\sub\a.tmp is not.
                if (fileDirectory.Split(Path.DirectorySeparatorChar).Last().ToLower() == "control" ||
                    new FileInfo(file).Attributes.HasFlag(FileAttributes.Hidden) ||
                    IsFileInDataSet(data, file))
                {
                    continue;
                }
                DmsDataSet.FolioDocumentRow row = rval.FolioDocument.NewFolioDocumentRow();
                // Synthetic ids count down from zero (0, -1, -2, …), so each orphan row in the
                // result gets a distinct id.
                row.fs_id = attachId--;
                // "F" differs from the "y" that IsRowCheckedOut tests, so these rows never count
                // as checked out.
                row.wt_checked_out = "F";
                row.fes_location = file;
                row.fs_locator = Path.GetFileName(file);
                row.Setfes_holderNull();
                row.Setfs_act_dateNull();
                row.Setfs_act_userNull();
                row.Setfs_folio_noNull();
                row.Setfs_storageNull();
                row.Setmfo_file_indNull();
                row.Setmfo_statusNull();
                row.Setmfo_matterNull();
                row.Setmfo_text_word7Null();
                row.Setmfo_to_fromNull();
                row.Setwt_file_descNull();
                row.mfo_date_crt = DateTime.Today;
                row.fs_client_web_access = "N";
                row.fs_file_name = "";
                rval.FolioDocument.AddFolioDocumentRow(row);
            }
            return rval;
        }
    }
}
