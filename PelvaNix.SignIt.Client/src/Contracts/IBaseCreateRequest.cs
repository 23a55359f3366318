namespace PelvaNix.SignIt.Client.Contracts
{
    using Enums;
    using Requests;
    using Responses;

    /// <summary>
    /// Common document-building surface. Most setters return the concrete BaseCreateRequest so
    /// chaining can continue.
    /// </summary>
    public interface IBaseCreateRequest : IExecute
    {
        BaseCreateRequest SetMatter(string matter);
        BaseCreateRequest SetRelatedOrderId(int relatedOrderId);
        /// <summary>
        /// Nullable so that an existing link can be cleared.
        /// </summary>
        BaseCreateRequest SetOldOrderId(int? orderId);
        BaseCreateRequest SetRetailerReference(string retailerReference);
        /// <summary>
        /// Overloads without fileName leave the name to the implementation.
        /// </summary>
        BaseCreateRequest AddFileAsByteArray(byte[] data);
        BaseCreateRequest AddFileAsByteArray(byte[] data, string fileName);
        BaseCreateRequest AddFileAsHtml(string html);
        BaseCreateRequest AddFileAsHtml(string html, string fileName);
        /// <summary>
        /// You may how ever need to conform to what your bucket policy is and any access rights.
        /// </summary>
        /// <param name="fileKey"></param>
        /// <param name="bucketName"></param>
        /// <returns></returns>
        BaseCreateRequest AddFileAsS3Resource(string fileKey, string bucketName);
        /// <summary>
        /// You may how ever need to conform to what your bucket policy is and any access rights.
        /// </summary>
        /// <param name="fileKey"></param>
        /// <param name="bucketName"></param>
        /// <param name="fileName">You have to provide pdf as the extension of your name for now</param>
        /// <returns></returns>
        BaseCreateRequest AddFileAsS3Resource(string fileKey, string bucketName, string fileName);
        /// <summary>
        /// The URL is fetched by the service, so it must be reachable from there.
        /// </summary>
        BaseCreateRequest AddFileAsDownloadUrl(string downloadUrl);
        BaseCreateRequest AddFileAsDownloadUrl(string downloadUrl, string fileName);
        /// <summary>
        /// templateId is the value returned by TemplateApi.AddTemplate.
        /// </summary>
        BaseCreateRequest AddFileAsTemplate(string templateId);
        BaseCreateRequest AddNotifyUrl(string url);
        BaseCreateRequest AddSigningStatusNotifyUrl(string url);
        BaseCreateRequest AddContractStatusNotifyUrl(string url);
        BaseCreateRequest AddDragAndDropRedirectUrl(string url);
        BaseCreateRequest AddSigningRedirectUrl(string url);
        BaseCreateRequest DisableEmailSending();
        BaseCreateRequest SetDocumentDescription(string documentDescription);
        /// <summary>
        /// Defaults to TRUE
        /// </summary>
        /// <param name="splitDocuments"></param>
        /// <returns></returns>
        BaseCreateRequest SetIsSplitDocuments(bool splitDocuments);
        /// <summary>
        /// Defaults to TRUE
        /// </summary>
        /// <param name="hideDocumentsFromNotPresentSigners"></param>
        /// <returns></returns>
        BaseCreateRequest SetHideDocumentsFromNotPresentSigners(bool hideDocumentsFromNotPresentSigners);
        BaseCreateRequest SetS3BucketName(string s3BucketName);
        /// <summary>
        /// Takes the token explicitly so that requests built without one can still be priced.
        /// </summary>
        FeeResponse GetFeeV2(string accessToken);
        CreateDocumentResponse UpdateDocument(string accessToken);
        /// <summary>
        /// This is the API to update your call back url in the case of silent signers and turn off callbacks
        /// </summary>
        /// <param name="callbackUrl"></param>
        /// <returns></returns>
        BaseCreateRequest UpdateCallbackUrl(string callbackUrl);
        /// <summary>
        /// This flow is used when some of the tags need to match others. E.g. One solicitor is 
        /// creating a document where the other solicitor
        /// has to place a signature on an side area as per their firms policy.
        /// </summary>
        /// <returns>The Service should be: <see cref="ServiceIdentifier.GenericSetup"/></returns>
        CustomizedTagRequest CustomizedTagFlow(Workflow? workFlow = null);
        /// <summary>
        /// Sets the state of the document.
        /// </summary>
        /// <param name="state"></param>
        /// <returns></returns>
        BaseCreateRequest SetState(string state);
        /// <summary>
        /// maximumSigners defaults to null, meaning no limit is passed.
        /// </summary>
        IWithPartyGroup WithPartyGroup(string partyGroupName, int? maximumSigners = null);
    }
}
