/*
 * Two enums for STP reporting: the modes a submission can be sent in, covering final pay, pay runs
 * and updates with resend and replacement variants, and the statuses a report can reach.
 */
using System;
using System.ComponentModel;

namespace SolriVex.PracticeManagement.ApplicationService.Payroll
{
    public enum StpModes
    {
        FinalPay,
        PayRun,
        PayRunResend,
        PayRunReplacement,
        Update,
        UpdateResend,
        UpdateReplacement
    }

    public enum StpReportStatus
    {
        [Description("Waiting for Authorisation")]
        WaitingForAuthorisation,
        [Description("Cancelled")]
        Cancelled,
        [Description("Not Sent")]
        NotSent,
        [Description("Sending")]
        Sending,
        [Description("Sending Delayed, Contact SolriVex HelpDesk")]
        SendingDelayed,
        [Description("Sending Failed, Contact SolriVex HelpDesk")]
        SendingFailed,
        [Description("Waiting for ATO Response")]
        WaitingForATOResponse,
        [Description("Success")]
        Success,
        /// <summary>
        /// Each status carries a Description with its display text, which can differ from its name;
        /// ErrorReportedByATO reads as a further-action message.
        /// </summary>
        [Description("Further Action Required, Check Response Details")]
        ErrorReportedByATO,
        [Description("ATO Response Overdue")]
        ATOResponseOverdue,
        [Description("Resolved")]
        Resolved
    }
}
