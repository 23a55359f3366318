using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace SolriVex.ElmahHelper.Tests
{
    public class LoggingTests
    {
        [Fact]
        public void LogErrorKeepsOneXmlFilePerErrorInConfiguredFolder()
        {
            // App.config names the folder ~/ElmahTestLog.
            var dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ElmahTestLog");
            if (Directory.Exists(dir)) Directory.Delete(dir, true);

            Logging.LogError(new InvalidOperationException("disk full"));
            Logging.LogError("plain message");

            var errors = Directory.GetFiles(dir, "error-*.xml").Select(XElement.Load).ToList();
            Assert.Equal(2, errors.Count);
            var first = errors.Single(e => (string)e.Attribute("message") == "disk full");
            Assert.Equal(typeof(InvalidOperationException).FullName, (string)first.Attribute("type"));
            Assert.Equal(Environment.MachineName, (string)first.Attribute("host"));
            Assert.Contains(errors, e => (string)e.Attribute("message") == "plain message");
            Directory.Delete(dir, true);
        }
    }
}
