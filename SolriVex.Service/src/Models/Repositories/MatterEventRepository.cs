/*
 * Reads a matter's event summary table from MatterManager and maps each row, in row order, into a
 * MatterEventSummary, returning an empty list when the table has no rows.
 */
using System.Collections.Generic;
using SolriVex.PracticeManagement.ApplicationService.Matter;

namespace SolriVex.Service.Models.Repositories
{
    public class MatterEventRepository
    {
        public List<MatterEventSummary> GetEventSummary(int matterNo)
        {
            var model = new List<MatterEventSummary>();
            MatterManager mm = new MatterManager();
            System.Data.DataTable dt = mm.GetMatterEventSummary(matterNo);
            foreach (System.Data.DataRow dr in dt.Rows)
            {
                // Direct casts need every column present and holding the exact type; a DBNull or
                // differently typed value throws InvalidCastException instead of giving a default,
                // and a missing column throws.
                model.Add(new MatterEventSummary()
                {
                    TemplateId = (string)dr["mpd_type"],
                    EventId = (string)dr["mpd_event"],
                    EventDescription = (string)dr["mpd_desc"],
                    EventDescriptionClientWebAccess = (string)dr["mpd_client_web_desc"],
                    TasksTotal = (int)dr["TasksTotal"],
                    TasksActioned = (int)dr["TasksActioned"],
                    Actioned = (bool)dr["Actioned"],
                    Template = (string)dr["Template"]
                });
            }

            return model;
        }
    }
}
