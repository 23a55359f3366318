/*
 * Lookups into parameter records keyed by parameter type and code. The search methods return a
 * ParametersDataSet, and the Get methods return a single string. Overloads add exact matching,
 * mask inclusion, request-type and par_acct1 filters, and the default sort is "ASC" with invisible
 * rows included.
 */
using SolriVex.PracticeManagement.DataSets;

namespace SolriVex.PracticeManagement.ApplicationService.Parameters
{
    public interface IParametersManager
    {
        ParametersDataSet SearchByParType(string par_type, string order = "ASC", bool includeInvisible = true);
        ParametersDataSet SearchByParTypeAndCode(string par_type, string par_code);
        string GetParDescript(string par_type, string par_code);
        string GetParAcct1(string par_type, string par_code);
        string GetParDetails7(string par_type, string par_code);

        ParametersDataSet SearchByParTypeAndCode(string par_type, string par_code, bool exact);
        ParametersDataSet SearchByParTypeAndMask(string par_type, string mask, bool include);
        ParametersDataSet SearchByParTypeAndRequestType(string par_type, int requestType);
        ParametersDataSet SearchByParTypeAndParAcct(string par_type, string par_acct1);
    }
}
