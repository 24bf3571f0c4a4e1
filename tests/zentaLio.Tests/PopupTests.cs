/*
 * Drives the popups the program shows as a user would. It sets Entry text and sends button clicks
 * on the main thread, then polls Popup.Current until the expected form appears. Calls that block
 * until a popup closes run on a worker task, so the test can fill the form while the call waits.
 * Each test then checks what that call or the form returns. Tests share the TestProgram
 * collection, and any static hook a test sets is reset in finally.
 */
using System.Reflection;
using CommunityToolkit.Maui.Views;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Hosting;
using Microsoft.Maui.Storage;
using Xunit;
using zentaLio.shim;

namespace zentaLio.Tests;

/// <summary>Plays the user at the screens the program opens: fills their fields and clicks their buttons.</summary>
[Collection(nameof(TestProgram))]
public class PopupTests
{
    /// <summary>
    /// UI controls are touched only through the main thread; every action on a form goes through
    /// here.
    /// </summary>
    static Task On(Action a) => MainThread.InvokeOnMainThreadAsync(a);

    static void Type(Element e, string name, string text) => e.FindByName<Entry>(name).Text = text;

    static void Click(Element e, string name) => e.FindByName<Button>(name).SendClicked();

    /// <summary>
    /// Polls done on the main thread every 10 ms; after 1000 failed polls, about ten seconds, it
    /// throws a TimeoutException carrying what.
    /// </summary>
    static async Task Until(Func<bool> done, string what)
    {
        // The condition is evaluated before each wait, so a popup that is already showing returns
        // at once without any delay.
        for (var i = 0; !await MainThread.InvokeOnMainThreadAsync(done); i++, await Task.Delay(10))
            if (i == 1000) throw new TimeoutException(what);
    }

    /// <summary>
    /// Waits until the current popup is a T, then returns it so its named controls can be found.
    /// </summary>
    static async Task<Popup> Shown<T>()
    {
        await Until(() => Popup.Current is T, typeof(T).Name + " is shown");
        return Popup.Current;
    }

    [Theory]
    [InlineData(false, "ok")]
    [InlineData(true, "OkBtn")]
    [InlineData(true, "CancleBtn")]
    public async Task AuthBoxGivesWhatWasTyped(bool proxy, string button)
    {
        // InputAuthBox only returns once the popup closes, so it runs on a worker task and its out
        // values are packed into a tuple for the final assert.
        var box = Task.Run(() => (ShimMethods.GetUICaller().InputAuthBox("認証", proxy, out var u, out var p, out var s), u, p, s));
        // A proxy request opens ProxyAuthForm, which has its own entry names and a checkbox;
        // otherwise LoginForm opens.
        var form = proxy ? await Shown<ProxyAuthForm>() : await Shown<LoginForm>();
        await On(() =>
        {
            Type(form, proxy ? "UsernameEntry" : "username", "user");
            Type(form, proxy ? "PasswordEntry" : "password", "pass");
            if (proxy) form.FindByName<CheckBox>("CheckBox").IsChecked = true;
            Click(form, button);
        });
        // Cancelling is expected to give empty user and password and a false flag; OK gives the
        // typed text, and the flag is true only for the proxy form, whose checkbox was ticked.
        var ok = button != "CancleBtn";
        Assert.Equal((ok ? UIResult.OK : UIResult.Canceled, ok ? "user" : "", ok ? "pass" : "", ok && proxy), await box);
    }

    [Fact]
    public async Task PasswordFormGivesThePin()
    {
        var form = new PasswordForm("PIN");
        // ShowPopupResultAsync is started on the main thread and its task is kept, so the result
        // can be awaited after the form is filled.
        var shown = MainThread.InvokeOnMainThreadAsync(() => MauiCompat.MainPage.ShowPopupResultAsync(form));
        await Shown<PasswordForm>();
        await On(() => { Type(form, "pinBox", "1234"); Click(form, "ok"); });
        Assert.Equal(UIResult.OK, await shown);
        Assert.Equal("1234", form.PinCode);
    }

    [Fact]
    public async Task CertSelectWindowOpensPfxWithItsPassword()
    {
        // MakePfx writes a PFX with this common name into a fresh temp folder; the finally deletes
        // that whole folder.
        var pfx = TestProgram.MakePfx(Directory.CreateTempSubdirectory("cert").FullName, "zentaLio test");
        // The file chooser is replaced so the Select button returns the PFX without a real picker;
        // it is reset to null in finally for the other tests.
        MacCatalystFilePicker.Chooser = (_, _) => Task.FromResult(new[] { pfx });
        try
        {
            var caller = ShimMethods.GetUICaller();
            var window = (CertSelectWindow)caller.CertSelectWindow();
            // ShowDialog waits until the window closes, so it runs on a worker task.
            var dialog = Task.Run(() => caller.ShowDialog(window));
            await Shown<CertSelectWindow>();
            await On(() => Click(window, "BtnSelect"));
            // The password panel only becomes visible after the file is chosen, so typing must
            // wait for it.
            await Until(() => window.FindByName<Frame>("CertSelectPassInputPanel").IsVisible, "password panel is shown");
            await On(() => { Type(window, "CertSelectPassInputEntry", "secret"); Click(window, "CertSelectPassOKButton"); });
            // Entering the password opens the certificate's information window, whose subject is
            // checked before its single button is clicked to close it.
            var info = await Shown<CertificateInfoWindow>();
            await On(() =>
            {
                Assert.Equal("zentaLio test", info.FindByName<Label>("subjectCommonName").Text);
                info.GetVisualTreeDescendants().OfType<Button>().Single().SendClicked();
            });
            Assert.Equal(UIResult.OK, await dialog);
            Assert.Equal("CN=zentaLio test", window.cert.Subject);
        }
        finally
        {
            MacCatalystFilePicker.Chooser = null;
            Directory.Delete(Path.GetDirectoryName(pfx), true);
        }
    }
}
