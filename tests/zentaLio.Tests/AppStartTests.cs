/*
 * Drives the running app through start-up: the browser sign-in round trip against the test portal,
 * the reachability check against a local listener that answers HEAD with a chosen status, and a
 * link that asks for a new window. The tests share the app's main web view and Main.TargetUrl. The
 * collection attribute keeps them from running in parallel with the other classes of the
 * TestProgram collection, and the check test restores the target address in finally.
 */
using System.Net;
using CommunityToolkit.Maui.Views;
using Foundation;
using UIKit;
using WebKit;
using zentaLio.application.common;
using zentaLio.shim;
using Xunit;
using static zentaLio.Tests.TestProgram;

namespace zentaLio.Tests;

[Collection(nameof(TestProgram))]
public class AppStartTests
{
    /// <summary>
    /// Waits until the main web view's address contains part, and gives that address.
    /// </summary>
    static string WaitForUrl(string part) => WaitFor(() => MainWebView.Url?.AbsoluteString is string u && u.Contains(part) ? u : null);

    [Fact]
    public void StartsOnThePortalAndSignsInThroughTheBrowserCallback()
    {
        Assert.All(new[] { AppliCommonUtility.CLIENT_MANAGE_SAVED_FOLDER, AppliCommonUtility.CLIENT_WORK_FOLDER, AppliCommonUtility.CLIENT_LOG_FOLDER },
            d => Assert.True(Directory.Exists(d), d));
        Assert.IsType<dalraRenWebView>(MainWebView);
        // the start page (initsession) leads to the sign-in: the browser is opened on accept/{key};
        // the test plays the browser and the user
        var accept = WaitFor(() => { lock (OpenedInBrowser) return OpenedInBrowser.FirstOrDefault(u => u.Contains("/client-startup2/accept/")); });
        using var browser = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
        var signedIn = browser.GetAsync(accept).Result;
        // Hands the callback link to the app as the system browser would; the test passes once the
        // view reaches the start page.
        Assert.True(UIApplication.SharedApplication.OpenUrl(new NSUrl(signedIn.Headers.Location.OriginalString)));
        WaitForUrl(PortalUrl + "/recept/startup/");
    }

    [Theory]
    [InlineData(HttpStatusCode.OK, null)]
    [InlineData(HttpStatusCode.Unauthorized, typeof(LoginForm))]
    [InlineData(HttpStatusCode.ProxyAuthenticationRequired, typeof(ProxyAuthForm))]
    public void ApCheckGoesOnOrAsksForCredentials(HttpStatusCode answer, Type form)
    {
        using var ap = new HttpListener();
        var url = $"http://127.0.0.1:{FreePort()}/recept";
        ap.Prefixes.Add(url + "/");
        ap.Start();
        var heads = 0;
        // A fresh 32-hex-digit value each run, so a match in user defaults can only come from this
        // run's cookie.
        var terminal = Guid.NewGuid().ToString("N");
        _ = Task.Run(async () =>
        {
            while (ap.IsListening)
            {
                var ctx = await ap.GetContextAsync();
                if (ctx.Request.HttpMethod == "HEAD") heads++;
                // Only HEAD, the reachability check, gets the theory's status; the page load
                // itself always gets 200.
                ctx.Response.StatusCode = ctx.Request.HttpMethod == "HEAD" ? (int)answer : 200;
                ctx.Response.AppendHeader("Set-Cookie", "dalraRenTerminal=" + terminal + "; Path=/");
                if (answer == HttpStatusCode.Unauthorized) ctx.Response.AddHeader("WWW-Authenticate", "Basic realm=\"ap\"");
                if (answer == HttpStatusCode.ProxyAuthenticationRequired) ctx.Response.AddHeader("Proxy-Authenticate", "Basic realm=\"proxy\"");
                ctx.Response.Close();
            }
        });
        var target = Main.TargetUrl;
        try
        {
            Main.TargetUrl = url;
            OnMain(() => Main.Instance.NavigateToUrl(url + "/startup/"));
            if (form == null)
            {
                WaitForUrl(url + "/startup/");
                Assert.Equal(1, heads);
                // the loaded page's terminal cookie is kept for the next start
                WaitFor(() => NSUserDefaults.StandardUserDefaults.StringForKey("dalraRen_dalraRenTerminal_Value") == terminal);
                return;
            }
            var popup = WaitFor(() => Popup.Current);
            Assert.IsType(form, popup);
            // Cancels the credential form so the popup does not stay open into the next test.
            OnMain(() => ((Popup<UIResult>)popup).CloseAsync(UIResult.Canceled));
        }
        finally
        {
            Main.TargetUrl = target;
        }
    }

    [Fact]
    public void NewWindowLinkOpensInTheBrowserAndTheViewStaysOnItsPage()
    {
        var view = MainWebView;
        // The address shown once loading has stopped; the new-window link must leave it unchanged.
        var shown = WaitFor(() => view.IsLoading ? null : view.Url?.AbsoluteString);
        var link = PortalUrl + "/recept/startup/?window=new";
        // the user clicks a target="_blank" link (or the page calls window.open)
        view.ActivateLink(new NSUrl(link), targetsNewWindow: true);
        // The navigation must settle within 30 seconds, and Opened then checks that the link went
        // to the browser.
        Assert.True(view.NavigationTask.Wait(TimeSpan.FromSeconds(30)));
        Assert.True(Opened(link));
        Assert.Equal(shown, WaitFor(() => view.Url?.AbsoluteString));
        // the program goes on
        Assert.NotNull(WaitFor(() => UIApplication.SharedApplication));
    }
}
