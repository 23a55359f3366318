/*
 * Maps server combo-box indexes to configuration rows sorted by AppServiceCommonName, with index 0
 * kept for a blank entry, so row i appears at index i + 1. The rows are loaded once on first use
 * and kept for the life of the helper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolriVex.PracticeManagement.OutlookAddIn.Common;
using SolriVex.PracticeManagement.OutlookAddIn.AddIn.Properties;

namespace SolriVex.PracticeManagement.OutlookAddIn.AddIn.Wrappers.Helpers
{
    public class ServerDropDownHelper
    {
        List<RemotingEntryConfig.RemotingEntryConfigDataTableRow> _remotingEntryConf;
        /// <summary>
        /// Loads the rows lazily; after the first load nothing here reloads them.
        /// </summary>
        List<RemotingEntryConfig.RemotingEntryConfigDataTableRow> RemotingEntryConf
        {
            get
            {
                if (_remotingEntryConf == null)
                {
                    RefreshRemotingEntryConf();
                }
                return _remotingEntryConf;
            }
        }

        void RefreshRemotingEntryConf()
        {
            var mgr = new RemotingEntryConfigManager();
            _remotingEntryConf = mgr.GetConfig()
                .RemotingEntryConfigDataTable
                .OrderBy(r => r.AppServiceCommonName)
                .ToList();
        }

        public int GetItemCount()
        {
            // The extra one is the blank entry at index 0.
            return RemotingEntryConf.Count + 1;
        }

        public string GetItemLabel(int index)
        {
            // The blank entry is at index 0, so all other indexes are shifted down by one to reach
            // their row.
            if (index == 0)
            {
                return string.Empty;
            }
            return RemotingEntryConf[index - 1].AppServiceCommonName;
        }

        /// <summary>
        /// Looks for the first name equal to Settings.Default.DefaultServer, ignoring case, and
        /// otherwise for the first name containing "production"; if neither matches it returns 0.
        /// For example, with rows ["Dev", "Production A"] and the setting "Staging", it returns 2.
        /// </summary>
        public int GetSelectedItemIndex()
        {
            int index = 0;
            for (int i = 0; i < RemotingEntryConf.Count; i++)
            {
                if (RemotingEntryConf[i].AppServiceCommonName.Equals(Settings.Default.DefaultServer, StringComparison.OrdinalIgnoreCase))
                {
                    index = i + 1;
                    break;
                }
            }

            if (index == 0)
            {
                for (int i = 0; i < RemotingEntryConf.Count; i++)
                {
                    if (RemotingEntryConf[i].AppServiceCommonName.ToLower().Contains("production"))
                    {
                        index = i + 1;
                        break;
                    }
                }
            }
            return index;
        }

        public int GetIndexOf(string label)
        {

            // An empty label selects the blank entry, while a name that is not found falls back to
            // the default selection rather than to the blank entry.
            if (label == "")
            {
                return 0;
            }
            for (int i = 0; i < RemotingEntryConf.Count; i++)
            {
                if (RemotingEntryConf[i].AppServiceCommonName.ToUpper() == label.ToUpper())
                {
                    return i + 1;
                }
            }
            return GetSelectedItemIndex();
        }
    }
}
