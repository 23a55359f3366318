using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml.Linq;
using SolriVex.Common;
using SolriVex.PracticeManagement.ApplicationService.Payroll.ATOInterface;
using SolriVex.PracticeManagement.DataSets;

namespace SolriVex.PracticeManagement.ApplicationService.Payroll
{
    /// <summary>
    /// Lodges the single touch payroll reports with the ATO through the messaging gateway and
    /// reads the ATO's responses back (the scheduler's AtoStpReportJob and AtoStpResponseJob).
    /// Each report row moves through the StpReportStatus values.
    /// </summary>
    public class PayrollManager : MarshalByRefObject
    {
        /// <summary>
        /// Sends every report that is waiting to be sent, and flags those left sending for longer
        /// than the gateway's delay setting.
        /// </summary>
        public void GenerateAndSendSTPSubmissions()
        {
            STPFactory.CreatePayrollManagerState().GenerateAndSendSTPSubmissions(new MessageXchange());
        }

        /// <summary>
        /// Reads the ATO's response for every report that is waiting for one, and flags those
        /// still unanswered after the gateway's overdue setting.
        /// </summary>
        public void FetchSTPResponses()
        {
            STPFactory.CreatePayrollManagerState().FetchSTPResponses(new MessageXchange());
        }

        /// <summary>
        /// The version-specific part: which tables the pay event data arrives in and where the
        /// update flag and the payer's ABN are read. Everything else is shared.
        /// </summary>
        internal abstract class PayrollManagerState
        {
            protected readonly STPTransaction _tx;

            /// <summary>
            /// Only the 2018 and 2020 states are accepted; any other value throws
            /// ArgumentException.
            /// </summary>
            internal static PayrollManagerState Create(STPFactory.STPServiceState state)
            {
                switch (state)
                {
                    case STPFactory.STPServiceState.State2018:
                        return new PayrollManagerState2018();
                    case STPFactory.STPServiceState.State2020:
                        return new PayrollManagerState2020();
                    default:
                        throw new ArgumentException("Invalid PayrollManager context state supplied.");
                }
            }

            protected PayrollManagerState(STPFactory.STPServiceState state)
            {
                _tx = STPFactory.CreateSTPTransaction(state);
            }

            /// <summary>
            /// The PayrollDataSet tables that the result sets of srvpp_get_stp_payevent_data fill,
            /// in the order the procedure returns them.
            /// </summary>
            protected abstract string[] PayEventTables { get; }

            protected abstract bool IsUpdateEvent(PayrollDataSet ds);

            protected abstract string PayerABN(PayrollDataSet ds);

            internal void GenerateAndSendSTPSubmissions(MessageXchange mxc)
            {
                foreach (DataRow report in GetReports(StpReportStatus.Sending).Rows)
                {
                    if (DateTime.Now - (DateTime)report["stp_status_date"] > mxc.Parameters.SendingDelayedTime())
                        UpdateReportStatus((int)report["stp_id"], StpReportStatus.SendingDelayed, report["stp_conversation_id"] as string, null);
                }

                var generator = _tx.CreateMessageXchangeXmlGenerator();
                foreach (DataRow report in GetReports(StpReportStatus.NotSent).Rows)
                {
                    int stpId = (int)report["stp_id"];
                    // Marked first, so a report whose sending never ends is found by the delay
                    // check above on a later run.
                    UpdateReportStatus(stpId, StpReportStatus.Sending, null, null);
                    // One failed report does not stop the others; its error is kept with it.
                    try
                    {
                        var ds = GetPayEventData(stpId);
                        string xml = generator.GeneratePayEventXml(ds);
                        string conversationId = Guid.NewGuid().ToString();
                        using (var response = mxc.SendPayEvent(xml, conversationId, IsUpdateEvent(ds), PayerABN(ds)))
                        {
                            string body = TaskHelper.ExecuteSync(() => response.Content.ReadAsStringAsync());
                            UpdateReportStatus(stpId, response.IsSuccessStatusCode ? StpReportStatus.WaitingForATOResponse : StpReportStatus.SendingFailed, conversationId, body);
                        }
                    }
                    catch (System.Exception e)
                    {
                        UpdateReportStatus(stpId, StpReportStatus.SendingFailed, null, e.Message);
                    }
                }
            }

            internal void FetchSTPResponses(MessageXchange mxc)
            {
                foreach (DataRow report in GetReports(StpReportStatus.WaitingForATOResponse).Rows)
                {
                    if (!ReadResponse(mxc, report) && DateTime.Now - (DateTime)report["stp_status_date"] > mxc.Parameters.ATOResponseOverdueTime())
                        UpdateReportStatus((int)report["stp_id"], StpReportStatus.ATOResponseOverdue, report["stp_conversation_id"] as string, null);
                }

                // Overdue reports are asked again, since a late response still settles them.
                foreach (DataRow report in GetReports(StpReportStatus.ATOResponseOverdue).Rows)
                    ReadResponse(mxc, report);
            }

            /// <summary>
            /// Records the ATO's response to one report; false when there is none yet.
            /// </summary>
            private bool ReadResponse(MessageXchange mxc, DataRow report)
            {
                string conversationId = report["stp_conversation_id"] as string;
                string body = mxc.FetchPayEvntSubmissionStatus(conversationId);
                var status = ResponseStatus(body);
                if (!status.HasValue)
                    return false;

                UpdateReportStatus((int)report["stp_id"], status.Value, conversationId, body);
                return true;
            }

            /// <summary>
            /// An empty body means the ATO has not answered yet (null). An answer whose events
            /// include one of severity Error, or a body that is not XML at all, needs the user's
            /// attention; any other answer is a success.
            /// </summary>
            internal static StpReportStatus? ResponseStatus(string body)
            {
                if (string.IsNullOrWhiteSpace(body))
                    return null;

                XDocument response;
                try
                {
                    response = XDocument.Parse(body);
                }
                catch (System.Xml.XmlException)
                {
                    return StpReportStatus.ErrorReportedByATO;
                }

                bool error = response.Descendants().Any(e => !e.HasElements
                    && e.Name.LocalName.IndexOf("Severity", StringComparison.OrdinalIgnoreCase) >= 0
                    && e.Value.Trim().Equals("Error", StringComparison.OrdinalIgnoreCase));
                return error ? StpReportStatus.ErrorReportedByATO : StpReportStatus.Success;
            }

            /// <summary>
            /// The reports in one status, one row each (stp_id, stp_conversation_id and
            /// stp_status_date, when the status was set).
            /// </summary>
            private DataTable GetReports(StpReportStatus status)
            {
                return SqlHelper.FillDataTable<DataTable>("usp_pp_stp_GetReportsByStatus",
                    new Dictionary<string, object> { { "p_stp_status", status.ToString() } },
                    "Unable to retrieve STP reports");
            }

            private PayrollDataSet GetPayEventData(int stpId)
            {
                var ds = new PayrollDataSet();
                SqlHelper.FillData(_tx.GetStoredProcedureName("srvpp_get_stp_payevent_data"),
                    new Dictionary<string, object> { { "p_stp_id", stpId } },
                    adapter =>
                    {
                        for (int i = 0; i < PayEventTables.Length; i++)
                            adapter.TableMappings.Add("Table" + (i > 0 ? i.ToString() : ""), PayEventTables[i]);
                        adapter.Fill(ds);
                    },
                    "Unable to retrieve STP pay event data");
                return ds;
            }

            private void UpdateReportStatus(int stpId, StpReportStatus status, string conversationId, string response)
            {
                SqlHelper.ExecuteNonQuery("usp_pp_stp_UpdateReportStatus",
                    new Dictionary<string, object>
                    {
                        { "p_stp_id", stpId },
                        { "p_stp_status", status.ToString() },
                        { "p_stp_conversation_id", (object)conversationId ?? DBNull.Value },
                        { "p_stp_response", (object)response ?? DBNull.Value }
                    },
                    "Unable to update STP report status");
            }
        }

        private class PayrollManagerState2018 : PayrollManagerState
        {
            public PayrollManagerState2018()
                : base(STPFactory.STPServiceState.State2018)
            {
            }

            protected override string[] PayEventTables { get; } = { "PayEvent", "PayEventEmp", "AuditNo", "Allowances", "ETP" };

            protected override bool IsUpdateEvent(PayrollDataSet ds)
            {
                return ds.AuditNo[0].UpdateEventIndicator == 1;
            }

            protected override string PayerABN(PayrollDataSet ds)
            {
                return ds.PayEvent[0].AustralianBusinessNumberId;
            }
        }

        private class PayrollManagerState2020 : PayrollManagerState
        {
            public PayrollManagerState2020()
                : base(STPFactory.STPServiceState.State2020)
            {
            }

            protected override string[] PayEventTables { get; } =
            {
                "PayEvent2020", "PayEventEmp2020", "AuditNo2020", "Allowances2020", "ETP2020", "PaidLeave2020",
                "SalarySacrifice2020", "LumpSums2020", "FringeBenefits2020", "Superannuation2020"
            };

            protected override bool IsUpdateEvent(PayrollDataSet ds)
            {
                return ds.AuditNo2020[0].UpdateEventIndicator == 1;
            }

            protected override string PayerABN(PayrollDataSet ds)
            {
                return ds.PayEvent2020[0].AustralianBusinessNumberId;
            }
        }
    }
}
