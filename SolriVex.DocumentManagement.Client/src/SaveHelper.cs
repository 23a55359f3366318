/*
 * For a PDF file, reads its form properties and finds a precedent register entry by title, author
 * and subject. It then builds import variables from the PDF's static merge fields and from the
 * entry's import attributes, filling "(key)" placeholders in each attribute's form-field text with
 * merge-field values. Non-PDF files, PDFs with empty metadata, and PDFs with no matching precedent
 * all yield an empty template, an empty type and no variables. ImportAttributesData carries the
 * template, type and variable list, and each Variable pairs a name and value with a client number,
 * which is 0 when there is none.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;

using SolriVex.PracticeManagement.ApplicationService.PrecedentReg;
using SolriVex.PracticeManagement.DataSets;
using SolriVex.Common;
using System.Linq.Expressions;
using PDFLibrary;

namespace SolriVex.DocumentManagement.Client
{
    public static class SaveHelper
    {
        /// <summary>
        /// Gets the import attributes defined on a precedent register
        /// </summary>
        /// <param name="fileName">File path string</param>
        /// <returns>Object containing precedent template, default precedent document type and array of variables</returns>
        public static ImportAttributesData GetImportAttributes(string fileName)
        {
            // These empty defaults are returned unchanged unless a precedent matches.
            string template = string.Empty;
            string preType = string.Empty;

            var variables = new List<ImportAttributesData.Variable>();
            // The extension test ignores case, e.g. "a.Pdf" gives "PDF"; a file without an
            // extension gives an empty string and is skipped.
            if (Path.GetExtension(fileName).TrimStart('.').ToUpper() == "PDF")
            {
                var fp = PDFHelper7.GetFormProperties(fileName);
                // The search runs when any of title, author or subject is non-empty; the single |
                // gives the same result as || here.
                if (fp.title.Length > 0 || fp.author.Length > 0 | fp.subject.Length > 0)
                {
                    var preManager = new PrecedentRegManager();
                    var precSearch = preManager.SearchByPDFMetaData(fp.title, fp.author, fp.subject);

                    if (precSearch.Precedent_Reg.Rows.Count > 0)
                    {
                        // Only the first matching precedent is used; its pre_type selects the
                        // attribute set and is returned as Type.
                        var attribSet = preManager.GetVariables(precSearch.Precedent_Reg[0].pre_type);

                        template = precSearch.Precedent_Reg[0].pre_var_tmp;
                        preType = precSearch.Precedent_Reg[0].pre_type;

                        foreach (var staticMergeField in fp.staticMergeFields)
                        {
                            // A key qualifies if it starts with "[" or starts with "_" and is
                            // longer than 2 chars; every bracket and underscore is removed, e.g.
                            // "[Client]" → "Client", "_first_name" → "firstname", while "_a" is
                            // skipped; client is 0.
                            if (staticMergeField.Key.StartsWith("[") || (
                                staticMergeField.Key.StartsWith("_") && staticMergeField.Key.Length > 2))
                            {
                                string fieldName = staticMergeField.Key.Replace("[", "").Replace("]", "").Replace("_", "");
                                variables.Add(new ImportAttributesData.Variable(
                                    fieldName,
                                    staticMergeField.Value,
                                    0));
                            }
                        }

                        // Only attributes whose pra_import is "Y" in any case are imported.
                        foreach (var attrib in attribSet.Precedent_Reg_Attributes.Where(r => r.pra_import.ToUpper() == "Y"))
                        {
                            var name = attrib.pra_field_id.Replace("[", "").Replace("]", "");
                            var value = attrib.pra_form_fields;

                            // Example: value "(first) (last)" with first=Ann and last=Lee; key
                            // "first" is replaced, giving "Ann (last)", and startP moves to 3. The
                            // next "(" is at 4 with key "last", giving "Ann Lee" and startP 7,
                            // which ends the loop. Unknown keys are skipped over by their length
                            // plus 2.
                            int startP = 0;
                            while (startP < value.Length)
                            {
                                startP = value.IndexOf("(", startP);
                                if (startP < 0)
                                {
                                    break;
                                }
                                // With no closing ")" after this "(", endP is -1 and the scan
                                // moves on by one character.
                                int endP = value.IndexOf(")", startP);
                                if (endP > 0)
                                {
                                    var key = value.Substring(startP + 1, endP - startP - 1);
                                    if (fp.staticMergeFields.ContainsKey(key))
                                    {
                                        value = value.Replace("(" + key + ")", fp.staticMergeFields[key]);
                                        // Moving past the inserted text keeps a "(" inside a
                                        // substituted value from being expanded; Replace swaps
                                        // every copy of this "(key)", not only the one found.
                                        startP += fp.staticMergeFields[key].Length;
                                    }
                                    else
                                    {
                                        startP += key.Length + 2;
                                    }
                                }
                                else
                                {
                                    startP++;
                                }
                            }
                            // A value that begins with a double quote has all its double quotes
                            // removed, e.g. "\"Dear Sir\"" becomes Dear Sir.
                            if (value.StartsWith("\""))
                            {
                                value = value.Replace("\"", "");
                            }

                            // An attribute is added only if no variable has the same name
                            // (ignoring case) and client number; merge-field variables were added
                            // first with client 0, so they win over a client-0 attribute of the
                            // same name.
                            if (variables.FirstOrDefault(
                                r => (String.Compare(r.name, name, true) == 0) && 
                                    (r.client == (attrib.Ispra_prc_idNull() ? 0 : attrib.pra_prc_id))) == null)
                            {
                                variables.Add(new ImportAttributesData.Variable(name, value,
                                    attrib.Ispra_prc_idNull() ? 0 : attrib.pra_prc_id));
                            }
                        }
                    }
                }
            }

            return new ImportAttributesData()
            {
                Template = template,
                Type = preType,
                Variables = variables
            };
        }

        /// <summary>
        /// Result of GetImportAttributes; Template and Type are empty strings and Variables an
        /// empty list when nothing matched.
        /// </summary>
        public class ImportAttributesData
        {
            public string Template { get; set; }
            public string Type { get; set; }
            public List<Variable> Variables { get; set; }

            /// <summary>
            /// GetImportAttributes sets only name, value and client; Entity, Processed and
            /// IsDatabaseField keep their defaults here.
            /// </summary>
            public class Variable
            {
                public string name;
                public string value;
                public EntityDetailsDataSet.AbridgedEntityRow Entity { get; set; }
                public Boolean Processed { get; set; }
                public Boolean IsDatabaseField { get; set; }
                /// <summary>
                /// Holds pra_prc_id for attribute variables, or 0 when that column is null or the
                /// variable came from a merge field.
                /// </summary>
                public int client;

                public Variable(string name, string value, int client)
                {
                    this.name = name;
                    this.value = value;
                    this.client = client;
                }
            }
        }
    }
}
