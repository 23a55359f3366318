/*
 * Reads three system settings from parameter rows of type "00" once, when the object is
 * constructed, and exposes them as read-only typed values. Each value comes from its own
 * ParametersManager search by type and code, and only the first matching row is read. The GST and
 * country lookups throw when no row matches, so construction fails if either row is absent.
 */
using SolriVex.PracticeManagement.ApplicationService.Parameters;
using System;
using System.Collections.Generic;
using SolriVex.PracticeManagement.DataSets;

namespace SolriVex.PracticeManagement.ApplicationService
{
    ///<summary>
    /// Strongly typed provider for global parameters
    /// </summary>
    public class GlobalParameters
    {
        public SolriVex.Common.GlobalParameters.Gst Gst { get; private set; }
        public SolriVex.Common.GlobalParameters.Country Country { get; private set; }
        public SolriVex.Common.GlobalParameters.FinancialPeriod FinancialPeriod { get; private set; }

        public GlobalParameters()
        {
            // The lookups run in this order, so a missing GST row throws before the country row is
            // queried.
            Gst = ResolveGstFromDatabase();
            Country = ResolveCountryFromDatabase();
            FinancialPeriod = GetCurrentFinancialPeriod();
        }

        private static SolriVex.Common.GlobalParameters.Gst ResolveGstFromDatabase()
        {
            var gstParams = new ParametersManager().SearchByParTypeAndCode("00", "GST");
            if (gstParams.Parameters.Count == 0)
            {
                throw new System.Exception("System parameter 00-GST not found");
            }

            // The stored number is a percentage: a Par_Num3 of 15 gives a rate of 0.15. The rate
            // is keyed by Par_Date, so the resulting Gst holds one effective date with one rate.
            var gst = gstParams.Parameters[0].Par_Num3 / 100M;
            var gstEffectiveDate = gstParams.Parameters[0].Par_Date;
            return new SolriVex.Common.GlobalParameters.Gst(new Dictionary<DateTime, decimal> { { gstEffectiveDate, gst } });
        }

        private static SolriVex.Common.GlobalParameters.Country ResolveCountryFromDatabase()
        {
            var countryParams = new ParametersManager().SearchByParTypeAndCode("00", "COUNTRY");
            if (countryParams.Parameters.Count == 0)
            {
                throw new System.Exception("System parameter 00-COUNTRY not found");
            }

            var country = countryParams.Parameters[0].par_details_1;
            return new SolriVex.Common.GlobalParameters.Country(country);
        }

        private static SolriVex.Common.GlobalParameters.FinancialPeriod GetCurrentFinancialPeriod()
        {
            var parametersManager = new ParametersManager();
            // The period is built from the first "YBD" row: its date, Par_Num2, and Par_Num3
            // converted to an int.
            ParametersDataSet paramsDS = parametersManager.SearchByParTypeAndCode("00", "YBD");
            return new SolriVex.Common.GlobalParameters.FinancialPeriod(
                paramsDS.Parameters[0].Par_Date, paramsDS.Parameters[0].Par_Num2, Convert.ToInt32(paramsDS.Parameters[0].Par_Num3),
                true);
        }
    }
}
