/*
 * A serializable holder of settable properties: a folio hash and number, an action string, two
 * processed-status strings and an email sent date. It has no logic or validation.
 */
using System;

namespace SolriVex.PracticeManagement.OutlookAddIn.Common
{
    [Serializable]
    public class FolioData
    {
        public string FolioHash
        {
            get; set;
        }
        public int FolioNo
        {
            get; set;
        }
        public string Action
        {
            get; set;
        }
        public string ProcessedInbox
        {
            get; set;
        }
        public DateTime EmailSentDate
        {
            get; set;
        }
        public string ProcessedSentItems
        {
            get; set;
        }
    }
}
