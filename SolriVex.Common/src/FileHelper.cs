/*
 * Provides static file and path helpers and the messages used when files are blocked.
 * RenameFileToTempPath and FileCopyWithUniquenessChecks copy files to paths that do not exist yet.
 * TruncateFileName and RelativeFilePath check names and paths before they are used. The blacklist
 * methods pass files through the BlacklistedFilesDataSource filter, which the caller must assign.
 * They then build user text by splitting the hits into plain files, e-mail (.msg) containers and
 * other containers. BlacklistedFile holds one hit and its contained names, SolriVexDbTypeCode maps
 * database type names to codes, and SolriVexFolders builds per-user settings paths.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Path = System.IO.Path;
using File = System.IO.File;
using Directory = System.IO.Directory;

namespace SolriVex.Common
{
    public class FileHelper
    {
        /// <summary>
        /// Copies the file into a new numbered subfolder of tempDirectory, so copies that share a
        /// name never collide. With subfolders "1" and "2" already present, a newFileName of
        /// "report" and an original "x.pdf" give "tempDirectory\3\report.pdf".
        /// </summary>
        public static string RenameFileToTempPath(string tempDirectory, string originalFilePath, string newFileName)
        {
            // create a temp sub directory within the previously created temp directory
            var keepLooping = true;
            var directoryIndex = 0;
            var directoryName = "";
            // Probes "1", "2", "3", … and stops at the first name that does not exist. That folder
            // is created before the copy.
            while (keepLooping)
            {
                directoryIndex++;
                directoryName = Path.Combine(tempDirectory, directoryIndex.ToString());
                if (!System.IO.Directory.Exists(directoryName))
                {
                    System.IO.Directory.CreateDirectory(directoryName);
                    keepLooping = false;
                }
            }
            // The new name keeps its base but takes the original file's extension, so the file
            // type survives the rename.
            var newFilePath = Path.Combine(directoryName, Path.ChangeExtension(newFileName, Path.GetExtension(originalFilePath)));
            File.Copy(originalFilePath, newFilePath);
            return newFilePath;
        }

        /// <summary>
        /// Shortens a file name so it fits a path length budget. Ordinary files get 200 characters
        /// for path plus name. When msgFileType is true the budget is 148, and illegal characters
        /// are stripped first. The returned string is only the name, not the combined path.
        /// </summary>
        public static string TruncateFileName(string originalPath, string originalFileName, bool msgFileType = false)
        {
            int FullPathAndFileLength;
            int allowedFileNameLength;

            if (msgFileType == false)
            {
                // The length is a plain sum of the two strings, so any separator between them is
                // not counted.
                FullPathAndFileLength = originalPath.Length + originalFileName.Length;

                if (FullPathAndFileLength > 200)
                {
                    // Example: with a 150-character path and an 80-character name, the name may
                    // keep 50 characters. A path of 200 or more characters leaves no room and
                    // throws.
                    allowedFileNameLength = 200 - originalPath.Length;

                    if (allowedFileNameLength <= 0)
                    {
                        throw new System.ApplicationException("File path too long.  Please review your filename attributes and settings.");
                    }

                    if (FullPathAndFileLength < allowedFileNameLength)
                    {
                        allowedFileNameLength = originalFileName.Length;
                    }

                    // The cut is also capped at the length of the name without its extension. The
                    // extension is then added back once after the cut.
                    if (System.IO.Path.GetFileNameWithoutExtension(originalFileName).Length < allowedFileNameLength)
                    {
                        allowedFileNameLength = System.IO.Path.GetFileNameWithoutExtension(originalFileName).Length;
                    }

                    return originalFileName.Substring(0, allowedFileNameLength).Trim() + System.IO.Path.GetExtension(originalFileName);
                }
                else
                {
                    // Names within the budget are only trimmed, and their characters are not
                    // stripped on this branch.
                    return originalFileName.Trim();
                }
            }
            var truncatedFileName = Common.ExtensionMethods.ExtensionMethods.StripIllegalCharacters(originalFileName);
            // On the message-file branch, a path longer than 148 characters is rejected outright,
            // before any truncation.
            if (originalPath.Length > 148)
            {
                throw new ApplicationException("File path too long for viewer conversion");
            }
            if (originalPath.Length + truncatedFileName.Length > 148)
            {
                // When the path plus the extension already reaches 148, only the first character
                // of the name is kept in front of the extension.
                if (originalPath.Length + System.IO.Path.GetExtension(originalFileName).Length >= 148)
                {
                    truncatedFileName = truncatedFileName.Substring(0, 1) + System.IO.Path.GetExtension(originalFileName);
                }
                else
                {
                    // Example: with a 100-character path, a ".msg" extension and a 60-character
                    // stripped name, the total is 160. The name keeps 148 - 104 = 44 characters
                    // plus ".msg", which makes exactly 148.
                    truncatedFileName = truncatedFileName.Substring(0, 148 - (originalPath.Length + System.IO.Path.GetExtension(originalFileName).Length))
                        + System.IO.Path.GetExtension(originalFileName);
                }
            }
            return truncatedFileName;
        }

        /// <summary>
        /// Returns true when the trimmed path matches none of these patterns: a leading drive root
        /// such as "X:\" or "X:/", a "..\" or "../" parent step, or a doubled or mixed separator
        /// pair ("\\", "//", "\/", "/\"). Doubled separators include UNC prefixes. The "." before
        /// the colon matches any single character.
        /// </summary>
        public static bool RelativeFilePath(string filePath)
        {
            // we won't allow any movement in the directory structure on import
            var regexPhrase = @"(^.[:][\\])|(^.[:][/])|(\.\.\\)|(\.\./)|(\\\\)|(//)|(\\/)|(/\\)";
            var regex = new Regex(regexPhrase);
            return !regex.IsMatch(filePath.Trim());
        }

        /// <summary>
        /// Copies fileNameFrom to fileNameTo, or to the first free "name_N.ext" for N from 1 to
        /// 5000. It returns the path actually written, or "" when no free name was found or any
        /// step threw. Example: if "a.pdf" and "a_1.pdf" exist, the copy goes to "a_2.pdf".
        /// </summary>
        public string FileCopyWithUniquenessChecks(string fileNameFrom, string fileNameTo)
        {
            try
            {
                // The "\\?\" prefix marks an extended-length Windows path, so existence checks and
                // the copy also work on paths longer than the usual limit.
                var longFileNameTo = @"\\?\" + fileNameTo;
                Boolean isUniqueFile = !File.Exists(longFileNameTo);

                if (isUniqueFile == false)
                {
                    var newFileName = Path.Combine(Path.GetDirectoryName(fileNameTo), Path.GetFileNameWithoutExtension(fileNameTo));
                    var extension = Path.GetExtension(fileNameTo);
                    var fileIndex = 1;

                    while (isUniqueFile == false)
                    {
                        longFileNameTo = @"\\?\" + newFileName + "_" + fileIndex + extension;
                        if (!File.Exists(longFileNameTo))
                        {
                            isUniqueFile = true;
                            break;
                        }
                        fileIndex++;
                        // The loop stops after checking index 5000. isUniqueFile stays false,
                        // which leads to the "" return below.
                        if (fileIndex > 5000)
                        {
                            break;
                        }
                    }
                }
                if (isUniqueFile == false)
                {
                    return "";
                }
                // Use the File.Copy instead of handling binary reads, writes that fails at times over the network.
                File.Copy(fileNameFrom, longFileNameTo, true);
                // The prefix is stripped again, so callers get an ordinary path back.
                longFileNameTo = longFileNameTo.Replace(@"\\?\", "");
                return longFileNameTo;
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// Deletes the files in list order. An exception from File.Delete stops the loop, so later
        /// files in the list are left in place. A name whose file is absent but whose directory
        /// exists does not throw.
        /// </summary>
        public static void CleanUpFiles(IList<string> fileNames)
        {
            foreach (string fileName in fileNames)
            {
                System.IO.File.Delete(fileName);
            }
        }

        /// <summary>
        /// The pluggable filter that decides which of the given files are blacklisted. While it is
        /// unassigned, nothing counts as blacklisted.
        /// </summary>
        public static Func<IEnumerable<BlacklistedFile>, IEnumerable<BlacklistedFile>> BlacklistedFilesDataSource { get; set; }

        public static IEnumerable<BlacklistedFile> FilterFolioBlacklistedFiles(IEnumerable<BlacklistedFile> fileNames)
        {
            if (BlacklistedFilesDataSource == null)
            {
                return new List<BlacklistedFile>();
            }
            return BlacklistedFilesDataSource(fileNames);
        }

        /// <summary>
        /// With autoThrow set, any hit raises a plain Exception whose text comes from
        /// GetBlacklistedFilesExceptionMsg. Otherwise the hits are returned, and an empty sequence
        /// means nothing is blocked.
        /// </summary>
        public static IEnumerable<BlacklistedFile> DetectBlacklistedFiles(BlacklistedFile bf, bool autoThrow = false, Func<string> insertionPhrase = null, Func<string> insertionPhrasePlural = null)
        {
            var bfs = FilterFolioBlacklistedFiles(new BlacklistedFile[] { bf });
            if (bfs.Count() != 0 && autoThrow)
            {
                throw new Exception(GetBlacklistedFilesExceptionMsg(bfs, insertionPhrase, insertionPhrasePlural));
            }
            return bfs;
        }
        public static IEnumerable<BlacklistedFile> DetectBlacklistedFiles(IEnumerable<BlacklistedFile> bfs, bool autoThrow = false, Func<string> insertionPhrase = null, Func<string> insertionPhrasePlural = null)
        {
            var blockedFiles = FilterFolioBlacklistedFiles(bfs);
            if (blockedFiles.Count() != 0 && autoThrow)
            {
                throw new Exception(GetBlacklistedFilesExceptionMsg(blockedFiles, insertionPhrase, insertionPhrasePlural));
            }
            return blockedFiles;
        }

        private static string DefaultExceptionInsertionPhrase()
        {
            return "has been blocked";
        }
        private static string DefaultExceptionInsertionPhrasePlural()
        {
            return "have been blocked";
        }
        /// <summary>
        /// Chooses wording by the mix of hits. Zero hits give an empty string. A single plain file
        /// or a set of all plain files gets the file message, and containers alone get the
        /// container message. A mix gives the plain-file message, a blank line, then the container
        /// message. The insertion phrases only reach the e-mail wording. Names listed in
        /// fileListingFilter are left out of the plain file listings.
        /// </summary>
        public static string GetBlacklistedFilesExceptionMsg(IEnumerable<BlacklistedFile> bfs, Func<string> insertionPhrase = null, Func<string> insertionPhrasePlural = null, IEnumerable<string> fileListingFilter = null)
        {
            var count = bfs.Count();
            if (count == 0)
            {
                return string.Empty;
            }
            if (insertionPhrase == null)
            {
                insertionPhrase = DefaultExceptionInsertionPhrase;
            }
            if (insertionPhrasePlural == null)
            {
                insertionPhrasePlural = DefaultExceptionInsertionPhrasePlural;
            }

            if (count == 1)
            {
                var bf = bfs.First();
                if (bf.ContainsFiles == false)
                {
                    return GetBlacklistedFilesMsg(new string[] { bf.FileName }, fileListingFilter);
                }
                else
                {
                    return GetBlacklistedFileContainersExceptionMsg(bfs, insertionPhrase, insertionPhrasePlural, fileListingFilter);
                }
            }
            if (bfs.Count(x => x.ContainsFiles == false) == 0)
            {
                return GetBlacklistedFileContainersExceptionMsg(bfs, insertionPhrase, insertionPhrasePlural, fileListingFilter);
            }
            if (bfs.Count(x => x.ContainsFiles == true) == 0)
            {
                return GetBlacklistedFilesMsg(bfs.Select(x => x.FileName), fileListingFilter);
            }
            return GetBlacklistedFilesMsg(bfs.Where(x => x.ContainsFiles == false).Select(x => x.FileName), fileListingFilter)
                + "\n\n"
                + GetBlacklistedFileContainersExceptionMsg(bfs.Where(x => x.ContainsFiles == true), insertionPhrase, insertionPhrasePlural, fileListingFilter);
        }
        /// <summary>
        /// Every entry must be a container, otherwise it throws ArgumentException. Containers that
        /// are all e-mails, or all non-e-mails, get one message. A mix gets the non-e-mail message
        /// first, then the e-mail message. The .MSG test is case-insensitive through ToUpper.
        /// </summary>
        private static string GetBlacklistedFileContainersExceptionMsg(IEnumerable<BlacklistedFile> bfs, Func<string> insertionPhrase, Func<string> insertionPhrasePlural, IEnumerable<string> fileListingFilter)
        {
            if (bfs.Count(x => x.ContainsFiles == false) != 0)
            {
                throw new ArgumentException("Blacklisted file is not a container file.");
            }
            var containedFileCount = bfs.SelectMany(x => x.ContainedFileNames).Count();
            if (bfs.Count(x => System.IO.Path.GetExtension(x.FileName).ToUpper() == ".MSG") == 0)
            {
                return GetBlacklistedHomogeneousContainerMsg(bfs, insertionPhrase, insertionPhrasePlural, fileListingFilter);
            }
            if (bfs.Count(x => System.IO.Path.GetExtension(x.FileName).ToUpper() != ".MSG") == 0)
            {
                return GetBlacklistedHomogeneousContainerMsg(bfs, insertionPhrase, insertionPhrasePlural, fileListingFilter);
            }
            var others = bfs.Where(x => System.IO.Path.GetExtension(x.FileName).ToUpper() != ".MSG");
            var emails = bfs.Where(x => System.IO.Path.GetExtension(x.FileName).ToUpper() == ".MSG");
            return GetBlacklistedHomogeneousContainerMsg(others, insertionPhrase, insertionPhrasePlural, fileListingFilter)
                + "\n\n"
                + GetBlacklistedHomogeneousContainerMsg(emails, insertionPhrase, insertionPhrasePlural, fileListingFilter);
        }
        /// <summary>
        /// Any count other than one, zero included, takes the plural wording. The filter is matched
        /// against the full names as given, but only the bare file names are printed. A filtered
        /// name still counts toward the choice of wording.
        /// </summary>
        private static string GetBlacklistedFilesMsg(IEnumerable<string> fileNames, IEnumerable<string> fileListingFilter)
        {
            if (fileNames.Count() != 1)
            {
                return "The following file types are potentially harmful and have been blocked, please consider zipping them or contact your Administrator for assistance.\n\n"
                    + string.Join("\n", fileNames.Where(x => fileListingFilter == null || !fileListingFilter.Contains(x)).Select(f => System.IO.Path.GetFileName(f)));
            }
            // In the singular case the name is appended only when it is not filtered out.
            return "This file type is potentially harmful and has been blocked, please consider zipping the file or contact your Administrator for assistance."
                + (fileNames.Count(x => fileListingFilter == null || !fileListingFilter.Contains(x)) == 0 ? "" : ("\n\n" + System.IO.Path.GetFileName(fileNames.First())));
        }

        /// <summary>
        /// The caller passes containers of one kind, so the first entry's extension decides the
        /// wording for all of them. If none of them holds contained names, the result is empty.
        /// </summary>
        private static string GetBlacklistedHomogeneousContainerMsg(IEnumerable<BlacklistedFile> bfs, Func<string> insertionPhrase, Func<string> insertionPhrasePlural, IEnumerable<string> fileListingFilter)
        {
            var nFiles = bfs.Count();
            if (bfs.Sum(x => x.ContainedFileNames.Count()) == 0)
            {
                return string.Empty;
            }
            var allFiles = bfs.SelectMany(x => x.ContainedFileNames);
            if (System.IO.Path.GetExtension(bfs.First().FileName).ToUpper() == ".MSG")
            {
                // E-mail wording is singular or plural by the number of e-mails, not attachments.
                // The attachment list ignores fileListingFilter.
                if (nFiles != 1)
                {
                    return "The selected e-mails "
                        + insertionPhrasePlural()
                        + " since they contain the following attachments which are potentially harmful, please consider zipping or contact your Administrator for assistance.\n\n"
                        + string.Join("\n", allFiles.Select(f => System.IO.Path.GetFileName(f)));
                }
                return "The selected e-mail "
                        + insertionPhrase()
                        + " since it contains the following attachments which are potentially harmful, please consider zipping or contact your Administrator for assistance.\n\n"
                        + string.Join("\n", allFiles.Select(f => System.IO.Path.GetFileName(f)));
            }
            // Non-e-mail containers are reported by flattening their contained names into the
            // plain-file message. Its singular or plural choice therefore counts contained files,
            // not containers.
            return GetBlacklistedFilesMsg(allFiles, fileListingFilter);
        }

        public static string GetBlacklistedFilePreviewMsg(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return string.Empty;
            }
            // A name with no extension, or with any extension other than .msg, gets the generic
            // file wording.
            if (!System.IO.Path.HasExtension(fileName) || System.IO.Path.GetExtension(fileName).ToUpper() != ".MSG")
            {
                return "This file cannot be previewed as it is potentially harmful.";
            }
            return "This email cannot be previewed as it contains one or more attachments which are potentially harmful.";
        }
    }

    /// <summary>
    /// One blacklisted file. If it is a container, such as an e-mail, it also holds the names found
    /// inside it. The inner list stays null until names are supplied, so ContainedFileNames can
    /// return null. ContainsFiles treats a null list and an empty list alike.
    /// </summary>
    public class BlacklistedFile
    {
        private List<string> _containedFileNames;

        public static BlacklistedFile Create(string fileName, IEnumerable<string> containedFileNames = null)
        {
            return new BlacklistedFile(fileName, containedFileNames);
        }
        public static List<BlacklistedFile> CreateList(string fileName, IEnumerable<string> containedFileNames = null)
        {
            return new List<BlacklistedFile> { Create(fileName, containedFileNames) };
        }
        public static List<BlacklistedFile> CreateList(IEnumerable<string> fileNames)
        {
            var bfs = new List<BlacklistedFile>();
            foreach (var fileName in fileNames)
            {
                bfs.Add(Create(fileName));
            }
            return bfs;
        }

        public BlacklistedFile(string fileName)
            : this(fileName, null)
        {
        }

        public BlacklistedFile(string fileName, IEnumerable<string> containedFileNames)
        {
            FileName = fileName;
            if (containedFileNames != null)
            {
                // The given sequence is copied into a private list, so later changes to the
                // caller's collection do not reach this object.
                _containedFileNames = new List<string>(containedFileNames);
            }
        }

        public string FileName { get; private set; }
        public IEnumerable<string> ContainedFileNames { get { return _containedFileNames; } }
        /// <summary>
        /// Builds a new list on each call, with the container's own name first, followed by its
        /// contained names.
        /// </summary>
        public List<string> AllFileNames { get { return _containedFileNames == null ? new List<string> { FileName } : new string[] { FileName }.Concat(_containedFileNames).ToList(); } }
        public bool ContainsFiles { get { return ContainedFileNames != null && ContainedFileNames.Count() != 0; } }

        public void AddContainedFileName(string fileName)
        {
            if (fileName == null)
            {
                throw new ArgumentNullException("Added invalid blacklisted file.");
            }
            if (_containedFileNames == null)
            {
                _containedFileNames = new List<string>();
            }
            _containedFileNames.Add(fileName);
        }
        public void AddContainedFileNames(IEnumerable<string> fileNames)
        {
            if (fileNames == null)
            {
                throw new ArgumentNullException("Added invalid blacklisted file range.");
            }
            // An empty range returns early without allocating the inner list, so ContainsFiles
            // keeps reporting false.
            if (fileNames.Count() == 0)
            {
                return;
            }
            if (_containedFileNames == null)
            {
                _containedFileNames = new List<string>();
            }
            _containedFileNames.AddRange(fileNames);
        }
        /// <summary>
        /// Removes the first matching name only. It returns false for a null name, when there is no
        /// inner list, or when there is no match.
        /// </summary>
        public bool RemoveContainedFileName(string fileName)
        {
            return fileName != null
                && _containedFileNames != null
                && _containedFileNames.Remove(fileName);
        }
    }

    /// <summary>
    /// Maps between database type names and their one-letter codes. An unknown name gives an empty
    /// string. An unknown code reads back as "Training".
    /// </summary>
    public static class SolriVexDbTypeCode
    {
        public const string Development = "D";
        public const string Production = "N";
        public const string Training = "Y";

        public static string GetDbTypeCode(string dbTypeName)
        {
            switch (dbTypeName)
            {
                case "Development":
                    return SolriVexDbTypeCode.Development;
                case "Production":
                    return SolriVexDbTypeCode.Production;
                case "Training":
                    return SolriVexDbTypeCode.Training;
                default:
                    return string.Empty;
            }
        }
        /// <summary>
        /// Returns the same value as GetDbTypeName.
        /// </summary>
        public static string GetDbTypeDesc(string dbTypeCode)
        {
            return GetDbTypeName(dbTypeCode);
        }
        public static string GetDbTypeName(string dbTypeCode)
        {
            switch (dbTypeCode)
            {
                case SolriVexDbTypeCode.Development:
                    return "Development";
                case SolriVexDbTypeCode.Production:
                    return "Production";
                case SolriVexDbTypeCode.Training:
                    return "Training";
                default:
                    return "Training";
            }
        }
    }

    public class SolriVexFolders
    {
        /// <summary>
        /// Built from the APPDATA environment variable. If that variable is unset, string
        /// concatenation treats the null as empty, and the path starts at "\SolriVex".
        /// </summary>
        public static string AppData => Environment.GetEnvironmentVariable("APPDATA") + "\\SolriVex\\PracticeManagement";

        /// <summary>
        /// Separates settings by server, database and user. For example, server "S", database "D"
        /// and user "U" give AppData + "\S.D\U".
        /// </summary>
        public static string GetEnvironmentSpecificAppData(string serverName, string databaseName, string userName)
        {
            return AppData + "\\" + serverName + "." + databaseName + "\\" + userName;
        }
    }
}
