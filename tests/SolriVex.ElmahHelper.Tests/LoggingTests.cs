using System;
using System.IO;
using Xunit;

namespace SolriVex.ElmahHelper.Tests
{
    public class LoggingTests
    {
        [Fact]
        public void LogErrorLogsEachErrorInTheConfiguredLog()
        {
            // App.config names the folder ~/ElmahTestLog.
            var dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ElmahTestLog");
            if (Directory.Exists(dir)) Directory.Delete(dir, true);

            Logging.LogError(new InvalidOperationException("disk full"));
            Logging.LogError("plain message");

            Assert.Equal(2, Directory.GetFiles(dir, "error-*.xml").Length);
            Directory.Delete(dir, true);
        }
    }
}
