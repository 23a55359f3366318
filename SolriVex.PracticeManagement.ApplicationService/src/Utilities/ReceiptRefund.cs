using System;

namespace SolriVex.PracticeManagement.ApplicationService.Utilities
{
    /// <summary>
    /// What a refund of a receipt starts from (DebtorsManager.GetRefundDetails): the cheque number to
    /// use, whether cheques are verified, the client and payee, the details line and the amounts split
    /// into disbursements, fees, GST and interest, as DebtorsManager.Refund takes them.
    /// </summary>
    [Serializable]
    public class ReceiptRefund
    {
        public ReceiptRefund(int cheque, bool verifyCheque, string client, string payee, string details,
            decimal disbursements, decimal fees, decimal gst, decimal interest)
        {
            Cheque = cheque;
            VerifyCheque = verifyCheque;
            Client = client;
            Payee = payee;
            Details = details;
            Disbursements = disbursements;
            Fees = fees;
            Gst = gst;
            Interest = interest;
        }

        public int Cheque { get; }
        public bool VerifyCheque { get; }
        public string Client { get; }
        public string Payee { get; }
        public string Details { get; }
        public decimal Disbursements { get; }
        public decimal Fees { get; }
        public decimal Gst { get; }
        public decimal Interest { get; }
    }
}
