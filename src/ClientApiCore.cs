/*
 * Holds the state and helpers shared by every part of the partial ClientApi class that the page
 * calls. The ActionAppli overloads run a step, turn a failure result or an exception into a
 * status, and log it under the current methodName field. Form XML moves in two directions.
 * Disp2WorkFile reads the displayed form through the setXMLFormInfo definition, edits its header
 * and writes it to the work folder. ApplyFormXml2UI reads a work file back and hands it to the
 * page script.
 */
using zentaLio.PlatformAbstractionLayer;
using zentaLio.application.common;
using zentaLio.application.minezo;
using zentaLio.application.windsys;
using zentaLio.application.windsys.common;
using zentaLio.bean;

namespace zentaLio;

/// <summary>
/// ClientApi の共通部分（ClientApi*.cs の各部が利用する状態）
/// </summary>
public partial class ClientApi
{
    /// <summary>
    /// ポータルのアドレス（スキームとホスト）。未設定の場合は起動時のサーブレットURL。
    /// </summary>
    public static string codeBase { get; private set; }

    /// <summary>
    /// このAPIを公開しているブラウザ
    /// </summary>
    protected IWebBrowserEx webBrowser;

    /// <summary> クラス番号 </summary>
    internal const string CLASS_NO = Constant.CLASS_NO;

    /// <summary> 処理結果：正常 </summary>
    private const int OK = ReturnValues.RET_OK;

    /// <summary> 処理結果：異常 </summary>
    private const int ERROR = ReturnValues.RET_FATAL;

    /// <summary> ログレベル：致命的 </summary>
    private const string LOG_LEVEL_FATAL = ReturnValues.LOG_LEVEL_FATAL;

    /// <summary> 予期しない例外のメッセージの接頭辞 </summary>
    private const string MESSAGE_EXCEPTION = "予期しないエラーが発生しました。";

    /// <summary> 暗号化した申請データの拡張子 </summary>
    private const string ENC_EXTENSION = ".enc";

    /// <summary> 総合的状態管理ファイルのファイル名タグ </summary>
    private const string TAG_FILE_NAME = "ファイル名";

    /// <summary> 公文書（本文書類・添付書類）を置く作業フォルダ名 </summary>
    private const string KOUBUNSHO_FOLDER_NAME = "koubunsho";

    /// <summary> 申請データ送信時の分割データサイズ（バイト） </summary>
    private const int DIV_SIZE = 1024 * 1024;

    /// <summary> 体験版か（体験版の場合は公文書を "/Taiken" から取得する）。設定するものはなく、製品版として動く。 </summary>
    private bool? isTrial;

    /// <summary> 手続リスト（申請書初期化で画面から受け取る） </summary>
    private List<ApplyInfoBean> applyInfoBeanList = new List<ApplyInfoBean>();

    /// <summary> 直前の手続リスト </summary>
    private List<ApplyInfoBean> applyInfoBeanBeforeList = new List<ApplyInfoBean>();

    /// <summary> 手続ごとの添付書類ファイル名と利用有無 </summary>
    private Dictionary<string, Dictionary<string, bool>> dicAttachedDocFileNameStatus = new Dictionary<string, Dictionary<string, bool>>();

    /// <summary> タグマッピングを行うか </summary>
    private bool exeTagMappingFlag;

    /// <summary> 部分署名（単独）か </summary>
    private bool singlePartSignFlag;

    /// <summary> 保存画面に表示する申請書ファイル名 </summary>
    private List<string> appliFileNameList = new List<string>();

    /// <summary> 保存画面に表示する添付書類ファイル名 </summary>
    private List<string> attachFileNameList = new List<string>();

    /// <summary> 添付済のファイル名 </summary>
    private List<string> attachDoneFileNameList = new List<string>();

    /// <summary> 添付ファイルのドラッグ＆ドロップ </summary>
    private readonly DragAndDropAppli dragAndDropAppli = new DragAndDropAppli();

    /// <summary> 実行中の処理名（エラーの記録に使う） </summary>
    private string methodName;

    /// <summary> 署名中のマイナアプリ認証（完了・キャンセルのコールバックを待つ間保持する） </summary>
    private DigitalSignatureAuthAppli _digitalSignatureAuthAppli;

    /// <summary> 画面に表示中の様式の定義（setXMLFormInfo で画面から受け取る） </summary>
    private (string mapping, string structure, string repeat) dispFormDefinition;

    /// <summary>
    /// Keeps the browser so page scripts can be invoked later. The browser is used by
    /// callF3egclCallSetXMLDoc and setAttachedFileSize.
    /// </summary>
    public ClientApi(IWebBrowserEx webBrowser)
    {
        this.webBrowser = webBrowser;
    }

    /// <summary>
    /// ポータルのアドレスを設定する。空の場合は起動時のサーブレットURLに戻す。
    /// </summary>
    public void SetCodeBase(string url)
    {
        // codeBase is static, so every ClientApi instance sees the last value set. Trailing
        // slashes are trimmed so a path can be appended to it. An empty url falls back to the
        // servlet URL, which is null when there is no context.
        codeBase = string.IsNullOrEmpty(url) ? ProcessControlAdapter.context?.servletUrl : url.TrimEnd('/');
    }

    /// <summary>
    /// 処理を実行し、結果の状態（0：正常、1：キャンセル、負：異常）を返す。異常の原因は記録する。
    /// </summary>
    private int ActionAppli(Func<ReturnValues> action)
    {
        ReturnValues returnValues = null;
        // Wraps the ReturnValues action into the int overload, which catches exceptions. The
        // result is captured so its cause can be logged, and a null result counts as OK.
        int status = ActionAppli(() => (returnValues = action())?.procStatus ?? OK);
        // If the action threw, returnValues stays null and the inner overload has already logged
        // the exception, so it is not logged a second time here.
        if (status != OK && returnValues?.cause != null)
        {
            FormeGovLogger.writeExceptionMessage(GetType().Name, methodName, returnValues.cause);
        }
        return status;
    }

    /// <summary>
    /// 処理を実行し、その状態を返す。例外は記録して異常（-1）にする。
    /// </summary>
    private int ActionAppli(Func<int> action)
    {
        try
        {
            return action();
        }
        catch (Exception e)
        {
            // methodName holds the last step name set before the throw, so the log shows which
            // step failed.
            FormeGovLogger.writeExceptionMessage(GetType().Name, methodName, e);
            return ERROR;
        }
    }

    /// <summary>
    /// 結果と処理名を返す処理を実行する。
    /// </summary>
    private int ActionAppli(ActionAppliDelegateWithReturnValues action) => ActionAppli(() => { action(out var returnValues, out methodName); return returnValues; });

    /// <summary>
    /// ダイアログを伴う処理を実行する。例外はページに通知し、異常の結果にする。
    /// </summary>
    private ReturnValues CallWindows(Func<ReturnValues> action, IWebBrowserEx web)
    {
        try
        {
            return action();
        }
        catch (Exception e)
        {
            // The error is shown on the page before it is returned, so the user sees it even if
            // the caller only checks the status.
            web.InvokeScript("showNotificationDialog", new object[] { e.Message });
            return new ReturnValues(ERROR, 9999, LOG_LEVEL_FATAL, e.Message, e, null);
        }
    }

    /// <summary>
    /// 様式XMLのヘッダを編集する（others[0]：編集後のXML）。
    /// </summary>
    private ReturnValues F3egclXMLDataAppli_getEditXMLHeader(string xmlDoc, bool stylesheetFlag) => new XMLDataAppli().getEditXMLHeader(xmlDoc, stylesheetFlag);

    /// <summary>
    /// 作業フォルダの様式ファイルにXMLを書き込む。
    /// </summary>
    public ReturnValues F3egclXMLDataAppli_storeWorkXMLFile(string identifier, string procId, string workXmlFile, string xmlDoc) => new XMLDataAppli().storeWorkXMLFile(identifier, procId, workXmlFile, xmlDoc);

    /// <summary>
    /// 画面に表示中の様式の入力値を作業フォルダの様式ファイルに書き込む（ページの F3egclGetValue で読む）。
    /// </summary>
    private ReturnValues F3egclXMLDataAppli_Disp2WorkFile(string identifier, string procId, string fileName, bool addStylesheetFlag, out string methodName)
    {
        // methodName is rewritten before each step. When one of the three steps fails, ActionAppli
        // logs the error under that step's name.
        methodName = "F3egclXMLDataAppli_getXMLFormInfo";
        // A default tuple means setXMLFormInfo has not supplied a form definition, so nothing is
        // written.
        if (dispFormDefinition.mapping == null)
        {
            // 画面に様式が表示されていない（書き込む入力値がない）
            return new ReturnValues();
        }
        ReturnValues returnValues = F3egclXMLDataAppli_getXMLFormInfo(dispFormDefinition.structure, dispFormDefinition.mapping, dispFormDefinition.repeat);
        if (returnValues.procStatus != OK)
        {
            return returnValues;
        }
        methodName = "F3egclXMLDataAppli_getEditXMLHeader";
        // others[0] of getXMLFormInfo holds the form XML, and it is passed on for its header to be
        // edited.
        returnValues = F3egclXMLDataAppli_getEditXMLHeader((string)returnValues.others[0], addStylesheetFlag);
        if (returnValues.procStatus != OK)
        {
            return returnValues;
        }
        methodName = "F3egclXMLDataAppli_storeWorkXMLFile";
        return F3egclXMLDataAppli_storeWorkXMLFile(identifier, procId, fileName, (string)returnValues.others[0]);
    }

    /// <summary>
    /// 作業フォルダの様式ファイルを画面に表示する（ページの F3egclCallSetXMLDoc に渡す）。表示する様式がなければ何もしない。
    /// </summary>
    private ReturnValues ApplyFormXml2UI(string identifier, string procId, string applyFormProcId, string applyFormFileName, bool isAddSign)
    {
        if (string.IsNullOrEmpty(applyFormProcId) || string.IsNullOrEmpty(applyFormFileName))
        {
            return new ReturnValues();
        }
        ReturnValues returnValues = read(Path.Combine(AppliCommonUtility.getProcFolderPath(identifier, applyFormProcId), applyFormFileName));
        if (returnValues.procStatus != OK)
        {
            return returnValues;
        }
        // The script result is converted to text and parsed. Only a numeric negative value is
        // treated as failure. Non-numeric results pass, and the -1 substituted for a null script
        // result fails.
        if (int.TryParse(callF3egclCallSetXMLDoc((string)returnValues.others[0]).ToString(), out int ret) && ret < 0)
        {
            return new ReturnValues(ERROR, 0, LOG_LEVEL_FATAL, "F3egclCallSetXMLDoc():" + ret, null, null);
        }
        return new ReturnValues();
    }

    /// <summary>
    /// ファイルを読み込む（others[0]：内容）。
    /// </summary>
    private ReturnValues read(string path) => new XMLDataAppli().readXMLDocFile(path);

    /// <summary>
    /// XMLをページの様式に表示させ、ページの結果を返す（負：失敗）。スクリプトを実行できなかった場合は -1。
    /// </summary>
    public object callF3egclCallSetXMLDoc(string xmlDoc) => webBrowser.InvokeScript("F3egclCallSetXMLDoc", new object[] { xmlDoc }) ?? ERROR;

    /// <summary>
    /// ページから受け取った内容を作業フォルダ配下の指定フォルダに「ファイル名.html」で保存する。
    /// </summary>
    private ReturnValues downloadFile(string folderName, string content, string fileName)
    {
        try
        {
            string folderPath = Path.Combine(AppliCommonUtility.CLIENT_WORK_FOLDER, folderName);
            Directory.CreateDirectory(folderPath);
            // A null content writes an empty file. The .html extension is always appended, so
            // fileName must be given without it.
            File.WriteAllText(Path.Combine(folderPath, fileName + ".html"), content ?? string.Empty);
            return new ReturnValues();
        }
        catch (Exception e)
        {
            // Any I/O failure, including folder creation, becomes a fatal result with message id
            // 2011 rather than an exception.
            return new ReturnValues(ERROR, 2011, LOG_LEVEL_FATAL, e.Message, e, null);
        }
    }

    /// <summary>
    /// 手続ごとの添付書類のファイルサイズをページに設定する（単独申請：各手続のフォルダから読む）。
    /// </summary>
    private void setAttachedFileSize(string identifier, List<ApplyInfoBean> applyInfos, string procId, bool isAddSign)
    {
        var sizes = new List<string>();
        foreach (ApplyInfoBean applyInfoBean in applyInfos)
        {
            // A fresh SignatureAppli is made and bound to this page for each procedure.
            SignatureAppli signatureAppli = new SignatureAppli();
            signatureAppli.init(webBrowser);
            string fabFile = Path.Combine(AppliCommonUtility.getProcFolderPath(identifier, applyInfoBean.procId), applyInfoBean.fabFileName);
            // Each size is tagged with its procedure id. For example, procedure A with sizes 10
            // and 20 gives "A:::10" and "A:::20".
            sizes.AddRange(signatureAppli.getAttachedFileSize(fabFile).Select(size => applyInfoBean.procId + ":::" + size));
        }
        // The page script is called only when at least one size was found. Entries are joined with
        // ";;;", e.g. "A:::10;;;A:::20".
        if (sizes.Count != 0)
        {
            webBrowser.InvokeScript("setAttachedFileSize", string.Join(";;;", sizes));
        }
    }

    /// <summary>
    /// 公文書（本文書類）をプレビューする。
    /// </summary>
    public ReturnValues F3egclXMLDataAppli_previewOfficialDoc(string fileName = "kanbunsho") => F3egclXMLDataAppli_previewAttachedFile(fileName);

    /// <summary>
    /// 本人確認の画面から前の画面に戻る。
    /// </summary>
    public ReturnValues F3egclUserVerificationXMLDataAppli_backProcess(string identifier) => F3egclXMLDataAppli_backProcess(identifier);

    /// <summary>
    /// マイナアプリ認証による署名をキャンセルする。
    /// </summary>
    public void F3egcl_CancelDigitalAuth() => _digitalSignatureAuthAppli?.CancelDigitalAuth();

    /// <summary>
    /// 並行期間対応のフラグを設定する。
    /// </summary>
    public void SetEraParallelPeriodFlag(string flag) => eraParallelPeriodFlag = flag;
}
