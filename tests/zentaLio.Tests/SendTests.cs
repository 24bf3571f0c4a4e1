/*
 * Plays the browser page for the application flows. TestProgram.PageCall and PagePost send the
 * page's named calls, and the script handler installed by Page collects every script the program
 * evaluates. Tests open a sample procedure into a WorkData folder, then sign, send, save, import
 * or delete it. They judge the outcome by procStatus, the files in the work folder, and the new
 * folders under the portal store's documents directory. Static hooks such as the script handler
 * and FolderPicker.Chooser are reset in Dispose or finally, and the tests share the TestProgram
 * collection.
 */
using System.Collections.Concurrent;
using System.Text.Json;
using System.Text.RegularExpressions;
using WebKit;
using Xunit;
using CommunityToolkit.Maui.Storage;
using zentaLio.application.common;

namespace zentaLio.Tests;

/// <summary>
/// Plays the page for signing and sending, the official documents, the suspended applications (save and stop, list, import,
/// delete), the browser openings and the smartphone signature: posts its calls and gathers the scripts the program evaluates.
/// </summary>
sealed class Page : IDisposable
{
    /// <summary>
    /// Every evaluated script is queued here; Call consumes it to find the answer, and
    /// DigitalAuthComplete waits on it for a late callback.
    /// </summary>
    public readonly BlockingCollection<string> Scripts = new();
    /// <summary>The scripts that Call passed over on its way to the answer.</summary>
    public readonly List<string> Seen = new();

    /// <summary>
    /// Installs a static handler: each script is recorded first. Scripts containing
    /// partAmendSoapFlag answer "false", scripts starting with F3egcl answer true, and all others
    /// get the web view's default result.
    /// </summary>
    public Page() => WKWebView.ScriptHandler = (webView, script) =>
    {
        Scripts.Add(script);
        if (script.Contains("partAmendSoapFlag")) return "false";
        return script.StartsWith("F3egcl") ? true : WKWebView.DefaultScriptResult(webView, script);
    };

    /// <summary>
    /// Clearing the static handler stops later tests from feeding this page's queue.
    /// </summary>
    public void Dispose() => WKWebView.ScriptHandler = null;

    /// <summary>
    /// Sends a call without waiting for any answer, for page actions that return nothing.
    /// </summary>
    public void Post(string name, params object[] args) => TestProgram.PagePost(name, args);

    /// <summary>The page's call and the program's answer (the result in the reply).</summary>
    public JsonElement Call(string name, params object[] args) => TestProgram.PageCall(Scripts, name, args, Seen);
}

[Collection(nameof(TestProgram))]
public class SendTests
{
    /// <summary>
    /// Form is the sample procedure's form file name, the same name Entry lists in formFileName.
    /// </summary>
    const string Proc = "900A000000000100", Form = Proc + "001_01.xml";

    /// <summary>A procedure in the page's list, with its one form.</summary>
    static object Entry(string proc, string actionType = "1", string fabFileName = "kousei.xml") => new { normalOrSendProcId = proc, procId = proc, actionType, signType = "1", fabFileName, dispProcName = "見本手続", gbizIdSignOmitApplyFlag = "0", applyDataMax = "0",
        formInfoList = new[] { new { procId = proc, formId = proc + "001", formVersion = "0001", formName = "見本申請書", formFileName = proc + "001_01.xml" } } };

    /// <summary>The application screen opened on the portal's sample procedure (initAppli, as the page calls it), by default its only one.</summary>
    static void Init(Page page, WorkData work, params object[] entries)
    {
        // With no entries given, the list holds only the default sample procedure.
        var list = JsonSerializer.Serialize(entries.Length > 0 ? entries : [Entry(Proc)]);
        // initAppli answers a null result; success is then shown by the form file appearing in the
        // work folder.
        Assert.Equal(JsonValueKind.Null, page.Call("F3egclInitAppli_initAppli", work.Id, list, "1", "false", "0", Proc, "kousei.xml", Form, "", "", Proc, Form).ValueKind);
        Assert.True(File.Exists(work.Proc(Proc, Form)));
    }

    /// <summary>
    /// The names of the arrived-document folders, or none if the documents folder does not exist
    /// yet. Tests take this before and after a send and compare the two with Except.
    /// </summary>
    static string[] Arrived() => Directory.Exists(Path.Combine(TestProgram.PortalStore, "documents"))
        ? Directory.GetDirectories(Path.Combine(TestProgram.PortalStore, "documents")).Select(Path.GetFileName).ToArray() : [];

    /// <summary>Signs the sample application with a PFX file and sends it; returns the arrive id the portal gave it.</summary>
    internal static string SignAndSend(Page page, WorkData work)
    {
        Init(page, work);
        // Snapshot before sending, so only the folder this send creates is counted.
        var before = Arrived();
        // procStatus 0 means the send succeeded; the signature is then expected in the
        // configuration file kousei.xml.
        Assert.Equal(0, SignedWithPfx(work, () => page.Call("F3egclFileManageAppli_SignAndSend", work.Id, Proc, "kousei.xml", "1", "false", "false", SignInfo, "1")).GetProperty("procStatus").GetInt32());
        Assert.Contains("<Signature", work.Read(Proc, "kousei.xml"));
        // Exactly one new document folder must appear; its name is the arrive id returned to
        // callers.
        return Assert.Single(Arrived().Except(before));
    }

    /// <summary>
    /// The issuer matches the common name of the PFX made in SignedWithPfx. The smartphone flow
    /// passes signatureIF "1" instead and gets procStatus 3.
    /// </summary>
    const string SignInfo = "{\"issuer\":\"zentaLio sender\",\"signatureIF\":\"0\"}";

    /// <summary>The page's call that signs, with the user choosing a PFX file at the certificate window; its answer.</summary>
    static JsonElement SignedWithPfx(WorkData work, Func<JsonElement> call)
    {
        // Each signing makes a new PFX in the work folder's temp directory under the issuer's
        // name.
        var pfx = TestProgram.MakePfx(work.Temp, "zentaLio sender");
        // The call blocks at the certificate window, so it runs on a worker task while
        // ChooseCertificate picks the PFX and enters its password.
        var reply = Task.Run(call);
        TestProgram.ChooseCertificate(pfx, "secret");
        // Result waits for the page's answer after the certificate window has been handled.
        return reply.Result;
    }

    [Fact]
    public void SignAndSendSignsWithAPfxAndThePortalReceivesIt()
    {
        using var work = new WorkData();
        using var page = new Page();
        SignAndSend(page, work);
        // the data as it was before signing, from the backup the send made
        Assert.Equal(0, page.Call("F3egclPostProcessAppli_restoreAppliData", work.Id).GetProperty("procStatus").GetInt32());
        // The restored form no longer has the signature, so the backup was taken before signing.
        Assert.DoesNotContain("<Signature", work.Read(Proc, "kousei.xml"));
    }

    [Fact]
    public void PartSignBindsTheSecondProcedureIntoTheBaseSignsItAndSendsIt()
    {
        using var work = new WorkData();
        using var page = new Page();
        const string Second = "900A000000000200";
        // the amendment: the sample procedure as the base (actionType 4) and a second procedure with its own configuration file
        Init(page, work, Entry(Proc, "4"), Entry(Second, "1", "kousei2.xml"));
        // The second procedure gets its own folder, filled from the base.
        Directory.CreateDirectory(work.Proc(Second));
        foreach (var file in Directory.GetFiles(work.Proc(Proc)))
            work.Write(Second, Path.GetFileName(file).Replace(Proc, Second).Replace("kousei.xml", "kousei2.xml"), File.ReadAllText(file).Replace(Proc, Second));
        var before = Arrived();
        // Procedure ids are joined with ":::", and procedure-to-configuration pairs are separated
        // by ";;;".
        Assert.Equal(0, SignedWithPfx(work, () => page.Call("F3egclFileManageAppli_SignAndSendPartSign", work.Id, Proc + ":::" + Second, Second, "", "", "false", "1", SignInfo,
            Proc + ":::kousei.xml;;;" + Second + ":::kousei2.xml", "", "1")).GetProperty("procStatus").GetInt32());
        // After the bind, the second procedure's folder is gone and its configuration file sits,
        // signed, in the base procedure's folder.
        Assert.False(Directory.Exists(work.Proc(Second)));
        Assert.Contains("<Signature", work.Read(Proc, "kousei2.xml"));
        Assert.Single(Arrived().Except(before));
    }

    [Fact]
    public void GroupApplicationIsSignedWithAPfxAndSentToTheGroupEntry()
    {
        using var work = new WorkData();
        using var page = new Page();
        // the group page's list: the procedure sent (sendFlg 3) with its form's server check file
        var list = JsonSerializer.Serialize(new[] { new { procId = Proc, normalOrSendProcId = Proc, applyId = "1", actionType = "1", sendFlg = "3", aapsSeikakuSeikyuFlg = "0", fabFileName = "kousei.xml", tagMappingFileName = Proc + "_tagmapping.xml",
            formInfoList = new[] { new { procId = Proc, formId = Proc + "001", formVersion = "0001", formFileName = Form, serverCheckFileName = Proc + "001_check.xml" } } } });
        // The group calls answer a bare integer rather than an object with procStatus.
        Assert.Equal(0, page.Call("F3egclInitAppli_initAppliPartSignGroup", "0", "001", work.Id, Proc, "kousei.xml", Proc, Form, Form, Proc + "_tagmapping.xml", list, "False", "", "").GetInt32());
        var before = Arrived();
        Assert.Equal(0, SignedWithPfx(work, () => page.Call("F3egclFileManageAppli_SignAndSendPartSignGroup", work.Id, Proc, "900A000000000200", "1", "", "", Proc + "001_check.xml:::", "false", "", "1", SignInfo)).GetInt32());
        Assert.Contains("<Signature", work.Read(Proc, "kousei.xml"));
        Assert.Single(Arrived().Except(before));
    }

    [Fact]
    public void SendThePortalRefusesIsAnsweredWithItsErrorAndTheFormIsKept()
    {
        using var work = new WorkData();
        using var page = new Page();
        Init(page, work);
        var before = Arrived();
        // An element the portal does not know is added to the form, so the portal refuses the
        // send.
        var form = work.Read(Proc, Form).Replace("</DataRoot>", "<不明な項目/></DataRoot>");
        work.Write(Proc, Form, form);
        var r = page.Call("F3egclFileManageAppli_SignAndSend", work.Id, Proc, "kousei.xml", "1", "false", "false", "", "1");
        Assert.NotEqual(0, r.GetProperty("procStatus").GetInt32());
        // The refused send must leave the form file exactly as written.
        Assert.Equal(form, work.Read(Proc, Form));
        Assert.Empty(Arrived().Except(before));
    }

    [Fact]
    public void OfficialDocumentsOfTheSentApplicationAreFetchedIntoTheChosenFolder()
    {
        using var work = new WorkData();
        using var page = new Page();
        var arriveId = SignAndSend(page, work);
        // The folder chooser returns the work temp folder, so downloads land where Got can search;
        // it is reset in finally.
        FolderPicker.Chooser = (_, _) => Task.FromResult(work.Temp);
        try
        {
            // The paths of every file under the temp folder, relative to it, whose whole path
            // matches the pattern.
            string[] Got(string pattern) => Directory.GetFiles(work.Temp, "*", SearchOption.AllDirectories)
                .Select(f => Path.GetRelativePath(work.Temp, f)).Where(f => Regex.IsMatch(f, "^" + pattern + "$")).ToArray();
            Assert.Equal(0, page.Call("OfficialDocumentDownload_FileDownload", arriveId, 1).GetProperty("procStatus").GetInt32());
            // A single-document download writes into a folder named by the arrive id, an
            // underscore and digits.
            Assert.NotEmpty(Got(arriveId + "_[0-9]+/.+"));
            Assert.Equal(0, page.Call("OfficialDocumentDownload_FileDownloadAll", arriveId).GetProperty("procStatus").GetInt32());
            Assert.Single(Got(arriveId + "_[0-9]+\\.zip"));
            Thread.Sleep(1000); // the folder of one download is named by the second
            Assert.Equal(0, page.Call("PostOfficialDocumentDownload_FileDownload", arriveId, "1").GetProperty("procStatus").GetInt32());
            Assert.Equal(0, page.Call("PostOfficialDocumentDownload_FileDownloadAll", arriveId, "1", "900000").GetProperty("procStatus").GetInt32());
            // The two Post download calls add one zip between them, so there are two zips matching
            // the pattern in all.
            Assert.Equal(2, Got(arriveId + "_[0-9]+\\.zip").Length);

            // a document the portal does not have: the call fails (no answer) and nothing is left in the folder
            var kept = Directory.GetFileSystemEntries(work.Temp, "*", SearchOption.AllDirectories).Length;
            // An unknown arrive id gets a null answer, and the count of folder entries must stay
            // the same.
            Assert.Equal(JsonValueKind.Null, page.Call("OfficialDocumentDownload_FileDownload", "000000000000000000", 1).ValueKind);
            Assert.Equal(JsonValueKind.Null, page.Call("PostOfficialDocumentDownload_FileDownloadAll", "000000000000000000", "1", "900000").ValueKind);
            Assert.Equal(kept, Directory.GetFileSystemEntries(work.Temp, "*", SearchOption.AllDirectories).Length);
        }
        finally
        {
            FolderPicker.Chooser = null;
        }
    }

    [Theory]
    [InlineData("true")]
    [InlineData("false")]
    public void SuspendedApplicationIsListedThenDeletedWithItsWorkData(string workDeleteFlag)
    {
        using var work = new WorkData();
        using var page = new Page();
        // Clears Seen, asks for one page of ten suspended cases, and returns the single
        // dispMakingApply script the program evaluated for it.
        string Listed(string pageNumber = "1")
        {
            page.Seen.Clear();
            Assert.Equal(0, page.Call("F3egclReflectSuspendProcInfoClass_reflectSuspendProcInfo", pageNumber, "10", "kc-" + work.Id).GetProperty("procStatus").GetInt32());
            return page.Seen.Single(s => s.StartsWith("dispMakingApply("));
        }
        // The portal's stored copy of the saved case.
        var cloud = Path.Combine(TestProgram.PortalStore, "cloud", "tempdata", work.Id + ".zip.enc");
        // The local copy of the saved case in the client's saved folder.
        var saved = Path.Combine(AppliCommonUtility.CLIENT_MANAGE_SAVED_FOLDER, work.Id + ".zip.enc");
        string plain = AppliCommonUtility.CLIENT_MANAGE_FILE_PATH, enc = AppliCommonUtility.CLIENT_MANAGE_ENC_FILE_PATH;
        // The client management files must not exist beforehand, since the test deletes them in
        // finally.
        Assert.False(File.Exists(plain) || File.Exists(enc));
        try
        {
            Init(page, work);
            // The case details are joined with ":::", with empty fields kept; this call's answer
            // is not checked, only the files it leaves.
            page.Call("F3egclFileManageAppli_SaveAndStop", "整理1", work.Id, Proc, Form, Proc + ":::::::::株式会社:::山田:::見本手続:::1:::0", "kc-" + work.Id, "", "");
            Assert.True(File.Exists(cloud) && File.Exists(saved));
            Assert.Contains($"<ファイル名>{work.Id}.zip.enc</ファイル名><申請ファイル名>整理1</申請ファイル名>", Listed());
            // Only one case is saved, so page 2 of ten per page must not list it.
            Assert.DoesNotContain(work.Id, Listed("2")); // a page past the saved cases is empty

            // deleted from the list (SaveAndStop removed the work folder): the entry, the portal's copy and the saved archive
            Assert.Equal(0, page.Call("F3egclPostProcessAppli_deleteAppliData", work.Id, workDeleteFlag).GetProperty("procStatus").GetInt32());
            Assert.DoesNotContain(work.Id, Listed());
            Assert.False(File.Exists(cloud) || File.Exists(saved));
            // Opening the case again recreates the work folder, so deleteWorkData has something to
            // remove.
            Init(page, work); // opened again: the work folder is there
            Assert.Equal(0, page.Call("F3egclPostProcessAppli_deleteWorkData", work.Id).GetProperty("procStatus").GetInt32());
            Assert.False(Directory.Exists(AppliCommonUtility.getIdentifierFolderPath(work.Id)));
            // nothing of the identifier is left to delete
            Assert.NotEqual(0, page.Call("F3egclPostProcessAppli_deleteWorkData", work.Id).GetProperty("procStatus").GetInt32());
        }
        finally
        {
            File.Delete(plain);
            File.Delete(enc);
        }
    }

    [Fact]
    public void SuspendedApplicationIsImportedBackFromThePortal()
    {
        using var work = new WorkData();
        using var page = new Page();
        try
        {
            Init(page, work);
            page.Call("F3egclFileManageAppli_SaveAndStop", "整理1", work.Id, Proc, Form, Proc + ":::::::::株式会社:::山田:::見本手続:::1:::0", "kc-" + work.Id, "", "");
            // SaveAndStop removes the work folder, so the import below must rebuild it.
            Assert.False(Directory.Exists(AppliCommonUtility.getIdentifierFolderPath(work.Id)));
            // Cleared so that only scripts from the import are searched for the restart call.
            page.Seen.Clear();
            Assert.Equal(0, page.Call("F3egclFileManageAppli_importAppliData", work.Id + ".zip.enc", "kc-" + work.Id, "", "001", "").GetProperty("procStatus").GetInt32());
            Assert.True(File.Exists(work.Proc(Proc, Form)));
            // the page restarts on the case's configuration information (its text as the program reads it, and no signature)
            Assert.Contains($"restartInputApplication(\"{work.Id};;;kousei.xml___{Proc}___{Conf(work)}___0\");", page.Seen.Select(Regex.Unescape));
            // a name the portal does not have: the load fails and the page is answered no result
            Assert.Equal(JsonValueKind.Null, page.Call("F3egclFileManageAppli_importAppliData", "absent-" + work.Id + ".zip.enc", "kc-" + work.Id, "", "001", "").ValueKind);
        }
        finally
        {
            File.Delete(AppliCommonUtility.CLIENT_MANAGE_FILE_PATH);
            File.Delete(AppliCommonUtility.CLIENT_MANAGE_ENC_FILE_PATH);
        }
    }

    [Fact]
    public void SuspendedGroupApplicationIsImportedBackFromThePortal()
    {
        using var work = new WorkData();
        using var page = new Page();
        try
        {
            Init(page, work);
            // The group save answers a bare integer.
            Assert.Equal(0, page.Call("F3egclFileManageAppli_SaveAndStopPartSignGroup", work.Id, "G1", "見本グループ", Proc, Form, Proc + ":::::::::株式会社:::山田:::見本手続:::1:::0:::" + Proc, "整理1", "kc-" + work.Id).GetInt32());
            Assert.False(Directory.Exists(AppliCommonUtility.getIdentifierFolderPath(work.Id)));
            page.Seen.Clear();
            Assert.Equal(0, page.Call("F3egclFileManageAppli_importAppliDataPartSignGroup", work.Id + ".zip.enc", "001", "G1", "", "kc-" + work.Id).GetInt32());
            // The group restart passes the identifier and the procedure-to-configuration text as
            // two arguments.
            Assert.Contains($"restartInputApplicationPartSignGroup(\"{work.Id}\", \"{Proc}:::kousei.xml___{Proc}___{Conf(work)}___0\");", page.Seen.Select(Regex.Unescape));
            Assert.True(File.Exists(work.Proc(Proc, Form)));
        }
        finally
        {
            File.Delete(AppliCommonUtility.CLIENT_MANAGE_FILE_PATH);
            File.Delete(AppliCommonUtility.CLIENT_MANAGE_ENC_FILE_PATH);
        }
    }

    [Fact]
    public void PageOpensPagesAndTheConfirmationInTheBrowser()
    {
        using var page = new Page();
        // A fresh GUID makes each URL unique, so Opened can only match the URL this call opened.
        var pay = TestProgram.PortalUrl + "/recept/pay?" + Guid.NewGuid().ToString("N");
        page.Post("F3egclFileManageAppli_openElectronicPayment", pay);
        Assert.True(TestProgram.Opened(pay));
        var help = TestProgram.PortalUrl + "/recept/help?" + Guid.NewGuid().ToString("N");
        page.Post("F3egclFileManageAppli_openInBrowser", help);
        Assert.True(TestProgram.Opened(help));
        var html = "<html><body>申請内容 " + Guid.NewGuid() + "</body></html>";
        // The confirmation page is written to this file and opened as a file URI; the finally
        // deletes it.
        var file = Path.Combine(AppliCommonUtility.CLIENT_MANAGE_FOLDER, "ApplyInfoDetails.html");
        page.Post("F3egclFileManageAppli_openApplicationConfirmInfo", html);
        try
        {
            Assert.True(TestProgram.Opened(new Uri(file).AbsoluteUri));
            Assert.Equal(html, File.ReadAllText(file));
        }
        finally
        {
            File.Delete(file);
        }
    }

    /// <summary>Signs by smartphone: the send starts the signature and the browser is opened on the authorization page.</summary>
    static string StartSmartphoneSign(Page page, WorkData work)
    {
        Init(page, work);
        int opened;
        // The browser list is read under its lock; its count marks where this send's openings will
        // begin.
        lock (TestProgram.OpenedInBrowser) opened = TestProgram.OpenedInBrowser.Count;
        var r = page.Call("F3egclFileManageAppli_SignAndSend", work.Id, Proc, "kousei.xml", "1", "false", "false", "{\"signatureIF\":\"1\"}", "1");
        // procStatus 3 is the answer while the signature waits for the phone.
        Assert.Equal(3, r.GetProperty("procStatus").GetInt32()); // waiting for the phone
        lock (TestProgram.OpenedInBrowser)
            return Assert.Single(TestProgram.OpenedInBrowser.Skip(opened), u => u.StartsWith(TestProgram.PortalUrl + "/recept/digital-auth/authorize/"));
    }

    static string DigitalAuthComplete(Page page)
    {
        // Takes queued scripts, waiting up to 30 seconds for each, and discards them until the
        // completion callback arrives; if 30 seconds pass with no script, it times out.
        while (page.Scripts.TryTake(out var script, TimeSpan.FromSeconds(30)))
            if (script.StartsWith("onDigitalAuthComplete(")) return script;
        throw new TimeoutException("onDigitalAuthComplete");
    }

    [Fact]
    public async Task SmartphoneSignatureIsPutIntoTheFormAndTheApplicationSent()
    {
        using var work = new WorkData();
        using var page = new Page();
        var before = Arrived();
        var authorize = StartSmartphoneSign(page, work);
        using (var phone = new HttpClient())
            (await phone.PostAsync(authorize, new FormUrlEncodedContent(new Dictionary<string, string> { ["decision"] = "approve" }))).EnsureSuccessStatusCode();
        // The completion callback reports "0" on approval; the signature and the arrived document
        // follow.
        Assert.Equal("onDigitalAuthComplete(\"0\", \"\");", DigitalAuthComplete(page));
        Assert.Contains("<Signature", work.Read(Proc, "kousei.xml"));
        Assert.Single(Arrived().Except(before));
    }

    [Fact]
    public void SmartphoneSignatureCancelledOnThePageSendsNothing()
    {
        using var work = new WorkData();
        using var page = new Page();
        var before = Arrived();
        StartSmartphoneSign(page, work);
        // Cancelling on the page makes the callback report "-1", with no signature in the form and
        // nothing arrived.
        page.Post("F3egcl_CancelDigitalAuth");
        Assert.Equal("onDigitalAuthComplete(\"-1\", \"\");", DigitalAuthComplete(page));
        Assert.DoesNotContain("<Signature", work.Read(Proc, "kousei.xml"));
        Assert.Empty(Arrived().Except(before));
    }

    /// <summary>The imported configuration information as the program reads it to restart the page (readXMLDocFile, ConfInfoFile's text).</summary>
    static string Conf(WorkData work) => new zentaLio.application.windsys.ConfInfoFile(zentaLio.application.windsys.OperateDocument.parse(
        (string)new zentaLio.application.minezo.XMLDataAppli().readXMLDocFile(work.Proc(Proc, "kousei.xml")).others[0])).getString();
}
