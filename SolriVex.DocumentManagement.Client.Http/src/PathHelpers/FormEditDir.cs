/*
 * Locates and manages a single form file inside a form folder. The folder path is built from the
 * configured form roots, optionally under "brands\<brand>". Construction calls Refresh, which
 * picks the first file not starting with "~" that has a supported extension, and parses FormId and
 * Brand from the last path segments. Delete removes that file, then removes the form folder if no
 * files remain; for a branded form it then removes the brand folder and the "brands" folder, each
 * only when empty.
 */
using System;
using System.IO;
using System.Linq;

namespace SolriVex.DocumentManagement.Client.Http.PathHelpers
{
    /// <summary>
    /// A helper class for operations against a dms form edit folder.
    /// </summary>
    public class FormEditDir
    {
        /// <summary>
        /// Matched against a lower-cased extension, so entries must stay lower case.
        /// </summary>
        private readonly string[] SUPPORTED_EXTENSIONS = {
             ".doc", ".docx", ".dot", ".rtf",
             ".htm", ".html",
             ".docm" };

        public string DirPath { get; private set; }
        public string FormFile { get; private set; }
        public bool ContainsFile => !String.IsNullOrWhiteSpace(FormFile) && File.Exists(FormFile);
        public string FormId { get; private set; }
        public string Brand { get; private set; }

        public FormEditDir(string editDir)
        {
            this.DirPath = editDir;
            this.Refresh();
        }

        #region Statics
        /// <summary>
        /// For example, formId "F12" with brand "north" and useEditPath true gives
        /// FormsEditPath\brands\north\F12; with no brand it gives FormsEditPath\F12.
        /// </summary>
        public static string GetFormPath(string formId, string brand = null, bool useEditPath = false)
        {
            string form_path;
            if (useEditPath)
            {
                if (String.IsNullOrWhiteSpace(brand))
                {
                    form_path = Path.Combine(DmsClient.Globals.FormsEditPath, formId);
                }
                else
                {
                    form_path = Path.Combine(DmsClient.Globals.FormsEditPath, "brands", brand, formId);
                }
            }
            else
            {
                if (String.IsNullOrWhiteSpace(brand))
                {
                    form_path = Path.Combine(DmsClient.Globals.FormsReadOnlyPath, formId);
                }
                else
                {
                    form_path = Path.Combine(DmsClient.Globals.FormsReadOnlyPath, "brands", brand, formId);
                }
            }
            return form_path;
        }

        public static FormEditDir FromFormId(string formId, string brand = null)
        {
            return new FormEditDir(GetFormPath(formId, brand, true));
        }

        /// <summary>
        /// Refresh runs inside the constructor first, and then FormFile is overwritten, so the
        /// given file is used even when it is not the first match or lacks a supported extension.
        /// </summary>
        public static FormEditDir FromExistingFile(string existingFile)
        {
            var result = new FormEditDir(Path.GetDirectoryName(existingFile))
            {
                FormFile = existingFile
            };
            return result;
        }

        #endregion

        public void Refresh()
        {
            this.FormFile = null;
            if (Directory.Exists(this.DirPath))
            {
                //Look for the first file with a supported extension.
                foreach (var file in Directory.EnumerateFiles(this.DirPath))
                {
                    string ext = Path.GetExtension(file).ToLower();
                    // Files whose names start with "~" are never chosen as the form file.
                    bool start_tilde = Path.GetFileName(file).StartsWith("~");
                    if (!start_tilde && this.SUPPORTED_EXTENSIONS.Contains(ext))
                    {
                        this.FormFile = file;
                        break;
                    }
                }
            }

            //Parse the folder names to extract the brand and formId.
            string[] pathparts = this.DirPath.Split(new[] { Path.DirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries);
            // RemoveEmptyEntries stops a trailing separator from producing an empty last segment.
            // For example, "...\brands\north\f12\" gives FormId "F12".
            this.FormId = pathparts.Last().ToUpper();

            // A brand is recognised only when the segment two levels above the form folder is
            // "brands" in any letter case; otherwise Brand is cleared to null.
            if (pathparts.Length >= 3 && pathparts[pathparts.Length - 3].ToLower() == "brands")
            {
                this.Brand = pathparts[pathparts.Length - 2].ToUpper();
            }
            else
            {
                this.Brand = null;
            }
        }

        /// <summary>
        /// Delete the contained file and clean up empty folders.
        /// </summary>
        public void Delete()
        {
            // Delete the file.
            if (this.ContainsFile && File.Exists(this.FormFile))
            {
                File.Delete(this.FormFile);
            }

            //Delete the form folder if empty.
            if (!Directory.EnumerateFiles(this.DirPath).Any())
            {
                // Only files are checked here, and the delete does not recurse.
                Directory.Delete(this.DirPath);
            }

            // Delete the brand folder and ancestors all empty.
            if (!String.IsNullOrWhiteSpace(this.Brand))
            {
                var brand_dir = new DirectoryInfo(this.DirPath);
                // For a branded form, the parent of the form folder is the brand folder.
                brand_dir = brand_dir.Parent; // == brand folder path
                // If this is empty delete it an go up
                if (brand_dir != null)
                {
                    // Requires no files and no subfolders, so a brand folder that still holds
                    // other forms is kept.
                    if (!brand_dir.EnumerateFiles().Any() && !brand_dir.EnumerateDirectories().Any())
                    {
                        brand_dir.Delete();
                    }
                }

                // go up to the brands dir
                brand_dir = brand_dir.Parent;
                // This parent is the "brands" folder; it is removed under the same emptiness rule,
                // and nothing above it is touched.
                if (brand_dir != null)
                {
                    if (!brand_dir.EnumerateFiles().Any() && !brand_dir.EnumerateDirectories().Any())
                    {
                        brand_dir.Delete();
                    }
                }
            }
        }
    }
}
