using System.Collections;
using System.Xml;
using zentaLio.application.common;
using zentaLio.application.minezo;
using zentaLio.application.windsys;
using zentaLio.bean;
using Xunit;

namespace zentaLio.Tests;

/// <summary>
/// Work data of one test under the client folder: a unique identifier with its procedure folders.
/// Dispose removes them, the backup and saved files of the identifier, and every folder the test had to create.
/// </summary>
sealed class WorkData : IDisposable
{
    public readonly string Id = "t" + Guid.NewGuid().ToString("N")[..12];
    public readonly string Temp = Directory.CreateTempSubdirectory().FullName;
    readonly List<string> created = new();

    public WorkData(params string[] procs)
    {
        Ensure(AppliCommonUtility.CLIENT_WORK_FOLDER);
        Ensure(AppliCommonUtility.CLIENT_MANAGE_SAVED_FOLDER);
        foreach (string proc in procs) Directory.CreateDirectory(Proc(proc));
    }

    void Ensure(string dir)
    {
        string top = null;
        for (string d = Path.GetFullPath(dir); !Directory.Exists(d); d = Path.GetDirectoryName(d)) top = d;
        if (top != null) { created.Add(top); Directory.CreateDirectory(dir); }
    }

    public string Proc(string proc, string file = "") => Path.Combine(AppliCommonUtility.getProcFolderPath(Id, proc), file);
    public void Write(string proc, string file, string text) => File.WriteAllText(Proc(proc, file), text);
    public string Read(string proc, string file) => File.ReadAllText(Proc(proc, file));

    public void Dispose()
    {
        foreach (string d in new[] { AppliCommonUtility.getIdentifierFolderPath(Id), AppliCommonUtility.getBackupFolderPath(Id), Temp })
            if (Directory.Exists(d)) Directory.Delete(d, true);
        created.Reverse();
        foreach (string d in created) if (Directory.Exists(d)) Directory.Delete(d, true);
    }
}

public class ApplicationLayerTests
{
    const string Kousei = "<DataRoot><様式ID>K1</様式ID><様式バージョン>1</様式バージョン><STYLESHEET>k.xsl</STYLESHEET><構成情報>"
        + "<申請書属性情報><申請書様式ID>F1</申請書様式ID><申請書様式バージョン>2</申請書様式バージョン><申請書ファイル名称>form.xml</申請書ファイル名称></申請書属性情報>"
        + "<申請者情報><氏>{0}</氏><名>{1}</名><住所>{2}</住所></申請者情報><申請者連絡先情報><電話番号>{3}</電話番号></申請者連絡先情報>"
        + "<提出先情報><提出先名称>{4}</提出先名称></提出先情報></構成情報></DataRoot>";
    const string Form = "<DataRoot><様式ID>F1</様式ID><様式バージョン>2</様式バージョン><構成情報><氏名>{0}</氏名><電話番号>{1}</電話番号>{2}</構成情報></DataRoot>";
    static string Items(params string[] names) => string.Concat(names.Select(n => $"<明細><品名>{n}</品名></明細>"));
    static string Kousei5(params string[] v) => string.Format(Kousei, v);
    static object First(ReturnValues rv) => rv.others[0];

    [Fact]
    public void FormIsReadIntoItemsAndWrittenBack()
    {
        string mapping = "<mapping><map><itemName>氏名</itemName><xpath>構成情報[1]/氏名</xpath></map><map><itemName>明細</itemName><repeat/></map></mapping>";
        string structure = OperateDocument.decimalToHex(string.Format(Form, "", "", Items("")));
        string repeat = OperateDocument.decimalToHex("<repeatItem><group><name>明細</name><xpath>構成情報[1]/明細</xpath>"
            + "<item><name>品名</name><xpath>品名[1]</xpath></item><definition><明細><品名/></明細></definition></group></repeatItem>");

        var read = new XMLDataAppli();
        Assert.Equal(0, read.setXMLFormInfo(string.Format(Form, "山田", "", Items("机", "椅子")), mapping, structure, repeat).procStatus);
        Assert.Equal("山田", First(read.getItemValue(0)));
        Assert.Equal(2, First(read.getRepeatCount(1)));
        Assert.Equal("椅子", First(read.getRepeatItemValue(1, 0, 1)));

        var write = new XMLDataAppli();
        write.getXMLFormInfo(structure, mapping, repeat);
        write.setItemValue(0, "佐藤");
        write.setRepeatCount(1, 2);
        write.setRepeatItemValue(1, 0, 1, "棚");
        var doc = OperateDocument.parse((string)First(write.getXMLDoc()));
        Assert.Equal("佐藤", doc.SelectSingleNode("//氏名").InnerText);
        Assert.Equal(new[] { "", "棚" }, doc.SelectNodes("//品名").Cast<XmlNode>().Select(n => n.InnerText));
    }

    [Fact]
    public void InputCheckReportsTheItemThatFails()
    {
        using var w = new WorkData("P1");
        w.Write("P1", "form.xml", string.Format(Form, "山田", "", ""));
        w.Write("P1", "check.xml", "<checkRoot>"
            + "<checkItem><xpath>DataRoot/構成情報/氏名</xpath><errtag>氏名</errtag><inputCheck><omitDisabled/></inputCheck></checkItem>"
            + "<checkItem><xpath>DataRoot/構成情報/電話番号</xpath><errtag>電話番号</errtag><inputCheck><omitDisabled/></inputCheck></checkItem></checkRoot>");

        var appli = new SignatureAppli();
        Assert.Equal(1, First(appli.checkInputItem(w.Id, "P1", "form.xml", "check.xml")));
        Assert.Equal("0101", First(appli.getCheckItemErrorCode(0)));
        Assert.Equal("電話番号", First(appli.getErrorItemName(0)));
    }

    [Fact]
    public void TagMappingAndConfInfoAreTranscribed()
    {
        using var w = new WorkData("P1", "P2");
        w.Write("P1", "kousei.xml", Kousei5("山田", "太郎", "東京都", "03-1111", "甲局"));
        w.Write("P2", "kousei.xml", Kousei5("", "", "", "", ""));
        w.Write("P1", "form.xml", "<DataRoot><申請者><氏名/></申請者><連名><住所/></連名><連名><住所/></連名></DataRoot>");
        w.Write("P1", "map.xml", "<タグマッピング>"
            + "<対応規則><申請書タグ名>DataRoot/申請者/氏名</申請書タグ名><構成管理情報タグ名>DataRoot/構成情報/申請者情報/氏</構成管理情報タグ名>"
            + "<仕切り>　</仕切り><構成管理情報タグ名>DataRoot/構成情報/申請者情報/名</構成管理情報タグ名></対応規則>"
            + "<対応規則><子申請書タグ名>住所</子申請書タグ名><構成管理情報タグ名>DataRoot/構成情報/申請者情報/住所</構成管理情報タグ名></対応規則></タグマッピング>");

        var appli = new FileManageAppli();
        Assert.Equal(0, appli.transcribeConfInfo(w.Id, new List<string> { "form.xml" }, "P1", "map.xml", "kousei.xml", "P1").procStatus);
        var form = OperateDocument.parse(w.Read("P1", "form.xml"));
        Assert.Equal("山田　太郎", form.SelectSingleNode("//氏名").InnerText);
        Assert.Equal(new[] { "", "東京都" }, form.SelectNodes("//住所").Cast<XmlNode>().Select(n => n.InnerText));

        Assert.Equal(0, appli.copyConfInfo(w.Id, "P1", "P2", "kousei.xml", "1").procStatus);
        var dest = OperateDocument.parse(w.Read("P2", "kousei.xml"));
        Assert.Equal(new[] { "山田", "03-1111", "甲局" }, new[] { "氏", "電話番号", "提出先名称" }.Select(t => dest.SelectSingleNode("//" + t).InnerText));
    }

    [Fact]
    public void TagConfigurationIsCheckedAgainstTheSchema()
    {
        using var w = new WorkData("P1");
        w.Write("P1", "F1schema.xsd", "<xs:schema xmlns:xs=\"http://www.w3.org/2001/XMLSchema\"><xs:element name=\"DataRoot\"><xs:complexType><xs:sequence>"
            + "<xs:element name=\"氏名\" type=\"xs:string\"/></xs:sequence></xs:complexType></xs:element></xs:schema>");
        w.Write("P1", "good.xml", "<DataRoot><氏名>山田</氏名></DataRoot>");
        w.Write("P1", "bad.xml", "<DataRoot><名前>山田</名前></DataRoot>");

        var check = new TagConfCheckClass();
        Assert.Null(check.tagConfCheck(w.Id, "P1", "good.xml", "F1").others);
        Assert.Single(check.tagConfCheck(w.Id, "P1", "bad.xml", "F1").others);
    }

    [Fact]
    public void AppliDataIsSavedToAPasswordZipAndImportedBack()
    {
        using var w = new WorkData("P1");
        w.Write("P1", "kousei.xml", Kousei5("山田", "太郎", "", "", ""));
        string zip = w.Id + ".zip";

        var saved = new SignatureAppli().saveAppliData(w.Id, new[] { "P1" }, AppliCommonUtility.getIdentifierFolderPath(w.Id), w.Temp, zip, "pw1", null).Result;
        Assert.Equal(0, saved.procStatus);
        Directory.Delete(AppliCommonUtility.getIdentifierFolderPath(w.Id), true);

        var wrong = new FileManageAppli().importAppliData("kousei.xml", w.Temp, zip, "pw2");
        Assert.Equal(2011, ((FormApplicationException)wrong.cause).getErrorCode());
        var imported = new FileManageAppli().importAppliData("kousei.xml", w.Temp, zip, "pw1");
        Assert.Equal(w.Id, imported.others[1]);
        Assert.Equal("kousei.xml", ((Dictionary<string, string>)First(imported))["P1"]);
        Assert.Contains("山田", w.Read("P1", "kousei.xml"));
    }

    [Fact]
    public void WorkDataIsBackedUpRestoredAndDeleted()
    {
        using var w = new WorkData("P1", "P2");
        w.Write("P1", "a.xml", "<a>1</a>");
        w.Write("P2", "b.xml", "<b>1</b>");
        var post = new PostProcessAppli();

        Assert.Equal(0, post.backupAppliData(w.Id, new List<string> { "P1" }).procStatus);
        w.Write("P1", "a.xml", "<a>2</a>");
        Assert.Equal(0, post.restoreAppliData(w.Id).procStatus);
        Assert.Equal("<a>1</a>", w.Read("P1", "a.xml"));
        Assert.False(Directory.Exists(w.Proc("P2")));
        Assert.False(Directory.Exists(AppliCommonUtility.getBackupFolderPath(w.Id)));

        Assert.Equal(0, post.deleteWorkData(w.Id, "0", null).procStatus);
        Assert.False(Directory.Exists(AppliCommonUtility.getIdentifierFolderPath(w.Id)));
    }

    [Fact]
    public void ClientManagementFileIsEditedReadBackAndDeleted()
    {
        using var w = new WorkData();
        string plain = AppliCommonUtility.CLIENT_MANAGE_FILE_PATH, enc = AppliCommonUtility.CLIENT_MANAGE_ENC_FILE_PATH;
        Assert.False(File.Exists(plain) || File.Exists(enc));
        var bean = new ReflectSuspendProcInfoBean { procName = "届出", procType = "新規申請", createDate = new DateTime(2024, 5, 6, 7, 8, 0), ministRefImplFlag = "0", sendProcId = "" };
        try
        {
            // No portal here: the cloud copy of the file is played by encrypting the local file after each edit.
            foreach (string user in new[] { "u1", "u2" })
            {
                new EditClientInfoManageFileClass().editClientInfoManageFile(w.Id + user + ".zip.enc", "申請", "", "", new() { ["P1"] = bean }, user, false, null);
                new DataEncryptoClass().dataEncrypto(plain);
            }
            var doc = (XmlDocument)First(new ReflectSuspendProcInfoClass().reflectSuspendProcInfo("u2", null));
            Assert.Equal(w.Id + "u2.zip.enc", doc.SelectSingleNode("//申請案件/ファイル名").InnerText);
            Assert.Equal(new[] { "P1", "2024年5月6日 07時08分" }, new[] { "手続識別子", "作成日時" }.Select(t => doc.SelectSingleNode("//申請再開情報/" + t).InnerText));

            new DeleteClientInfoManageFileClass().deleteClientInfoManageFile(w.Id + "u1", null);
            var left = new XmlDocument();
            left.Load(plain);
            Assert.Equal(new[] { w.Id + "u2.zip.enc" }, left.SelectNodes("//ファイル名").Cast<XmlNode>().Select(n => n.InnerText));
        }
        finally
        {
            File.Delete(plain);
            File.Delete(enc);
        }
    }

    [Fact]
    public void MissingWorkFolderAndEmptyIdentifierAreRejected()
    {
        using var w = new WorkData();
        Assert.Equal(1003, ((FormApplicationException)new PostProcessAppli().restoreAppliData(w.Id).cause).getErrorCode());
        Assert.Equal(1007, ((FormApplicationException)new SignatureAppli().checkInputItem("", "P1", "form.xml", "check.xml").cause).getErrorCode());
    }
}
