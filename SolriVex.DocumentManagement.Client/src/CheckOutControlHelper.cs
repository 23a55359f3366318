/*
 * Watches a checkout directory tree and, when a "~$" owner file is deleted, decides whether the
 * matching checked-out document is checked in or has its checkout undone. When any other ordinary
 * file appears, CreateTimeFile stores its last-write time in a Control subfolder beside it. When
 * the owner file is later deleted, that stored time is compared with the document's current
 * last-write time to tell edited documents from untouched ones. A ".CheckingIn" marker in the same
 * Control folder makes the watcher leave a document alone. The static helpers create and remove
 * these markers and the local copies, and need no instance.
 */
using System;
using System.IO;
using System.Data;
using SolriVex.PracticeManagement.DataSets;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Diagnostics;
using NLog;

namespace SolriVex.DocumentManagement.Client
{
    public class CheckOutControlHelper : IDisposable
    {
        private static Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Raises Created and Deleted for every file under CheckoutDir, including the Control
        /// subfolders that this class writes into itself.
        /// </summary>
        private FileSystemWatcher _checkoutDirWatcher;
        private string _userID;
        /// <summary>
        /// Subscribers receive the exception when a time file cannot be opened; with no subscriber,
        /// OnError throws it instead.
        /// </summary>
        public event ErrorEventHandler Error;

        protected void OnError(object sender, ErrorEventArgs e)
        {
            log.Debug(e.GetException(), "Exception in CheckOutControlHelper");

            if (Error != null)
            {
                Error(sender, e);
            }
            else
            {
                // With no Error subscriber the exception is rethrown, so it escapes the Deleted
                // handler that called OnError.
                throw e.GetException();
            }
        }

        public string CheckoutDir { get; }

        public CheckOutControlHelper(string checkoutDir, ISynchronizeInvoke checkoutWatcherSynch, string userID)
        {
            CheckoutDir = checkoutDir;

            // Constructing the watcher fails if checkoutDir does not exist, so the directory must
            // be in place before this helper is created.
            _checkoutDirWatcher = new FileSystemWatcher(CheckoutDir, "*.*");
            _checkoutDirWatcher.IncludeSubdirectories = true;
            // When set, the Created and Deleted handlers run on the thread behind this object
            // rather than on thread-pool threads.
            _checkoutDirWatcher.SynchronizingObject = checkoutWatcherSynch;
            _checkoutDirWatcher.EnableRaisingEvents = true;
            _checkoutDirWatcher.Deleted += new FileSystemEventHandler(CheckoutDirWatcher_Deleted);
            _checkoutDirWatcher.Created += new FileSystemEventHandler(CheckoutDirWatcher_Created);
            _userID = userID;
            log.Debug("CheckOutControlHelper initialised");
        }

        public void Dispose()
        {
            if (_checkoutDirWatcher != null)
            {
                _checkoutDirWatcher.Dispose();
                // Nulling the watcher makes a second Dispose call a no-op.
                _checkoutDirWatcher = null;
                log.Debug("CheckOutControlHelper disposed");
            }
        }

        /// <summary>
        /// Maps the full path of each "~$" owner file to the local time its Created event arrived;
        /// CheckoutDirWatcher_Deleted reads that entry and then removes it.
        /// </summary>
        private Dictionary<string, DateTime> ownerFileCreatedTime = new Dictionary<string, DateTime>();

        protected void CheckoutDirWatcher_Created(object sender, FileSystemEventArgs e)
        {
            log.Debug("CheckOutControlHelper DirWatcher_Created.  Path:" + e.FullPath + ", Name: " + e.Name);

            // e.Name is relative to CheckoutDir and can include subfolders, so only the last
            // segment is tested for prefixes.
            string fileName = Path.GetFileName(e.Name);
            if (fileName.StartsWith("~$"))
            {
                // If the same owner path is created twice before its deletion removes the entry,
                // the latest creation time replaces the earlier one.
                ownerFileCreatedTime[e.FullPath] = DateTime.Now;
            }

            // Skips "~" names (owner files included, after their time is recorded), names
            // CompareExtenstion flags, and anything under a Control folder. The last check keeps
            // the time files that CreateTimeFile writes inside the watched tree from raising
            // Created again and producing Control\Control files.
            if (fileName.StartsWith("~") || CompareExtenstion(fileName, ",tmp") || e.FullPath.ToLower().Contains(@"\control\"))
            {
                return;
            }

            CreateTimeFile(e.FullPath);
        }

        protected void CheckoutDirWatcher_Deleted(object sender, FileSystemEventArgs e)
        {
            log.Debug("CheckOutControlHelper DirWatcher_Deleted.  Path:" + e.FullPath + ", Name: " + e.Name);

            //Check if this is some file we are not interested in
            string fileName = Path.GetFileName(e.Name);
            string dirName = Path.GetDirectoryName(e.FullPath);
            
            // Only owner-file deletions drive check-in; deletions of the documents themselves are
            // ignored here.
            if (!fileName.StartsWith("~$"))
            {
                return;
            }

            // The entry is removed whenever it is present, so each recorded creation serves one
            // deletion.
            if (ownerFileCreatedTime.ContainsKey(e.FullPath))
            {
                // Both times come from DateTime.Now, so the window is measured between event
                // arrivals, not file-system timestamps.
                var now = DateTime.Now;
                var lastOwnerFileCreatedTime = ownerFileCreatedTime[e.FullPath];
                ownerFileCreatedTime.Remove(e.FullPath);
                // An owner file ~$Deck.pptx deleted 3 seconds after its creation exits here, while
                // ~$Letter.docx with the same timing carries on; the extension comes from the
                // owner file's own name.
                if (now < lastOwnerFileCreatedTime.AddSeconds(5) && new[] { ".PPT", ".PPTX" }.Contains(Path.GetExtension(e.FullPath).ToUpper()))
                {
                    log.Debug("CheckOutControlHelper DirWatcher_Deleted.  5 second rule, exiting");
                    return;
                }
            }

            //Ensure ~$ file is deleted in the correct folder
            if (!Directory.Exists(dirName))
            {
                return;
            }

            // Finds the document by the owner name minus its two-character prefix, keeping only
            // names no longer than the owner name. For ~$Letter.docx (13 characters), the pattern
            // *Letter.docx admits Letter.docx (11 characters) but not OldLetter.docx (14).
            var matches = Directory.GetFiles(dirName, "*" + fileName.Substring(2)).Where(f => Path.GetFileName(f).Length <= fileName.Length);

            // Zero or several candidates, such as Letter.docx alongside MyLetter.docx (13
            // characters), leave the owner file unresolved, so nothing is checked in.
            if (matches.Count() != 1)
            {
                log.Debug("CheckOutControlHelper DirWatcher_Deleted. Files don't match, exiting.");
                return;
            }

            //Ensure the file has not been deleted because it is a temp working file
            var namedTempFile = Path.Combine(dirName, Path.GetFileNameWithoutExtension(fileName) + ".txt");
            log.Debug("CheckOutControlHelper.DirWatcher_Deleted: Temp File Name " + namedTempFile);

            if (File.Exists(namedTempFile) && File.ReadAllText(namedTempFile) == "CustomDocumentProperties")
            {
                log.Debug("CheckOutControlHelper DirWatcher_Deleted. Temp working file found, exiting");
                return;
            }

            var associatedFile = matches.First();

            // Gets this user's checkout records and looks among them for the one whose local path
            // equals the resolved document.
            var folios = CheckOutHelper.GetCheckoutRecords(_userID, 999999);

            foreach (DmsDataSet.FolioDocumentRow folio in folios.FolioDocument)
            {
                log.Debug("CheckOutControlHelper DirWatcher_Deleted.  File found: " + associatedFile);

                var localFilePath = PathHelper.ExtractPath(folio.fes_location);

                // Plain string equality, so the path from fes_location must match the
                // Directory.GetFiles result character for character, case included.
                if (localFilePath == associatedFile)
                {
                    //If file is in the temp checking in folder don't need to deal with it
                    if (File.Exists(GetCheckingInFileName(associatedFile)))
                    {
                        continue;
                    }

                    var timeFileName = GetTimeFileName(associatedFile);
                    if (!File.Exists(timeFileName))
                    {
                        //Don't have a time file.  Will have to check in, we shouldn't exist unless this is an error
                        log.Debug("CheckOutControlHelper DirWatcher_Deleted.  No control file exists.  Checking in if checked out: " + associatedFile);
                        // With no stored time there is nothing to compare, so the document is
                        // treated as changed.
                        CheckInHelper.CheckInIfCheckedOut(folio, false, _userID);
                    }
                    else
                    {
                        StreamReader streamReader = null;
                        var retryCounter = 0;
                        // Tries to open the time file up to DmsGlobals.FileOperationRetryLimit
                        // times, sleeping between failures. The loop ends once a reader exists or
                        // the count reaches the limit; a limit of zero or less skips it, and no
                        // action is taken.
                        while ((streamReader == null) & (retryCounter < DmsGlobals.FileOperationRetryLimit))
                        {
                            try
                            {
                                streamReader = new StreamReader(timeFileName);
                            }
                            catch (IOException exception)
                            {
                                retryCounter++;
                                if (retryCounter < DmsGlobals.FileOperationRetryLimit)
                                {
                                    Thread.Sleep(DmsGlobals.FileOperationRetryWait);
                                }
                                else
                                {
                                    // On the last failed attempt the error goes to OnError; if a
                                    // subscriber handles it, streamReader stays null and this
                                    // folio is left untouched.
                                    OnError(this, new ErrorEventArgs(exception));
                                }
                            }
                        }

                        if (streamReader != null)
                        {
                            var lastFileWrite = streamReader.ReadLine();
                            streamReader.Close();
                                
                            // Both sides use DateTime.ToString in the current culture, as
                            // CreateTimeFile did, so an unsaved document gives identical strings
                            // and any difference means it was written since.
                            if (lastFileWrite != File.GetLastWriteTime(associatedFile).ToString())
                            {
                                //File has changed, we should checkin
                                log.Debug("CheckOutControlHelper DirWatcher_Deleted.  No match on GetLastWriteTime.  Checking in if checked out: " + associatedFile);
                                CheckInHelper.CheckInIfCheckedOut(folio, false, _userID);
                            }
                            else
                            {
                                //File has not changed, undo the checkout
                                log.Debug("CheckOutControlHelper DirWatcher_Deleted.  Match on GetLastWriteTime.  Checking in if checked out: " + associatedFile);
                                // Identical times mean the document was not written after its time
                                // file was made, so the checkout is undone rather than checked in.
                                CheckOutHelper.UndoCheckout(folio, false, _userID);
                            }
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Returns true when testString ends with "." plus any comma-separated value; an empty
        /// value also matches names with no dot. With ",tmp" the values are "" and "tmp", so report
        /// and a.tmp match but a.docx does not.
        /// </summary>
        private bool CompareExtenstion(string testString, string testValues)
        {
            var result = false;

            foreach (var testValue in testValues.Split(new[] { ',' }))
            {
                if (testValue == "" && !testString.Contains("."))
                {
                    result = true;
                }
                if (testString.EndsWith("." + testValue))
                {
                    result = true;
                }
            }
            return result;
        }

        static private string GetCheckingInFileName(string associatedFile)
        {
            var folderSplitPos = associatedFile.LastIndexOf(@"\") + 1;

            // Places the marker in a Control subfolder beside the document: C:\Docs\Letter.docx
            // gives C:\Docs\Control\Letter.docx.CheckingIn; with no backslash, the split position
            // is 0 and the result is relative.
            return associatedFile.Substring(0, folderSplitPos) + "Control\\" + associatedFile.Substring(folderSplitPos) + ".CheckingIn";
        }

        static private string GetTimeFileName(string associatedFile)
        {
            var folderSplitPos = associatedFile.LastIndexOf(@"\") + 1;

            // Same layout as GetCheckingInFileName with a .txt suffix, for example
            // C:\Docs\Control\Letter.docx.txt.
            return associatedFile.Substring(0, folderSplitPos) + "Control\\" + associatedFile.Substring(folderSplitPos) + ".txt";
        }

        static public void CreateCheckingInFile(string associatedFile)
        {
            log.Debug("Creating checking in file: " + associatedFile);

            var checkInFile = GetCheckingInFileName(associatedFile);

            StreamWriter streamWriter = null;
            var retryCounter = 0;
            // The writer is assigned in the using statement, so after a successful pass it is
            // non-null (though disposed) and the loop stops. Only IOException is retried, and the
            // last one is rethrown to the caller.
            while ((streamWriter == null) & (retryCounter < DmsGlobals.FileOperationRetryLimit))
            {
                try
                {
                    if (!Directory.Exists(Path.GetDirectoryName(checkInFile)))
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(checkInFile));
                    }

                    // Creates or truncates the marker as an empty file, since
                    // CheckoutDirWatcher_Deleted tests only whether it exists.
                    using (streamWriter = new System.IO.StreamWriter(checkInFile))
                    {
                        streamWriter.Flush();
                        streamWriter.Close();
                    }
                }
                catch (IOException exception)
                {
                    retryCounter++;
                    if (retryCounter < DmsGlobals.FileOperationRetryLimit)
                    {
                        Thread.Sleep(DmsGlobals.FileOperationRetryWait);
                    }
                    else
                    {
                        throw exception;
                    }
                }
            }

        }

        static public void DeleteCheckingInFile(string associatedFile, bool silent)
        {
            log.Debug("Deleting checking in file: " + associatedFile);

            // Without the marker, later owner-file deletions for this document drive check-in or
            // undo again.
            PathHelper.Delete(GetCheckingInFileName(associatedFile), silent);
        }

        static public void CreateTimeFile(string associatedFile)
        {
            log.Debug("Create time file: " + associatedFile);

            var timeFile = GetTimeFileName(associatedFile);
            var dirName = Path.GetDirectoryName(timeFile);

            if (!Directory.Exists(dirName))
            {
                Directory.CreateDirectory(dirName);
            }

            // Write failures are swallowed, so a document can be left without a time file, which
            // CheckoutDirWatcher_Deleted then treats as changed.
            try
            {
                // Opening with append set to false overwrites any earlier time, so the file holds
                // only the time from this call.
                using (StreamWriter put = new StreamWriter(timeFile, false))
                {
                    DateTime lastWrite = File.GetLastWriteTime(associatedFile);

                    put.WriteLine(lastWrite.ToString());
                    put.Flush();
                    put.Close();
                }
            }
            catch (IOException) { }
            catch (System.Security.SecurityException) { }
        }

        static public void DeleteTimeFile(string associatedFile, bool silent)
        {
            log.Debug("Deleting time file: " + associatedFile);

            var timeFile = GetTimeFileName(associatedFile);

            PathHelper.Delete(timeFile, silent);

            var dirName = Path.GetDirectoryName(timeFile);

            // Removes the Control folder once nothing is left in it, so the document's own folder
            // can become empty.
            if (Directory.Exists(dirName) && Directory.GetFiles(dirName).Length == 0 && Directory.GetDirectories(dirName).Length == 0)
            {
                Directory.Delete(dirName);
            }
        }

        static public void DeleteLocalDMSFile(string fileToDelete, bool deleteDirectory, bool silent)
        {
            log.Debug("Deleting local dms file.  File: " + fileToDelete + ", Directory: " + deleteDirectory.ToString());

            if (string.IsNullOrWhiteSpace(fileToDelete))
            {
                return;
            }

            // The checking-in marker goes before the time file because DeleteTimeFile removes the
            // Control folder only when it is already empty; both are deleted quietly, while the
            // document itself obeys the caller's silent flag.
            DeleteCheckingInFile(fileToDelete, true);

            DeleteTimeFile(fileToDelete, true);

            PathHelper.Delete(fileToDelete, silent);

            if (!deleteDirectory)
            {
                return;
            }
            
            var dirName = Path.GetDirectoryName(fileToDelete);

            // The folder is kept if it is missing, still holds files, or has any subfolder, such
            // as a Control folder holding other documents' time files.
            if (!Directory.Exists(dirName) || Directory.GetFiles(dirName).Length != 0 || Directory.GetDirectories(dirName).Length != 0)
            {
                return;
            }

            try
            {
                Directory.Delete(dirName);
            }
            catch (IOException e)
            {
                // silent suppresses only IOException from this directory delete; other exception
                // types propagate.
                if (!silent)
                {
                    throw e;
                }
            }
        }
    }
}
