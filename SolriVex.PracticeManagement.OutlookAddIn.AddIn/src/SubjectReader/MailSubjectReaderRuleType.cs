/*
 * Enumerates two rule kinds, Contains and Regex, with values 0 and 1.
 */
using System.Text.RegularExpressions;
using NLog;

namespace SolriVex.PracticeManagement.OutlookAddIn.AddIn.SubjectReader
{
    public enum MailSubjectReaderRuleType
    {
        Contains,
        Regex
    }

    
}
