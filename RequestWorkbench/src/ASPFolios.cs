/*
 * Uploads an attachment as a folio on a request to the DMS server configured under "REQ". AddFolio
 * first builds the upload request and stamps it with a validation key, then looks up the DMS
 * client, then runs the client's asynchronous upload and waits for it. GenerateValidationKey
 * derives that key by hashing one parameter record together with today's date. Every failure
 * reaches the caller as an ApplicationException.
 */
using System;
using System.Data;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using SolriVex.DocumentManagement.Client.Http;
using SolriVex.DocumentManagement.Models;
using SolriVex.PracticeManagement.ApplicationService.DMS;
using SolriVex.PracticeManagement.ApplicationService.Parameters;
using SolriVex.DocumentManagement.Client;
using System.IO;
using SolriVex.Common;
using SolriVex.PracticeManagement.DataSets;

public static class ASPFolios
{
    public static void AddFolio(int requestNo, string precis, string clientName, string clientId, Stream attachmentInputStream, string attachmentFileName)
    {
        var addFileNoteReq = new ReqSystemAddFileNoteRequest
        {
            RequestNo = requestNo,
            Precis = precis,
            ClientName = clientName,
            ClientId = clientId,
            UploadFileName = attachmentFileName
        };
        try
        {
            // The key must be set before upload. Any failure here, including a missing parameter
            // row, is replaced by a generic message and the original exception is dropped.
            addFileNoteReq.ValidationKey = GenerateValidationKey();
        }
        catch (Exception)
        {
            throw new ApplicationException("Error generating validation key for folio upload request.");
        }

        var dmsClient = DmsClientInstancesManager.GetClient("REQ");
        if (dmsClient == null)
            throw new ApplicationException("Can not retrieve DMS configuration for server 'REQ'");

        try
        {
            // The upload is awaited synchronously, so its failures surface wrapped in an
            // AggregateException.
            TaskHelper.ExecuteSync(() => dmsClient.AddRequestFolio(addFileNoteReq, attachmentInputStream), false);
        }
        catch (AggregateException ae)
        {
            // Flatten merges nested aggregates so the message and inner exception come from a real
            // failure rather than another wrapper.
            var baseE = ae.Flatten().InnerException;
            throw new ApplicationException($"Failed to add attachment to request {requestNo}. {baseE.Message}", baseE);
        }
    }

    private static string GenerateValidationKey()
    {
        var dataset = (new ParametersManager()).SearchByParTypeAndCode("DS", "REQ");
        // If the "DS"/"REQ" search returns no row, thisPar is null and the next line throws, which
        // AddFolio reports as a key-generation error.
        var thisPar = dataset.Parameters.FirstOrDefault();
        // DateTime.Today carries midnight as its time, so its part of the string changes only once
        // a day. The key is therefore stable for a whole day and changes at local midnight.
        var clearString = $"{thisPar.par_act_date:yyyy-MM-dd h:mm tt}{DateTime.Today:yyyy-MM-dd h:mm tt}{thisPar.Par_Acct1}{thisPar.par_act_usr}{thisPar.Par_Descript}{thisPar.par_details_1}{thisPar.par_details_2}{thisPar.par_details_3}{thisPar.par_details_4}";
        using (SHA256 hash = SHA256.Create())
        {
            // ASCII encoding turns any non-ASCII character into '?'. The 32-byte SHA-256 digest
            // becomes a 44-character Base64 string.
            return Convert.ToBase64String(hash.ComputeHash(Encoding.ASCII.GetBytes(clearString)));
        }
    }
}
