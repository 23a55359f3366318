/*
 * Runs a job that has a fresh PayrollManager generate and send STP submissions; configuration only
 * checks that any non-blank details text is well-formed XML.
 */
using SolriVex.Jobs;
using SolriVex.PracticeManagement.ApplicationService.Payroll;
using System.Xml.Linq;

namespace SolriVex.DMS.Jobs
{
    public class AtoStpReportJob : BaseJob
    {
        public override void Configure(int jobId, string detailsXml, string userId, IJobDataService jobDataService)
        {
            base.Configure(jobId, detailsXml, userId, jobDataService);

            if (string.IsNullOrWhiteSpace(detailsXml))
            {
                return;
            }

            // The parsed element is discarded, so this line's only effect is to throw an
            // XmlException on malformed details.
            XElement.Parse(detailsXml);
        }

        protected override void InnerRun()
        {
            StpLodgeReport();
        }

        private void StpLodgeReport()
        {
            var payrollManager = new PayrollManager();
            payrollManager.GenerateAndSendSTPSubmissions();
        }
    }
}
