/*
 * Translates between DocumentInfo objects and the two typed dataset row kinds used for folio
 * storage, and looks up one folio's document through FoliosStorageManager. The row-to-DocumentInfo
 * conversions return null for a null row, or when reading a column fails, rather than a partly
 * filled object. The reverse conversion builds a row from a fresh dataset.
 */
using SolriVex.DocumentManagement.Common;
using SolriVex.PracticeManagement.ApplicationService.Folios;
using System;
using System.Linq;

namespace SolriVex.DocumentManagement.Client
{
    public static class DocInfoHelper
    {
        public static DocumentInfo GetDocumentInfo(int folioNo)
        {
            // A new storage manager is made per call; only the first FolioDocument row for folioNo
            // is converted, and null is returned when there are none.
            var docStorageManager = new FoliosStorageManager();
            var foliosStorageDs = docStorageManager.SearchByFolio(folioNo);
            var row = foliosStorageDs.FolioDocument.FirstOrDefault();
            if (row != null)
            {
                return Convert(row);
            }

            return null;
        }

        public static PracticeManagement.DataSets.DmsDataSet.FolioDocumentRow Convert(DocumentInfo docInfo)
        {
            PracticeManagement.DataSets.DmsDataSet.FolioDocumentRow row = null;
            if (docInfo != null)
            {
                // NewFolioDocumentRow gives a row with the table's schema but does not add it to
                // the table, so the returned row is detached.
                row = new PracticeManagement.DataSets.DmsDataSet().FolioDocument.NewFolioDocumentRow();
                row.fs_id = docInfo.StorageId;
                row.mfo_file_ind = docInfo.FileInd;
                row.fs_folio_no = docInfo.FolioNo;
                row.fs_storage = docInfo.FileExtension;
                row.fs_server = docInfo.Mnemonic;
                row.fs_locator = docInfo.ServerPath;
                // The boolean becomes "Y" or "N", the inverse of the == "Y" test in the row
                // conversions; FileNo and LocalPath are not carried into the row.
                row.fs_client_web_access = docInfo.ClientWebAccess ? "Y" : "N";
                row.fs_file_name = docInfo.FileName;
                           
            }

            return row;
        }

        public static DocumentInfo Convert(PracticeManagement.DataSets.DmsDataSet.FolioDocumentRow row)
        {
            if (row == null)
            {
                return null;
            }

            try
            {
                 // Typed-row properties throw StrongTypingException when a column holds DBNull, so
                 // one null column makes the whole conversion return null; only an exact uppercase
                 // "Y" counts as web access.
                 return new DocumentInfo
                {
                    StorageId = row.fs_id,
                    FileInd = row.mfo_file_ind,
                    FileNo = row.mfo_matter,
                    FolioNo = row.fs_folio_no,
                    FileExtension = row.fs_storage,
                    Mnemonic = row.fs_server,
                    ServerPath = row.fs_locator,
                    LocalPath = string.Empty,
                    ClientWebAccess = (row.fs_client_web_access == "Y"),
                    FileName = row.fs_file_name
                 };  
                 
            }
            catch (System.Data.StrongTypingException)
            {
                return null;
            }
            catch (NullReferenceException)
            {
                return null;
            }
            catch (InvalidCastException)
            {
                return null;
            }
        }

        


        public static DocumentInfo Convert(PracticeManagement.DataSets.FoliosStorageDataSet.Folios_StorageRow row)
        {
            if (row == null)
            {
                return null;
            }

            try
            {
                // This row kind has no file indicator or matter column, so FileInd is empty and
                // FileNo is 0.
                return new DocumentInfo
                {
                    StorageId = row.fs_id,
                    FileInd = "",
                    FileNo = 0,
                    FolioNo = row.fs_folio_no,
                    FileExtension = row.fs_storage,
                    Mnemonic = row.fs_server,
                    ServerPath = row.fs_locator,
                    LocalPath = string.Empty,
                    ClientWebAccess = (row.fs_client_web_access == "Y"),
                    FileName = row.fs_file_name
                };
                
            }
            catch (NullReferenceException)
            {
                return null;
            }
            catch (InvalidCastException)
            {
                return null;
            }
            catch (System.Data.StrongTypingException)
            {
                return null;
            }
        }
    }
}
