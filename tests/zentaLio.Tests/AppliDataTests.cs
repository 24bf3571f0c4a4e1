using System.Collections.Concurrent;
using System.Text.Json;
using System.Text.RegularExpressions;
using CommunityToolkit.Maui.Storage;
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.Storage;
using WebKit;
using Xunit;
using Xunit.Abstractions;
using zentaLio.application.common;
using static zentaLio.Tests.TestProgram;

namespace zentaLio.Tests;

/// <summary>Save, load and sign an application: the page's calls through ClientApi, the popups played as the user.</summary>
[Collection(nameof(TestProgram))]
public class AppliDataTests : IDisposable
{
    const string Proc = "900A000000000100";
    readonly WorkData work = new();
    readonly BlockingCollection<string> replies = new();
    readonly ConcurrentQueue<string> scripts = new();
    readonly ITestOutputHelper output;

    public AppliDataTests(ITestOutputHelper output)
    {
        this.output = output;
        WKWebView.ScriptHandler = (webView, script) =>
        {
            scripts.Enqueue(script);
            if (script.StartsWith("F3egclMessageEventListenerMac(")) { replies.Add(script); return true; }
            if (script.Contains("partAmendSoapFlag")) return "false";
            if (script.Contains("_csrf")) return "csrf";
            if (script.StartsWith("F3egclCallSetXMLDoc(")) return 0;
            return WKWebView.DefaultScriptResult(webView, script);
        };
    }

    public void Dispose()
    {
        WKWebView.ScriptHandler = null;
        work.Dispose();
    }

    /// <summary>Calls a page function through the bridge and gives its answer (the reply's second element).</summary>
    JsonElement Call(string name, params object[] args)
    {
        Assert.True(MainWebView.PostMessage("F3egclPostMessage", JsonSerializer.Serialize(args.Prepend(name))).Wait(TimeSpan.FromSeconds(30)));
        while (replies.TryTake(out var script, TimeSpan.FromSeconds(60)))
        {
            var text = JsonSerializer.Deserialize<string>(Regex.Match(script, "^F3egclMessageEventListenerMac\\((\".*\")\\);$").Groups[1].Value);
            var reply = JsonDocument.Parse(text).RootElement;
            if (reply[0].GetString() == name) return reply[1].Clone();
        }
        throw new TimeoutException(name);
    }

    /// <summary>Starts an application of the portal's sample procedure as the page does.</summary>
    void InitAppli()
    {
        var page = PortalUrl + "/recept/startup/?proc_id=" + Proc;
        OnMain(() => Main.Instance.NavigateToUrl(page));
        WaitFor(() => MainWebView.Url?.AbsoluteString == page);
        Call("F3egclInitAppli_initAppli", work.Id, List, "001", "false", "0", Proc, "kousei.xml", Proc + "001_01.xml", "", "", Proc, Proc + "001_01.xml");
        Assert.True(File.Exists(work.Proc(Proc, Proc + "001_01.xml")));
    }

    /// <summary>The page's list of the application's procedures: the sample procedure with its one form.</summary>
    static readonly string List = JsonSerializer.Serialize(new[] { new { normalOrSendProcId = Proc, procId = Proc, actionType = "1", fabFileName = "kousei.xml",
            tagMappingFileName = Proc + "_tagmapping.xml", dispProcName = "試験手続", signType = "1",
            formInfoList = new[] { new { procId = Proc, formId = Proc + "001", formVersion = "0001", formName = "見本申請書", formFileName = Proc + "001_01.xml" } } } });

    /// <summary>Runs a page call whose popups the test plays meanwhile.</summary>
    Task<JsonElement> Start(string name, params object[] args) => Task.Run(() => Call(name, args));

    static T Shown<T>() where T : Popup => WaitFor(() => Popup.Current as T);

    /// <summary>Saves the application as the user does at the SaveData popup: to a folder, a file name and a password.</summary>
    string SaveAs(string name, string password)
    {
        var folder = Directory.CreateDirectory(Path.Combine(work.Temp, "saved")).FullName;
        FolderPicker.Chooser = (_, _) => Task.FromResult(folder);
        try
        {
            var saved = Start("F3egclFileManageAppli_SaveApplication", work.Id, Proc, Proc, "false");
            var window = Shown<SaveData>();
            OnMain(() =>
            {
                window.FindByName<RadioButton>("chk_RadioButton2_Pc").IsChecked = true;
                Click(window.FindByName<Button>("btnChangeSavePath"));
            });
            WaitFor(() => window.FindByName<Entry>("tbSavePath_Pc").Text == folder);
            OnMain(() =>
            {
                window.FindByName<Entry>("tbFileName_Pc").Text = name;
                window.FindByName<CheckBox>("cbPassword_Pc").IsChecked = true;
                window.FindByName<Entry>("tbPassword_Pc").Text = password;
                Click(window.FindByName<Button>("btnSave_Pc"));
            });
            var done = Shown<SaveDataDone>();
            OnMain(() => Click(done.FindByName<Button>("btnMyPage")));
            Assert.Equal(0, saved.Result.GetProperty("procStatus").GetInt32());
            return Directory.GetFiles(folder).Single();
        }
        finally
        {
            FolderPicker.Chooser = null;
        }
    }

    /// <summary>The user at the LoadApplication page: picks the saved file, types its password and loads.</summary>
    static LoadApplicationForMac LoadAs(string file, string password)
    {
        var page = WaitFor(() => Shell.Current.Navigation.ModalStack.LastOrDefault() as LoadApplicationForMac);
        MacCatalystFilePicker.Chooser = (_, _) => Task.FromResult(new[] { file });
        try
        {
            OnMain(() =>
            {
                page.FindByName<RadioButton>("chk_RadioButton2").IsChecked = true;
                Click(page.GetVisualTreeDescendants().OfType<Button>().Single(b => b.Text == "変更"));
            });
            WaitFor(() => page.FindByName<Entry>("tbFileName").Text == Path.GetFileName(file));
        }
        finally
        {
            MacCatalystFilePicker.Chooser = null;
        }
        OnMain(() =>
        {
            page.FindByName<Entry>("tbPassword").Text = password;
            Click(page.GetVisualTreeDescendants().OfType<Button>().Single(b => b.Text == "読込"));
        });
        return page;
    }

    [Fact]
    public void LoadApplicationImportsTheSavedDataAndThePageRestartsOnIt()
    {
        InitAppli();
        var file = SaveAs("data", "pass1234");
        Directory.Delete(AppliCommonUtility.getIdentifierFolderPath(work.Id), true);
        var loaded = Start("F3egclFileManageAppli_LoadApplication");
        var page = LoadAs(file, "wrongpass");
        Assert.Equal("読込処理に失敗しました。", WaitFor(() => page.FindByName<Label>("tbErrorMessageArea").Text is { Length: > 0 } t ? t : null));
        LoadAs(file, "pass1234");
        Assert.Equal(0, loaded.Result.GetInt32());
        // the page is told the imported identifier and its configuration information, and restarts on it
        var load = WaitFor(() => scripts.FirstOrDefault(s => s.StartsWith("loadInputApplication(")));
        Assert.Contains(work.Id + ";;;kousei.xml___" + Proc + "___", load);
        Assert.True(File.Exists(work.Proc(Proc, Proc + "001_01.xml")));
        scripts.Clear();
        Call("F3egclInitAppli_initAppli", work.Id, List, "001", "false", "2", Proc, "kousei.xml", Proc + "001_01.xml", "", "", Proc, Proc + "001_01.xml");
        Assert.Contains(scripts, s => s.StartsWith("F3egclCallSetXMLDoc(") && s.Contains(Proc + "001"));
    }

    [Fact]
    public void SaveApplicationWritesTheEncryptedData()
    {
        InitAppli();
        var file = SaveAs("data", "pass1234");
        Assert.Equal("data.zip", Path.GetFileName(file));
        using var zip = new ICSharpCode.SharpZipLib.Zip.ZipFile(file) { Password = "pass1234" };
        var kousei = zip.Cast<ICSharpCode.SharpZipLib.Zip.ZipEntry>().Single(e => e.Name.EndsWith(Proc + "/kousei.xml"));
        Assert.True(kousei.IsCrypted);
        Assert.Contains("<構成情報", new StreamReader(zip.GetInputStream(kousei)).ReadToEnd());
    }
}
