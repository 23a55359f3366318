using System;
using System.IO;
using System.Net;
using Xunit;

namespace ZenvaTra.Tests
{
    /// <summary>
    /// The site served with UseRemoting on, its ApplicationServiceUrl the application service host (AppServiceHost) over the same
    /// database, which serves it the managers; user KT (security class A) with a matter.
    /// </summary>
    public sealed class RemotingSiteFixture : SolriVex.Tests.SignedInSiteFixture, IDisposable
    {
        public AppServiceHost Host { get; }

        public RemotingSiteFixture() : this(AppServiceHost.FreePort()) { }

        private RemotingSiteFixture(int port) : base("ZenvaTra", "ZENVATRA", "Login.aspx", null, site =>
        {
            var config = Path.Combine(site, "web.config");
            File.WriteAllText(config, File.ReadAllText(config).Replace("key=\"UseRemoting\" value=\"false\" />",
                "key=\"UseRemoting\" value=\"true\" /><add key=\"ApplicationServiceUrl\" value=\"tcp://127.0.0.1:" + port + "\" />"));
        })
        {
            Host = new AppServiceHost(Db.ConnectionString, port);
            Db.Execute("INSERT INTO Resources (re_res_no, re_descript, re_system_access) VALUES ('KT', 'Kim Tran', 'P');" +
                       "INSERT INTO Security (sec_type, sec_user_id, sec_program) VALUES ('S', 'KT', 'A');" +
                       "INSERT INTO Client (cm_client_no, cm_file_no, cm_name, cm_init_name) VALUES ('E241', 2401, 'Harper, Ann', 'Ann Harper');" +
                       "INSERT INTO Matter (cma_matter, cma_client, cma_desc, cma_sec_level, cma_ppl) VALUES (24001, 'E241', 'Harper purchase of Lot 7', 'A', 'KT')");
        }

        public new void Dispose()
        {
            Host.Dispose();
            base.Dispose();
        }
    }

    public class RemotingTests : IClassFixture<RemotingSiteFixture>
    {
        private readonly RemotingSiteFixture _site;
        public RemotingTests(RemotingSiteFixture site) { _site = site; }

        [Fact]
        public void PageMethodsAreAnsweredByTheApplicationServiceHost()
        {
            var kt = _site.SignedIn("KT", withDmsTicket: false);
            var search = new { maxRecords = "10", searchText = "harper", matterFileSelectionType = "" };
            Assert.Contains("<td>IsTransparentProxy:</td><td>True</td>", _site.Get("DevTools.aspx", new CookieContainer()));
            Assert.Contains("matterNo=\"24001\"", (string)_site.PageMethod("Home.aspx/GetMatters", kt, search));

            Assert.Equal(0, _site.Host.Stop());
            Assert.Equal("messageDialog:Connection refused", _site.PageMethod("Home.aspx/GetMatters", kt, search));
        }
    }
}
