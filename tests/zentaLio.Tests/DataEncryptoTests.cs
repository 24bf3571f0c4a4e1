/*
 * Round-trips files through DataEncryptoClass in a temporary folder for each test, deleted on
 * Dispose. Encrypt deletes the plain file after encrypting, so a later decrypt must recreate it
 * beside the .enc file.
 */
using zentaLio.application.windsys;
using Xunit;

namespace zentaLio.Tests;

public class DataEncryptoTests : IDisposable
{
    readonly string dir = Directory.CreateTempSubdirectory("enc").FullName;
    readonly DataEncryptoClass crypto = new();

    public void Dispose() => Directory.Delete(dir, true);

    string Encrypt(byte[] data)
    {
        var plain = Path.Combine(dir, "data.zip");
        File.WriteAllBytes(plain, data);
        var r = crypto.dataEncrypto(plain);
        Assert.Equal(0, r.procStatus);
        Assert.Equal(plain + ".enc", r.others[0]);
        File.Delete(plain);
        return plain + ".enc";
    }

    [Fact]
    public void EncryptThenDecryptRestoresBytes()
    {
        var data = new byte[5000];
        Random.Shared.NextBytes(data);
        var enc = Encrypt(data);
        // The first 64 plain bytes must not appear anywhere in the encrypted file.
        Assert.True(File.ReadAllBytes(enc).AsSpan().IndexOf(data.AsSpan(0, 64)) < 0);
        Assert.Equal(0, crypto.dataDecrypto(enc).procStatus);
        Assert.Equal(data, File.ReadAllBytes(Path.Combine(dir, "data.zip")));
    }

    [Fact]
    public void DamagedFileIsRefused()
    {
        var enc = Encrypt(new byte[20]);
        // Cutting the file to its first 59 bytes damages it, and decryption must then fail.
        File.WriteAllBytes(enc, File.ReadAllBytes(enc)[..59]);
        var r = crypto.dataDecrypto(enc);
        Assert.Equal(-1, r.procStatus);
        Assert.Equal(2011, ((FormApplicationException)r.cause).getErrorCode());
    }
}
