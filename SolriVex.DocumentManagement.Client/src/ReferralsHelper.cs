using System;
using SolriVex.PracticeManagement.DataSets;

namespace SolriVex.DocumentManagement.Client
{
    public static class ReferralsHelper
    {
        /// <summary>
        /// A row is referred when it names a user in wt_referred_to.
        /// </summary>
        public static bool IsRowReferred(DmsDataSet.FolioDocumentRow row)
        {
            return row != null && !row.Iswt_referred_toNull() && row.wt_referred_to.Trim().Length > 0;
        }

        /// <summary>
        /// True when the row is referred to the user (ignoring case).
        /// </summary>
        public static bool IsReferredUser(DmsDataSet.FolioDocumentRow row, string user)
        {
            return IsRowReferred(row) && String.Compare(row.wt_referred_to.Trim(), user, true) == 0;
        }
    }
}
