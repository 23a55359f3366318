using SolriVex.Protect;
using Xunit;

public class ProtectLibraryTests
{
    [Fact]
    public void HashPassword_is_salted_and_verifies_only_the_same_password()
    {
        var hash = ProtectLibrary.HashPassword("BOBsecret");
        Assert.NotEqual(hash, ProtectLibrary.HashPassword("BOBsecret"));
        Assert.True(ProtectLibrary.VerifyHash("BOBsecret", hash));
        Assert.False(ProtectLibrary.VerifyHash("BOBSecret", hash));
        Assert.False(ProtectLibrary.VerifyHash("BOBsecret", ProtectLibrary.HashPasswordForStoringInConfigFile("BOBsecret")));
    }

    [Fact]
    public void HashPasswordForStoringInConfigFile_gives_upper_case_sha1_hex()
    {
        Assert.Equal("A94A8FE5CCB19BA61C4C0873D391E987982FBBD3", ProtectLibrary.HashPasswordForStoringInConfigFile("test"));
    }

    [Fact]
    public void Encrypt_round_trips_only_under_the_same_key()
    {
        var library = new ProtectLibrary(ProtectLibrary.Store.File);
        var cipher = library.Encrypt("Server=127.0.0.1;Database=X", "SVC");
        Assert.DoesNotContain("Database", cipher);
        Assert.Equal("Server=127.0.0.1;Database=X", library.Decrypt(cipher, "SVC"));
        Assert.Throws<EncryptionException>(() => library.Decrypt(cipher, "OTHER"));
    }
}
