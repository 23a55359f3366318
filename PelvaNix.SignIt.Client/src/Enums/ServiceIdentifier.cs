namespace PelvaNix.SignIt.Client.Enums
{
    using System;

    /// <summary>
    /// Enumeration of BackOffice Service Identifiers
    /// </summary>
    public enum ServiceIdentifier
    {
        NotSpecified = 0,
        /// <summary>
        /// Workflow NSW_ContractOfSale_Sol is a Contract for Sale Workflow (notification only sent to)
        /// one Solicitor on completion + Certificate of Title is automatically included on exchange.
        /// </summary>
        [Obsolete]
        NSW_ContractOfSale_Solictor = 1,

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

        Generic = 12,

        /// <summary>
        /// Workflow VicContract_Agent is a Contract for Sale agent workflow for Victorian State (notification
        /// only sent to selling real estate agent).
        /// </summary>
        VicContract_Agent = 14,

        GenericSetup = 16,

        /// <summary>
        /// Eng, Nsw - Off Plan Development EOI.
        /// </summary>
        [Obsolete]
        OffPlanEcos = 18,

        [Obsolete]
        VicSection32OffPlanEcos = 21,

        [Obsolete]
        GenericOffPlanEcos = 22,

        GenericNotify = 23,

        SettleIT = 26,
    }
}
