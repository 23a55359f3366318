using System;
using System.Collections.Generic;
using Microsoft.Office.Interop.Outlook;

namespace SolriVex.PracticeManagement.OutlookAddIn.Common
{
    /// <summary>
    /// The add-in entry point of the client assembly, as ClientInstanceBroker reaches it across the
    /// application domain boundary. The members after LogOut are those the add-in calls.
    /// </summary>
    public interface IOutlookAddIn
    {
        string Username { get; }

        void Configure(string serverUrl);

        bool InitialiseFromAuthToken(string userId, string authTokenId, string appServiceName);

        bool Login(string userId, string appServiceName, out bool loginCancelled);

        void LogOut();

        void NewEmail();

        void Application_ItemSend(ref object item, ref bool cancel);

        void Folder_ItemAdd(ref Folder folder, ref object item);

        void SaveEmailToFolio(MailItem mail, string fileInd, string fileNo);

        string StandardClause();

        string InsertVariable(string template);

        void DisplayFolioAttachments(ref MailItem mail);

        void DisplayAddressBook(ref MailItem mail);

        void AddBringup(string fileInd, int fileNo, string description);

        void SaveBringUp(TaskItemWrapper task, ref bool cancel);

        void DismissBringUpReminder(TaskItemWrapper task);

        void DeleteBringUp(int bringUpId, DateTime actDate);

        bool IsLicensed(string module);

        bool ValidateFile(string fileInd, string fileNo, ref string fileDescription, ref bool canConnect, ref string workflowTemplate);

        bool LookupFile(string fileInd, string fileNo, ref string resultFileNo, ref string resultFileDescription, ref bool resultCanConnect);

        int MatterLookup(string fileType);

        int NewClientEnquiryLookup();

        bool AppointmentLocationLookup(ref string locationCode, ref string location);

        bool LookupWorkflowTemplate(ref string templateCode, ref string templateDescription);

        bool LookupWorkflowEvent(string templateCode, ref string eventCode, ref string eventDescription);

        bool LookupWorkflowTask(string templateCode, string eventCode, ref string taskCode, ref string taskDescription);

        bool ValidateWorkflowTemplate(string templateCode, ref string templateDescription);

        bool ValidateWorkflowEvent(string templateCode, string eventCode, ref string eventDescription);

        bool ValidateWorkflowTask(string templateCode, string eventCode, string taskCode, ref string taskDescription);

        bool LookupResource(ref string resourceCode, ref string resourceDescription);

        bool ValidateResource(string resourceCode, ref string resourceDescription);

        string SelectActivityCode(int matterNo);

        bool LookupDefaultOutboundEmailCharge(ref string activityCode);

        string LookupActivityCodeByMatter(int matterNo, string activityCode);

        decimal LookupCostAmount(int matterNo, string activityCode, decimal units, decimal scaleUnits);

        int CreateCost(int matterNo, string activityCode, decimal units, decimal scaleUnits, decimal amount, string narrative);

        bool GetEmailFolioSyncFlag();

        EmailSyncOptions SyncEmailOptionsForUser();

        List<FolioData> GetFoliosToBeSynced(ref DateTime latestDataFetchedOn);

        void FoliosSyncDone(DateTime latestDataFetchedOn);

        Dictionary<string, int> GetFolioNoByEmailCheckSum(List<string> checkSums);

        string GetMessageHash(object mailItem);
    }
}
