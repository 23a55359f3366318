using System;
using SolriVex.PracticeManagement.ApplicationService.Parameters;

namespace SolriVex.PracticeManagement.ApplicationService.Accounting
{
    /// <summary>
    /// The narrative that TrustManager.GenerateTrustTransfers gives a transfer from trust: the
    /// description of parameter 00-TRUST_TFR, "Transfer from trust" until it is changed.
    /// </summary>
    [Serializable]
    public class TrustTransferNarrative : ExtensibleParameter
    {
        protected override string DefaultParType { get; } = "00";
        protected override string DefaultParCode { get; } = "TRUST_TFR";
        protected override string DefaultParDescription { get; } = "Transfer from trust";
    }
}
