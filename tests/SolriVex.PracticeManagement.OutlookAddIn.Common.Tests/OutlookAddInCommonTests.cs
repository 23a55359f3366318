using System;
using System.IO;
using System.Linq;
using Microsoft.Office.Interop.Outlook;
using Xunit;

namespace SolriVex.PracticeManagement.OutlookAddIn.Common.Tests
{
    public class EmailUserPropertyTests
    {
        [Fact]
        public void AddThenDelete_TagsAndUntagsTheMail()
        {
            var mail = new MailItem();

            EmailUserProperty.AddUserProperty(mail, 42, "Production");
            Assert.Equal("42", mail.UserProperties.Find("LM Folio No", null).Value);
            Assert.Equal("Production", mail.UserProperties.Find("LM Application Service", null).Value);

            EmailUserProperty.DeleteUserProperty(mail, 42, "Production");
            Assert.Null(mail.UserProperties.Find("LM Folio No", null));
            Assert.Null(mail.UserProperties.Find("LM Application Service", null));
        }

        // A mail tagged by a Production service keeps its tags when a non-Production service files it.
        [Fact]
        public void Add_NonProductionServiceLeavesProductionTag()
        {
            var mail = new MailItem();
            EmailUserProperty.AddUserProperty(mail, 42, "Production");

            EmailUserProperty.AddUserProperty(mail, 7, "Test");

            Assert.Equal("42", mail.UserProperties.Find("LM Folio No", null).Value);
            Assert.Equal("Production", mail.UserProperties.Find("LM Application Service", null).Value);
        }
    }

    public class LMAdminManagerConfigWriterTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "oac-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;

        public void Dispose()
        {
            if (Directory.Exists(_dir)) Directory.Delete(_dir, true);
        }

        // The default folder is joined with '\' under %APPDATA% (a Windows path), so the test names a folder of this machine.
        [Fact]
        public void SetConfigRecord_UpsertsOneRowPerCommonName()
        {
            new LMAdminManagerConfigWriter { ConfigDirectory = _dir }.SetConfigRecordLocal("Main", "/opt/client", "http://127.0.0.1:1/a");
            new LMAdminManagerConfigWriter { ConfigDirectory = _dir }.SetConfigRecordAdmin("MAIN", "Admins", "http://127.0.0.1:1/b");

            var data = new OutlookAddinLocationDataSet();
            data.ReadXml(_dir + "OutlookAddInLocations.xml");
            var row = Assert.Single(data.AppService.ToList());
            Assert.Equal("MAIN", row.CommonName);
            Assert.Equal("Admins", row.GroupOrClientDir);
            Assert.Equal("http://127.0.0.1:1/b", row.URL);
            Assert.True(row.LMAdmin);
        }
    }

    public class ClientInstanceBrokerTests
    {
        [Fact]
        public void Constructor_RefusesDirectoryWithoutClientAssembly()
        {
            var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "oac-" + Guid.NewGuid().ToString("N"))).FullName;
            try
            {
                var ex = Assert.Throws<ApplicationException>(() => new ClientInstanceBroker("Production", dir, "http://127.0.0.1:1/"));
                Assert.StartsWith("Could not find SolriVex installation in path", ex.Message);
            }
            finally
            {
                Directory.Delete(dir);
            }
        }
    }
}
