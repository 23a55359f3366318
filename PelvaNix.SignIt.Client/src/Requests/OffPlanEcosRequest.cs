/*
 * Reuses the NSW solicitor builder: the base constructor runs first, then this one replaces its
 * workflow with OffPlanEcos.
 */
using PelvaNix.SignIt.Client.Enums;

namespace PelvaNix.SignIt.Client.Requests
{
    [System.Obsolete]
    public class OffPlanEcosRequest : NswEcosSolicitorRequest
    {
        public OffPlanEcosRequest(BaseCreateRequest baseRequest) : base(baseRequest)
        {
            CreateDocumentRequest.Document.Workflow = Workflow.OffPlanEcos;
        }
    }
}
