using System;
using System.IO;
using System.Text.RegularExpressions;

namespace SolriVex.DocumentManagement.Client
{
    /// <summary>
    /// Local file paths of checked out attachments. A checkout location is stored as
    /// "[MACHINE]path"; the path part is the file on that machine.
    /// </summary>
    public static class PathHelper
    {
        private static readonly Regex MachinePrefix = new Regex(@"^\[[^\]]*\]");

        /// <summary>
        /// Returns the path of a checkout location without its "[MACHINE]" prefix; a location
        /// without the prefix is returned as it is, null as an empty string.
        /// </summary>
        public static string ExtractPath(string location)
        {
            return location == null ? string.Empty : MachinePrefix.Replace(location, string.Empty, 1);
        }

        /// <summary>
        /// Deletes the file, read-only or not. A missing file is no error; a failure is shown
        /// unless silent.
        /// </summary>
        public static void Delete(string fileName, bool silent)
        {
            try
            {
                if (File.Exists(fileName))
                {
                    File.SetAttributes(fileName, File.GetAttributes(fileName) & ~FileAttributes.ReadOnly);
                    File.Delete(fileName);
                }
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                if (!silent)
                {
                    MessageBoxHelper.ShowError(null, ExceptionHelper.GetText(ex), "Delete File");
                }
            }
        }

        /// <summary>
        /// Clears the read-only attribute of the file; a failure is shown unless silent.
        /// </summary>
        public static void RemoveReadOnlyAttribute(string fileName, bool silent)
        {
            try
            {
                File.SetAttributes(fileName, File.GetAttributes(fileName) & ~FileAttributes.ReadOnly);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                if (!silent)
                {
                    MessageBoxHelper.ShowError(null, ExceptionHelper.GetText(ex), "File Attributes");
                }
            }
        }
    }
}
