using System;
using System.IO;
using System.Runtime.Remoting;
using OtpNet;
using SolriVex.PracticeManagement.ApplicationService;
using SolriVex.PracticeManagement.ApplicationService.Parameters;
using SolriVex.PracticeManagement.ApplicationService.Resources;
using SolriVex.PracticeManagement.ApplicationService.Security;
using SolriVex.Protect;
using SolriVex.Sinks.CustomSinks;
using Xunit;

namespace SolriVex.PracticeManagement.ApplicationService.Tests
{
    [CollectionDefinition("database")]
    public class DatabaseCollection : ICollectionFixture<SqlServerFixture> { }

    [Collection("database")]
    public class ExtensibleParameterTests
    {
        [Fact]
        public void SavedParameterIsReadBackFromItsRow()
        {
            var parameters = ExtensibleParameter.FromDatabase<AuthenticationParameters>("TESTER");
            Assert.Equal(AuthenticationParameters.AuthenticationType.Adfs, parameters.Type);
            parameters.Type = AuthenticationParameters.AuthenticationType.AzureSSO;
            parameters.AzureSsoParameters.ClientId = "client-1";
            parameters.Save("TESTER");
            parameters.AzureSsoParameters.TenantId = "tenant-2";
            parameters.Save("TESTER");

            var read = new ParametersManager().GetExtensibleParameter<AuthenticationParameters>("OTHER");
            Assert.Equal(AuthenticationParameters.AuthenticationType.AzureSSO, read.Type);
            Assert.Equal("client-1", read.AzureSsoParameters.ClientId);
            Assert.Equal("tenant-2", read.AzureSsoParameters.TenantId);
            var row = Assert.Single(new ParametersManager().SearchByParTypeAndCode("HH", "AUTH").Parameters);
            Assert.Equal("Authentication Options", row.Par_Descript);
            Assert.Equal("TESTER", row.par_act_usr);
        }
    }

    [Collection("database")]
    public class TwoFactorManagerTests
    {
        private readonly SqlServerFixture _db;
        public TwoFactorManagerTests(SqlServerFixture db) { _db = db; }

        [Fact]
        public void VerifiesTheCurrentCodeOfTheResourcesSecret()
        {
            var secret = Base32Encoding.ToString(KeyGeneration.GenerateRandomKey(20));
            _db.Execute("INSERT OR REPLACE INTO Parameters (Par_Type, Par_Code, Par_Descript, Par_Flag, par_details_1, par_details7) VALUES ('00', 'ORG', 'Test firm', 'N', '', '')");
            _db.Execute("INSERT OR REPLACE INTO Parameters (Par_Type, Par_Code, Par_Descript, Par_Flag, par_details_1, par_details7) VALUES ('00', '2FA', '', 'Y', '', '')");
            _db.Execute("INSERT INTO Resources (re_res_no, re_2fa_secret) VALUES ('JS', @s)",
                ("@s", new ProtectLibrary(ProtectLibrary.Store.SolriVex).Encrypt(secret)));

            var totp = new Totp(Base32Encoding.ToBytes(secret));
            var manager = new TwoFactorManager();
            Assert.True(manager.Enabled);
            Assert.True(manager.Verify("JS", totp.ComputeTotp()));
            Assert.False(manager.Verify("JS", totp.ComputeTotp(DateTime.UtcNow.AddHours(1))));
        }
    }

    /// <summary>
    /// The application service's remoting security as its host program serves it (AppServiceHost), called from a domain set
    /// up as ASP.NET sets up a site's (031's folder: the machine key of its web.config, which the host's configuration
    /// shares), with bin/TcpClient.config and RemotingHelper.ConfigureLoginTokensForAppService.
    /// </summary>
    [Collection("database")]
    public class RemotingSecurityTests
    {
        private readonly SqlServerFixture _db;
        public RemotingSecurityTests(SqlServerFixture db) { _db = db; }

        [Fact]
        public void CallsNeedACurrentLoginTokenAndTheHostStopsCleanly()
        {
            using (var host = new AppServiceHost(_db.ConnectionString))
            {
                var bin = Path.GetDirectoryName(new Uri(typeof(RemotingSecurityTests).Assembly.CodeBase).LocalPath);
                var site = AppDomain.CreateDomain("site", null, new AppDomainSetup { ApplicationBase = bin });
                site.SetData(".appPath", Path.GetFullPath(Path.Combine(bin, "../../../..", "ZenvaTra/src")));
                site.SetData(".appVPath", "/");
                site.SetData(".:!MonoAspNetHostedApp!:.", "yes");
                site.SetData("url", host.Url);
                site.DoCallBack(CallTheHost);
                var (without, with) = ((string)site.GetData("without"), (int)site.GetData("with"));
                AppDomain.Unload(site);

                Assert.Equal("The application service refused the call (InvalidToken): please log in again.", without);
                Assert.Equal(1, with);
                Assert.Equal(0, host.Stop());
            }
        }

        private static void CallTheHost()
        {
            var domain = AppDomain.CurrentDomain;
            RemotingConfiguration.Configure(Path.Combine(domain.BaseDirectory, "TcpClient.config"), false);
            var proxy = (ParametersManager)Activator.GetObject(typeof(ParametersManager), domain.GetData("url") + "/ParametersManager.rem");
            domain.SetData("without", Assert.Throws<CustomSinkConnectionResetException>(() => proxy.GetNewParameterRecord()).Message);
            RemotingHelper.ConfigureLoginTokensForAppService("TestApp");
            domain.SetData("with", proxy.GetNewParameterRecord().Parameters.Count);
        }
    }
}
