// Stands in for the application portal server: its sessions. A session is named by the JSESSIONID cookie
// (the cookie the client's ProxyUtil and web-view handler carry) and remembers whether it has signed in,
// which procedure the user is on, and the one-time keys of the sign-in step.
using System.Collections.Concurrent;
using System.Security.Cryptography;

namespace PortalStandIn;

public sealed class Session
{
    public required string Id { get; init; }
    /// <summary>Served in each page's &lt;meta name="_csrf"&gt; (where the client's getCsrfToken looks).</summary>
    public string Csrf { get; } = Sessions.NewId();
    public bool SignedIn { get; set; }
    public string? ProcId { get; set; }
    public string? GroupId { get; set; }
}

public sealed class Sessions
{
    public const string Cookie = "JSESSIONID";
    static readonly TimeSpan KeyLifetime = TimeSpan.FromMinutes(10);

    readonly ConcurrentDictionary<string, Session> sessions = new();
    readonly ConcurrentDictionary<string, (string SessionId, DateTime Issued)> keys = new();

    public static string NewId() => Convert.ToHexString(RandomNumberGenerator.GetBytes(16));

    /// <summary>The session the request's JSESSIONID names, or null.</summary>
    public Session? Find(HttpContext ctx) =>
        ctx.Request.Cookies.TryGetValue(Cookie, out var id) && id != null && sessions.TryGetValue(id, out var s) ? s : null;

    /// <summary>The request's session, made (and its cookie set) when there is none. The cookie is always sent.</summary>
    public Session Ensure(HttpContext ctx)
    {
        var s = Find(ctx);
        if (s == null)
        {
            s = new Session { Id = NewId() };
            sessions[s.Id] = s;
        }
        ctx.Response.Cookies.Append(Cookie, s.Id, new CookieOptions { Path = "/", HttpOnly = true });
        return s;
    }

    /// <summary>A one-time key that signs the session in when its accept link is opened.</summary>
    public string IssueKey(Session s)
    {
        var key = NewId();
        keys[key] = (s.Id, DateTime.UtcNow);
        return key;
    }

    /// <summary>The session the key was issued to, once; null for an unknown, used or expired key.</summary>
    public Session? RedeemKey(string key)
    {
        if (!keys.TryRemove(key, out var k) || DateTime.UtcNow - k.Issued > KeyLifetime) return null;
        return sessions.TryGetValue(k.SessionId, out var s) ? s : null;
    }
}
