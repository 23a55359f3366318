/*
 * Builds a MatterTemplate from a parameter record of type "MI" whose code is the template type.
 * The record's par_details7 text holds pipe-separated key and value pairs. These pairs are loaded
 * into a dictionary and each template property is looked up by a fixed key. Missing keys give
 * empty strings or zero rather than errors.
 */
using System;
using System.Collections.Generic;
using System.Web;
using SolriVex.PracticeManagement.DataSets;

namespace SolriVex.Service.Models.Repositories
{
    public class MatterTemplateRepository
    {
        public MatterTemplate Get(string templateType)
        {
            var appService = new PracticeManagement.ApplicationService.Parameters.ParametersManager();
            var ds = appService.SearchByParTypeAndCode("MI", templateType);

            ParametersDataSet.ParametersDataTable parameters = ds.Parameters;
            // An unknown template type raises KeyNotFoundException. When several rows match, only
            // the first is used.
            if (parameters.Count == 0)
            {
                throw new KeyNotFoundException(String.Format("Could not find matter template of type '{0}'", templateType));
            }

            var tv = new Dictionary<string, string>();
            // The text alternates key and value, for example "Client|C1|Fee|100" gives Client =
            // "C1" and Fee = "100".
            var temp1 = parameters[0].par_details7.Split(new char[] { '|' });
            // Stepping by two with the Length - 1 bound drops a trailing unpaired token: "A|1|B"
            // yields only A. A repeated key makes Dictionary.Add throw.
            for (int i = 0; i < temp1.Length - 1; i += 2)
            {
                tv.Add(temp1[i], temp1[i + 1]);
            }

            var result = new MatterTemplate
            {
                Client = GetTemplateValue<string>(tv, "Client"),
                WorkType = GetTemplateValue<string>(tv, "Work Type"),
                AccountTo = GetTemplateValue<string>(tv, "Account To"),
                GstExempt = GetTemplateValue<string>(tv, "Gst Exempt"),
                WorkUnit = GetTemplateValue<string>(tv, "Work Unit"),
                ContactID = GetTemplateValue<string>(tv, "Contact ID"),
                ChgType = GetTemplateValue<string>(tv, "Chg Type"),
                Lawyer = GetTemplateValue<string>(tv, "Lawyer"),
                MOPCode = GetTemplateValue<string>(tv, "MOP Code"),
                Security = GetTemplateValue<string>(tv, "Security"),
                TrustBank = GetTemplateValue<string>(tv, "Trust Bank"),
                Scale = GetTemplateValue<string>(tv, "Scale"),
                Partner = GetTemplateValue<string>(tv, "Partner"),
                Paralegal = GetTemplateValue<string>(tv, "Paralegal"),
                BillEntity = GetTemplateValue<string>(tv, "Bill Entity"),
                DefaultBillType = GetTemplateValue<string>(tv, "Default Bill Type"),
                Fee = GetTemplateValue<decimal>(tv, "Fee"),
                Disbursement = GetTemplateValue<decimal>(tv, "Disbursement"),
                ClientRef = GetTemplateValue<string>(tv, "Client Ref")
            };

            return result;
        }


        /// <summary>
        /// For a missing key, string targets get String.Empty and other types get default(T), so
        /// Fee and Disbursement become 0. A present but non-numeric value for a decimal key makes
        /// Convert.ChangeType throw.
        /// </summary>
        private T GetTemplateValue<T>(Dictionary<string, string> templateValues, string key)
        {
            if (!templateValues.ContainsKey(key))
            {
                return typeof(T) == typeof(string)
                    ? (T)Convert.ChangeType(String.Empty, typeof(T))
                    : default(T);
            }
            return (T)Convert.ChangeType(templateValues[key], typeof(T));
        }
    }
}
