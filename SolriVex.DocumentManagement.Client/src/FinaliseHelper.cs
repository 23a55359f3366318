using SolriVex.PracticeManagement.DataSets;

namespace SolriVex.DocumentManagement.Client
{
    public static class FinaliseHelper
    {
        /// <summary>
        /// A storage record is finalised when its status is "Z" (as FoliosStorageManager.Finalise sets it).
        /// </summary>
        public static bool IsRowFinalised(DmsDataSet.FolioDocumentRow row)
        {
            return row != null && !row.Isfs_statusNull() && row.fs_status == "Z";
        }
    }
}
