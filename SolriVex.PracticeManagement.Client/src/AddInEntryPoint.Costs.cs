using System;
using System.Data;
using System.Linq;
using SolriVex.PracticeManagement.ApplicationService.Accounting;
using SolriVex.PracticeManagement.ApplicationService.Matter;
using SolriVex.PracticeManagement.ApplicationService.Parameters;

namespace SolriVex.PracticeManagement.OutlookAddIn.Client
{
    /// <summary>
    /// Costs of a mail: the activity codes (the parameters of type AC), the charge of a matter's activity by its
    /// scale and charge type, and the cost saved to the matter.
    /// </summary>
    public partial class AddInEntryPoint
    {
        /// <summary>The activity code picked for the matter, or empty.</summary>
        public string SelectActivityCode(int matterNo)
        {
            string code = "", description = "";
            LookupForm.Pick("Activity codes", Parameters("AC"), ref code, ref description);
            return code;
        }

        /// <summary>
        /// The server enters costs of mail; its default activity code for an outbound mail is the description of
        /// the system parameter 00/EMAILCOST, where there is one.
        /// </summary>
        public bool LookupDefaultOutboundEmailCharge(ref string activityCode)
        {
            var parameter = new ParametersManager().SearchByParTypeAndCode("00", "EMAILCOST").Parameters.FirstOrDefault();
            if (parameter != null)
            {
                activityCode = parameter.Field<string>("Par_Descript");
            }
            return true;
        }

        /// <summary>The description of the activity code for a cost of the matter (the default narrative), or empty for an unknown code or matter.</summary>
        public string LookupActivityCodeByMatter(int matterNo, string activityCode)
        {
            if (new MatterManager().GetMatter(matterNo).Matters.Count == 0)
            {
                return "";
            }
            return Parameters("AC").Where(p => p.Key == activityCode).Select(p => p.Value).FirstOrDefault() ?? "";
        }

        /// <summary>The charge of the units and scale units of the activity on the matter by the user, at today's rates.</summary>
        public decimal LookupCostAmount(int matterNo, string activityCode, decimal units, decimal scaleUnits)
        {
            var matter = new MatterManager().GetMatter(matterNo).Matters[0];
            return new MatterManager().GetChargeRateEx(Username, matter.Field<string>("cma_scale"), matter.Field<string>("cma_chg_type"), activityCode,
                units, scaleUnits, DateTime.Today).Amount;
        }

        /// <summary>Saves the user's time cost of the activity on the matter; its cost number comes back.</summary>
        public int CreateCost(int matterNo, string activityCode, decimal units, decimal scaleUnits, decimal amount, string narrative)
        {
            var manager = new CostManager();
            var costs = manager.NewCostHistoryRecord();
            var cost = costs.Cost_History[0];
            cost.mc_matter = matterNo;
            cost.mc_tr_type = "T";
            cost.mc_exp_type = activityCode;
            cost.mc_units = units;
            cost.mc_scale_units = scaleUnits;
            cost.mc_amount = amount;
            cost.mc_act_cost = amount;
            cost.mc_nar = narrative;
            cost.mc_ppl = Username;
            cost.mc_act_user = Username;
            return manager.UpdateCostJournal(costs);
        }
    }
}
