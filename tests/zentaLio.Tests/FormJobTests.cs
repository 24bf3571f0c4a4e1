/*
 * Plays ClientApi's form jobs through the running program's main web view, the way the page calls
 * them. Each test checks the files in the work folder and the scripts the program evaluates. Page
 * installs a static WKWebView.ScriptHandler that records every script and queues the program's
 * reply calls for Call. It answers other scripts through a function the caller supplies, falling
 * back to the default result. FormPage answers the sample form's item and row queries from Shown.
 * Start runs F3egclInitAppli_initAppli and then hands the shown form back with its definition
 * files. Each test disposes its Page to remove the handler and resets any other static hook it
 * sets.
 */
using System.Collections.Concurrent;
using System.Text.Json;
using System.Text.RegularExpressions;
using WebKit;
using Microsoft.Maui.Storage;
using zentaLio.application.common;
using zentaLio.application.windsys.common;
using Xunit;

namespace zentaLio.Tests;

/// <summary>The form jobs, played from the page on the portal stand-in's sample procedure 900A000000000100.</summary>
[Collection(nameof(TestProgram))]
public class FormJobTests
{
    /// <summary>
    /// The procedure ID, its first form file and its tag mapping file, shared by every test below.
    /// </summary>
    const string Proc = "900A000000000100", Form = "900A000000000100001_01.xml", TagMap = "900A000000000100_tagmapping.xml";
    /// <summary>
    /// The procedure's data folder, found five levels above the test binaries. Def reads the form's
    /// page definitions from its page subfolder, and the form's check file is expected to appear in
    /// the work folder after a start.
    /// </summary>
    static readonly string Data = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../stubs/portal/data", Proc));
    static string AppliList => AppliListOf("1");
    /// <summary>
    /// Serializes an application list holding one application of the procedure with a single form.
    /// actionType is the only field that varies; AppliList uses "1", and the part-sign test uses
    /// "4".
    /// </summary>
    static string AppliListOf(string actionType) => JsonSerializer.Serialize(new[] { new { procId = Proc, normalOrSendProcId = Proc, applyId = "1", actionType, fabFileName = "kousei.xml", tagMappingFileName = TagMap,
        formInfoList = new[] { new { procId = Proc, formId = "900A000000000100001", formVersion = "0001", formFileName = Form, serverCheckFileName = "900A000000000100001_check.xml" } } } });

    /// <summary>The page: records the scripts the program evaluates and answers them (answer: script → result, null for the default).</summary>
    sealed class Page : IDisposable
    {
        public readonly ConcurrentQueue<string> Scripts = new();
        readonly BlockingCollection<string> replies = new();
        /// <summary>
        /// answer sees each script that is not a reply. Returning null from it, or passing no
        /// answer, falls back to the default script result.
        /// </summary>
        public Page(Func<string, object> answer = null)
        {
            WKWebView.ScriptHandler = (webView, script) =>
            {
                Scripts.Enqueue(script);
                // Reply calls are queued for Call and answered with true, so they never reach
                // answer or the default handling.
                if (script.StartsWith("F3egclMessageEventListenerMac(")) { replies.Add(script); return true; }
                return answer?.Invoke(script) ?? WKWebView.DefaultScriptResult(webView, script);
            };
        }
        /// <summary>Posts the page call and returns the program's reply to it.</summary>
        public JsonElement Call(string name, params object[] args) => TestProgram.PageCall(replies, name, args);
        /// <summary>Posts a page call that gets no reply (FunctionList).</summary>
        public void Post(string name, params object[] args) => TestProgram.PagePost(name, args);
        /// <summary>
        /// Matches the function name followed by an opening parenthesis, so prefixes aren't
        /// confused. For example, "F3egclSetValueForXml(" does not match a call to
        /// F3egclSetValueForXml2.
        /// </summary>
        public string[] Called(string function) => Scripts.Where(s => s.StartsWith(function + "(")).ToArray();
        public void Dispose() => WKWebView.ScriptHandler = null;
    }

    /// <summary>
    /// This is an instance field, so a test's changes reach only its own page. F3egclGetValue
    /// answers from it by the quoted item name, and an unknown item reads as an empty string.
    /// </summary>
    readonly Dictionary<string, string> Shown = new() { ["氏名"] = "山田太郎", ["住所"] = "東京都", ["件名"] = "見本" };
    /// <summary>
    /// Reads a definition file of the sample form by its suffix, such as mapping.xml, structure.txt
    /// or repeat.txt.
    /// </summary>
    static string Def(string suffix) => File.ReadAllText(Path.Combine(Data, "page", "900A000000000100001_" + suffix));

    /// <summary>A page showing the sample form: it sets and reads its items (Shown), one 明細 row.</summary>
    Page FormPage() => new(s => Regex.Match(s, @"^(\w+)\(").Groups[1].Value switch
    {
        "eval" => "false",
        "F3egclCallSetXMLDoc" or "F3egclSetValueForXml" or "F3egclSetValueForXml2" or "F3egclSetDataStructure" or "F3egclGrpAddRow" => 0,
        "F3egclGrpLength" => 1,
        "F3egclGrpGetRepeatIdxList" => new object[] { 0 },
        "F3egclGetValue" => Shown.GetValueOrDefault(Regex.Match(s, @"\(""([^""]*)""").Groups[1].Value, ""),
        _ => null,
    });

    /// <summary>Starts an application of the sample procedure as the portal's page does (control type 0: initial display);
    /// with show, the page then shows the form it was handed.</summary>
    Page Start(WorkData work, bool show = true, string actionType = "1")
    {
        var page = FormPage();
        // The application list carries the requested action type. The tag mapping, check and
        // schema files of the form arrive in the work folder through this start.
        page.Call("F3egclInitAppli_initAppli", work.Id, AppliListOf(actionType), "001", "False", "0", Proc, "kousei.xml", Form, "", "", Proc, Form);
        // Hands the form that the program passed to F3egclCallSetXMLDoc back with its mapping,
        // structure and repeat definitions, as the page would after showing it.
        if (show) page.Call("F3egclXMLDataAppli_setXMLFormInfo", Shows(page), Def("mapping.xml"), Def("structure.txt"), Def("repeat.txt"));
        return page;
    }

    /// <summary>The form handed to the page (InvokeScript escapes its arguments as JavaScript strings).</summary>
    static string Shows(Page page) => JsonSerializer.Deserialize<string>(Regex.Match(Assert.Single(page.Called("F3egclCallSetXMLDoc")), @"^\w+\(("".*"")\);$", RegexOptions.Singleline).Groups[1].Value);
    /// <summary>
    /// Fills an empty element written as &lt;tag/&gt; (with optional whitespace) or as
    /// &lt;tag&gt;&lt;/tag&gt;; an element that already holds a value is left alone. For example,
    /// Set("&lt;a&gt;&lt;件名/&gt;&lt;/a&gt;", "件名", "見本") gives
    /// "&lt;a&gt;&lt;件名&gt;見本&lt;/件名&gt;&lt;/a&gt;".
    /// </summary>
    static string Set(string xml, string tag, string value) => Regex.Replace(xml, $"<{tag}\\s*/>|<{tag}></{tag}>", $"<{tag}>{value}</{tag}>");
    /// <summary>
    /// The first element of the reply's others array, read as a string.
    /// </summary>
    static string Others0(JsonElement reply) => reply.GetProperty("others")[0].GetString();

    [Theory]
    [InlineData("F3egclSignatureAppli_checkInputItem")]
    [InlineData("F3egclSignatureAppli_checkInputItemPartSignGroup")]
    public void InputCheckReturnsTheItemsThatFailToThePage(string check)
    {
        using var work = new WorkData();
        using var page = Start(work);
        // the empty form lacks its required 件名; once filled, only the 数量 that is not a number fails
        Assert.Contains("件名", Others0(page.Call(check, work.Id)));
        // Fills 件名 and 氏名 but puts text into 数量. This leaves exactly one failing item and shows
        // that the check rereads the form file.
        work.Write(Proc, Form, Set(Set(Set(work.Read(Proc, Form), "件名", "見本"), "氏名", "山田"), "数量", "abc"));
        string errors = Others0(page.Call(check, work.Id));
        Assert.DoesNotContain("件名", errors);
        Assert.Contains("数量", errors);
    }

    [Theory]
    [InlineData("F3egclTagConfCheck_tagConfCheck")]
    [InlineData("F3egclTagConfCheck_tagConfCheckPartSignGroup")]
    public void TagCheckReturnsTheFormsSchemaErrorsToThePage(string check)
    {
        using var work = new WorkData();
        using var page = Start(work);
        // An untouched form passes the schema check, and the job returns an empty JSON array.
        Assert.Equal("[]", Others0(page.Call(check, work.Id)));
        // Four letters in 数量 break its schema type, and the validator's message names that
        // element.
        work.Write(Proc, Form, Set(work.Read(Proc, Form), "数量", "abcd"));
        Assert.Contains("'数量' element is invalid", Others0(page.Call(check, work.Id)));
    }

    [Theory]
    [InlineData("/recept/client-startup2/initsession", 0)]
    [InlineData("/recept/nothing", 1)]
    [InlineData("", -1)]
    public void UrlExistsCheckAsksThePortal(string path, int status)
    {
        using var page = new Page();
        // An empty argument is sent as it is rather than joined to the portal URL. An existing
        // path gives 0, an unknown path gives 1, and an empty argument gives -1.
        Assert.Equal(status, page.Call("F3egclSignatureAppli_UrlExistsCheck", path == "" ? "" : TestProgram.PortalUrl + path).GetInt32());
    }

    static int Status(JsonElement reply) => reply.GetProperty("procStatus").GetInt32();

    [Fact]
    public void FormsAreAddedCopiedAndDeletedInTheWorkFolder()
    {
        const string Copy = "900A000000000100001_02.xml";
        using var work = new WorkData();
        using var page = Start(work);
        // the shown form's values are written into its file
        Assert.Equal(0, Status(page.Call("F3egclXMLDataAppli_addForm", work.Id, Proc, Form)));
        Assert.Contains("<氏名>山田太郎</氏名>", work.Read(Proc, Form));
        Assert.Equal(0, Status(page.Call("F3egclXMLDataAppli_copyForm", work.Id, Proc, Form, Copy, TagMap)));
        Assert.Contains("<氏名>山田太郎</氏名>", work.Read(Proc, Copy));
        // deleteForm removes only the copy; deleteFormPartSign then removes the whole procedure
        // folder.
        Assert.Equal(0, Status(page.Call("F3egclXMLDataAppli_deleteForm", work.Id, Proc, Form, Proc, Copy, "False")));
        Assert.False(File.Exists(work.Proc(Proc, Copy)));
        Assert.Equal(0, Status(page.Call("F3egclXMLDataAppli_deleteFormPartSign", work.Id, Proc, Proc, Form)));
        Assert.False(Directory.Exists(work.Proc(Proc)));
        Assert.Equal(0, Status(page.Call("F3egclXMLDataAppli_backProcess", work.Id)));
    }

    [Theory]
    [InlineData("F3egclXMLDataAppli_addForm", Proc, Form)]
    [InlineData("F3egclXMLDataAppli_copyForm", Proc, Form, Form, TagMap)]
    [InlineData("F3egclXMLDataAppli_deleteForm", Proc, Form, Proc, Form, "False")]
    [InlineData("F3egclXMLDataAppli_deleteFormPartSign", Proc, Proc, Form)]
    [InlineData("F3egclXMLDataAppli_deleteFormPartSignGroup", Proc, Form, Proc, Form, "False")]
    [InlineData("F3egclXMLDataAppli_backProcess")]
    [InlineData("F3egclUserVerificationXMLDataAppli_backProcess")]
    public void AFormJobWithoutIdentifierFails(string job, params string[] args)
    {
        using var page = new Page();
        // An empty work identifier goes before each job's other arguments. Every job must then
        // fail with status -1 and message ID 1007.
        var reply = page.Call(job, args.Prepend("").ToArray<object>());
        Assert.Equal((-1, 1007), (Status(reply), reply.GetProperty("msgId").GetInt32()));
    }

    /// <summary>Whether the program opened the file in the browser.</summary>
    static bool Opened(string path) => TestProgram.Opened(new Uri(Path.GetFullPath(path)).AbsoluteUri);

    [Fact]
    public void PreviewsAreWrittenAndOpenedInTheBrowser()
    {
        using var work = new WorkData();
        using var page = Start(work);
        // the form made into HTML beside it (the form's stylesheet), the page's confirmation HTML, the official documents
        Assert.Equal(0, Status(page.Call("F3egclXMLDataAppli_previewForm", work.Id, Proc, Form, Form, "False")));
        // previewForm writes HTML named after the form beside it and opens that file by its file
        // URI.
        Assert.True(Opened(work.Proc(Proc, "900A000000000100001_01.html")));
        Assert.Contains("<h1>見本申請書</h1>", work.Read(Proc, "900A000000000100001_01.html"));
        Assert.Equal(0, Status(page.Call("F3egclXMLDataAppli_previewFormConfirm", work.Id, Proc, "<html>確認</html>")));
        Assert.True(Opened(work.Proc(Proc, "preview.html")));
        Assert.Equal("<html>確認</html>", work.Read(Proc, "preview.html"));
        // An unknown procedure makes previewFormConfirm fail with -1.
        Assert.Equal(-1, Status(page.Call("F3egclXMLDataAppli_previewFormConfirm", work.Id, "nothing", "<html/>")));
        // Official-document previews live in the koubunsho folder under the client work folder,
        // not under the work data.
        string koubunsho = Path.Combine(AppliCommonUtility.CLIENT_WORK_FOLDER, "koubunsho");
        Assert.Equal(0, Status(page.Call("F3egclXMLDataAppli_previewOfficialDoc")));
        Assert.True(Opened(Path.Combine(koubunsho, "kanbunsho.html")));
        Assert.Equal(0, Status(page.Call("F3egclXMLDataAppli_previewAttachedFile", "tenpu")));
        Assert.True(Opened(Path.Combine(koubunsho, "tenpu.html")));
    }

    /// <summary>A page with one attachment row (0) of the given send type, taking txt files up to 10 KB.</summary>
    static Page AttachPage(string sendType = "ファイル添付", string dropped = null) => new(s => s switch
    {
        _ when s.Contains("file-size-limit-") => "10",
        _ when s.Contains("attachableExtension") => "[txt]",
        _ when s.Contains("zipFileUploadApplyFlag") => "0",
        _ when s.Contains("checbox-") => false,
        _ when s.Contains("input[name=file-type-0]').next()") => sendType,
        _ when s.Contains("getDragDropFile(0)") => dropped,
        _ when s.Contains("$('#file-upload-0').val();") => "dropped.txt",
        _ => 0,
    });

    [Theory]
    [InlineData("AddAttachedFile_selectFile", "tenpu.txt", 0)]
    [InlineData("AddAttachedFile_selectFile", "tenpu.exe", -1)]
    [InlineData("F3egclFileManageAppli_SetAttachedFileSize", "tenpu.txt", 0)]
    public void AttachedFileIsCheckedAndSetInThePage(string job, string name, int status)
    {
        using var work = new WorkData();
        string file = Path.Combine(work.Temp, name);
        File.WriteAllText(file, "添付");
        using var page = AttachPage();
        // the user chooses the file in the picker (selectFile), or the page names it (SetAttachedFileSize)
        MacCatalystFilePicker.Chooser = (_, _) => Task.FromResult(new[] { file });
        try
        {
            // selectFile takes only the row, while SetAttachedFileSize takes the row and the file
            // path.
            Assert.Equal(status, (job == "AddAttachedFile_selectFile" ? page.Call(job, 0) : page.Call(job, 0, file)).GetInt32());
        }
        finally
        {
            MacCatalystFilePicker.Chooser = null;
        }
        // Success writes the path into row 0's upload-path input. An extension outside
        // AttachPage's [txt] list shows the notification instead.
        if (status == 0)
            Assert.Contains($"$('#file-upload-path-0').val('{file}');", page.Scripts);
        else
            Assert.Contains("showNotificationDialog(\"添付可能な拡張子ではありません。\");", page.Scripts);
    }

    [Theory]
    [InlineData("ファイル添付", 0)]
    [InlineData("郵送", -1)]
    public void DroppedFileIsSetInThePage(string sendType, int status)
    {
        using var work = new WorkData();
        // The page gives the dropped bytes base64-encoded through getDragDropFile, with
        // dropped.txt as the file's name.
        using var page = AttachPage(sendType, Convert.ToBase64String("添付"u8.ToArray()));
        // initAttachList reports the page's single attachment row.
        Assert.Equal(1, page.Call("F3egclFileManageAppli_initAttachList").GetInt32());
        // DragEnter marks row 0 as the target before the drop.
        page.Call("AddAttachedFile_DragEnter", 0);
        // Only the ファイル添付 send type accepts a drop; 郵送 fails with -1 and no path is written.
        Assert.Equal(status, Status(page.Call("AddAttachedFile_Drop", 0)));
        // the dropped bytes are written to a file of their own, which the page's row then names
        Assert.Equal(status == 0, page.Scripts.Any(s => Regex.IsMatch(s, @"^\$\('#file-upload-path-0'\)\.val\('.*/dropped\.txt'\);$")));
    }

    [Theory]
    [InlineData("SetPresentationOrgInfo")]
    [InlineData("SetPresentationOrgInfoPartSignGroup")]
    public void SubmissionOfficeIsWrittenIntoKousei(string job)
    {
        using var work = new WorkData();
        using var page = Start(work);
        // The office code and name go last, and the name must then appear in kousei.xml.
        Assert.Equal(0, page.Call(job, work.Id, Proc, "kousei.xml", Proc, Form, "123456", "別の提出先").GetInt32());
        Assert.Contains("別の提出先", work.Read(Proc, "kousei.xml"));
        // and the page shows the form again
        Assert.Equal(2, page.Called("F3egclCallSetXMLDoc").Length);
    }

    [Theory]
    [InlineData("F3egclFileManageAppli_AppendFeeInfoAttribute", Proc, "1000", Proc, Form)]
    [InlineData("F3egclFileManageAppli_AppendFeeInfoAttributePartSignGroup", Proc, "1000", Form)]
    public void FeesAreSetAndTheFormShownAgain(string job, params string[] args)
    {
        using var work = new WorkData();
        using var page = Start(work);
        // The reply's others carries fee XML naming the form's form ID. The second call has no
        // work identifier and must fail like the other jobs.
        Assert.Contains("<様式ID>900A000000000100001</様式ID>", Others0(page.Call(job, args.Prepend(work.Id).ToArray<object>())));
        Assert.Equal(2, page.Called("F3egclCallSetXMLDoc").Length);
        var failed = page.Call(job, args.Prepend("").ToArray<object>());
        Assert.Equal((-1, 1007), (Status(failed), failed.GetProperty("msgId").GetInt32()));
    }

    [Theory]
    [InlineData("1", "F3egclFileManageAppli_AppendAttachedAttribute", Proc, "kousei.xml", "0")]
    [InlineData("4", "F3egclFileManageAppli_AppendAttachedAttributePartSign", "0")]
    [InlineData("1", "F3egclFileManageAppli_AppendAttachedAttributePartSignGroup", Proc, "kousei.xml", "0")]
    [InlineData("1", "F3egclFileManageAppli_AppendAttachedAttributePartSignForGroupApply", Proc, "0")]
    public void AttachedAttributesAreAppended(string actionType, string job, params string[] args)
    {
        // (the part-signature form needs an application of action type 4, the documents signed apart)
        using var work = new WorkData();
        using var page = Start(work, true, actionType);
        var reply = page.Call(job, args.Prepend(work.Id).ToArray<object>());
        // Some of these jobs reply with a bare number and others with a status object; either must
        // read 0.
        Assert.Equal(0, reply.ValueKind == JsonValueKind.Number ? reply.GetInt32() : Status(reply));
    }

    [Fact]
    public void MinistryReferencesAreWrittenIntoKousei()
    {
        using var work = new WorkData();
        using var page = Start(work);
        // the sample procedure has no ministry references: the job fails
        Assert.Equal(-1, page.Call("SetMinistRefInfo", work.Id, Proc, "kousei.xml", "照会A", "", "").GetInt32());
        // Adds two empty ministry reference slots before 手数料情報, giving the job somewhere to write.
        work.Write(Proc, "kousei.xml", work.Read(Proc, "kousei.xml").Replace("<手数料情報/>",
            "<府省照会情報><府省照会1><府省照会情報/></府省照会1><府省照会2><府省照会情報/></府省照会2></府省照会情報><手数料情報/>"));
        string form = Set(work.Read(Proc, Form), "件名", "照会つき");
        // The references are comma-separated and fill the slots in order. The form arrives as
        // base64 UTF-8 and is written over the form file.
        Assert.Equal(0, page.Call("SetMinistRefInfo", work.Id, Proc, "kousei.xml", "照会A,照会B", Form, Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(form))).GetInt32());
        Assert.Matches("<府省照会1>\\s*<府省照会情報>照会A</府省照会情報>\\s*</府省照会1>\\s*<府省照会2>\\s*<府省照会情報>照会B</府省照会情報>", work.Read(Proc, "kousei.xml"));
        Assert.Contains("<件名>照会つき</件名>", work.Read(Proc, Form));
    }

    [Fact]
    public void OfficialDocumentsOfThePageAreWrittenForPreview()
    {
        using var work = new WorkData();
        // Answers the page's query for the official-document HTML, and the query for the element
        // named after the attachment that initDocumentDetails lists.
        using var page = new Page(s => s.Contains("getElementsByName('strHtml')") ? "<html>公文書</html>" : s.Contains("getElementsByName('tenpu')") ? "<html>添付</html>" : null);
        page.Call("F3egclInitAppli_initDocumentDetails", work.Id, "[\"tenpu\"]");
        string koubunsho = Path.Combine(AppliCommonUtility.CLIENT_WORK_FOLDER, "koubunsho");
        Assert.Equal("<html>公文書</html>", File.ReadAllText(Path.Combine(koubunsho, "kanbunsho.html")));
        Assert.Equal("<html>添付</html>", File.ReadAllText(Path.Combine(koubunsho, "tenpu.html")));
    }

    [Fact]
    public void GroupApplicationStartsFromThePortal()
    {
        using var work = new WorkData();
        using var page = FormPage();
        // On success the procedure folder gains the form's check file, and the last form the page
        // receives has a 件名 element.
        Assert.Equal(0, page.Call("F3egclInitAppli_initAppliPartSignGroup", "0", "001", work.Id, Proc, "kousei.xml", Proc, Form, Form, TagMap, AppliList, "False", "", "").GetInt32());
        Assert.True(File.Exists(work.Proc(Proc, "900A000000000100001_check.xml")));
        Assert.Contains("<件名", page.Called("F3egclCallSetXMLDoc").Last());
    }

    [Fact]
    public void GroupApplyFormIsDeletedWithItsDefinitions()
    {
        using var work = new WorkData();
        using var page = Start(work);
        // Without a work identifier the job fails with -1. With one, it removes the form,
        // kousei.xml, the tag map and the form's schema together.
        Assert.Equal(-1, page.Call("F3egclXMLDataAppli_deleteFormPartSignForGroupApply", "", Proc, Proc, Form).GetInt32());
        Assert.Equal(0, page.Call("F3egclXMLDataAppli_deleteFormPartSignForGroupApply", work.Id, Proc, Proc, Form).GetInt32());
        Assert.All(new[] { Form, "kousei.xml", TagMap, "900A000000000100001schema.xsd" }, f => Assert.False(File.Exists(work.Proc(Proc, f)), f));
    }

    [Fact]
    public void ApplicationStartsFromThePortalAndTheFormDataRoundTrips()
    {
        using var work = new WorkData();
        // Start is called without show, so the test performs the hand-back itself and checks each
        // step.
        using var page = Start(work, false);
        // the package came from the portal, unpacked into the work folder, and the form went to the page
        Assert.True(File.Exists(work.Proc(Proc, "900A000000000100001_check.xml")));
        string form = Shows(page);
        Assert.Contains("<件名", form);

        // the page hands the form back with its definitions: its items are set in the page
        page.Call("F3egclXMLDataAppli_setXMLFormInfo", form, Def("mapping.xml"), Def("structure.txt"), Def("repeat.txt"));
        // The form's empty 件名 is set in the page as an empty string.
        Assert.Contains("F3egclSetValueForXml(\"件名\", \"\");", page.Scripts);
        Assert.Single(page.Called("F3egclSetDataStructure"));
        // the page's values written into the form XML
        var read = page.Call("F3egclXMLDataAppli_getXMLFormInfo", Def("structure.txt"), Def("mapping.xml"), Def("repeat.txt"));
        Assert.Contains("<氏名>山田太郎</氏名>", read.GetProperty("others")[0].GetString());
        // stored as the work file (which must exist), and on a change of procedure the page's values are written into the form
        string xml = read.GetProperty("others")[0].GetString();
        // A file name that isn't in the work folder makes the store fail; storing only overwrites
        // an existing file.
        Assert.Equal(-1, page.Call("F3egclXMLDataAppli_storeWorkXMLFile", work.Id, Proc, "missing.xml", xml).GetProperty("procStatus").GetInt32());
        Assert.Equal(0, page.Call("F3egclXMLDataAppli_storeWorkXMLFile", work.Id, Proc, Form, xml).GetProperty("procStatus").GetInt32());
        Assert.Contains("<件名>見本</件名>", work.Read(Proc, Form));
        Shown["件名"] = "変更";
        // changeProc reads the page's current values through F3egclGetValue and writes them into
        // the form file; changeForm below does the same.
        page.Call("F3egclXMLDataAppli_changeProc", work.Id, Proc, Form, TagMap);
        Assert.Contains("<件名>変更</件名>", work.Read(Proc, Form));
        Shown["件名"] = "様式変更";
        page.Call("F3egclXMLDataAppli_changeForm", work.Id, Proc, Form, TagMap);
        Assert.Contains("<件名>様式変更</件名>", work.Read(Proc, Form));
        Assert.Equal(0, page.Call("F3egclInitAppli_tagMapping", work.Id, Proc, Form, TagMap).GetInt32());
        // A form path that climbs out of the procedure folder is refused with -1.
        Assert.Equal(-1, page.Call("F3egclInitAppli_tagMapping", work.Id, Proc, "../../" + Form, TagMap).GetInt32());
    }

    [Theory]
    [InlineData("True")]
    [InlineData("False")]
    public void SavedAppliDataIsThePagesValues(string addStylesheet)
    {
        using var work = new WorkData();
        using var page = Start(work);
        Shown["件名"] = "保存";
        // addStylesheet arrives as the text "True" or "False".
        Assert.Equal(0, Status(page.Call("F3egclXMLDataAppli_saveAppliData", work.Id, Proc, Form, addStylesheet)));
        Assert.Contains("<件名>保存</件名>", work.Read(Proc, Form));
        // the form's stylesheet is named in the file only when the page asks for it
        Assert.Equal(addStylesheet == "True", work.Read(Proc, Form).Contains("<?xml-stylesheet"));
    }

    [Fact]
    public void EraParallelPeriodFlagSetsWhetherHeiseiGoesOn()
    {
        // The first child holds the date value, and the second holds the date's input-check
        // definition.
        var doc = new System.Xml.XmlDocument();
        doc.LoadXml("<t><v><era>平成</era><year>31</year><month>5</month><day>1</day></v>"
            + "<inputCheck><inputData><date><era/><year/><month/><day/></date></inputData></inputCheck></t>");
        // Joins the error codes that check returns; a null result reads as empty.
        string Check() => InputCheck.check(doc.DocumentElement.FirstChild, doc.DocumentElement.LastChild) is { } codes ? string.Join(",", codes) : "";
        using var page = new Page();
        // Without the flag, this date gives code 0220.
        Assert.Equal("0220", Check());
        try
        {
            // the call runs off the main thread and is not answered: wait for the check to change
            page.Post("SetEraParallelPeriodFlag", "1");
            // The flag's effect shows only in the check result, so the test polls until the code
            // clears.
            TestProgram.WaitFor(() => Check() == "");
        }
        finally
        {
            // An empty flag restores the default. Waiting until 0220 returns keeps the change from
            // reaching later tests.
            page.Post("SetEraParallelPeriodFlag", "");
            TestProgram.WaitFor(() => Check() == "0220");
        }
    }

    [Fact]
    public void RestartLoginGoesBackToThePortalsStartPage()
    {
        using var page = new Page();
        // A portal page with a restart query. After restartLogin, the initial URL must be the
        // start page without that query.
        string other = TestProgram.PortalUrl + "/recept/startup/?restart=1";
        TestProgram.OnMain(() => Main.Instance.NavigateToUrl(other));
        // Waits for the navigation to finish, so restartLogin starts from that page.
        TestProgram.WaitFor(() => TestProgram.MainWebView.Url?.AbsoluteString == other && !TestProgram.MainWebView.IsLoading);
        Assert.Equal(0, page.Call("F3egclInitAppli_restartLogin", "").GetInt32());
        Assert.Equal(TestProgram.PortalUrl + "/recept/startup/", Main.InitialUrl);
        TestProgram.WaitFor(() => TestProgram.MainWebView.Url?.AbsoluteString == Main.InitialUrl && !TestProgram.MainWebView.IsLoading);
    }

    [Fact]
    public void FileDroppedOnTheWebViewIsSetInThePage()
    {
        using var work = new WorkData();
        string file = Path.Combine(work.Temp, "tenpu.txt");
        File.WriteAllText(file, "添付");
        using var page = AttachPage();
        // the page names the row the file is dragged over; the user drops the file from the desktop on the web view
        page.Call("AddAttachedFile_DragEnter", 0);
        // Drop hands the file to the main web view as a desktop drop would. The path reaches row 0
        // asynchronously, so the test waits for the script.
        Assert.True(TestProgram.MainWebView.Drop(file));
        TestProgram.WaitFor(() => page.Scripts.Contains($"$('#file-upload-path-0').val('{file}');"));
    }

    [Fact]
    public void TwoFormsOfOneFormIdAreCopiedAndMapped()
    {
        const string Second = "900A000000000100001_02.xml";
        using var work = new WorkData();
        using var page = FormPage();
        // the page lists a second form of the sample's form ID, which the user makes as a copy of the shown one
        var list = JsonSerializer.Serialize(new[] { new { procId = Proc, normalOrSendProcId = Proc, applyId = "1", actionType = "1", fabFileName = "kousei.xml", tagMappingFileName = TagMap,
            formInfoList = new[] { Form, Second }.Select(f => new { procId = Proc, formId = "900A000000000100001", formVersion = "0001", formFileName = f }) } });
        // The two form files of one form ID are passed joined by ":::" in the form argument.
        page.Call("F3egclInitAppli_initAppli", work.Id, list, "001", "False", "0", Proc, "kousei.xml", Form + ":::" + Second, "", "", Proc, Form);
        page.Call("F3egclXMLDataAppli_setXMLFormInfo", Shows(page), Def("mapping.xml"), Def("structure.txt"), Def("repeat.txt"));
        Assert.Equal(0, Status(page.Call("F3egclXMLDataAppli_addForm", work.Id, Proc, Form)));
        Assert.Equal(0, Status(page.Call("F3egclXMLDataAppli_copyForm", work.Id, Proc, Form, Second, TagMap)));
        // Mapping with the standard tag map must succeed for the copied second form as well.
        Assert.Equal(0, page.Call("F3egclInitAppli_tagMapping", work.Id, Proc, Second, TagMap).GetInt32());
        Assert.All(new[] { Form, Second }, f => Assert.Contains("<氏名>山田太郎</氏名>", work.Read(Proc, f)));
        // rules between the two forms write into the forms only, past the form ID's stylesheet, check and schema files
        work.Write(Proc, Second, Regex.Replace(work.Read(Proc, Second), "<件名>.*</件名>", "<件名>別件</件名>"));
        static string Sync(string f) => "<同期対象><同期対象ファイル名>" + f + "</同期対象ファイル名><同期対象xpath>DataRoot/申請内容/件名</同期対象xpath></同期対象>";
        // Rule 1 copies 氏名 from the first form into the second form's 明細/品名 with the 仕切り text 様
        // appended, so 山田太郎 becomes 山田太郎様. Rule 2 syncs 件名 across both forms, so the second form's
        // 別件 becomes 見本.
        work.Write(Proc, "rules.xml", "<タグマッピング><対応規則1><転記元><転記元ファイル名>" + Form + "</転記元ファイル名><転記元xpath>DataRoot/申請者/氏名</転記元xpath><仕切り>様</仕切り></転記元>"
            + "<転記先><転記先ファイル名>" + Second + "</転記先ファイル名><転記先xpath>DataRoot/申請内容/明細/品名</転記先xpath></転記先></対応規則1>"
            + "<対応規則2>" + Sync(Form) + Sync(Second) + "</対応規則2></タグマッピング>");
        Assert.Equal(0, page.Call("F3egclInitAppli_tagMapping", work.Id, Proc, Form, "rules.xml").GetInt32());
        Assert.Contains("<品名>山田太郎様</品名>", work.Read(Proc, Second));
        Assert.Contains("<件名>見本</件名>", work.Read(Proc, Second));
        // the stylesheet, saved again with the forms, still makes the preview
        Assert.Equal(0, Status(page.Call("F3egclXMLDataAppli_previewForm", work.Id, Proc, Form, Form, "False")));
        Assert.Contains("<h1>見本申請書</h1>", work.Read(Proc, "900A000000000100001_01.html"));
    }
}
