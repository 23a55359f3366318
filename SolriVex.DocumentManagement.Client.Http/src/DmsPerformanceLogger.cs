/*
 * Times one DMS HTTP operation, from when it is created to the call to StopAndLog, and writes one
 * line to the "SolriVexPerformance.DMS" NLog logger. A factory method picks the mode. Upload reads
 * its size from the input stream at the start, while download reads the output stream's length
 * only when logging. StopAndLog stops the stopwatch, stores the optional prefix and dispatches on
 * the mode. Transfer lines are written at Trace only, and header timings are raised to Warn when
 * they run over the threshold.
 */
using System;
using System.Diagnostics;

namespace SolriVex.DocumentManagement.Client.Http
{
    public class DmsPerformanceLogger
    {
        #region Logger
        /// <summary>
        /// Shared by all instances; the level checks in the Log methods skip building messages when
        /// the logger would discard them.
        /// </summary>
        private static readonly NLog.Logger logPerformance = NLog.LogManager.GetLogger("SolriVexPerformance.DMS");
        #endregion

        #region Modes and Fields
        private enum LogMode
        {
            Headers,
            Upload,
            Download,
        }

        /// <summary>
        /// Compared with "&gt;", so exactly 1000 ms still logs at Trace and 1001 ms logs at Warn.
        /// </summary>
        const int SLOW_WARN_HEADERS_THRESHOLD_MS = 1000;

        private LogMode _mode;
        private Stopwatch _timer;
        private System.IO.Stream _transferStream;
        private long _uploadSize = 0;
        private string _messagePrefix = null;
        #endregion

        /// <summary>
        /// The stopwatch starts here, so callers must create the logger through a factory method
        /// just before the operation begins.
        /// </summary>
        private DmsPerformanceLogger()
        {
            _timer = Stopwatch.StartNew();
        }

        /// <summary>
        /// The prefix is replaced on every call, so calling this twice restarts neither the prefix
        /// nor the timer; the second call reports the total elapsed time.
        /// </summary>
        public void StopAndLog(string messagePrefix = null)
        {
            _timer.Stop();
            _messagePrefix = messagePrefix;
            switch (_mode)
            {
                case LogMode.Headers:
                    LogHeaders();
                    break;
                case LogMode.Upload:
                case LogMode.Download:
                    LogTransfer();
                    break;
            }
        }

        private void LogTransfer()
        {
            if (!logPerformance.IsTraceEnabled)
                return;

            long sizeInBytes = 0;
            if (_mode == LogMode.Upload)
            {
                sizeInBytes = _uploadSize;
            }
            else
            {
                // A stream that cannot report its length throws here; the size then stays 0 and
                // the line reports 0kb.
                try { sizeInBytes = _transferStream.Length; } catch { }
            }

            double avgTransferRatePerSec = 0;
            // Avoids dividing by zero when no time was measured; the rate is then reported as 0.
            if (_timer.Elapsed.TotalSeconds > 0)
            {
                avgTransferRatePerSec = sizeInBytes / _timer.Elapsed.TotalSeconds;
            }
            
            string transferWord = _mode == LogMode.Upload ? "Uploaded" : "Downloaded";
            // The kb figure uses integer division, so 1,500 bytes shows as 1kb. For example,
            // 2,097,152 bytes in 4 s gives 2,048kb and 524,288 bytes/sec, shown as 512.00kb/sec.
            string message = $"{transferWord} {(sizeInBytes / 1024):n0}kb in {_timer.ElapsedMilliseconds:n0}ms. Avg {(avgTransferRatePerSec / 1024):n2}kb/sec.";
            if(!String.IsNullOrWhiteSpace(_messagePrefix))
            {
                message = _messagePrefix = _messagePrefix + " " + message;
            }
            logPerformance.Trace(message);
        }

        private void LogHeaders()
        {
            // Picks the level first so that the IsEnabled check matches the level the line will
            // actually be written at.
            var level = _timer.ElapsedMilliseconds > SLOW_WARN_HEADERS_THRESHOLD_MS ? NLog.LogLevel.Warn : NLog.LogLevel.Trace;
            if (logPerformance.IsEnabled(level))
            {
                string message = $"Downloaded headers in {_timer.ElapsedMilliseconds:n0}ms.";
                if (!String.IsNullOrWhiteSpace(_messagePrefix))
                {
                    message = _messagePrefix = _messagePrefix + " " + message;
                }
                logPerformance.Log(level, message);
            }
        }

        public static DmsPerformanceLogger StartNewHeaders()
        {
            var result = new DmsPerformanceLogger();
            result._mode = LogMode.Headers;
            return result;
        }

        public static DmsPerformanceLogger StartNewUpload(System.IO.Stream inputStream)
        {
            var result = new DmsPerformanceLogger();
            result._mode = LogMode.Upload;
            result._transferStream = inputStream;
            try
            {
                // The upload size is taken before the transfer starts, because a stream consumed
                // by the upload may no longer report a useful length; if reading it throws, the
                // size stays 0.
                result._uploadSize = inputStream.Length;
            }
            catch{ }
            return result;
        }

        public static DmsPerformanceLogger StartNewDownload(System.IO.Stream outputStream)
        {
            var result = new DmsPerformanceLogger();
            result._mode = LogMode.Download;
            // The length is read later in LogTransfer, once the downloaded content has been
            // written to this stream.
            result._transferStream = outputStream;
            return result;
        }

    }
}
