using System.Diagnostics;
using System.Formats.Asn1;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace zentaLio.Tests;

/// <summary>
/// The IC card of the tests: a softhsm2 token (label JPKI_TEST, PIN 1234) holding the holder's key (USERKEY),
/// its certificate (USERCERT) and the issuing CA's (CACERT), made once per test run in a folder of its own,
/// and the settings file the program reads to find the card's PKCS#11 module.
/// </summary>
static class TestCard
{
    public const string Pin = "1234";
    public const string HolderName = "山田 太郎";
    public const string BirthDate = "19800123";
    const string Module = "/usr/lib/softhsm/libsofthsm2.so";
    const string LoadPath = "/private/etc/e-gov_app/load_path/default.dat"; // where JPKIMacNativeInterop reads it

    static readonly Lazy<X509Certificate2> userCert = new(Make);
    public static X509Certificate2 UserCert => userCert.Value;

    [DllImport("libc")]
    static extern int setenv(string name, string value, int overwrite);

    static X509Certificate2 Make()
    {
        var dir = Directory.CreateTempSubdirectory("card").FullName;
        Directory.CreateDirectory(Path.Combine(dir, "tokens"));
        var conf = Path.Combine(dir, "softhsm2.conf");
        File.WriteAllText(conf, $"directories.tokendir = {dir}/tokens\nobjectstore.backend = file\nlog.level = ERROR\n");
        setenv("SOFTHSM2_CONF", conf, 1); // the module, loaded into this process, reads it

        using var key = RSA.Create(2048);
        var (user, ca) = Certificates(key);
        File.WriteAllText(Path.Combine(dir, "key.pem"), key.ExportPkcs8PrivateKeyPem());
        File.WriteAllBytes(Path.Combine(dir, "user.der"), user.RawData);
        File.WriteAllBytes(Path.Combine(dir, "ca.der"), ca.RawData);
        Run(conf, "softhsm2-util", "--init-token --free --label JPKI_TEST --so-pin 5678 --pin " + Pin);
        Run(conf, "softhsm2-util", $"--import {dir}/key.pem --token JPKI_TEST --label USERKEY --id 01 --pin {Pin}");
        foreach (var (file, label, id) in new[] { ("user.der", "USERCERT", "01"), ("ca.der", "CACERT", "02") })
            Run(conf, "pkcs11-tool", $"--module {Module} --token-label JPKI_TEST --login --pin {Pin} --write-object {dir}/{file} --type cert --label {label} --id {id}");

        Directory.CreateDirectory(Path.GetDirectoryName(LoadPath));
        File.WriteAllText(LoadPath, $"pathSign={Module}\npathAuth={Module}\n");
        return user;
    }

    /// <summary>
    /// A CA and the holder's certificate it issues for <paramref name="key"/>: the holder's name as its common
    /// name and the birth date as dateOfBirth in subjectDirectoryAttributes.
    /// </summary>
    public static (X509Certificate2 user, X509Certificate2 ca) Certificates(RSA key)
    {
        using var caKey = RSA.Create(2048);
        var caReq = new CertificateRequest("CN=Test CA, O=Test Authority, C=JP", caKey, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        caReq.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
        var ca = caReq.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(2));

        var w = new AsnWriter(AsnEncodingRules.DER);
        using (w.PushSequence())
        using (w.PushSequence())
        {
            w.WriteObjectIdentifier("1.3.6.1.5.5.7.9.1");
            using (w.PushSetOf())
                w.WriteGeneralizedTime(new DateTimeOffset(1980, 1, 23, 0, 0, 0, TimeSpan.Zero));
        }
        var req = new CertificateRequest($"CN={HolderName}, OU=Test, O=Test Holder, C=JP", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        req.CertificateExtensions.Add(new X509Extension("2.5.29.9", w.Encode(), false));
        var user = req.Create(ca, DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1), new byte[] { 1, 2, 3, 4 });
        return (user, ca);
    }

    static void Run(string conf, string tool, string args)
    {
        var psi = new ProcessStartInfo(tool, args) { RedirectStandardOutput = true, RedirectStandardError = true };
        psi.Environment["SOFTHSM2_CONF"] = conf;
        using var p = Process.Start(psi);
        var output = p.StandardOutput.ReadToEndAsync();
        var error = p.StandardError.ReadToEnd();
        p.WaitForExit();
        if (p.ExitCode != 0)
            throw new InvalidOperationException($"{tool} {args}: {output.Result}{error}");
    }
}
