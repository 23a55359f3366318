using System;
using System.IO;
using System.Linq;

namespace SolriVex.DocumentManagement.Client.Http.PathHelpers
{
    /// <summary>
    /// A helper class for operations against a document template edit folder.
    /// </summary>
    public class DocTemplateEditDir
    {
        /// <summary>
        /// Compared against lower-cased extensions, so entries must stay lower case.
        /// </summary>
        private readonly string[] SUPPORTED_EXTENSIONS = {
             ".doc", ".docx", ".dot", ".rtf",
             ".htm", ".html",
             ".docm",
             ".pdf" // not recommended
         };

        #region Public Properties
        /// <summary>
        /// The document template edit directory, which contains the template file.
        /// E.g. d:\edit\templates\B-12345
        /// </summary>
        public string DirPath { get; private set; }

        /// <summary>
        /// The full filepath of the contained template file.
        /// e.g. d:\edit\templates\B-12345\template.doc
        /// </summary>
        public string DocTemplateFile { get; private set; }

        public bool ContainsFile => !String.IsNullOrWhiteSpace(DocTemplateFile) && File.Exists(DocTemplateFile);

        public bool FileIsBranded { get; private set; }

        /// <summary>
        /// The folder name in upper case, which is the DMS_ID,
        /// e.g. "12345" or "B-12345" for a branded template.
        /// </summary>
        public string PrecDmsId { get; private set; }

        /// <summary>
        /// The Id of the document template part of the DMS_ID
        /// e.g. 12345 from B-12345
        /// </summary>
        public int Id { get; private set; }
        #endregion

        public DocTemplateEditDir(string dirPath)
        {
            DirPath = dirPath;
            // Fills the file, brand flag and ids at once, so a new instance reflects the folder as
            // it is now.
            Refresh();
        }

        #region Statics
        public static string GetDocTemplatePath(string precDmsId, bool useEditPath = false)
        {
            if (useEditPath)
            {
                return Path.Combine(DmsClient.Globals.DocumentTemplatesEditPath, precDmsId);
            }
            else
            {
                return Path.Combine(DmsClient.Globals.DocumentTemplatesReadOnlyPath, precDmsId);
            }
        }

        public static DocTemplateEditDir FromPrecDmsId(string precDmsid)
        {
            return new DocTemplateEditDir(GetDocTemplatePath(precDmsid, true));
        }

        public static DocTemplateEditDir FromExistingFile(string existingFile)
        {
            // The constructor's Refresh may pick a different file in the folder, so the given file
            // is set afterwards and wins.
            var result = new DocTemplateEditDir(Path.GetDirectoryName(existingFile))
            {
                DocTemplateFile = existingFile
            };
            return result;
        }
        #endregion

        public void Refresh()
        {
            DocTemplateFile = null;
            if (Directory.Exists(DirPath))
            {
                //Look for the first file with a supported extension.
                foreach (var file in Directory.EnumerateFiles(DirPath))
                {
                    string ext = Path.GetExtension(file).ToLower();
                    // Files starting with "~" are skipped, so lock or temporary files are not
                    // taken as the template.
                    bool start_tilde = Path.GetFileName(file).StartsWith("~");
                    if (!start_tilde && SUPPORTED_EXTENSIONS.Contains(ext))
                    {
                        DocTemplateFile = file;
                        break;
                    }
                }
            }
            // The last path part is the DMS id; a trailing separator would leave it empty, so
            // DirPath should not end with one.
            string subdir = DirPath.Split(Path.DirectorySeparatorChar).Last().ToUpper();
            FileIsBranded = subdir.StartsWith("B-");

            PrecDmsId = subdir;

            // Split off the branded prefix
            int dms_id = 0;
            if (FileIsBranded)
            {
                // Drops the "B-" prefix before parsing; if the rest is not a number, Id stays 0.
                int.TryParse(subdir.Substring(2), out dms_id);
            }
            else
            {
                int.TryParse(subdir, out dms_id);
            }
            Id = dms_id;
        }

        /// <summary>
        /// Delete the contained file.
        /// </summary>
        public void Delete()
        {
            // Delete the file.
            if (this.ContainsFile && File.Exists(this.DocTemplateFile))
            {
                File.Delete(this.DocTemplateFile);
            }

            //Delete the template folder if empty.
            if (!Directory.EnumerateFiles(this.DirPath).Any())
            {
                // Throws if the folder holds subfolders even when it has no files.
                Directory.Delete(this.DirPath);
            }
        }
    }
}
