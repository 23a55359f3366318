using System;
using System.Collections.Generic;
using System.Linq;
using SolriVex.PracticeManagement.ApplicationService.Resources;
using SolriVex.PracticeManagement.DataSets;

namespace SolriVex.Service.Models.Repositories
{
    /// <summary>
    /// Maps resources (users) between the service model and the practice system's resource data set.
    /// </summary>
    public class ResourceRepository
    {
        public List<Resource> Get()
        {
            return new ResourcesManager().GetAllResources("ALL").Resources.Select(ToModel).ToList();
        }

        /// <summary>
        /// Null when no resource has that number.
        /// </summary>
        public Resource Get(string resourceNo)
        {
            var row = new ResourcesManager().GetResourceByResourceNo(resourceNo).Resources.FirstOrDefault();
            return row == null ? null : ToModel(row);
        }

        public void Update(Resource resource, string userId)
        {
            var manager = new ResourcesManager();
            var dataSet = manager.GetResourceByResourceNo(resource.ResourceNo);
            var row = dataSet.Resources.FirstOrDefault();
            if (row == null)
                throw new KeyNotFoundException($"Resource {resource.ResourceNo} not found");

            row.re_system_access = string.Join("|", resource.SystemAccessTypes ?? new List<string>());
            row.re_type = resource.ResourceType;
            row.re_office = resource.WorkUnit;
            row.re_location = resource.Location;
            row.re_client_no = resource.ClientForClientWebAccess;
            row.re_ppl = resource.ReportingTo;
            row.re_descript = resource.Description;
            row.re_phone_no = resource.PhoneWork;
            row.re_ext_no = resource.Extension;
            row.re_email_address = resource.EmailAddress;
            row.re_position = resource.Position;
            row.re_remarks = resource.Remarks;
            row.re_chg_rate = resource.ChargeRate;
            // The caller's change date goes back for the procedure's concurrency check.
            row.re_act_date = resource.ChangeDate;
            row.re_act_usr = userId;
            manager.UpdateResources(dataSet);
        }

        private static Resource ToModel(ResourcesDataSet.ResourcesRow row)
        {
            return new Resource
            {
                ResourceNo = row.re_res_no,
                // The access string holds the system access types '|'-separated, as the security checks read it.
                SystemAccessTypes = row.Isre_system_accessNull() ? new List<string>() : row.re_system_access.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries).ToList(),
                ResourceType = row.Isre_typeNull() ? "" : row.re_type,
                WorkUnit = row.Isre_officeNull() ? "" : row.re_office,
                Location = row.Isre_locationNull() ? "" : row.re_location,
                ClientForClientWebAccess = row.Isre_client_noNull() ? "" : row.re_client_no,
                ReportingTo = row.Isre_pplNull() ? "" : row.re_ppl,
                Description = row.Isre_descriptNull() ? "" : row.re_descript,
                ChangeDate = row.Isre_act_dateNull() ? DateTime.MinValue : row.re_act_date,
                PhoneWork = row.Isre_phone_noNull() ? "" : row.re_phone_no,
                Extension = row.Isre_ext_noNull() ? "" : row.re_ext_no,
                EmailAddress = row.Isre_email_addressNull() ? "" : row.re_email_address,
                Position = row.Isre_positionNull() ? "" : row.re_position,
                Remarks = row.Isre_remarksNull() ? "" : row.re_remarks,
                ChargeRate = row.Isre_chg_rateNull() ? 0 : row.re_chg_rate
            };
        }
    }
}
