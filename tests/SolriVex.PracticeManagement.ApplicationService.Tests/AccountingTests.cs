using System.Linq;
using SolriVex.Models.Accounting;
using SolriVex.PracticeManagement.ApplicationService.Accounting;
using SolriVex.PracticeManagement.ApplicationService.Parameters;
using Xunit;

/// <summary>Accounting: the bank details TrustManager checks for overdrawn trust banks, the trust transfer narrative.</summary>
[Collection("database")]
public class AccountingTests
{
    private readonly SqlServerFixture _server;

    public AccountingTests(SqlServerFixture server)
    {
        _server = server;
    }

    [Fact]
    public void GetBankDetails_reads_the_bank_type_and_balances()
    {
        _server.Execute("insert or replace into Bank values ('T1', 'Trust Account', 1, -500, 200)");

        var bank = new AccountingManager().GetBankDetails("T1").Single();

        Assert.Equal(BankBalanceDetails.Types.Trust, bank.Type);
        Assert.Equal("Trust Account", bank.BankTitle);
        // A trust bank counts its cash balance.
        Assert.Equal(-500m, bank.BankBalaceForCurrentBankType);
        Assert.True(bank.IsOverdrawn);
        Assert.Empty(new AccountingManager().GetBankDetails("NONE"));
    }

    [Fact]
    public void TrustTransferNarrative_is_the_description_of_parameter_00_TRUST_TFR()
    {
        _server.Execute("delete from Parameters where Par_Type = '00' and Par_Code = 'TRUST_TFR'");
        Assert.Equal("Transfer from trust", ExtensibleParameter.FromDatabase<TrustTransferNarrative>("ADMIN").Narrative);

        _server.Execute("insert into Parameters (Par_Type, Par_Code, Par_Descript) values ('00', 'TRUST_TFR', 'Fees paid from trust')");
        Assert.Equal("Fees paid from trust", ExtensibleParameter.FromDatabase<TrustTransferNarrative>("ADMIN").Narrative);
    }
}
