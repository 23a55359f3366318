/*
 * Reads parameter records through ParametersManager, either all records of one type or a single
 * record by type and code, and maps each row to a Parameter model.
 */
using SolriVex.PracticeManagement.ApplicationService.Parameters;
using SolriVex.PracticeManagement.DataSets;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace SolriVex.Service.Models.Repositories
{
    public class ParameterRepository
    {
        /// <summary>
        /// Passes "ASC" and true through to SearchByParType and converts every returned row.
        /// </summary>
        public List<Parameter> Get(string type)
        {
            var applicationService = new ParametersManager();
            ParametersDataSet ds = applicationService.SearchByParType(type, "ASC", true);
            return dsToParameters(ds);
        }

        /// <summary>
        /// Returns null instead of throwing when no record has that type and code. When several
        /// match, the first is returned.
        /// </summary>
        public Parameter Get(string type, string code)
        {
            var applicationService = new ParametersManager();
            ParametersDataSet ds = applicationService.SearchByParTypeAndCode(type, code);
            if (ds.Parameters.Count == 0)
            {
                return null;
            }
            return dsToParameters(ds).First();
        }

        #region Private Methods

        private List<Parameter> dsToParameters(ParametersDataSet ds)
        {
            return (from m in ds.Parameters
                    select new Parameter
                    {
                        // Visible is true when par_visible is null, empty, or "y" in either case,
                        // so "N" or any other value gives false. A DBNull Par_Date becomes null.
                        Type = m.Par_Type,
                        Code = m.Par_Code,
                        Description = m.Par_Descript,
                        Visible = string.IsNullOrEmpty(m.par_visible) || string.Compare(m.par_visible, "y", true) == 0 ? true : false,
                        ParDate = m.IsPar_DateNull() ? (DateTime?)null : m.Par_Date,
                        ParAcct1 = m.Par_Acct1,
                        ParDetails1 = m.par_details_1,
                        ParDetails2 = m.par_details_2,
                        ParDetails3 = m.par_details_3,
                        ParDetails4 = m.par_details_4,
                        ParDetails7 = m.par_details7,
                        ParFlag = m.Par_Flag,
                        ParNum1 = m.Par_Num1,
                        ParNum2 = m.Par_Num2,
                        ParNum3 = m.Par_Num3,
                        Parent = m.Par_parent,
                        TreeParent = m.par_tree_parent
                    }).ToList();
        }
        #endregion
    }
}
