using System;
using System.IO;
using System.Windows.Forms;
using System.Diagnostics;

namespace SolriVex.DocumentManagement.Client
{
    /// <summary>
    /// Handles the show document process
    /// </summary>
    public sealed class DocumentViewer
    {
        /// <summary>
        /// Static interface for showing a document
        /// </summary>
        /// <param name="path">The document full path</param>
        /// <param name="delete">True in case the file should be deleted after showing the document</param>
        /// <returns></returns>
        public static bool Show(String path, Boolean delete)
        {
            DocumentViewer viewer = new DocumentViewer();
            return viewer.Invoke(path, delete);
        }

        /// <summary>
        /// Shows the document
        /// </summary>
        /// <param name="path">The document full path</param>
        /// <param name="delete">True in case the file should be deleted after showing the document</param>
        private Boolean Invoke(String path, Boolean delete)
        {
            Boolean rval = false;
            // A null path returns false silently; a missing file shows a message and also returns
            // false.
            if (path != null)
            {
                if (File.Exists(path))
                {
                    try
                    {
                        Process process = new Process();

                        // The file path itself is started, so the program registered for its type
                        // opens it.
                        process.StartInfo.FileName = path;

                        // Recorded for every start; the exit handler compares against it to ignore
                        // processes that hand off and exit quickly.
                        _processStart = DateTime.Now;
                        if (delete)
                        {
                            process.EnableRaisingEvents = true;
                            process.Exited += new EventHandler(process_Exited);
                        }

                        process.Start();
                        rval = true;
                    }
                    catch (InvalidOperationException ioex)
                    {
                        MessageBoxHelper.Show(
                            ExceptionHelper.GetText(ioex), "Show Document");
                    }
                    catch (System.ComponentModel.Win32Exception wex)
                    {
                        MessageBoxHelper.Show(
                            ExceptionHelper.GetText(wex), "Show Document");
                    }
                }
                else
                {
                    MessageBoxHelper.Show(
                        String.Format("File {0} not found", path),
                        "Show Document");
                }
            }
            return rval;
        }

        /// <summary>
        /// Handles the network folder non-local application exit workaround.
        /// Because some applications may open and handoff another process the original process may exit quickly.
        /// Since this is a non-local application the primary process may exit and the target process will take a second or two to start.
        /// This situation also covers short range latency.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void process_Exited(Object sender, EventArgs e)
        {
            Process process = sender as Process;
            if (process != null)
            {
                // An exit within 2 seconds of start keeps the file, since the real viewer may
                // still be opening it; delete errors are ignored.
                if (!_processStart.HasValue || (DateTime.Now - _processStart.Value).TotalSeconds > 2)
                {
                    try
                    {
                        PathHelper.RemoveReadOnlyAttribute(process.StartInfo.FileName, true);
                        File.Delete(process.StartInfo.FileName);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            // Cleared after the first exit, so a later exit on this viewer would delete regardless
            // of elapsed time.
            _processStart = null;
        }

        private DocumentViewer() { }

        private DateTime? _processStart;
    }
}
