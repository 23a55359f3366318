namespace PelvaNix.SignIt.Client.Enums
{
    using System;

    /// <summary>
    /// <para>Please refer to https://www.docusign.com/demos for a great demo about how to use DocuSign.</para>
    /// <para>Updated version of the list will be uploaded at:</para>
    /// <para>https://docs.docusign.com/esign/guide/workflows/workflow_definitions.html </para>
    /// </summary>
    public enum Workflow
    {
        NotSpecified = 0,

        /// <summary>
        /// Workflow NSW_ContractOfSale_Sol is a Contract for Sale Workflow (notification only sent to)
        /// one Solicitor on completion + Certificate of Title is automatically included on exchange.
        /// </summary>
        [Obsolete]
        NSW_ContractOfSale_Solictor = 1,

        /// <summary>
        /// <para>Workflow NSW_ContractOfSale_Agent is a Contract for Sale Agent workflow (notification
        /// only sent to selling real estate agent + Certificate of Title is automatically included
        /// on exchange.</para>
        /// </summary>
        NSW_ContractOfSale_Agent = 4,


        /// <summary>
        /// Sits at 10 after Agent = 4 even though it is declared before the obsolete value 3.
        /// </summary>
        NSW_ContractOfSale_NotSpecified = 10,

        /// <summary>
        /// The workflow was for three parties - Vendor, Purchaser and Vendor Agent.
        /// </summary>
        [Obsolete]
        Section32_Solicitor = 3,

        /// <summary>
        /// The workflow was for three parties - Vendor, Purchaser and Vendor Agent.
        /// </summary>
        [Obsolete]
        Section32_Agent = 6,

        /// <summary>
        /// 11 in numeric terms, though it is declared after the obsolete members numbered 3 and 6.
        /// </summary>
        Section32_NotSpecified = 11,
        /// <summary>
        /// Workflow VicContract_Solicitor is a Contract for Sale Workflow for Victorian State (notification
        /// only sent to Solicitor on exchange).
        /// </summary>
        VicContract_Solicitor = 13,

        /// <summary>
        /// Workflow VicContract_Agent is a Contract for Sale agent workflow for Victorian State (notification
        /// only sent to selling real estate agent).
        /// </summary>
        VicContract_Agent = 14,

        /// <summary>
        /// This is a special setting that not specifies we can define the signing logic in the script
        /// </summary>
        CustomTemplate = 7,

        /// <summary>
        /// Default - Contract Of Sale of Land before adoption of Regulation 2010
        /// </summary>
        NSW_ContractOfSale2005 = 2,

        /// <summary>
        /// Default - Agent - Contract Of Sale of Land before adoption of Regulation 2010
        /// </summary>
        NSW_ContractOfSale2005_Agent = 5,

        /// <summary>
        /// Default - Post adoption of Regulation 2010 - equivalent to NSW_ContractOfSale2005
        /// but with added logic to deal with correct completion link even when signing was
        /// not dispatched in the order parties were arranged in the document
        /// </summary>
        NSW_ContractOfSale2016 = 8,

        /// <summary>
        /// Default - Agent - Post adoption of Regulation 2010 - equivalent to
        /// NSW_ContractOfSale2005_Agent but with added logic to deal with correct
        /// completion link even when signing was not dispatched in the order
        /// parties were arranged in the document.
        /// </summary>
        NSW_ContractOfSale2016_Agent = 9,



        /// <summary>
        ///  DocuSign required field
        /// </summary>
        /// <remarks>This is a fall back signing logic. I.e. First signer signs first, and second signer goes after it</remarks>
        Generic = 12,

        /// <summary>
        /// Also used by CustomizedTagFlow, whose documentation names GenericSetup as the service.
        /// </summary>
        GenericSetup = 16,

        /// <summary>
        /// DocuSign required field
        /// </summary>
        IRS1099SigningLogic = 15,

        NSW_ContractOfSaleOfBusiness = 17,

        /// <summary>
        /// Asks dispatch in sequence and only upon deadline.
        /// </summary>
        [Obsolete]
        OffPlanEcos = 18,
        
        
        /// <summary>
        /// AuctionSale is 19 and NSW_AuctionSale is 24; the numbers are not adjacent.
        /// </summary>
        AuctionSale = 19,
        NSW_AuctionSale = 24,
        /// <summary>
        /// Eng, Nsw - ECOS - does not dispatch until after multiple data-check
        /// at certain logical milestones.
        /// </summary>
        [Obsolete]
        VicSection32OffPlanEcos = 21,

        [Obsolete]
        GenericOffPlanEcos = 22,


        /// <summary>
        /// Sends Notifications to all signers in the data setup
        /// </summary>
        GenericNotify = 23,
        /// <summary>
        /// Workflow UK_SDLT is a Contract for Land transfer/ Purchase for UK
        /// </summary>
        UK_SDLT = 25,

        SettleIT = 26,

        /// <summary>
        /// This is a special setting that is used when some of the tags need to match others. E.g. One solicitor is 
        /// creating a document where the other solicitor
        /// has to place a signature on an side area as per their firms policy.
        /// </summary>
        CustomizedTags = 99,

        /// <summary>
        /// 80 is declared here but lies numerically below CustomizedTags.
        /// </summary>
        WebVOI = 80,

        /// <summary>
        /// The 101 to 107 block holds the custom-service workflows; several of them have to be
        /// combined with this value.
        /// </summary>
        CustomServiceWorkflow = 101,

        /// <summary>
        /// Dev and Test only:
        /// Workflow SignITeCos is a multi-party two-phase workflow specifically
        /// relating to Contract of Sale documents for New South Wales in that it
        /// includes the "finding" / dispatch logic of the legacy v3 eCOS service but
        /// also adds the capacity to dispatch with the document subset in the case of
        /// "Requisition notification" signing events. NOTE: In addition to this the
        /// globally available [CustomServiceWorkflow] (#101) must also be chosen as the
        /// workflow. As such this workflow behaves exactly the same as
        /// [CustomServiceWorkflow] (#101)
        /// </summary>
        SignITeCos = 102,

        /// <summary>
        /// Dev and Test only:
        /// Workflow SignITeCosAdditionalSignatures is the same as the
        /// [SignITeCos] (#102) workflow except that but the document set produced on
        /// requisition notification includes the document set supplied by clients to
        /// accommodate web-form clauses that are to added to the format-identical
        /// property-specific documents (hence "Additional signatures"). The use case
        /// for this service is that the signatures of one or both parties present
        /// within the original document set. Hence what will be supplied in tandem
        /// with the [SignITeCos] (#102) workflow is whether any of the document tags
        /// need to be retained in the case of a requisition notification. This
        /// workflow is to be used in combination with the [CustomServiceWorkflow] (#101)
        /// (global option) - i.e. this workflow also behaves exactly the same as
        /// [CustomServiceWorkflow] (#101)
        /// </summary>
        SignITeCosAdditionalSignatures = 103,

        /// <summary>
        /// Dev and Test only:
        /// Workflow SignITCertificate is a standard Certificate workflow which allows
        /// clients to request supplemental documents that do not need to be signed
        /// within a document. NOTE: In addition to this the globally available
        /// [CustomServiceWorkflow] (#101) must also be chosen as the workflow. Also
        /// this workflow has no built-in functionality other than for the client
        /// to set required fields and capture the order requirements.
        /// </summary>
        SignITCertificate = 104,

        /// <summary>
        /// Dev and Test only:
        /// Workflow SignItCompleteDocument is a standard Contract of Sale document
        /// workflow which allows clients to submit documents and have all of the defaults
        /// of the system apply based on the state and addendums etc. built into the
        /// document already. As such the agent and the vendor would both be bundled together
        /// and assigned the vendor role. NOTE: In addition to this the globally available
        /// [CustomServiceWorkflow] (#101) must also be chosen as the workflow. Also, a link
        /// will automatically be created with the associated Contract of Sale document for
        /// submission processing.
        /// </summary>
        SignItCompleteDocument = 105,

        /// <summary>
        /// Workflow Signer changes are handled in the Securexchange code
        /// * Signatures:
        /// ** Only one signing per signer required
        /// ** There is no difference between agreeing in person or passing the USB Flash drive to the other party if they are nearby
        /// </summary>
        Securexchange = 106,
        /// <summary>
        /// Workflow generic with tagged content ready for completion by clients
        /// </summary>       
        GenericPretagged = 107
    }
}
