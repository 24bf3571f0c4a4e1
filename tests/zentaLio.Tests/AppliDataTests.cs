/*
 * Exercises saving, loading and signing an application through the page bridge, with the test
 * playing both the page and the user. The constructor installs a static script handler that
 * records every script the program evaluates, queues F3egclMessageEventListenerMac replies for
 * Call to read, and answers a few page queries with fixed values; Dispose removes the handler and
 * the work data. A test starts a page call on a pool thread with Start, plays the popups through
 * OnMain, and reads the task's Result only after answering them. Each picker is replaced for one
 * step and reset in finally.
 */
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;
using System.Text.Json;
using CommunityToolkit.Maui.Storage;
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.Storage;
using WebKit;
using Xunit;
using zentaLio.application.common;
using zentaLio.application.windsys;
using static zentaLio.Tests.TestProgram;

namespace zentaLio.Tests;

/// <summary>Save, load and sign an application: the page's calls through ClientApi, the popups played as the user.</summary>
[Collection(nameof(TestProgram))]
public class AppliDataTests : IDisposable
{
    /// <summary>
    /// The sample procedure's identifier; the form identifier and the form file name are built from
    /// it by appending 001 and 001_01.xml.
    /// </summary>
    const string Proc = "900A000000000100";
    readonly WorkData work = new();
    /// <summary>
    /// Filled by the script handler with each reply script and passed to PageCall, so a blocking
    /// read can wait for the answer to a call.
    /// </summary>
    readonly BlockingCollection<string> replies = new();
    /// <summary>
    /// Every evaluated script, in order, for the asserts on loadInputApplication, getCertInfo and
    /// F3egclCallSetXMLDoc.
    /// </summary>
    readonly ConcurrentQueue<string> scripts = new();

    /// <summary>Plays the page: keeps the scripts the program evaluates, answers replies, its form fields and F3egclCallSetXMLDoc.</summary>
    public AppliDataTests()
    {
        // The reply test comes first, so a reply whose text contains _csrf or partAmendSoapFlag is
        // still queued rather than answered. The handler returns true for replies, "false" for
        // partAmendSoapFlag, "csrf" for _csrf and 0 for F3egclCallSetXMLDoc, and every other
        // script gets the default result.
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
        // The handler is static, so it is cleared before tests in other classes run.
        WKWebView.ScriptHandler = null;
        work.Dispose();
    }

    /// <summary>Calls a page function through the bridge and gives its answer (the reply's second element).</summary>
    JsonElement Call(string name, params object[] args) => PageCall(replies, name, args);

    /// <summary>Starts an application of the portal's sample procedure as the page does.</summary>
    void InitAppli(string list = null)
    {
        // navigations that earlier tests started may still land (each sets the portal address): let them settle
        for (var (last, until) = ("", DateTime.Now.AddSeconds(10)); DateTime.Now < until && last != (last = ClientApi.codeBase + MainWebView.Url?.AbsoluteString);)
            Thread.Sleep(1000);
        // The test portal's start page keeps proc_id in the session when its catalog has the
        // procedure.
        var page = PortalUrl + "/recept/startup/?proc_id=" + Proc;
        OnMain(() => Main.Instance.NavigateToUrl(page));
        // Both conditions are needed, since the address can match while the page is still loading.
        WaitFor(() => MainWebView.Url?.AbsoluteString == page && !MainWebView.IsLoading);
        Call("F3egclInitAppli_initAppli", work.Id, list ?? List, "001", "false", "0", Proc, "kousei.xml", Proc + "001_01.xml", "", "", Proc, Proc + "001_01.xml");
        // initAppli must have put the form file into the procedure's work folder.
        Assert.True(File.Exists(work.Proc(Proc, Proc + "001_01.xml")));
    }

    /// <summary>The page's list of the application's procedures: the sample procedure with its one form.</summary>
    static readonly string List = JsonSerializer.Serialize(new[] { new { normalOrSendProcId = Proc, procId = Proc, actionType = "1", fabFileName = "kousei.xml",
            tagMappingFileName = Proc + "_tagmapping.xml", dispProcName = "試験手続", signType = "1",
            formInfoList = new[] { new { procId = Proc, formId = Proc + "001", formVersion = "0001", formName = "見本申請書", formFileName = Proc + "001_01.xml" } } } });

    /// <summary>Runs a page call whose popups the test plays meanwhile.</summary>
    Task<JsonElement> Start(string name, params object[] args) => Task.Run(() => Call(name, args));

    /// <summary>
    /// Waits until the popup shown is a T, and gives it.
    /// </summary>
    static T Shown<T>() where T : Popup => WaitFor(() => Popup.Current as T);

    /// <summary>Saves the application as the user does at the SaveData popup: to a folder, a file name and a password.</summary>
    string SaveAs(string name, string password, string job = "F3egclFileManageAppli_SaveApplication") =>
        SaveAs(Start(job, work.Id, Proc, Proc, "false"), Directory.CreateDirectory(Path.Combine(work.Temp, "saved")).FullName, name, password);

    /// <summary>
    /// Plays the SaveData popup for a call already started: the folder chooser, the PC destination,
    /// the file name and password, then the done popup. It gives the one file in folder, so folder
    /// must be empty before the save; the callers pass a saved folder under the test's own temp
    /// directory.
    /// </summary>
    string SaveAs(Task<JsonElement> saved, string folder, string name, string password)
    {
        FolderPicker.Chooser = (_, _) => Task.FromResult(folder);
        try
        {
            // Stops waiting either on the popup or on the call finishing without one; in the
            // second case, the page's answer becomes the failure message. The object cast gives
            // both branches one type.
            var window = WaitFor(() => Popup.Current as SaveData ?? (saved.IsCompleted ? (object)saved.Result.ToString() : null)) as SaveData
                ?? throw new Xunit.Sdk.XunitException(saved.Result.ToString());
            OnMain(() =>
            {
                window.FindByName<RadioButton>("chk_RadioButton2_Pc").IsChecked = true;
                Click(window.FindByName<Button>("btnChangeSavePath"));
            });
            // Waits for the chosen folder to show in the path entry before the rest is typed.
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
            // Reset so that a later folder choice is not answered with this test's folder.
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
            // Waits for the chosen file's name to appear before the picker is reset and the
            // password typed.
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
        // Deletes the identifier's work folder, so the form file checked below can only come from
        // the load.
        Directory.Delete(AppliCommonUtility.getIdentifierFolderPath(work.Id), true);
        var loaded = Start("F3egclFileManageAppli_LoadApplication");
        var page = LoadAs(file, "wrongpass");
        // A wrong password shows this error text, and the load is then tried again on the same
        // file.
        Assert.Equal("読込処理に失敗しました。", WaitFor(() => page.FindByName<Label>("tbErrorMessageArea").Text is { Length: > 0 } t ? t : null));
        LoadAs(file, "pass1234");
        Assert.Equal(0, loaded.Result.GetInt32());
        // the page is told the imported identifier and its configuration information, and restarts on it
        var load = WaitFor(() => scripts.FirstOrDefault(s => s.StartsWith("loadInputApplication(")));
        // The script carries the identifier, ;;;, the configuration file name, ___ and the
        // procedure, for example t…;;;kousei.xml___900A000000000100___.
        Assert.Contains(work.Id + ";;;kousei.xml___" + Proc + "___", load);
        Assert.True(File.Exists(work.Proc(Proc, Proc + "001_01.xml")));
        // Cleared so that the assert below sees only the scripts of the restart.
        scripts.Clear();
        // Restarts on the imported data as the page does, with "2" as the fifth argument where
        // InitAppli passes "0".
        Call("F3egclInitAppli_initAppli", work.Id, List, "001", "false", "2", Proc, "kousei.xml", Proc + "001_01.xml", "", "", Proc, Proc + "001_01.xml");
        Assert.Contains(scripts, s => s.StartsWith("F3egclCallSetXMLDoc(") && s.Contains(Proc + "001"));
    }

    /// <summary>The configuration information in a saved zip, and the certificate of its signature, checked against the signature.</summary>
    static X509Certificate2 SignerOf(string file, string password)
    {
        // SharpZipLib opens the password-protected zip, and exactly one entry must end in the
        // procedure's kousei.xml.
        using var zip = new ICSharpCode.SharpZipLib.Zip.ZipFile(file) { Password = password };
        return SignerOf(zip.GetInputStream(zip.Cast<ICSharpCode.SharpZipLib.Zip.ZipEntry>().Single(e => e.Name.EndsWith(Proc + "/kousei.xml"))));
    }

    static X509Certificate2 SignerOf(Stream xml)
    {
        // Whitespace is kept because the digest covers the exact text; reformatting it would fail
        // the check.
        var doc = new XmlDocument { PreserveWhitespace = true };
        doc.Load(xml);
        var signed = new SignatureClass.MySignedXml(doc);
        signed.LoadXml((XmlElement)doc.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl)[0]);
        // The signer's certificate is taken from the signature's own X509Certificate element.
        var cert = X509CertificateLoader.LoadCertificate(Convert.FromBase64String(doc.GetElementsByTagName("X509Certificate", SignedXml.XmlDsigNamespaceUrl)[0].InnerText));
        // the form files it names are not resolved here: the configuration information itself is checked
        foreach (var r in signed.SignedInfo.References.Cast<Reference>().Where(r => !r.Uri.StartsWith('#')).ToList()) signed.SignedInfo.References.Remove(r);
        // Passing true checks only the signature value, without building a certificate chain, so
        // test certificates need no trusted root.
        Assert.True(signed.CheckSignature(cert, true));
        return cert;
    }

    const string SignInfo = "{\"signatureIF\":\"0\",\"issuer\":\"Test CA\"}";

    [Theory]
    [InlineData(true, SignInfo)]
    [InlineData(false, "")] // no sign info from the page: any certificate chosen signs
    public void SignAndSaveSignsTheFormAndSavesIt(bool card, string signInfo)
    {
        using var key = RSA.Create(2048);
        // With a card, the test card's certificate signs, and ChooseCertificate gets a null file
        // and the card's PIN. Otherwise, a certificate made for key is exported to a PKCS#12 file
        // with the password secret, and ChooseCertificate gets that file.
        var user = card ? TestCard.UserCert : TestCard.Certificates(key).user.CopyWithPrivateKey(key);
        var pfx = card ? null : Path.Combine(work.Temp, "me.p12");
        if (!card) File.WriteAllBytes(pfx, user.Export(X509ContentType.Pfx, "secret"));
        InitAppli();
        var signed = Start("F3egclFileManageAppli_SignAndSave", work.Id, Proc, "kousei.xml", "1", "false", signInfo, "1");
        ChooseCertificate(pfx, card ? TestCard.Pin : "secret");
        var file = SaveAs(signed, Directory.CreateDirectory(Path.Combine(work.Temp, "saved")).FullName, "signed", "pass1234");
        // The signer in the saved zip must be the certificate that was chosen.
        Assert.Equal(user.Thumbprint, SignerOf(file, "pass1234").Thumbprint);
    }

    [Fact]
    public void SignAndSavePartSignAddsTheSignatureToTheBaseProcedureAndSavesIt()
    {
        var user = TestCard.UserCert;
        // a partial amendment: the sample procedure is the base (actionType 4) that the signature is added to
        InitAppli(List.Replace("\"actionType\":\"1\"", "\"actionType\":\"4\""));
        var signed = Start("F3egclFileManageAppli_SignAndSavePartSign", work.Id, Proc, Proc, "", "", "true", "1", SignInfo, Proc + ":::kousei.xml", "", "1");
        ChooseCertificate(null, TestCard.Pin);
        var file = SaveAs(signed, Directory.CreateDirectory(Path.Combine(work.Temp, "saved")).FullName, "signed", "pass1234");
        Assert.Equal(user.Thumbprint, SignerOf(file, "pass1234").Thumbprint);
    }

    [Fact]
    public void UserVerificationSignsTheIdentificationAndGivesTheHolderToThePage()
    {
        _ = TestCard.UserCert;
        var folder = AppliCommonUtility.INDIVIDUAL_AUTHORIZATION_FOLDER;
        // The folder is removed afterwards only if this test made it.
        var existed = Directory.Exists(folder);
        try
        {
            var verified = Start("F3egclXMLDataAppli_userVerificationSignAndSave", "山田", "太郎", "1980-01-23", "", "key", "0", "kc");
            ChooseCertificate(null, TestCard.Pin);
            Assert.Equal(0, verified.Result.GetInt32());
            var identification = Path.Combine(folder, "identification.xml");
            // The family and given names are joined with a full-width space.
            Assert.Contains("<氏名>山田　太郎</氏名>", File.ReadAllText(identification));
            // The birth date 1980-01-23 is written without separators, as 19800123.
            Assert.Contains("<生年月日>19800123</生年月日>", File.ReadAllText(identification));
            using (var xml = File.OpenRead(identification))
                Assert.Equal(TestCard.UserCert.Thumbprint, SignerOf(xml).Thumbprint);
            // the page gets the certificate, the signed identification, and the holder's name and birth date from the certificate
            var certInfo = scripts.Single(s => s.StartsWith("getCertInfo("));
            // The first argument is the certificate's raw data in hex, as GetRawCertDataString
            // gives it.
            Assert.StartsWith("getCertInfo(\"" + TestCard.UserCert.GetRawCertDataString() + "\"", certInfo);
            Assert.Contains($"\"{TestCard.HolderName}\", \"{TestCard.BirthDate}\"", certInfo);
        }
        finally
        {
            if (!existed && Directory.Exists(folder)) Directory.Delete(folder, true);
        }
    }

    [Fact]
    public void SelectCertificateUIGivesTheChosenCertificateToThePage()
    {
        _ = TestCard.UserCert;
        var selected = Start("F3egclXMLDataAppli_SelectCertificateUI");
        ChooseCertificate(null, TestCard.Pin);
        Assert.Equal(0, selected.Result.GetInt32());
        Assert.Contains(scripts, s => s.StartsWith("getCertInfo(\"" + TestCard.UserCert.GetRawCertDataString() + "\""));
    }

    [Fact]
    public void CancelledCertificateChoiceSignsNothing()
    {
        InitAppli();
        var before = work.Read(Proc, "kousei.xml");
        var signed = Start("F3egclFileManageAppli_SignAndSave", work.Id, Proc, "kousei.xml", "1", "false", SignInfo, "1");
        var window = Shown<PersonalCertSelectWindow>();
        // The cancel button is looked up by its text inside the certificate panel.
        OnMain(() => Click(window.FindByName<Frame>("CertSelectViewPanel").GetVisualTreeDescendants().OfType<Button>().Single(b => b.Text == "キャンセル")));
        // A cancelled choice answers procStatus 1, and the configuration file's text must be
        // unchanged.
        Assert.Equal(1, signed.Result.GetProperty("procStatus").GetInt32());
        Assert.Equal(before, work.Read(Proc, "kousei.xml"));
    }

    [Theory]
    [InlineData("F3egclFileManageAppli_SaveApplication")]
    [InlineData("F3egclFileManageAppli_SaveApplicationPartSignGroup")]
    public void SaveApplicationWritesTheEncryptedData(string job)
    {
        InitAppli();
        var file = SaveAs("data", "pass1234", job);
        // The saved file is the given name with .zip added.
        Assert.Equal("data.zip", Path.GetFileName(file));
        using var zip = new ICSharpCode.SharpZipLib.Zip.ZipFile(file) { Password = "pass1234" };
        var kousei = zip.Cast<ICSharpCode.SharpZipLib.Zip.ZipEntry>().Single(e => e.Name.EndsWith(Proc + "/kousei.xml"));
        // The entry is encrypted, and reading it with the password must still give the
        // configuration information element.
        Assert.True(kousei.IsCrypted);
        Assert.Contains("<構成情報", new StreamReader(zip.GetInputStream(kousei)).ReadToEnd());
    }
}
