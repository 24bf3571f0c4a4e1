// Stands in for the application portal server: the start-up and sign-in steps (Main.xaml.cs, the
// ProcessControlAdapter's callback link and the web view's start page).
//
//   GET  /recept/client-startup2/initsession  page whose <title> the client polls (Main.testOIDC)
//   GET  /recept/client-startup2/initkey      text/plain one-time key, JSESSIONID cookie set
//   GET  /recept/client-startup2/accept/{key} the sign-in page opened in the system browser: signs the
//                                             key's session in and answers 302 to the callback link
//                                             zentalio:///?oidc_callback=1&proc_id=..&group_id=..
//   HEAD/GET /recept/client-startup/          reachability check (toAP); 401 Basic when --basic-auth is set
//   GET  /recept/client-startup4/?proc_id=&group_id=  after the callback: 302 to the start page when the
//                                             session has signed in, 403 otherwise
//   GET  /recept/startup/?proc_id=&group_id=  the start page (remembers the chosen procedure)
using System.Text;

namespace PortalStandIn;

public static class StartupPages
{
    /// <summary>Main.testOIDC looks for this in the page title to take the sign-in route.</summary>
    public const string InitSessionTitle = "e-Gov電子申請 - クライアント起動";

    public static void Map(WebApplication app, Portal portal)
    {
        var b = Portal.Base;

        app.MapGet(b + "/client-startup2/initsession", (HttpContext ctx) =>
        {
            portal.Sessions.Ensure(ctx);
            return Portal.Page(InitSessionTitle, "<p>クライアントを起動しています。ブラウザでサインインしてください。</p>");
        });

        app.MapGet(b + "/client-startup2/initkey", (HttpContext ctx) =>
        {
            var s = portal.Sessions.Ensure(ctx);
            return Portal.Text(portal.Sessions.IssueKey(s));
        });

        app.MapGet(b + "/client-startup2/accept/{key}", (string key) =>
        {
            var s = portal.Sessions.RedeemKey(key);
            if (s == null)
            {
                return Portal.Page("サインイン - ポータル代替", "<p>このサインインの鍵は無効です（不明、使用済み、または期限切れ）。</p>", 404);
            }
            s.SignedIn = true;
            return Results.Redirect(CallbackLink(s));
        });

        app.MapMethods(b + "/client-startup/", ["GET", "HEAD"], (HttpContext ctx) =>
        {
            if (portal.BasicAuth != null && !HasBasicCredentials(ctx.Request, portal.BasicAuth))
            {
                ctx.Response.Headers.WWWAuthenticate = "Basic realm=\"portal\"";
                return Portal.Text("credentials required", 401);
            }
            return Portal.Page("ポータル代替", "<p>ポータルに接続できます。</p>");
        });

        app.MapGet(b + "/client-startup4/", (HttpContext ctx, string? proc_id, string? group_id) =>
        {
            var s = portal.Sessions.Find(ctx);
            if (s == null || !s.SignedIn)
            {
                return Portal.Page("サインイン - ポータル代替", "<p>サインインしていません。</p>", 403);
            }
            Remember(s, proc_id, group_id, portal.Catalog);
            return Results.Redirect($"{b}/startup/?proc_id={Uri.EscapeDataString(s.ProcId ?? "")}&group_id={Uri.EscapeDataString(s.GroupId ?? "")}");
        });

        app.MapGet(b + "/startup/", (HttpContext ctx, string? proc_id, string? group_id) =>
        {
            var s = portal.Sessions.Ensure(ctx);
            if (!string.IsNullOrEmpty(proc_id) && !portal.Catalog.Exists(proc_id))
            {
                return Portal.Page("ポータル代替", $"<p>手続 {Portal.H(proc_id)} はありません。</p>", 404, s.Csrf);
            }
            Remember(s, proc_id, group_id, portal.Catalog);
            var body = new StringBuilder();
            body.Append($"<p id=\"signed-in\">{(s.SignedIn ? "サインイン済み" : "未サインイン")}</p>");
            body.Append($"<p>手続: <span id=\"proc_id\">{Portal.H(s.ProcId)}</span> グループ: <span id=\"group_id\">{Portal.H(s.GroupId)}</span></p><ul>");
            foreach (var id in portal.Catalog.Ids())
            {
                body.Append($"<li><a href=\"{b}/startup/?proc_id={Uri.EscapeDataString(id)}\">{Portal.H(id)}</a></li>");
            }
            body.Append("</ul>");
            return Portal.Page("ポータル代替 - 開始", body.ToString(), 200, s.Csrf);
        });
    }

    /// <summary>The custom-scheme link that AppDelegate.OpenUrl receives once the browser has signed in.</summary>
    static string CallbackLink(Session s) =>
        $"zentalio:///?oidc_callback=1&proc_id={Uri.EscapeDataString(s.ProcId ?? "")}&group_id={Uri.EscapeDataString(s.GroupId ?? "")}";

    /// <summary>Keeps the procedure (one this portal serves) and group the user is on.</summary>
    static void Remember(Session s, string? procId, string? groupId, Catalog catalog)
    {
        if (catalog.Exists(procId)) s.ProcId = procId;
        if (!string.IsNullOrEmpty(groupId)) s.GroupId = groupId;
    }

    static bool HasBasicCredentials(HttpRequest req, string expected)
    {
        string? auth = req.Headers.Authorization;
        if (auth == null || !auth.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase)) return false;
        try
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(auth[6..].Trim())) == expected;
        }
        catch (FormatException)
        {
            return false;
        }
    }
}
