// Stands in for the application portal server: the smartphone signature (DigitalSignatureAuthAppli).
//
//   POST /recept/digital-auth/start-sign   form: data (base64 of the canonical SignedInfo), targetProcId,
//        dispProcName -> JSON {authorization_url, sign_transaction_id, wait_time_ms, max_retries,
//        poll_interval_ms}; a refused request answers 400 JSON {"error": message}
//   GET  /recept/digital-auth/authorize/{id}   the page the authorization URL opens (the phone): shows what
//        is to be signed, with approve / refuse buttons
//   POST /recept/digital-auth/authorize/{id}   form decision=approve|refuse: approve signs the received
//        SignedInfo with RSA-SHA256 (PKCS#1 v1.5) with the portal's own key (store/signer.pfx, a
//        self-signed certificate made on first use)
//   GET  /recept/digital-auth/poll?signTransactionId=  -> JSON {Signature, Certificate, IsError}: both null
//        while waiting; base64 signature value and DER certificate once signed; IsError with the message
//        in Certificate (where the client reads it) when refused or unknown
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using System.Xml;

namespace PortalStandIn;

public static class DigitalAuth
{
    const string DsigNs = "http://www.w3.org/2000/09/xmldsig#";
    const string RsaSha256 = "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256";
    static readonly JsonSerializerOptions Exact = new() { PropertyNamingPolicy = null };

    sealed class Transaction
    {
        public required byte[] Data { get; init; }
        public required string TargetProcId { get; init; }
        public required string DispProcName { get; init; }
        public string? Signature { get; set; }
        public string? Refused { get; set; }
    }

    static readonly ConcurrentDictionary<string, Transaction> transactions = new();
    static readonly Lock signerLock = new();
    static X509Certificate2? signer;

    public static void Map(WebApplication app, Portal portal)
    {
        var b = Portal.Base + "/digital-auth";

        app.MapPost(b + "/start-sign", async (HttpRequest req) =>
        {
            var form = await req.ReadFormAsync();
            byte[] data;
            try { data = Convert.FromBase64String(form["data"].ToString()); }
            catch (FormatException) { return Error("署名対象データが不正です。"); }
            var problem = CheckSignedInfo(data);
            if (problem != null) return Error(problem);

            var id = Sessions.NewId();
            transactions[id] = new Transaction
            {
                Data = data, TargetProcId = form["targetProcId"].ToString(), DispProcName = form["dispProcName"].ToString(),
            };
            var origin = $"{req.Scheme}://{req.Host}";
            return Results.Json(new Dictionary<string, string>
            {
                ["authorization_url"] = $"{origin}{b}/authorize/{id}",
                ["sign_transaction_id"] = id,
                ["wait_time_ms"] = "1000",
                ["max_retries"] = "120",
                ["poll_interval_ms"] = "1000",
            });
        });

        app.MapGet(b + "/authorize/{id}", (string id) =>
        {
            if (!transactions.TryGetValue(id, out var t)) return Portal.Page("署名 - ポータル代替", "<p>この署名要求はありません。</p>", 404);
            var state = t.Signature != null ? "署名済み" : t.Refused != null ? "拒否済み" : "署名待ち";
            return Portal.Page("署名 - ポータル代替",
                $"<p>手続: {Portal.H(t.DispProcName)} ({Portal.H(t.TargetProcId)})</p>"
                + $"<p>署名対象 (SHA-256): <code>{Convert.ToHexStringLower(SHA256.HashData(t.Data))}</code></p>"
                + $"<p id=\"state\">{state}</p>"
                + $"<form method=\"post\"><button name=\"decision\" value=\"approve\">署名する</button>"
                + "<button name=\"decision\" value=\"refuse\">拒否する</button></form>");
        });

        app.MapPost(b + "/authorize/{id}", async (string id, HttpRequest req) =>
        {
            if (!transactions.TryGetValue(id, out var t)) return Portal.Page("署名 - ポータル代替", "<p>この署名要求はありません。</p>", 404);
            var decision = (await req.ReadFormAsync())["decision"].ToString();
            lock (t)
            {
                if (t.Signature == null && t.Refused == null)
                {
                    if (decision == "approve")
                    {
                        using var key = Signer(portal).GetRSAPrivateKey()!;
                        t.Signature = Convert.ToBase64String(key.SignData(t.Data, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
                    }
                    else if (decision == "refuse")
                    {
                        t.Refused = "利用者が署名を拒否しました。";
                    }
                    else
                    {
                        return Portal.Page("署名 - ポータル代替", "<p>decision は approve か refuse です。</p>", 400);
                    }
                }
            }
            return Portal.Page("署名 - ポータル代替", $"<p id=\"state\">{(t.Signature != null ? "署名済み" : "拒否済み")}</p>");
        });

        app.MapGet(b + "/poll", (string? signTransactionId) =>
        {
            if (signTransactionId == null || !transactions.TryGetValue(signTransactionId, out var t))
            {
                return Results.Json(new { Signature = (string?)null, Certificate = "署名要求がありません。", IsError = true }, Exact);
            }
            lock (t)
            {
                if (t.Refused != null) return Results.Json(new { Signature = (string?)null, Certificate = t.Refused, IsError = true }, Exact);
                if (t.Signature == null) return Results.Json(new { Signature = (string?)null, Certificate = (string?)null, IsError = false }, Exact);
                return Results.Json(new { t.Signature, Certificate = Convert.ToBase64String(Signer(portal).RawData), IsError = false }, Exact);
            }
        });
    }

    static IResult Error(string message) => Results.Json(new Dictionary<string, string> { ["error"] = message }, statusCode: 400);

    /// <summary>Null when the data is a canonical ds:SignedInfo asking for RSA-SHA256 (what this signer makes).</summary>
    static string? CheckSignedInfo(byte[] data)
    {
        var doc = new XmlDocument { XmlResolver = null };
        try { doc.Load(XmlReader.Create(new MemoryStream(data), new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit })); }
        catch (XmlException) { return "署名対象データが XML ではありません。"; }
        var root = doc.DocumentElement!;
        if (root.LocalName != "SignedInfo" || root.NamespaceURI != DsigNs) return "署名対象データが SignedInfo ではありません。";
        var ns = new XmlNamespaceManager(doc.NameTable);
        ns.AddNamespace("ds", DsigNs);
        var method = root.SelectSingleNode("ds:SignatureMethod/@Algorithm", ns)?.Value;
        return method == RsaSha256 ? null : $"署名方式 {method} には対応していません。";
    }

    /// <summary>The portal's signing certificate with its key, made once and kept in the store.</summary>
    static X509Certificate2 Signer(Portal portal)
    {
        lock (signerLock)
        {
            if (signer != null) return signer;
            var path = portal.Store("signer.pfx");
            if (!File.Exists(path))
            {
                using var rsa = RSA.Create(2048);
                var req = new CertificateRequest("CN=Portal stand-in signer, O=stubs/portal", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                req.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.NonRepudiation, true));
                using var made = req.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(2));
                File.WriteAllBytes(path, made.Export(X509ContentType.Pfx));
            }
            return signer = X509CertificateLoader.LoadPkcs12FromFile(path, null, X509KeyStorageFlags.Exportable);
        }
    }
}
