/*
 * Runs a job that has a fresh PayrollManager fetch STP responses; configuration only checks that
 * any non-blank details text is well-formed XML.
 */
using SolriVex.Jobs;
using SolriVex.PracticeManagement.ApplicationService.Payroll;
using System.Xml.Linq;

namespace SolriVex.DMS.Jobs
{
    public class AtoStpResponseJob : BaseJob
    {
        public override void Configure(int jobId, string detailsXml, string userId, IJobDataService jobDataService)
        {
            base.Configure(jobId, detailsXml, userId, jobDataService);

            if (string.IsNullOrWhiteSpace(detailsXml))
            {
                return;
            }

            // Nothing keeps the parsed element, so malformed details make Configure throw an
            // XmlException after base setup has run.
            XElement.Parse(detailsXml);
        }

        protected override void InnerRun()
        {
            StpGetResponse();
        }

        private void StpGetResponse()
        {
            var payrollManager = new PayrollManager();
            payrollManager.FetchSTPResponses();
        }
    }
}
