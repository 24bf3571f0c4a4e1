/*
 * Builds or loads an XML list of temporarily saved applications, where each application element
 * holds its identifying fields and resume entries are appended under it later. Callers create or
 * load the document, call setIdentifierData for an application before any setProcData naming the
 * same file name, then save it or take it through getXmlDoc. getXmlDoc returns the same instance
 * that every method edits, not a copy.
 */
using System.Globalization;
using System.Xml;
using zentaLio.application.common;
using zentaLio.application.windsys.common;
using zentaLio.bean;

namespace zentaLio.application.windsys;

/// <summary>
/// クライアント情報管理ファイル（一時保存している申請案件の一覧）の XML
/// </summary>
class ClientInfoManageFile
{
    private const string TAG_ROOT = "一時保存している申請案件";
    private const string TAG_APP = "申請案件";
    private const string TAG_FILE_NAME = "ファイル名";
    private const string TAG_PROC = "申請再開情報";
    /// <summary>作成日時の書式（一覧表示側が読み取る書式）</summary>
    private const string DATE_FORMAT = "yyyy年M月d日 HH時mm分";

    /// <summary>
    /// The one document that every method edits in place; the parameterless constructor gives it
    /// only a declaration and an empty root element.
    /// </summary>
    private readonly XmlDocument document = new XmlDocument();

    /// <summary>新しい（案件の無い）管理ファイル</summary>
    public ClientInfoManageFile()
    {
        document.AppendChild(document.CreateXmlDeclaration("1.0", "UTF-8", null));
        document.AppendChild(document.CreateElement(TAG_ROOT));
    }

    /// <summary>既存の管理ファイルを読み込む</summary>
    public ClientInfoManageFile(string filePath)
    {
        document.Load(filePath);
    }

    /// <summary>申請案件を追加する</summary>
    public void setIdentifierData(string fileName, string appDataName, string groupId, string groupProcName, string keycloakId, bool partSignGroupFlag)
    {
        XmlElement app = document.CreateElement(TAG_APP);
        // The element is attached to the root before its children are filled, so a later
        // setProcData can reach it through its file name child.
        document.DocumentElement.AppendChild(app);
        addElement(app, TAG_FILE_NAME, fileName);
        addElement(app, "申請ファイル名", appDataName);
        addElement(app, "グループID", groupId);
        addElement(app, "グループ業務名称", groupProcName);
        addElement(app, "利用者内部ID", keycloakId);
        // The boolean is stored as the text 1 or 0.
        addElement(app, "部分署名グループフラグ", partSignGroupFlag ? "1" : "0");
    }

    /// <summary>ファイル名の申請案件に、手続ごとの再開情報を追加する</summary>
    public void setProcData(string fileName, string procId, ReflectSuspendProcInfoBean procInfo)
    {
        // Takes the first file name element anywhere in the document whose text equals fileName,
        // then its parent. First throws InvalidOperationException if no such element exists. With
        // duplicate file names, only the earliest application receives the entry.
        XmlNode app = document.GetElementsByTagName(TAG_FILE_NAME).Cast<XmlNode>().First(node => node.InnerText == fileName).ParentNode;
        XmlElement proc = document.CreateElement(TAG_PROC);
        app.AppendChild(proc);
        addElement(proc, "手続識別子", procId);
        addElement(proc, "到達番号", procInfo.arriveId);
        addElement(proc, "お知らせ識別子", procInfo.noticeSubId);
        addElement(proc, Constant.CORP_ORGAN_NAME, procInfo.corpoationName);
        addElement(proc, Constant.NAME, procInfo.applicantName);
        addElement(proc, "手続名称", procInfo.procName);
        addElement(proc, Constant.APPLY_TYPE, procInfo.procType);
        // InvariantCulture keeps the text independent of the machine culture; month and day are
        // unpadded while hour and minute always have two digits.
        addElement(proc, "作成日時", procInfo.createDate.ToString(DATE_FORMAT, CultureInfo.InvariantCulture));
        addElement(proc, "府省照会実施フラグ", procInfo.ministRefImplFlag);
        addElement(proc, "送信用手続識別子", procInfo.sendProcId);
    }

    public XmlDocument getXmlDoc()
    {
        return document;
    }

    public void saveXmlDoc(string filePath)
    {
        AppliCommonUtility.SaveXml(document, filePath);
    }

    private void addElement(XmlNode parent, string tagName, string value)
    {
        // A null value becomes an empty element, so every field tag is still written and the child
        // order stays fixed.
        parent.AppendChild(document.CreateElement(tagName)).InnerText = value ?? string.Empty;
    }
}
