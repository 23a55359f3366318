using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using SolriVex.DocumentManagement.Client.Http;

namespace SolriVex.DocumentManagement.Client
{
    /// <summary>
    /// Modal progress dialog around a DMS action. The action starts when the dialog is shown and
    /// the dialog closes when the action's task ends; Cancel cancels the token handed to the
    /// action. The result is read from the task, so a fault comes out as an AggregateException, and
    /// a user cancel as an AggregateException holding an OperationCanceledException "Cancelled by user.".
    /// </summary>
    public class DmsProgressForm : Form
    {
        public enum ProgressReportType
        {
            Upload,
            Download,
            BulkDownload
        }

        /// <summary>Percent of a chunked transfer already done before the current request.</summary>
        public static int ChunksAlreadyDonePercent;

        /// <summary>Percent of the whole transfer that the current request adds.</summary>
        public static int CurrentChunkWillAddPercent = 100;

        /// <summary>Percent of the files of a bulk download already done.</summary>
        public static int FilesAlreadyDonePercent;

        private readonly ProgressBar _progressBar;
        private readonly CancellationTokenSource _cancellation = new CancellationTokenSource();
        private readonly Func<CancellationToken, Task> _start;
        private Task _task;
        private bool _cancelledByUser;

        private DmsProgressForm(string title, Func<CancellationToken, Task> start)
        {
            _start = start;
            Text = title;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;
            MinimizeBox = false;
            ControlBox = false;
            ClientSize = new Size(360, 90);
            _progressBar = new ProgressBar { Location = new Point(12, 15), Size = new Size(336, 23), Minimum = 0, Maximum = 100 };
            var cancelButton = new Button { Text = "Cancel", Location = new Point(273, 52), Size = new Size(75, 25) };
            cancelButton.Click += (s, e) =>
            {
                _cancelledByUser = true;
                cancelButton.Enabled = false;
                _cancellation.Cancel();
            };
            Controls.Add(_progressBar);
            Controls.Add(cancelButton);
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            try
            {
                _task = _start(_cancellation.Token) ?? Task.FromResult<object>(null);
            }
            catch (Exception ex)
            {
                // An action that fails before handing back its task fails like its task would.
                _task = Task.FromException(ex);
            }
            _task.ContinueWith(t => BeginInvoke((Action)Close), TaskScheduler.Default);
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Only the end of the action closes the dialog.
            e.Cancel = _task != null && !_task.IsCompleted;
            base.OnFormClosing(e);
        }

        private void ReportProgress(int percent)
        {
            percent = Math.Max(0, Math.Min(100, percent));
            if (IsHandleCreated)
            {
                BeginInvoke((Action)(() => _progressBar.Value = percent));
            }
        }

        private T Run<T>()
        {
            ShowDialog();
            _cancellation.Dispose();
            if (_cancelledByUser && !_task.IsFaulted && _task.Status != TaskStatus.RanToCompletion)
            {
                throw new AggregateException(new OperationCanceledException("Cancelled by user."));
            }
            return _task is Task<T> typed ? typed.Result : WaitForNothing<T>();
        }

        private T WaitForNothing<T>()
        {
            _task.Wait();
            return default;
        }

        /// <summary>
        /// Runs a DMS client action, showing the client's send progress for an upload and its
        /// receive progress otherwise, scaled into the chunk (or file) percentages.
        /// </summary>
        public static T RunActionWithProgressDisplay<T>(Func<CancellationToken, Task<T>> action, DmsClient dmsClient, ProgressReportType reportType)
        {
            string title = reportType == ProgressReportType.Upload ? "Uploading" : "Downloading";
            using (var form = new DmsProgressForm(title, token => action(token)))
            {
                EventHandler<ProgressChangedEventArgs> handler = (sender, e) => form.ReportProgress(
                    reportType == ProgressReportType.BulkDownload
                        ? FilesAlreadyDonePercent
                        : ChunksAlreadyDonePercent + e.ProgressPercentage * CurrentChunkWillAddPercent / 100);
                if (reportType == ProgressReportType.Upload)
                    dmsClient.HttpSendProgress += handler;
                else
                    dmsClient.HttpReceiveProgress += handler;
                try
                {
                    return form.Run<T>();
                }
                finally
                {
                    dmsClient.HttpSendProgress -= handler;
                    dmsClient.HttpReceiveProgress -= handler;
                }
            }
        }

        /// <summary>
        /// Runs an action that reports its own progress through the handler it is given.
        /// </summary>
        public static T RunActionWithProgressDisplay<T>(Func<CancellationToken, Action<object, ProgressChangedEventArgs>, Task<T>> action, string title)
        {
            DmsProgressForm form = null;
            Action<object, ProgressChangedEventArgs> handler = (sender, e) => form.ReportProgress(e.ProgressPercentage);
            using (form = new DmsProgressForm(title, token => action(token, handler)))
            {
                return form.Run<T>();
            }
        }
    }
}
