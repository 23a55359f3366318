/*
 * Snapshot of one document: ids, notification endpoints, fee, workflow, references, signing flags,
 * status and parties.
 */
using System;
using System.Collections.Generic;
using PelvaNix.SignIt.Client.Enums;

namespace PelvaNix.SignIt.Client.Responses
{
    public class DocumentSummary
    {
        public int? DocumentId { get; set; }
        public string DocumentLocation { get; set; }
        public string EnvelopeId { get; set; }
        public int? OrderId { get; set; }
        public string NotifyUrl { get; set; }
        public string ContractStatusNotifyUrl { get; set; }
        public string SignerStatusNotifyUrl { get; set; }
        /// <summary>
        /// Unlike the nullable fee on the create and fee responses, this is a plain decimal that
        /// defaults to 0.
        /// </summary>
        public decimal Fee { get; set; }
        public Workflow Workflow { get; set; }
        public string ClientReference { get; set; }
        public string RetailerReference { get; set; }
        public string ExtraPropertiesJson { get; set; }
        public DateTime? LastSignerAction { get; set; }
        public bool HasSignOrder { get; set; }
        public string DocumentDescription { get; set; }
        public bool? IsSignInSameSession { get; set; }
        /// <summary>
        /// Defaults to ContractStatus.New when nothing assigns a status.
        /// </summary>
        public ContractStatus Status { get; set; } = ContractStatus.New;
        public bool? DisableEmailSent { get; set; }
        /// <summary>
        /// Starts as an empty list, so a summary with no parties still enumerates.
        /// </summary>
        public List<PartySummary> Parties { get; set; } = new List<PartySummary>();
    }
}
