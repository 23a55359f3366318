/*
 * Reads an email subject and works out which file type and file number it refers to, using a list
 * of rules. GetFileFromSubject takes the rules from the JSON setting, or else from the built-in
 * rules. It runs each rule's CheckSubject on the subject and returns the first result that has
 * both a type and a number. If there is none, it returns the first result with a type, and
 * otherwise an Unknown result.
 */
using SolriVex.PracticeManagement.OutlookAddIn.AddIn.Classes;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using PMSettings = SolriVex.PracticeManagement.OutlookAddIn.AddIn.Properties.Settings;

namespace SolriVex.PracticeManagement.OutlookAddIn.AddIn.SubjectReader {
    public static class MailSubjectReader {

        /// <summary>
        /// These rules are used only when the MailSubjectReaderRules setting is empty; the
        /// "request" entry is dropped when request options are hidden.
        /// </summary>
        private static readonly List<MailSubjectReaderRule> _defaultRules = new List<MailSubjectReaderRule>
        {
            new MailSubjectReaderRule{  
                FileType =  FileInd.Matter, 
                RuleType = MailSubjectReaderRuleType.Contains, 
                Rule = "matter" 
            }
            , new MailSubjectReaderRule{ 
                FileType =  FileInd.Request, 
                RuleType = MailSubjectReaderRuleType.Contains, 
                Rule = "request" 
            }
        };

        public static MailSubjectReaderResult GetFileFromSubject(string subject) {

            if (string.IsNullOrWhiteSpace(subject)) return new MailSubjectReaderResult();

            List<MailSubjectReaderRule> rules;

            if (!string.IsNullOrEmpty(PMSettings.Default.MailSubjectReaderRules)) {
                // When the stored JSON is present, it replaces the built-in rules entirely.
                rules = JsonConvert.DeserializeObject<List<MailSubjectReaderRule>>(PMSettings.Default.MailSubjectReaderRules);
            }
            else if (!PMSettings.Default.ShowRequestSystemOptions) {
                rules = _defaultRules.Where(m => !string.Equals(m.Rule, "request", System.StringComparison.OrdinalIgnoreCase)).ToList();
            }
            else {
                rules = _defaultRules;
            }

            // This query is deferred, so the Any and each FirstOrDefault below run CheckSubject
            // over the rules again.
            var results = rules.Select(r => r.CheckSubject(subject));

            //if there is a request rule in rules and we should't open request, return unknown
            if (results.Any(r => r.FileType == FileInd.Request) && !PMSettings.Default.ShowRequestSystemOptions) {
                // A Request match from a custom rule makes the whole result Unknown, even when a
                // Matter rule also matched.
                return new MailSubjectReaderResult();
            }

            //if exist any rule with number otherwise if exist any rule with filetype return first one
            return
                results.FirstOrDefault(r => r.FileType != FileInd.Unknown && r.FileNo != 0) ??
                results.FirstOrDefault(r => r.FileType != FileInd.Unknown) ??
                new MailSubjectReaderResult();
        }
    }

    /// <summary>
    /// Unknown with number 0 means no rule matched.
    /// </summary>
    public class MailSubjectReaderResult {
        public FileInd FileType { get; set; }
        public int FileNo { get; set; }

        public MailSubjectReaderResult() {
            FileType = FileInd.Unknown;
            FileNo = 0;
        }
    }

    /// <summary>
    /// email subject read rule item
    /// </summary>
    public class MailSubjectReaderRule {
        public FileInd FileType { get; set; }
        public MailSubjectReaderRuleType RuleType { get; set; }
        public string Rule { get; set; }

        public MailSubjectReaderResult CheckSubject(string subject) {
            var testSubject = subject;
            FileInd fileType = FileInd.Unknown;
            int fileNo = 0;

            if (RuleType == MailSubjectReaderRuleType.Contains) {
                //since email is split with word-> replace signs with spaces
                testSubject = testSubject.ToLower()
                    .Replace(",", " ")
                    .Replace(":", " ")
                    .Replace(";", " ")
                    .Replace("-", " ");

                // For example, "RE: Matter-1234" becomes "re  matter 1234", which contains
                // "matter", so the type is set.
                if (testSubject.Contains(Rule.ToLower())) fileType = FileType;
                if (fileType != FileInd.Unknown) {
                    var splitted = testSubject.Split(' ');
                    bool nextIsFileNo = false;
                    // The loop keeps the last integer seen and stops at the first integer after
                    // the rule word. "2023 matter 55" gives 55, and "55 matter" gives 55. "matters
                    // 7" passes the substring check but never equals the rule word, so it gives 7.
                    foreach (var item in splitted) {
                        if (item == Rule.ToLower()) nextIsFileNo = true;
                        else {
                            if (int.TryParse(item, out int number)) {
                                fileNo = number;
                                if (nextIsFileNo)
                                    break;
                            }
                        }
                    }
                }
            }
            else if (RuleType == MailSubjectReaderRuleType.Regex) {
                // Regex rules test the subject unchanged. The number is every digit of the match
                // joined together, so "M-12/34" gives 1234, and a match with no digits leaves 0.
                var m = Regex.Match(testSubject, Rule, RegexOptions.IgnoreCase);
                if (m.Success) {
                    fileType = FileType;
                    int.TryParse(Regex.Replace(m.Value, "[^0-9]", ""), out fileNo);
                }
            }

            return new MailSubjectReaderResult { FileType = fileType, FileNo = fileNo };
        }
    }
}
