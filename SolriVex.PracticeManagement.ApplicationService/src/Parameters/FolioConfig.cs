/*
 * A serializable object holding one user's folio naming method and the template strings for folio
 * export, cabinet export, attachments and bookmarks.
 */
using System;

namespace SolriVex.PracticeManagement.ApplicationService.Parameters
{
    [Serializable()]
    public class FolioConfig
    {
        public string FolioNamingMethod;
        public string FolioExportTemplate;
        public string CabinetExportTemplate;
        public string FolioAttachmentTemplate;
        public string BookmarkTemplate;
        public string UserId;
    }
}
