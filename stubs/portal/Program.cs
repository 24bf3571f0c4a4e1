// Stands in for the application portal server that the client (src/) talks to: a small ASP.NET Core app,
// bound to 127.0.0.1, with only the endpoints the client code requests. Each endpoint does its work for
// real: form packages are zipped from data/ at request time, what is sent is stored under the store
// folder, and documents are served from what was stored.
//
//   dotnet run --project stubs/portal -- --urls http://127.0.0.1:5080
//       [--data DIR]                  procedures to serve (default: data/ next to the program)
//       [--store DIR]                 where sent data is kept (default: a new folder under the temp folder)
//       [--basic-auth USER:PASSWORD]  /recept/client-startup/ answers 401 (Basic) until these arrive
// The same settings can be given as PORTAL_DATA, PORTAL_STORE and PORTAL_BASIC_AUTH.
using System.Net;
using PortalStandIn;

var builder = WebApplication.CreateBuilder(args);
string? Setting(string name) => builder.Configuration[name]
    ?? Environment.GetEnvironmentVariable("PORTAL_" + name.Replace('-', '_').ToUpperInvariant());

// Loopback only: the stand-in is never reachable from another machine.
var urls = builder.Configuration["urls"];
if (string.IsNullOrEmpty(urls))
{
    urls = "http://127.0.0.1:5080";
    builder.WebHost.UseUrls(urls);
}
foreach (var url in urls.Split(';', StringSplitOptions.RemoveEmptyEntries))
{
    if (!Uri.TryCreate(url.Trim(), UriKind.Absolute, out var u) || u.Host != "127.0.0.1")
    {
        Console.Error.WriteLine($"portal: only http://127.0.0.1:PORT may be bound, not {url}");
        return 2;
    }
}
builder.WebHost.ConfigureKestrel(k => k.Limits.MaxRequestBodySize = null);
builder.Logging.SetMinimumLevel(LogLevel.Warning);

var portal = new Portal(
    Setting("data") ?? Path.Combine(AppContext.BaseDirectory, "data"),
    Setting("store") ?? Path.Combine(Path.GetTempPath(), "portal-store-" + Guid.NewGuid().ToString("N")[..8]),
    Setting("basic-auth"));

var app = builder.Build();
StartupPages.Map(app, portal);
FormPackages.Map(app, portal);
Applications.Map(app, portal);
CloudData.Map(app, portal);
DigitalAuth.Map(app, portal);

app.Lifetime.ApplicationStarted.Register(() =>
    Console.WriteLine($"portal: listening on {urls}; data {portal.DataDir} ({string.Join(", ", portal.Catalog.Ids())}); store {portal.StoreDir}"
        + (portal.BasicAuth != null ? "; /recept/client-startup/ needs Basic credentials" : "")));
app.Run();
return 0;

namespace PortalStandIn
{
    /// <summary>What every endpoint shares: the folders, the sessions and the procedures served.</summary>
    public sealed class Portal
    {
        public const string Base = "/recept";

        public string DataDir { get; }
        public string StoreDir { get; }
        /// <summary>"user:password" that /recept/client-startup/ asks for, or null (no auth).</summary>
        public string? BasicAuth { get; }
        public Sessions Sessions { get; } = new();
        public Catalog Catalog { get; }

        public Portal(string dataDir, string storeDir, string? basicAuth)
        {
            DataDir = Path.GetFullPath(dataDir);
            StoreDir = Path.GetFullPath(storeDir);
            BasicAuth = string.IsNullOrEmpty(basicAuth) ? null : basicAuth;
            Directory.CreateDirectory(StoreDir);
            Catalog = new Catalog(DataDir);
        }

        public string Store(params string[] parts) => Path.Combine([StoreDir, .. parts]);

        /// <summary>A plain HTML page (UTF-8).</summary>
        public static IResult Page(string title, string body, int status = 200, string? csrf = null) =>
            Results.Content(
                "<!DOCTYPE html>\n<html><head><meta charset=\"utf-8\">"
                + (csrf != null ? $"<meta name=\"_csrf\" content=\"{WebUtility.HtmlEncode(csrf)}\">" : "")
                + $"<title>{WebUtility.HtmlEncode(title)}</title></head>\n<body>{body}</body></html>\n",
                "text/html; charset=utf-8", System.Text.Encoding.UTF8, status);

        public static string H(string? s) => WebUtility.HtmlEncode(s ?? "");

        public static IResult Text(string text, int status = 200) =>
            Results.Text(text, "text/plain; charset=utf-8", System.Text.Encoding.UTF8, status);

        /// <summary>
        /// A file name the client sends in a header as an RFC 2047 encoded-word ("=?utf-8?B?...?="), or
        /// plain. Null unless it is a bare file name (no folder parts).
        /// </summary>
        public static string? HeaderFileName(HttpRequest req, string header)
        {
            string? value = req.Headers[header];
            if (string.IsNullOrEmpty(value)) return null;
            var m = System.Text.RegularExpressions.Regex.Match(value, @"^=\?utf-8\?B\?([A-Za-z0-9+/=]*)\?=$",
                System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            if (m.Success)
            {
                try { value = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(m.Groups[1].Value)); }
                catch (FormatException) { return null; }
            }
            return IsFileName(value) ? value : null;
        }

        public static bool IsFileName(string? name) =>
            !string.IsNullOrEmpty(name) && name.Length <= 200 && name != "." && name != ".."
            && name.IndexOfAny(['/', '\\', '\0']) < 0 && name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
    }
}
