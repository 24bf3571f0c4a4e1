using System.Xml;
using zentaLio.application.common;
using zentaLio.application.windsys;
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

    /// <summary>
    /// The tag mapping rules that the portal's sample procedure of the page-level tests does not have: values joined with
    /// a separator (仕切り), and a child-form tag (子申請書タグ名) written into each of its repeats.
    /// </summary>
    [Fact]
    public void TagMappingAndConfInfoAreTranscribed()
    {
        using var w = new WorkData("P1");
        w.Write("P1", "kousei.xml", string.Format(Kousei, "山田", "太郎", "東京都", "03-1111", "甲局"));
        w.Write("P1", "form.xml", "<DataRoot><申請者><氏名/></申請者><連名><住所/></連名><連名><住所/></連名></DataRoot>");
        w.Write("P1", "map.xml", "<タグマッピング>"
            + "<対応規則><申請書タグ名>DataRoot/申請者/氏名</申請書タグ名><構成管理情報タグ名>DataRoot/構成情報/申請者情報/氏</構成管理情報タグ名>"
            + "<仕切り>　</仕切り><構成管理情報タグ名>DataRoot/構成情報/申請者情報/名</構成管理情報タグ名></対応規則>"
            + "<対応規則><子申請書タグ名>住所</子申請書タグ名><構成管理情報タグ名>DataRoot/構成情報/申請者情報/住所</構成管理情報タグ名></対応規則></タグマッピング>");

        Assert.Equal(0, new FileManageAppli().transcribeConfInfo(w.Id, new List<string> { "form.xml" }, "P1", "map.xml", "kousei.xml", "P1").procStatus);
        var form = OperateDocument.parse(w.Read("P1", "form.xml"));
        Assert.Equal("山田　太郎", form.SelectSingleNode("//氏名").InnerText);
        Assert.Equal(new[] { "", "東京都" }, form.SelectNodes("//住所").Cast<XmlNode>().Select(n => n.InnerText));
    }

    /// <summary>The error paths that no page-level test takes: restoring work data that is not there, and the input check without an identifier.</summary>
    [Fact]
    public void MissingWorkFolderAndEmptyIdentifierAreRejected()
    {
        using var w = new WorkData();
        Assert.Equal(1003, ((FormApplicationException)new PostProcessAppli().restoreAppliData(w.Id).cause).getErrorCode());
        Assert.Equal(1007, ((FormApplicationException)new SignatureAppli().checkInputItem("", "P1", "form.xml", "check.xml").cause).getErrorCode());
    }
}
