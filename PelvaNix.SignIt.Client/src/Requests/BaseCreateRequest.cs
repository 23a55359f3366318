/*
 * Builds a signing-document request through chained calls, then sends it, or a fee query, to a
 * remote service. Setters and file adders all change one CreateDocumentRequest exposed as Request,
 * and each returns the builder so calls can be chained. The interface return types steer callers
 * from WithPartyGroup into AddParty, AddSigner and the tag calls. Those party calls share mutable
 * state: _currentPartyGroup is the group the latest WithPartyGroup chose, and _currentSigningOrder
 * is a counter that Then advances across all groups. The older internal helpers instead find
 * groups by name through GetPartyGroup and number parties per group through _ordinalMap. The
 * execute, update and fee methods need a host from the constructor and pass the built-up request
 * to the objects that make the HTTP call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using PelvaNix.SignIt.Client.Contracts;
using PelvaNix.SignIt.Client.Enums;
using PelvaNix.SignIt.Client.Extensions;
using PelvaNix.SignIt.Client.Helper;
using PelvaNix.SignIt.Client.Models;
using PelvaNix.SignIt.Client.Responses;
using Newtonsoft.Json;

namespace PelvaNix.SignIt.Client.Requests
{
    /// <summary>
    /// One object implements several builder interfaces, so returning this as any of them keeps the
    /// same accumulated state.
    /// </summary>
    public class BaseCreateRequest : IAddParty, IBaseCreateRequest, IExecute, IWithPartyGroup, IAddPartyGroups
    {
        /// <summary>
        /// Reused by every GetFee call; its Document is overwritten with the current document each
        /// time.
        /// </summary>
        private readonly FeeRequest _feeRequest = new FeeRequest();
        private readonly string _host;
        private readonly string _accessToken;
        /// <summary>
        /// Maps a party group name to the last ordinal UpdateOrdinal gave out for that group; a
        /// name not yet present starts at 1.
        /// </summary>
        private readonly IDictionary<string, int> _ordinalMap = new Dictionary<string, int>();
        /// <summary>
        /// The group that AddParty, AddSigner and the tag methods write into; it is null until
        /// WithPartyGroup is called, and AddParty and AddSigner throw InvalidOperationException
        /// while it is null.
        /// </summary>
        private PartyGroup _currentPartyGroup;

        /// <summary>
        /// The single request object that every setter changes and that the execute, update and fee
        /// methods send; callers can also change it directly.
        /// </summary>
        public CreateDocumentRequest Request { get; } = new CreateDocumentRequest();

        /// <summary>
        /// Leaves host and token null, so any execute, update or fee call on an instance built this
        /// way throws "Host must be provided".
        /// </summary>
        internal BaseCreateRequest()
        {
        }

        internal BaseCreateRequest(string host)
        {
            _host = host;
        }

        /// <summary>
        /// The token stored here is used only by Execute() and ExecuteAsync(); the other network
        /// methods take their token as a parameter.
        /// </summary>
        internal BaseCreateRequest(string host, string accessToken)
        {
            _host = host;
            _accessToken = accessToken;
        }

        public BaseCreateRequest SetMatter(string matter)
        {
            // The matter value is stored as the document's ClientReference.
            Request.Document.ClientReference = matter;

            return this;
        }

        public BaseCreateRequest SetRelatedOrderId(int relatedOrderId)
        {
            Request.Document.RelatedOrderId = relatedOrderId;

            return this;
        }

        public BaseCreateRequest SetOldOrderId(int? orderId)
        {
            Request.Document.OldOrderId = orderId;

            return this;
        }

        public BaseCreateRequest SetRetailerReference(string retailerReference)
        {
            Request.Document.RetailerReference = retailerReference;

            return this;
        }

        [Obsolete("This method is now deprecated. Use AddFileAsByteArray(byte[] data, string fileName) instead.")]
        public BaseCreateRequest AddFileAsByteArray(byte[] data)
        {
            // Null and zero-length arrays are rejected before encoding; any array with at least
            // one byte is accepted.
            if (data == null || data.Length == 0)
            {
                throw new ArgumentException("data should not be null or empty");
            }

            // Adds a file entry that carries only the Base64 data and no file name; encoding makes
            // the data about a third larger, e.g. 3 bytes become 4 characters.
            Request.Files.Add(new FileParam
            {
                Data = Convert.ToBase64String(data)
            });

            return this;
        }

        public BaseCreateRequest AddFileAsByteArray(byte[] data, string fileName)
        {
            if (data == null || data.Length == 0)
            {
                throw new ArgumentException("data should not be null or empty");
            }

            // Files keep the order of the Add calls, so the first file added is the first entry in
            // Request.Files.
            Request.Files.Add(new FileParam
            {
                FileName = fileName,
                Data = Convert.ToBase64String(data)
            });

            return this;
        }

        public BaseCreateRequest AddFileAsHtml(string html)
        {
            // Only null and "" are rejected here; HTML made only of whitespace is accepted.
            if (string.IsNullOrEmpty(html))
            {
                throw new ArgumentException("html should not be null or empty");
            }

            Request.Files.Add(new FileParam
            {
                Html = html
            });

            return this;
        }

        public BaseCreateRequest AddFileAsHtml(string html, string fileName)
        {
            if (string.IsNullOrEmpty(html))
            {
                throw new ArgumentException("html should not be null or empty");
            }

            Request.Files.Add(new FileParam
            {
                FileName = fileName,
                Html = html
            });

            return this;
        }

        public BaseCreateRequest AddFileAsS3Resource(string fileKey, string bucketName)
        {
            // Key and bucket must both be non-empty; the checks run in order, so a call with both
            // empty reports fileKey.
            if (string.IsNullOrEmpty(fileKey))
            {
                throw new ArgumentException("fileKey should not be null or empty");
            }

            if (string.IsNullOrEmpty(bucketName))
            {
                throw new ArgumentException("bucketName should not be null or empty");
            }

            Request.Files.Add(new FileParam
            {
                S3FileKey = fileKey,
                S3BucketName = bucketName
            });

            return this;
        }

        public BaseCreateRequest AddFileAsS3Resource(string fileKey, string bucketName, string fileName)
        {
            if (string.IsNullOrEmpty(fileKey))
            {
                throw new ArgumentException("fileKey should not be null or empty");
            }

            if (string.IsNullOrEmpty(bucketName))
            {
                throw new ArgumentException("bucketName should not be null or empty");
            }

            Request.Files.Add(new FileParam
            {
                FileName = fileName,
                S3FileKey = fileKey,
                S3BucketName = bucketName
            });

            return this;
        }

        public BaseCreateRequest AddFileAsDownloadUrl(string downloadUrl)
        {
            if (string.IsNullOrEmpty(downloadUrl))
            {
                throw new ArgumentException("downloadUrl should not be null or empty");
            }

            // The substring test is case-sensitive and covers the whole string, so a query
            // parameter such as "returnurl=" is also rejected, while "URL=" is not.
            if (downloadUrl.Contains("url="))
            {
                throw new ArgumentException("downloadUrl can not contain 'url=' as the proxy");
            }

            Request.Files.Add(new FileParam
            {
                Url = downloadUrl
            });

            return this;
        }

        public BaseCreateRequest AddFileAsDownloadUrl(string downloadUrl, string fileName)
        {
            if (string.IsNullOrEmpty(downloadUrl))
            {
                throw new ArgumentException("downloadUrl should not be null or empty");
            }

            if (downloadUrl.Contains("url="))
            {
                throw new ArgumentException("downloadUrl can not contain 'url=' as the proxy");
            }

            Request.Files.Add(new FileParam
            {
                FileName = fileName,
                Url = downloadUrl
            });

            return this;
        }

        public BaseCreateRequest AddFileAsTemplate(string templateId)
        {
            if (string.IsNullOrEmpty(templateId))
            {
                throw new ArgumentException("templateId should not be null or empty");
            }

            // The template entry carries only the id; there is no file-name overload for
            // templates.
            Request.Files.Add(new FileParam { TemplateId = templateId });

            return this;
        }

        public BaseCreateRequest AddNotifyUrl(string url)
        {
            // Null, empty or whitespace input is ignored instead of rejected, which keeps any
            // earlier notify URL; the other URL setters below follow the same rule, except
            // UpdateCallbackUrl, which throws.
            if (!string.IsNullOrWhiteSpace(url))
            {
                Request.Document.NotifyUrl = url;
            }

            return this;
        }

        public BaseCreateRequest AddSigningStatusNotifyUrl(string url)
        {
            if (!string.IsNullOrWhiteSpace(url))
            {
                Request.Document.SignerStatusNotifyUrl = url;
            }

            return this;
        }

        public BaseCreateRequest AddContractStatusNotifyUrl(string url)
        {
            if (!string.IsNullOrWhiteSpace(url))
            {
                Request.Document.ContractStatusNotifyUrl = url;
            }

            return this;
        }

        public BaseCreateRequest SetIsSplitDocuments(bool splitDocuments)
        {
            Request.Document.IsSplitDocuments = splitDocuments;

            return this;
        }

        public BaseCreateRequest SetHideDocumentsFromNotPresentSigners(bool hideDocumentsFromNotPresentSigners)
        {
            Request.Document.HideDocumentsFromNotPresentSigners = hideDocumentsFromNotPresentSigners;

            return this;
        }

        public BaseCreateRequest AddDragAndDropRedirectUrl(string url)
        {
            if (!string.IsNullOrWhiteSpace(url))
            {
                Request.Document.DragAndDropRedirectUrl = url;
            }

            return this;
        }

        public BaseCreateRequest AddSigningRedirectUrl(string url)
        {
            if (!string.IsNullOrWhiteSpace(url))
            {
                Request.Document.SigningRedirectUrl = url;
            }

            return this;
        }

        public BaseCreateRequest DisableEmailSending()
        {
            // No method in this builder sets DisableEmail back to false.
            Request.Document.DisableEmail = true;

            return this;
        }

        public BaseCreateRequest SetDocumentDescription(string documentDescription)
        {
            Request.Document.DocumentDescription = documentDescription;

            return this;
        }

        [Obsolete("This method is now deprecated. Use AddFileAsS3Resource instead.")]
        public BaseCreateRequest SetS3BucketName(string s3BucketName)
        {
            Request.Document.S3BucketName = s3BucketName;

            return this;
        }

        public FeeResponse GetFeeV2(string accessToken)
        {
            // The host must be non-empty; the signer count and the workflow are then read from the
            // document as it stands when this is called.
            if (string.IsNullOrEmpty(_host))
            {
                throw new Exception("Host must be provided");
            }
            // Counts only the parties whose Role is Signer, across every group, so party-level
            // witnesses (added as signers) are counted but representatives and document-level
            // witnesses are not; e.g. one group with two signers and one with a signer plus a
            // viewer gives partiesNumber=3.
            var signers = Request.Document.PartyGroups.Sum(partyGroup => partyGroup.Parties.Count(party => party.Role == PartyRole.Signer));
            // A new client is made for each call with a ten-minute timeout and is disposed when
            // the using block ends.
            using (var client = new HttpClient { Timeout = TimeSpan.FromMinutes(10) })
            {
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
                // Trailing slashes are trimmed from the host so the path joins with exactly one
                // separator; the call then blocks the current thread until the response arrives.
                var response = client.GetAsync($"{_host.TrimEnd('/')}/signIT/api/Integration/fee?partiesNumber={signers}&workflow={Request.Document.Workflow}");
                response.Wait();

                var result = JsonConvert.DeserializeObject<FeeResponse>(response.Result.Content.ReadAsStringAsync().Result) ?? new FeeResponse();
                // The HTTP status is copied onto the result so callers can tell failures apart.
                // Deserializing an empty body returns null, so an empty result carries the status
                // instead.
                result.StatusCode = response.Result.StatusCode;
                return result;
            }
        }

        [Obsolete("This method is scheduled for deprecation. Please migrate to Execute() or ExecuteAsync() by the end of October 2025.")]
        public CreateDocumentResponse Execute(string accessToken)
        {
            if (string.IsNullOrWhiteSpace(_host))
            {
                throw new Exception("Host must be provided");
            }
            // Uses the older Request.Execute path with the token passed here instead of the one
            // from the constructor.
            return Request.Execute(_host, accessToken);
        }

        public CreateDocumentResponse Execute()
        {
            if (string.IsNullOrWhiteSpace(_host))
            {
                throw new Exception("Host must be provided");
            }
            // Sends through ExecuteByNewSignIt with the constructor token, which is null when the
            // zero- or one-argument constructor was used.
            return Request.ExecuteByNewSignIt(_host, _accessToken);
        }

        public async Task<CreateDocumentResponse> ExecuteAsync()
        {
            if (string.IsNullOrWhiteSpace(_host))
            {
                throw new Exception("Host must be provided");
            }
            // ConfigureAwait(false) lets the continuation run without returning to the caller's
            // synchronization context.
            return await Request
                .ExecuteByNewSignItAsync(_host, _accessToken)
                .ConfigureAwait(false);
        }

        public CreateDocumentResponse UpdateDocument(string accessToken)
        {
            if (string.IsNullOrWhiteSpace(_host))
            {
                throw new Exception("Host must be provided");
            }
            // Sends the current request as an update instead of a create, using the token passed
            // here.
            return Request.UpdateDocument(_host, accessToken);
        }

        public CreateDocumentResponse UpdateDocumentAsCommand(
            string accessToken,
            bool enableSignerDetailUpdates)
        {
            if (string.IsNullOrWhiteSpace(_host))
            {
                throw new Exception("Host must be provided");
            }
            // The command is built from the Document and Files the builder holds, plus the two
            // request-level flags and the switch that allows signer detail changes.
            var updateDocumentCommand = new UpdateDocumentCommand
            {
                Document = Request.Document,
                Files = Request.Files,
                DisplayTimeStamp = Request.DisplayTimeStamp,
                FromNewUi = Request.FromNewUi,
                EnableSignerDetailUpdates = enableSignerDetailUpdates
            };
            return updateDocumentCommand
              .UpdateDocument(_host, accessToken);
        }

        public BaseCreateRequest UpdateCallbackUrl(string callbackUrl)
        {
            // Unlike the notify URL setters, a blank callback URL is an error here.
            if (string.IsNullOrWhiteSpace(callbackUrl))
            {
                throw new Exception("callback url must be provided");
            }
            Request.Document.UpdateCallbackUrl = callbackUrl;
            return this;
        }

        public CustomizedTagRequest CustomizedTagFlow(Workflow? workFlow = null)
        {
            // The flow wrapper receives this builder, so whatever it sets up lands on the same
            // Request.
            return new CustomizedTagRequest(this, workFlow);
        }

        public IWithPartyGroup WithPartyGroup(string partyGroupName, int? maximumSigners = null)
        {
            // A new group is always added, even when one with the same name exists, and it becomes
            // current; the count given is stored as MinRequiredSigners.
            var newPartyGroup = new PartyGroup
            {
                PartiesType = partyGroupName,
                MinRequiredSigners = maximumSigners
            };
            Request.Document.PartyGroups.Add(newPartyGroup);
            _currentPartyGroup = newPartyGroup;
            return this;
        }

        /// <summary>
        /// The signing order that AddParty and AddSigner stamp on parties; it starts at 1 and is
        /// never reset, so it carries over from one party group to the next.
        /// </summary>
        private int _currentSigningOrder = 1;
        
        public IAddParty Then()
        {
            // Parties added after Then sign one step later:
            // AddSigner(a).Then().AddSigner(b).AddSigner(c) gives a order 1 and both b and c order
            // 2.
            _currentSigningOrder++;
            return this;
        }

        public IAddParty WithAnchorTags(List<SignTagAnchor> signTagAnchors)
        {
            // Tags attach to the most recently added party of the current group, so WithPartyGroup
            // must have been called; a group with no parties yet raises ArgumentException.
            var lastParty = _currentPartyGroup.Parties.LastOrDefault();
            if (lastParty == null)
            {
                throw new ArgumentException("Party has not been initialised for Party Group");
            }
            // AddRange adds to the party's existing list, so repeated calls build up anchors.
            lastParty.SignTagAnchors.AddRange(signTagAnchors);

            return this;
        }

        public IAddParty WithTag(SignTagAnchor signTagAnchor)
        {
            // Same last-party rule as WithAnchorTags; the anchor object is added as given.
            var lastParty = _currentPartyGroup.Parties.LastOrDefault();
            if (lastParty == null)
            {
                throw new ArgumentException("Party has not been initialised for Party Group");
            }
            lastParty.SignTagAnchors.Add(signTagAnchor);
            return this;
        }

        public IAddParty WithTag(string anchorString, TagType tagType, bool anchorIgnoreIfNotPresent)
        {
            var lastParty = _currentPartyGroup.Parties.LastOrDefault();
            if (lastParty == null)
            {
                throw new ArgumentException("Party has not been initialised for Party Group");
            }
            // Builds the anchor from its parts; WithSignTag below does the same with the type
            // fixed to Sign.
            var signTagAnchor = new SignTagAnchor
            {
                AnchorString = anchorString,
                Type = tagType,
                AnchorIgnoreIfNotPresent = anchorIgnoreIfNotPresent
            };
            lastParty.SignTagAnchors.Add(signTagAnchor);
            return this;
        }

        public IAddParty WithSignTag(string anchorString, bool anchorIgnoreIfNotPresent)
        {
            var lastParty = _currentPartyGroup.Parties.LastOrDefault();
            if (lastParty == null)
            {
                throw new ArgumentException("Party has not been initialised for Party Group");
            }
            var signTagAnchor = new SignTagAnchor
            {
                AnchorString = anchorString,
                Type = TagType.Sign,
                AnchorIgnoreIfNotPresent = anchorIgnoreIfNotPresent
            };
            lastParty.SignTagAnchors.Add(signTagAnchor);
            return this;
        }

        public IWithPartyGroup AllowSignInSameSession()
        {
            return this;
        }

        public IAddPartyGroups AddPartyGroups(List<PartyGroup> partyGroups)
        {
            // Replaces the whole group list and drops groups added earlier; this call does not
            // change _currentPartyGroup.
            Request.Document.PartyGroups = partyGroups;
            return this;
        }

        public IAddPartyGroups AddContractViewers(List<SignItViewer> viewers)
        {
            // Replaces the viewer list, so viewers added earlier through AddContractViewer are
            // dropped.
            Request.Document.ContractViewers = viewers;
            return this;
        }

        public BaseCreateRequest ApplyBranding(int brandId)
        {
            Request.Document.BrandId = brandId;
            return this;
        }

        public BaseCreateRequest SetBccEmailAndDisplayName(string bccEmail, string bccDisplayName)
        {
            Request.Document.BccEmail = bccEmail;
            Request.Document.BccDisplayName = bccDisplayName;
            return this;
        }

        public BaseCreateRequest SetConsumerKey(string consumerKey)
        {
            Request.Document.ConsumerKey = consumerKey;

            return this;
        }

        public BaseCreateRequest SetSenderName(string senderName)
        {
            Request.Document.SenderName = senderName;
            return this;
        }

        public BaseCreateRequest SetDisplayEmail(string displayEmail)
        {
            Request.Document.DisplayEmail = displayEmail;
            return this;
        }

        public BaseCreateRequest SetSigningEmailTemplate(string signingEmailTemplateId)
        {
            Request.Document.SigningEmailTemplateId = signingEmailTemplateId;
            return this;
        }

        public BaseCreateRequest SetCompletedEmailTemplate(string completedEmailTemplateId)
        {
            Request.Document.CompletedEmailTemplateId = completedEmailTemplateId;
            return this;
        }

        public BaseCreateRequest SetDeclinedEmailTemplate(string declinedEmailTemplateId)
        {
            Request.Document.DeclinedEmailTemplateId = declinedEmailTemplateId;
            return this;
        }

        public BaseCreateRequest SetFromDisplayName(string fromDisplayName)
        {
            Request.Document.FromDisplayName = fromDisplayName;
            return this;
        }

        public BaseCreateRequest SetReplyToEmail(string replyToEmail)
        {
            Request.Document.ReplyToEmail = replyToEmail;
            return this;
        }

        public BaseCreateRequest SetExtraProperties(IDictionary<string, object> extraProperties)
        {
            // Replaces the whole dictionary instead of merging keys into an earlier one.
            Request.Document.ExtraProperties = extraProperties;
            return this;
        }

        public BaseCreateRequest SetServiceIdentifierOverride(string serviceIdentifier)
        {
            Request.Document.ServiceIdentifierOverride = serviceIdentifier;
            return this;
        }

        public BaseCreateRequest SetMinimumSignersOfEachGroup(IDictionary<string, int?> minimumSignersOfEachGroup)
        {
            // Names with no matching group are skipped; where several groups share a name only the
            // first gets the value, and a null value clears that group's minimum.
            foreach (var groupName in minimumSignersOfEachGroup.Keys)
            {
                var partyGroups =
                    Request.Document.PartyGroups.FirstOrDefault(x => x.PartiesType == groupName);

                if (partyGroups != null)
                {
                    partyGroups.MinRequiredSigners = minimumSignersOfEachGroup[groupName];
                }
            }

            return this;
        }

        public BaseCreateRequest SetDisplayUrl(string url)
        {
            if (!string.IsNullOrWhiteSpace(url))
            {
                Request.Document.DisplayUrl = url;
            }

            return this;
        }

        public BaseCreateRequest EnableWetSign(bool enableWetSign)
        {
            Request.Document.EnableWetSign = enableWetSign;

            return this;
        }

        public BaseCreateRequest SetFromNewUi(bool isFromNewUi)
        {
            // This flag and the timestamp flag below sit on Request, not on Document, so
            // UpdateDocumentAsCommand copies them separately.
            Request.FromNewUi = isFromNewUi;

            return this;
        }

        public BaseCreateRequest SetDisplayTimestamp(bool displayTimestamp)
        {
            Request.DisplayTimeStamp = displayTimestamp;

            return this;
        }

        public BaseCreateRequest SetSigningProvider(SigningProvider signingProvider)
        {
            Request.Document.SigningProvider = signingProvider;

            return this;
        }

        private void ValidateWitness(string partyGroupName, IEnumerable<SignTagAnchor> signTagAnchors, WitnessLevel witnessLevel, WitnessingMode witnessMode, string witnessName, string witnessEmail = null, string partyName = null)
        {
            // Throws on the first rule that fails, before AddWitness changes anything, and passes
            // the group name as the exception's parameter name.
            var partyGroups = Request.Document.PartyGroups.FirstOrDefault(x => x.PartiesType == partyGroupName);

            if (partyGroups == null)
            {
                throw new ArgumentException("Could not find a party group with this name.", partyGroupName);
            }

            // Every anchor must have a non-blank AnchorString.
            if (signTagAnchors.Any(s => string.IsNullOrWhiteSpace(s.AnchorString)))
            {
                throw new ArgumentNullException("signTagAchors", "AnchorString is mandatory");
            }

            // Name and email are required, and the email is checked, only in KnownWitness mode;
            // other modes accept missing details.
            if (witnessMode == WitnessingMode.KnownWitness)
            {
                if (string.IsNullOrWhiteSpace(witnessName) || string.IsNullOrWhiteSpace(witnessEmail))
                {
                    throw new ArgumentException("Name or Email is missing. Please enter both name and email, or leave it.");
                }
                if (!ValidationCheckHelper.IsEmailValid(witnessEmail))
                {
                    throw new ArgumentException("Witness email address is not valid.", "email");
                }
            }

            // When a party name is given it must exactly match, with case, the name of a party
            // already in the group.
            if (!string.IsNullOrWhiteSpace(partyName) && partyGroups.Parties.FirstOrDefault(p => p.Name == partyName) == null)
            {
                throw new ArgumentException("No match party name can not be found.", partyName);
            }

            // These two checks keep one kind of witness per group: once a document-level witness
            // exists only DocumentLevel is accepted, and once a party in the group has type
            // Witness only PartyLevel is accepted.
            if (partyGroups.KnownWitnessDetails != null && witnessLevel != WitnessLevel.DocumentLevel)
            {
                throw new ArgumentException("One party group can only have one type of witness");
            }

            if (partyGroups.Parties.Any(p => p.Type == PartyType.Witness) && witnessLevel != WitnessLevel.PartyLevel)
            {
                throw new ArgumentException("One party group can only have one type of witness");
            }
        }

        public IWithPartyGroup WithPartyGroup(PartyGroup partyGroup)
        {
            // Adds the caller's own group object and makes it current, so later AddParty calls
            // change that same instance.
            Request.Document.PartyGroups.Add(partyGroup);
            _currentPartyGroup = partyGroup;
            return this;
        }

        [Obsolete]
        public BaseCreateRequest SetState(string state)
        {
            Request.Document.State = state;

            return this;
        }

        [Obsolete("This method is scheduled for deprecation. Please migrate to GetFeeV2 by the end of October 2025.")]
        public FeeResponse GetFee(string accessToken)
        {
            if (string.IsNullOrWhiteSpace(_host))
            {
                throw new Exception("Host must be provided");
            }

            // Points the shared fee request at the live document, so the fee reflects every change
            // made so far.
            _feeRequest.Document = Request.Document;

            return _feeRequest.GetFee(_host, accessToken);
        }

        [Obsolete("Use the CustomizedTagFlow")]
        public NswEcosSolicitorRequest NswEcosSolicitorFlow()
        {
            return new NswEcosSolicitorRequest(this);
        }

        public SignAnyRequest SignAnyFlow()
        {
            return new SignAnyRequest(this);
        }

        public SignAnyRequest SignAnyFlow(Workflow workFlow)
        {
            return new SignAnyRequest(this, workFlow);
        }

        [Obsolete("Please use CustomizedTagFlow")]
        public OffPlanEcosRequest OffPlanEcosRequestFlow()
        {
            return new OffPlanEcosRequest(this);
        }

        [Obsolete("Please use CustomizedTagFlow")]
        public GenericOffPlanEcosRequest OffPlanEcosGenericRequestFlow()
        {
            return new GenericOffPlanEcosRequest(this);
        }

        [Obsolete("Please use CustomizedTagFlow")]
        public VicEcosSection32Request OffPlanEcosVicSection32RequestFlow()
        {
            return new VicEcosSection32Request(this);
        }

        [Obsolete("This overload is now obsolete. Use other overloads of AddParty")]
        internal BaseCreateRequest AddParty(
            string partyGroupName,
            string name,
            string email,
            PartyRole role,
            PartyType type,
            int signOrder = 0,
            string accessCode = null,
            List<SignTagAnchor> signTagAnchors = null,
            string signOnBehalfOf = null,
            string signingEmailTemplateId = null,
            string completedEmailTemplateId = null,
            string declinedEmailTemplateId = null,
            string bccEmail = null,
            string bccDisplayName = null,
            string phone = null,
            bool preventCompletedEmailToSigner = false)
        {
            // Finds or creates the group by name, then numbers the party within that group: the
            // first party added to "Vendor" gets ordinal 1 and the next gets 2.
            GetPartyGroup(partyGroupName)
              .Parties.Add(new Party
              {
                  Name = name,
                  Email = email,
                  BccEmail = bccEmail,
                  BccDisplayName = bccDisplayName,
                  Role = role,
                  Type = type,
                  Ordinal = UpdateOrdinal(partyGroupName),
                  Phone = phone,
                  SignOrder = signOrder,
                  AccessCode = accessCode,
                  SignTagAchors = signTagAnchors,
                  SignTagAnchors = signTagAnchors,
                  SignOnBehalfOf = signOnBehalfOf,
                  SigningEmailTemplateId = signingEmailTemplateId,
                  CompletedEmailTemplateId = completedEmailTemplateId,
                  DeclinedEmailTemplateId = declinedEmailTemplateId,
                  PreventCompletedEmailToSigner = preventCompletedEmailToSigner
              });

            return this;
        }

        public IAddParty AddParty(Party party)
        {
            if (_currentPartyGroup == null)
            {
                throw new InvalidOperationException("Party must be added into a party group. Use WithPartyGroup before AddParty");
            }

            // The party object is added as given; unlike the overloads below, SignOrder is not set
            // from the Then counter.
            _currentPartyGroup.Parties.Add(party);

            return this;
        }

        public IAddParty AddParty(
            string name,
            string email,
            PartyRole role,
            List<SignTagAnchor> signTagAnchors = null,
            string signingEmailTemplateId = null,
            string completedEmailTemplateId = null,
            string declinedEmailTemplateId = null)
        {
            if (_currentPartyGroup == null)
            {
                throw new InvalidOperationException("Party must be added into a party group. Use WithPartyGroup before AddParty");
            }

            // A null anchor list becomes an empty list, so later WithTag calls can add to it.
            var party = new Party
            {
                Name = name,
                Email = email,
                Role = role,
                SignTagAnchors = signTagAnchors ?? new List<SignTagAnchor>(),
                SigningEmailTemplateId = signingEmailTemplateId,
                CompletedEmailTemplateId = completedEmailTemplateId,
                DeclinedEmailTemplateId = declinedEmailTemplateId
            };
            _currentPartyGroup.Parties.Add(party);
            // SignOrder takes the current Then counter, not the party's position within the group.
            party.SignOrder = _currentSigningOrder;

            return this;
        }

        public IAddParty AddSigner(
            string name,
            string email,
            List<SignTagAnchor> signTagAnchors = null)
        {
            if (_currentPartyGroup == null)
            {
                throw new InvalidOperationException("Party must be added into a party group. Use WithPartyGroup before AddParty");
            }

            var party = new Party
            {
                Name = name,
                Email = email,
                Role = PartyRole.Signer,
                SignTagAnchors = signTagAnchors ?? new List<SignTagAnchor>()
            };
            _currentPartyGroup.Parties.Add(party);
            party.SignOrder = _currentSigningOrder;
            
            return this;
        }

        public IAddParty RequiresCode(string accessCode)
        {
            return this;
        }

        public BaseCreateRequest Party(Party party)
        {
            return this;
        }

        internal BaseCreateRequest AddRepresentative(
          string partyName,
          string name,
          string email,
          PartyRole role,
          PartyType type,
          int signOrder = 0,
          string accessCode = null,
          List<SignTagAnchor> signTagAnchors = null)
        {
            var group = GetPartyGroup(partyName);

            // Finds or creates the group by name; a second representative for the same group
            // throws.
            if (group.GroupRepresentative != null)
            {
                throw new Exception("Only one representative is allowed in each group.");
            }

            // The representative draws from the same per-group ordinal counter as parties added
            // through the internal AddParty.
            group.GroupRepresentative = new Party
            {
                Name = name,
                Email = email,
                Role = role,
                Type = type,
                Ordinal = UpdateOrdinal(partyName),
                SignOrder = signOrder,
                AccessCode = accessCode,
                SignTagAnchors = signTagAnchors
            };

            return this;
        }

        internal BaseCreateRequest AddWitness( 
            WitnessingMode witnessingMode,
            WitnessLevel witnessLevel,
            string partyGroupName,
            List<SignTagAnchor> signTagAnchors,
            string witnessName = null,
            string witnessEmail = null,
            string partyName = null)
        {
            // Validation runs first, so the group lookup below always finds a group.
            ValidateWitness(partyGroupName, signTagAnchors, witnessLevel, witnessingMode, witnessName, witnessEmail, partyName);
            var partyGroups = Request.Document.PartyGroups.FirstOrDefault(x => x.PartiesType == partyGroupName);

            if (witnessLevel == WitnessLevel.PartyLevel)
            {
                // The witness copies the ordinal of the party it witnesses, so both share one
                // position, and it is added to the group as a signer of type Witness.
                var party = partyGroups.Parties.First(p => p.Name == partyName);

                var witnessParty = new Party
                {
                    Name = witnessName,
                    Email = witnessEmail ,
                    Ordinal = party.Ordinal,
                    Type = PartyType.Witness,
                    Role = PartyRole.Signer,
                    SignTagAnchors = signTagAnchors
                };

                partyGroups.Parties.Add(witnessParty);
            }
            else if (witnessLevel == WitnessLevel.DocumentLevel)
            {
                // The first document-level witness is created with its own ordinal; later calls
                // overwrite only name and email and keep the anchors and ordinal from the first
                // call.
                if (partyGroups.KnownWitnessDetails == null)
                {
                    partyGroups.KnownWitnessDetails = new Party
                    {
                        Name = witnessName,
                        Email = witnessEmail,
                        Role = PartyRole.Signer,
                        SignTagAnchors = signTagAnchors,
                        Ordinal = UpdateOrdinal(partyGroupName),
                        Type = PartyType.Witness
                    };
                }
                else
                {
                    partyGroups.KnownWitnessDetails.Name = witnessName;
                    partyGroups.KnownWitnessDetails.Email = witnessEmail;
                }
            }

            return this;
        }

        internal PartyGroup GetPartyGroup(string partiesType)
        {
            // Lookup uses exact PartiesType equality; a missing group is created empty and added,
            // so callers never get null.
            var group = Request.Document
              .PartyGroups
              .FirstOrDefault(x => x.PartiesType == partiesType);

            if (group != null)
            {
                return group;
            }

            group = new PartyGroup { PartiesType = partiesType };
            Request.Document.PartyGroups.Add(group);

            return group;
        }

        [Obsolete("This method is now obsolete. PartyType should not be used")]
        internal static string GetPartyGroupNameByType(PartyType partyType)
        {
            // Solicitor types map to their own group names, purchaser and vendor variants fold
            // into "Purchaser" and "Vendor", and any type not listed falls to "Generic".
            switch (partyType)
            {
                case PartyType.PurchaserSolicitor:
                    return "PurchaserSolicitor";

                case PartyType.VendorSolicitor:
                    return "VendorSolicitor";

                case PartyType.Purchaser:
                case PartyType.PurchaserSoleDirectorAndSecretary:
                case PartyType.PurchaserDirector:
                case PartyType.PurchaserSecretary:
                case PartyType.PurchaserPowerOfAttorney:
                    return "Purchaser";

                case PartyType.Vendor:
                case PartyType.VendorSoleDirectorAndSecretary:
                case PartyType.VendorDirector:
                case PartyType.VendorSecretary:
                case PartyType.VendorPowerOfAttorney:
                    return "Vendor";

                case PartyType.Gurantor:
                    return "Guarantor";

                default:
                    return "Generic";
            }
        }

        [Obsolete("This method is now obsolete. Use Then() to specify signing order")]
        internal int UpdateOrdinal(string partyName)
        {
            var ordinal = 1;

            // TryGetValue overwrites the starting 1; a name already known gets its stored value
            // plus one, so calls for "Purchaser", "Purchaser", "Vendor" return 1, 2, 1.
            if (_ordinalMap.TryGetValue(partyName, out ordinal))
            {
                var newOrdinal = ordinal + 1;
                _ordinalMap[partyName] = newOrdinal;
                return newOrdinal;
            }

            _ordinalMap[partyName] = 1;

            return 1;
        }

        internal BaseCreateRequest AddContractViewer(
         string firstName,
         string lastName,
         string email,
         ContractViewerEmailSubscriptionType subscriptionType,
         string signingEmailTemplateId = null,
         string completedEmailTemplateId = null,
         string declinedEmailTemplateId = null)
        {
            // Adds to the existing viewer list, whereas AddContractViewers replaces it.
            Request.Document.ContractViewers.Add(new SignItViewer
            {
                FirstName = firstName,
                LastName = lastName,
                Email = email,
                EmailSubscriptionType = subscriptionType,
                SigningEmailTemplateId = signingEmailTemplateId,
                CompletedEmailTemplateId = completedEmailTemplateId,
                DeclinedEmailTemplateId = declinedEmailTemplateId
            });

            return this;
        }
    }
}
