/*
 * These methods are the client API's entry points for finished-document downloads, the list of
 * temporarily saved applications, deleting work data, input and caution-item checks, re-editing a
 * saved application, and the form list. Each method checks its arguments and returns a
 * ReturnValues. The download methods ask the user for a folder, build a URL from codeBase plus a
 * path segment and an API path, and hand the work to the SendHttpRequest variants. The other
 * methods call helper classes and either push results to the page through webBrowser.InvokeScript
 * or return JSON in the extra ArrayList. They share the class's webBrowser, applyInfoBeanList,
 * codeBase and isTrial.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using zentaLio;
using zentaLio.application.common;
using zentaLio.application.windsys;
using zentaLio.application.windsys.common;
using zentaLio.application.minezo;
using zentaLio.bean;
using zentaLio.shim;

namespace zentaLio;

/// <summary>
/// クライアントAPIクラスを定義する。
/// </summary>
public partial class ClientApi
{
    /// <summary>
    /// 庁データを確定申請完成データ取得ボタン処理を実行する。
    /// </summary>
    /// <param name="arriveId">到達番号</param>
    /// <returns>処理結果を返す</returns>
    /// <see cref="OfficialDocumentDownload_FileDownloadAll"/>
    public ReturnValues OfficialDocumentDownload_FileDownloadAll(string arriveId)
    {
        var methodName = "OfficialDocumentDownload_FileDownloadAll";

        // A null or empty arrival number ends the call at once, before any dialog is shown. It
        // returns status -1, code 4001 and a message that carries the raw value.
        if (string.IsNullOrEmpty(arriveId))
        {
            return new ReturnValues(-1, 4001, "FATAL", "arriveId:" + arriveId, null);
        }

        if (string.IsNullOrEmpty(arriveId))
        {
            return new ReturnValues(-1, 4001, "FATAL", "arriveId:" + arriveId, null);
        }

        // 保存先フォルダを選択
        string downloadDir = string.Empty;
        // FolderSelect writes the chosen path into downloadDir, and no dialog title is passed
        // here. The check below treats an empty result and a folder that does not exist alike as a
        // cancel, so this whole-set download never creates a folder.
        ShimMethods.GetSystemDialogs().FolderSelect(string.Empty, out downloadDir);

        // キャンセル押下
        if (string.IsNullOrEmpty(downloadDir) || !Directory.Exists(downloadDir))
        {
            // 何もせず抜ける
            return new ReturnValues(ApiConst.PROC_ERROR_CONTINUE, ApiConst.PROC_NORMAL, string.Empty, string.Empty, null);
        }

        // The path segment starts as "/recept" and becomes the browser context's formalUrl
        // whenever a context exists. When isTrial is true it is replaced by "/Taiken", so trial
        // mode wins over both. For example, in trial mode the target is codeBase + "/Taiken" +
        // "/application-status/getAllDoc".
        string Recept = "/recept";
        if (webBrowser.context is not null)
        {
            Recept = webBrowser.context!.formalUrl;
        }
        if (isTrial is true)
        {
            Recept = "/Taiken";
        }
        var api = "/application-status/getAllDoc";

        // The arrival number and the folder go to SendHttpRequestAll as separate arguments, not as
        // a prepared query string. Its result is returned unchanged, and no tmp.zip cleanup
        // follows.
        return SendHttpRequestAll(
            codeBase + Recept + api,
            arriveId,
            downloadDir
        );
    }

    /// <summary>
    /// 庁データを確定申請完成データ取得ボタン処理(添付書類単位)を実行する。
    /// </summary>
    /// <param name="arriveId">到達番号</param>
    /// <param name="noticeSubId">通知書作成単位エリアごとの添付書類連番</param>
    /// <returns>処理結果を返す</returns>
    /// <see cref="OfficialDocumentDownload_FileDownload"/>
    public ReturnValues OfficialDocumentDownload_FileDownload(string arriveId, int noticeSubId)
    {
        var methodName = "OfficialDocumentDownload_FileDownload";

        // Only the arrival number is checked. noticeSubId is an int, so any value, including zero
        // or a negative one, goes into the query.
        if (string.IsNullOrEmpty(arriveId))
        {
            return new ReturnValues(-1, 4001, "FATAL", "arriveId:" + arriveId, null);
        }

        string downloadDir = string.Empty;
        // This dialog has a title, and only an empty result counts as a cancel. A path that does
        // not exist is created below instead of being rejected.
        ShimMethods.GetSystemDialogs().FolderSelect("保存先の選択", out downloadDir);

        // キャンセル押下
        if (string.IsNullOrEmpty(downloadDir))
        {
            // 何もせず抜ける
            return new ReturnValues(ApiConst.PROC_ERROR_CONTINUE, ApiConst.PROC_NORMAL, string.Empty, string.Empty, null);
        }

        // フォルダが存在しない場合
        DirectoryInfo di = new DirectoryInfo(downloadDir);
        // A missing folder is created only if its path length is within FilePathMaxLength from the
        // common resources. A longer path returns -1/4001 with an "overMax" message, and int.Parse
        // throws if that resource is not numeric.
        if (!di.Exists)
        {
            if (downloadDir.Length > int.Parse(Properties.zentaLioCommonResources.FilePathMaxLength))
            {
                return new ReturnValues(-1, 4001, "FATAL", "OfficialDocumentDownload_FileDownload:overMax" + downloadDir, null);
            }
            di.Create();
        }

        string Recept = "/recept";
        if (webBrowser.context is not null)
        {
            Recept = webBrowser.context!.formalUrl;
        }
        if (isTrial is true)
        {
            Recept = "/Taiken";
        }

        var api = "/application-status/getOneDoc";

        // The query is built by plain interpolation with no URL encoding. For example, arriveId
        // "A1" and noticeSubId 3 give "arriveId=A1&noticeSubId=3".
        var param = $"arriveId={arriveId}&noticeSubId={noticeSubId.ToString()}";

        // SendHttpRequest gets the full URL, the prepared query string and the target folder.
        ReturnValues returnValues = SendHttpRequest(
            codeBase + Recept + api,
            param,
            downloadDir
        );

        // サーバから送られてきたtmp.zipを削除する
        DeleteFileClass deleteFileClass = new DeleteFileClass();
        // tmp.zip is deleted from the folder before the status is checked, so it is removed after
        // both successful and failed requests.
        deleteFileClass.deleteFile(downloadDir, "tmp.zip");

        // A failed result is returned as produced. A success is replaced by a fresh success value,
        // so anything the request put in others is not passed on.
        if (returnValues.procStatus != ApiConst.PROC_SUCCESS)
        {
            return returnValues;
        }
        // 正常
        returnValues = new ReturnValues(ApiConst.PROC_SUCCESS, ApiConst.PROC_NORMAL, string.Empty, string.Empty, null);

        return returnValues;
    }

    /// <summary>
    /// 庁データを完成データ取得ボタン(ALL)処理を実行する。
    /// </summary>
    /// <param name="ministryMessageId">府省庁通知書ID</param>
    /// <param name="postGroupId">府省処理事項記録グループID</param>
    /// <param name="ministryId">府省(省庁)ID</param>
    /// <returns>処理結果を返す</returns>
    /// <see cref="PostOfficialDocumentDownload_FileDownloadAll"/>
    public ReturnValues PostOfficialDocumentDownload_FileDownloadAll(string ministryMessageId, string postGroupId, string ministryId)
    {
        var methodName = "PostOfficialDocumentDownload_FileDownloadAll";

        // Only ministryMessageId is checked. postGroupId and ministryId are forwarded even when
        // null or empty.
        if (string.IsNullOrEmpty(ministryMessageId))
        {
            return new ReturnValues(-1, 4001, "FATAL", "ministryMessageId:" + ministryMessageId, null);
        }

        // 保存先フォルダを選択
        string downloadDir = string.Empty;
        // As in the arrival-number variant, an empty result or a non-existent path from the
        // untitled dialog ends the call as a cancel.
        ShimMethods.GetSystemDialogs().FolderSelect(string.Empty, out downloadDir);

        // キャンセル押下
        if (string.IsNullOrEmpty(downloadDir) || !Directory.Exists(downloadDir))
        {
            // 何もせず抜ける
            return new ReturnValues(ApiConst.PROC_ERROR_CONTINUE, ApiConst.PROC_NORMAL, string.Empty, string.Empty, null);
        }

        // Same segment choice as the other downloads: "/recept", then the context's formalUrl if a
        // context exists, then "/Taiken" whenever isTrial is true.
        string Recept = "/recept";
        if (webBrowser.context is not null)
        {
            Recept = webBrowser.context!.formalUrl;
        }
        if (isTrial is true)
        {
            Recept = "/Taiken";
        }
        var api = "/post-application-notice-contents/getAllDoc";

        // This whole-set request also carries the group and ministry IDs, next to the notice ID
        // and folder. The call's result is returned directly.
        return PostSendHttpRequestAll(
            codeBase + Recept + api,
            ministryMessageId,
            postGroupId,
            ministryId,
            downloadDir);
    }

    /// <summary>
    ///  庁データを完成データ取得ボタン(各文書ごとの添付書類単位)処理を実行する。
    /// </summary>
    /// <param name="ministryMessageId">府省庁通知書ID</param>
    /// <param name="postId">添付書類ID</param>
    /// <returns>処理結果を返す</returns>
    /// <see cref="PostOfficialDocumentDownload_FileDownload"/>
    public ReturnValues PostOfficialDocumentDownload_FileDownload(string ministryMessageId, string postId)
    {
        var methodName = "PostOfficialDocumentDownload_FileDownload";

        // Only the notice ID is checked. An empty postId still goes into the query as "postId=".
        if (string.IsNullOrEmpty(ministryMessageId))
        {
            return new ReturnValues(-1, 4001, "FATAL", "ministryMessageId:" + ministryMessageId, null);
        }

        string downloadDir = string.Empty;
        // A titled dialog where only an empty result cancels. A missing folder is created below,
        // subject to the same length limit.
        ShimMethods.GetSystemDialogs().FolderSelect("保存先の選択", out downloadDir);

        // キャンセル押下
        if (string.IsNullOrEmpty(downloadDir))
        {
            // 何もせず抜ける
            return new ReturnValues(ApiConst.PROC_ERROR_CONTINUE, ApiConst.PROC_NORMAL, string.Empty, string.Empty, null);
        }

        // フォルダが存在しない場合
        DirectoryInfo di = new DirectoryInfo(downloadDir);
        // Same create-if-missing rule as the arrival-number single download, and the overMax
        // message uses that method's name.
        if (!di.Exists)
        {
            if (downloadDir.Length > int.Parse(Properties.zentaLioCommonResources.FilePathMaxLength))
            {
                return new ReturnValues(-1, 4001, "FATAL", "OfficialDocumentDownload_FileDownload:overMax" + downloadDir, null);
            }
            di.Create();
        }

        // Trial mode again overrides both the default segment and the context's formalUrl.
        string Recept = "/recept";
        if (webBrowser.context is not null)
        {
            Recept = webBrowser.context!.formalUrl;
        }
        if (isTrial is true)
        {
            Recept = "/Taiken";
        }

        var api = "/post-application-notice-contents/getOneDoc";

        // The values are interpolated without encoding. For example, ministryMessageId "M1" and
        // postId "7" give "ministryMessageId=M1&postId=7".
        var param = $"ministryMessageId={ministryMessageId}&postId={postId}";

        ReturnValues returnValues = SendHttpRequest(
            codeBase + Recept + api,
            param,
            downloadDir
        );

        // サーバから送られてきたtmp.zipを削除する
        DeleteFileClass deleteFileClass = new DeleteFileClass();
        // tmp.zip is removed before the status check, whatever the outcome of the request.
        deleteFileClass.deleteFile(downloadDir, "tmp.zip");

        // Failures pass through unchanged, and a success is rebuilt without the request's others.
        if (returnValues.procStatus != ApiConst.PROC_SUCCESS)
        {
            return returnValues;
        }
        // 正常
        returnValues = new ReturnValues(ApiConst.PROC_SUCCESS, ApiConst.PROC_NORMAL, string.Empty, string.Empty, null);

        return returnValues;
    }

    /// <summary>
    /// 一時保存した申請書一覧表示
    /// </summary>
    /// <param name="pageNumber">ページ数</param>
    /// <param name="displayedResults">ページ表示数</param>
    /// <param name="keycloakId">キークロークID</param>
    /// <return>処理結果を返す</return>
    /// <see cref="F3egclReflectSuspendProcInfoClass_reflectSuspendProcInfo"/>
    public ReturnValues F3egclReflectSuspendProcInfoClass_reflectSuspendProcInfo(
        string pageNumber, string displayedResults, string keycloakId)
    {
        String methodName = "F3egclReflectSuspendProcInfoClass_reflectSuspendProcInfo";

        // 突合し処理
        if (string.IsNullOrEmpty(pageNumber))
        {
            // The three inputs are checked in this order, and the first empty one returns
            // PROC_FATAL/PROCFETAL_FILEIO naming it. Only emptiness is checked, so a non-numeric
            // page value throws at int.Parse below.
            return new ReturnValues(ApiConst.PROC_FATAL, ApiConst.PROCFETAL_FILEIO, "FATAL", "pageNumber:" + pageNumber, null);
        }
        if (string.IsNullOrEmpty(displayedResults))
        {
            return new ReturnValues(ApiConst.PROC_FATAL, ApiConst.PROCFETAL_FILEIO, "FATAL", "displayedResults:" + displayedResults, null);
        }
        if (string.IsNullOrEmpty(keycloakId))
        {
            return new ReturnValues(ApiConst.PROC_FATAL, ApiConst.PROCFETAL_FILEIO, "FATAL", "keycloakId:" + keycloakId, null);
        }

        ReflectSuspendProcInfoClass reflectSuspendProcInfoClass = new ReflectSuspendProcInfoClass();
        // reflectSuspendProcInfo supplies the saved-application data for this user. Any failure is
        // turned into a quiet continue result and is not passed up.
        var returnValues = reflectSuspendProcInfoClass.reflectSuspendProcInfo(keycloakId, webBrowser);
        if (returnValues.procStatus != ApiConst.PROC_SUCCESS)
        {
            return new ReturnValues(ApiConst.PROC_ERROR_CONTINUE, ApiConst.PROC_NORMAL, string.Empty, string.Empty, null);
        }

        // A success with no others means nothing is saved. The page's dispMakingApply gets an
        // empty string so it can show an empty list, and the call still ends as continue, not
        // success.
        if (returnValues.others is null)
        {
            webBrowser.InvokeScript("dispMakingApply", new object[] { "" });
            return new ReturnValues(ApiConst.PROC_ERROR_CONTINUE, ApiConst.PROC_NORMAL, string.Empty, string.Empty, null);
        }

        // The first element of others must be the XmlDocument that holds the 申請案件 elements.
        XmlDocument addItemInfoDocument = (XmlDocument)returnValues.others![0];

        //ページ番号
        int pageNoInt = int.Parse(pageNumber);
        //ページ表示数
        int displayedResultsInt = int.Parse(displayedResults);
        //データ開始位置計算（総件数求めた時に求めている）
        int startPos = displayedResultsInt * (pageNoInt - 1);
        //指定された案件のNodeList取得
        var typeName = addItemInfoDocument.GetElementsByTagName("申請案件");
        // Both dictionaries use the running index d as key: one holds each case's parsed creation
        // time for sorting, the other holds the node. Sorted keys therefore lead back to their
        // nodes, and since d never repeats, Add never meets a duplicate.
        Dictionary<int, DateTime> keyValues = new Dictionary<int, DateTime>();
        Dictionary<int, XmlNode> keyValuesNode = new Dictionary<int, XmlNode>();
        int d = 0;

        foreach (XmlNode addElement in typeName)
        {
            XmlElement workElement = (XmlElement)addElement;

            // Only the first 作成日時 child is read. A case without one throws a null reference.
            string dateTime = workElement.GetElementsByTagName("作成日時").Item(0).InnerText;

            //DateTime変換に使用
            string workDateFormatJa = "yyyy年M月d日 HH時mm分";
            //Reiwa yyyy年対応
            DateTime nowDateParseTime;
            // A value that starts with two digits and 年 is read as a Reiwa year. "令和" is prefixed
            // and the text parsed with the Japanese calendar, then the element is rewritten in
            // Gregorian form. For example, "05年4月1日 09時30分" becomes "2023年4月1日 09時30分", so the
            // page gets one format.
            if (Regex.IsMatch(dateTime, @"^\d{2}年.*"))
            {
                CultureInfo workCultureInfo = new CultureInfo("ja-JP", true);
                workCultureInfo.DateTimeFormat.Calendar = new JapaneseCalendar();
                nowDateParseTime = DateTime.ParseExact("令和" + dateTime, "ggyy年M月d日 HH時mm分", workCultureInfo);
                workElement.GetElementsByTagName("作成日時").Item(0).InnerText =
                    nowDateParseTime.ToString(workDateFormatJa, System.Globalization.CultureInfo.InvariantCulture);
            }
            else
            {
                // Any other value must match the Gregorian pattern exactly, or ParseExact throws.
                nowDateParseTime = DateTime.ParseExact(dateTime, workDateFormatJa, System.Globalization.CultureInfo.InvariantCulture);
            }

            keyValues.Add(d, nowDateParseTime);
            keyValuesNode.Add(d, addElement);
            d++;
        }

        //ソートしたリストのインデックスを返す
        List<int> sortList = keyValues.OrderByDescending(x => x.Value).Select(y => y.Key).ToList();

        // Keys are sorted newest first by creation time, and the page is cut from that order
        // starting at displayed × (page − 1). For example, page 3 with 10 per page takes sorted
        // entries 20 to 29 and wraps them in the 一時保存した申請書案件 root.
        StringBuilder addRootStringBuilder = new StringBuilder();
        //root追加
        addRootStringBuilder.Append("<一時保存した申請書案件>");
        //案件切り出し
        for (var p = 0; p < displayedResultsInt; p++)
        {
            // The loop stops once the list runs out, so a short last page or a startPos past the
            // end gives a short or empty page.
            if (sortList.Count <= (startPos + p))
            {
                break;
            }
            // OuterXml includes the Gregorian rewrite made above, because the node was changed in
            // place.
            addRootStringBuilder.Append(keyValuesNode[sortList[startPos + p]].OuterXml);
        }

        //root追加
        addRootStringBuilder.Append("</一時保存した申請書案件>");
        //案件数
        int count = addItemInfoDocument.GetElementsByTagName("申請案件").Count;

        // totalCount is set to the number of all cases, not the page size, before dispMakingApply
        // renders the page together with its page number.
        webBrowser.InvokeScript("eval", new object[] { "totalCount=" + count + ";" });
        webBrowser.InvokeScript("dispMakingApply", new object[] { addRootStringBuilder.ToString(), pageNoInt });

        //一時作成中ファイルの削除
        if (File.Exists(AppliCommonUtility.CLIENT_MANAGE_FILE_PATH))
        {
            // The in-progress file is deleted only on this success path. The earlier continue
            // returns leave it in place.
            File.Delete(AppliCommonUtility.CLIENT_MANAGE_FILE_PATH);
        }

        return new ReturnValues(ApiConst.PROC_SUCCESS, ApiConst.PROC_NORMAL, string.Empty, string.Empty, null);
    }

    /// <summary>
    /// 削除処理
    /// </summary>
    /// <param name="identifier">識別名ユニークキー</param>
    /// <return>処理結果を返す</return>
    /// <see cref="F3egclPostProcessAppli_deleteWorkData"/>
    public ReturnValues F3egclPostProcessAppli_deleteWorkData(string identifier)
    {
        String methodName = "F3egclPostProcessAppli_deleteWorkData";

        //パラメータチェック１
        if (string.IsNullOrEmpty(identifier))
        {
            // An empty identifier fails as PROC_FATAL/PROCFETAL_FILEIO before any helper is
            // created.
            return new ReturnValues(ApiConst.PROC_FATAL, ApiConst.PROCFETAL_FILEIO, "FATAL", "identifier:" + identifier, null);
        }

        PostProcessAppli deleteWorkDataClass = new PostProcessAppli();
        methodName = "deleteWorkData";

        // The send flag is fixed at "0", and deleteWorkData's result is returned as is.
        var sendFlag = "0";

        return deleteWorkDataClass.deleteWorkData(identifier, sendFlag, webBrowser);
    }

    /// <summary>
    ///  事前チェック処理
    /// </summary>
    /// <param name="identifier">識別名称</param>
    /// <return>処理結果を返す</return>
    /// <see cref="F3egclSignatureAppli_checkInputItem"/>
    public ReturnValues F3egclSignatureAppli_checkInputItem(string identifier)
    {
        const string methodName = "F3egclSignatureAppli_checkInputItem";

        // Keys are form file names and values are arrays of string arrays. The whole map is
        // serialized to JSON at the end, and a form file name that appears twice makes Add throw.
        IDictionary hash = new Dictionary<string, string[][]>();
        ReturnValues returnValues;

        SignatureAppli signatureAppli = new SignatureAppli();
        // init binds the checker to the browser before checkInputItem. The error getters below
        // then read from this same instance.
        signatureAppli.init(webBrowser);

        // Only applications whose actionType is "1" or "2" are checked. A null actionType makes
        // Equals throw.
        var actionTypeSave = applyInfoBeanList.Where(x => x.actionType.Equals("1") || x.actionType.Equals("2"));

        foreach (ApplyInfoBean applyInfoBeanEm in actionTypeSave.ToList())
        {
            foreach (FormInfoBean formInfoBeanEm in applyInfoBeanEm.formInfoList)
            {
                // Forms are checked one by one, and the first non-success result is returned
                // directly. Errors already gathered for earlier forms are then dropped.
                ReturnValues checkInputItemResult = signatureAppli.checkInputItem(identifier, applyInfoBeanEm.procId, formInfoBeanEm.formFileName, formInfoBeanEm.serverCheckFileName);
                if (checkInputItemResult.procStatus != ApiConst.PROC_SUCCESS)
                {
                    return checkInputItemResult;
                }

                int errorNum;
                // others[0] carries the error count, which is read through ToString. A value that
                // is not an integer ends the run as fatal.
                bool flg = int.TryParse(checkInputItemResult.others[0].ToString(), out errorNum);
                if (!flg)
                {
                    return new ReturnValues(ApiConst.PROC_FATAL, ApiConst.PROCFETAL_FILEIO, "FATAL", "errorNum:parse error", null);
                }
                // エラー個数がある場合画面へ返す
                if (errorNum != 0)
                {
                    // Five parallel lists are built for a form with errors. The id, name, form and
                    // XPath lists get one entry per error, and the code list gets three per error.
                    List<string[]> errorListTmp = new List<string[]>();
                    List<string> applyListId = new List<string>();
                    List<string> applyListName = new List<string>();
                    List<string> applyListForm = new List<string>();
                    List<string> applyListLocation = new List<string>();
                    List<string> applyListXPath = new List<string>();
                    List<string> applyListCode = new List<string>();
                    List<string[]> applyList = new List<string[]>();

                    int errorItemOrder = 0;
                    string fileName = null;
                    string errorCode = null;
                    string errorLocation = null;

                    for (int l = 0; l < errorNum; l++)
                    {
                        // Each error index is read through four getters in a fixed order: order,
                        // item name, error code, XPath. Any failed getter ends the whole check
                        // with its result.
                        returnValues = signatureAppli.getErrorItemOrder(l);
                        if (returnValues.procStatus != ApiConst.PROC_SUCCESS)
                        {
                            return returnValues;
                        }
                        // The order is cast to int and the other three values to string. A
                        // different runtime type throws InvalidCastException.
                        errorItemOrder = (int)returnValues.others[0];

                        returnValues = signatureAppli.getErrorItemName(l);
                        if (returnValues.procStatus != ApiConst.PROC_SUCCESS)
                        {
                            return returnValues;
                        }
                        fileName = (string)returnValues.others[0];

                        returnValues = signatureAppli.getCheckItemErrorCode(l);
                        if (returnValues.procStatus != ApiConst.PROC_SUCCESS)
                        {
                            return returnValues;
                        }
                        errorCode = (string)returnValues.others[0];

                        returnValues = signatureAppli.getCheckItemErrorXPath(l);
                        if (returnValues.procStatus != ApiConst.PROC_SUCCESS)
                        {
                            return returnValues;
                        }
                        errorLocation = (string)returnValues.others[0];
                        // The stored triple is error code, file name, and the order as text.
                        List<string> errorItem = new List<string>
                        {
                            errorCode,
                            fileName,//error file
                            errorItemOrder.ToString()
                        };
                        // errorListTmp and applyListLocation grow together, so index i pairs an
                        // error's triple with its XPath in the loop below.
                        errorListTmp.Add(errorItem.ToArray());
                        applyListLocation.Add(errorLocation);
                    }

                    for (var i = 0; i < errorListTmp.Count; i++)
                    {
                        applyListId.Add(applyInfoBeanEm.procId);
                        applyListName.Add(applyInfoBeanEm.dispProcName);
                        applyListForm.Add(formInfoBeanEm.formName);
                        applyListXPath.Add(applyListLocation[i]);
                        foreach (var errorRow in errorListTmp[i])
                        {
                            // Each comma inside a value becomes &#44; before it is stored. For
                            // example, "a,b" becomes "a&#44;b".
                            string errorRowTmp = errorRow.Replace(",", "&#44;");
                            applyListCode.Add(errorRowTmp);
                        }
                    }

                    // The rows are stored in a fixed order: ids, names, forms, XPaths, codes. With
                    // two errors, the first four rows have 2 entries each and the code row has 6.
                    applyList.Add(applyListId.ToArray());
                    applyList.Add(applyListName.ToArray());
                    applyList.Add(applyListForm.ToArray());
                    applyList.Add(applyListXPath.ToArray());
                    applyList.Add(applyListCode.ToArray());
                    hash.Add(formInfoBeanEm.formFileName, applyList.ToArray());
                }
            }
        }

        // 入力チェックNG時ここで処理終了
        string json = JsonUtil.Serialize(hash);
        // returnValuesに入れてもKeyValueでデータが壊れるのでオブジェクト型でも良い。
        var ary = new ArrayList() { json };
        // The JSON is the only element of the extra ArrayList. An empty map still counts as
        // success, which means no input errors were found.
        returnValues = new ReturnValues(
            ApiConst.PROC_SUCCESS, ApiConst.PROC_NORMAL, string.Empty, string.Empty, null, ary
        );

        return returnValues;
    }

    /// <summary>
    /// 注意確認項目情報チェック
    /// Jsに上げれば良いのでJsonを返す
    /// </summary>
    /// <param name="identifier">識別名称</param>
    /// <return>処理結果を返す</return>
    /// <see cref="F3egclTagConfCheck_tagConfCheck"/>
    public ReturnValues F3egclTagConfCheck_tagConfCheck(string identifier)
    {
        string methodName = "F3egclTagConfCheck_tagConfCheck";

        IDictionary hash = new Dictionary<string, string[][]>();
        ReturnValues returnValues;

        // The same actionType "1"/"2" filter as the input check selects which applications' forms
        // are examined.
        var actionTypeSave = applyInfoBeanList.Where(x => x.actionType.Equals("1") || x.actionType.Equals("2"));

        foreach (ApplyInfoBean applyInfoBeanEm in actionTypeSave.ToList())
        {
            foreach (FormInfoBean formInfoBeanEm in applyInfoBeanEm.formInfoList)
            {
                TagConfCheckClass tagConfCheckClass = new TagConfCheckClass();
                methodName = "tagConfCheck";
                // A new TagConfCheckClass is used for each form. A non-success result ends the
                // whole check and is returned.
                returnValues = tagConfCheckClass.tagConfCheck(identifier, applyInfoBeanEm.procId, formInfoBeanEm.formFileName, formInfoBeanEm.formId);
                if (returnValues.procStatus != ApiConst.PROC_SUCCESS)
                {
                    return returnValues;
                }
                // Only forms whose result has others get an entry, so forms without caution items
                // are absent from the JSON.
                if (returnValues.others is not null)
                {
                    List<string[]> confFileList = new List<string[]>();
                    List<string> procIdList = new List<string>();
                    procIdList.Add(applyInfoBeanEm.procId);
                    confFileList.Add(procIdList.ToArray());
                    // The entry holds two rows: the procedure ID, then all of others converted to
                    // a string array. ToArray throws if any element is not a string.
                    confFileList.Add((string[])returnValues.others.ToArray(typeof(string)));
                    hash.Add(formInfoBeanEm.formFileName, confFileList.ToArray());
                }
            }
        }

        // 注意確認情報チェック時ここで処理終了
        string json = JsonUtil.Serialize(hash);
        // returnValuesに入れてもKeyValueでデータが壊れるのでオブジェクト型でも良い。
        var ary = new ArrayList() { json };
        // The JSON goes back in the extra ArrayList, and a run with no caution items still returns
        // success.
        returnValues = new ReturnValues(
            ApiConst.PROC_SUCCESS, ApiConst.PROC_NORMAL, string.Empty, string.Empty, null, ary
        );

        return returnValues;
    }

    /// <summary>
    /// 再編集(インポート処理)
    /// </summary>
    /// <param name="fileName">ファイル名</param>
    /// <param name="keycloakId">キークロークID</param>
    /// <param name="noticeSubId">添付書類単位連番</param>
    /// <param name="procType">処理タイプ</param>
    /// <param name="groupId">グループID</param>
    /// <return>処理結果を返す</return>
    /// <see cref="F3egclFileManageAppli_importAppliData"/>
    public ReturnValues F3egclFileManageAppli_importAppliData(string fileName, string keycloakId, string noticeSubId, string procType, string groupId)
    {
        string methodName = "F3egclFileManageAppli_importAppliData";

        //返却用申請データファイルパス(解凍)
        string returnAppliFileName = string.Empty;

        // The finally block deletes the decrypted file and the in-progress file on every exit,
        // including early returns and exceptions.
        try
        {

            // This check sits inside try, so the finally still runs. At that point
            // returnAppliFileName is empty, so only the in-progress file is deleted.
            if (string.IsNullOrEmpty(fileName))
            {
                return new ReturnValues(ApiConst.PROC_FATAL, ApiConst.PROCFETAL_FILEIO, "FATAL", "fileName:" + fileName, null);
            }

            //作業用ディレクトリの初期化処理
            InitWorkDataClass initWorkDataClass = new InitWorkDataClass();
            methodName = "initWorkData";
            // The work directory is prepared before anything is loaded, and a failure is returned
            // unchanged.
            ReturnValues returnValues = initWorkDataClass.initWorkData();
            if (returnValues.procStatus != ApiConst.PROC_SUCCESS)
            {
                return returnValues;
            }

            FileManageAppli fileManageAppliClass = new FileManageAppli();

            // 再編集者ローカル領域にファイル作成 
            fileManageAppliClass.loadCloudTempData(webBrowser, fileName);

            string clientManageFolder = AppliCommonUtility.CLIENT_MANAGE_SAVED_FOLDER;

            // 復号する
            DataEncryptoClass dataEncryptoClass = new DataEncryptoClass();
            methodName = "dataDecrypto";
            // The decrypted path is set before decrypting, so the finally can remove it even if a
            // later step fails. Replace removes every ".enc", so "abc.zip.enc" becomes "abc.zip".
            returnAppliFileName = Path.Combine(clientManageFolder, fileName.Replace(".enc", ""));
            returnValues = dataEncryptoClass.dataDecrypto(Path.Combine(clientManageFolder, fileName));
            if (returnValues.procStatus != ApiConst.PROC_SUCCESS)
            {
                return returnValues;
            }

            //端末申請データの取込み処理
            methodName = "importAppliData";
            // importAppliData reads kousei.xml from the decrypted data. Any failure is downgraded
            // to PROC_ERROR_CONTINUE and keeps its other fields.
            returnValues = fileManageAppliClass.importAppliData(
            "kousei.xml", clientManageFolder, fileName.Replace(".enc", ""), null);
            //取込みできなかった場合は継続エラー
            if (returnValues.procStatus != ApiConst.PROC_SUCCESS)
            {
                returnValues.procStatus = ApiConst.PROC_ERROR_CONTINUE;
                return returnValues;
            }

            // others[0] maps procedure IDs to file names, where kousei.xml marks a configuration
            // entry and other values are forms. others[1] is the identifier path used to find the
            // saved case below.
            var keyValuePairs = (Dictionary<string, string>)returnValues.others![0];
            var identifierPath = (string)returnValues.others![1];

            // dumファイル復元処理
            ReflectSuspendProcInfoClass reflectSuspendProcInfoClass = new ReflectSuspendProcInfoClass();
            // The saved list is read again to find this case's restart data. Any failure becomes a
            // quiet continue result.
            returnValues = reflectSuspendProcInfoClass.reflectSuspendProcInfo(keycloakId, webBrowser);
            if (returnValues.procStatus != ApiConst.PROC_SUCCESS)
            {
                return new ReturnValues(ApiConst.PROC_ERROR_CONTINUE, ApiConst.PROC_NORMAL, string.Empty, string.Empty, null);
            }
            XmlDocument addItemInfoDocument = (XmlDocument)returnValues.others![0];

            //指定された案件のNodeList取得
            var typeName = addItemInfoDocument.GetElementsByTagName("申請案件");

            // A saved case matches when its file name equals the identifier path plus ".zip" and
            // ENC_EXTENSION.
            var fileNameOnly = identifierPath + ".zip" + ENC_EXTENSION;
            var reStartSaveFileId = "";
            List<KeyValuePair<string, string>> dummyProcType = new List<KeyValuePair<string, string>>();
            foreach (XmlElement addElement in typeName)
            {
                //ファイル名取出
                string workFileName = addElement.GetElementsByTagName(TAG_FILE_NAME).Item(0).InnerText;

                if (fileNameOnly.Equals(workFileName))
                {
                    var reStartCount = addElement.GetElementsByTagName("申請再開情報").Count;
                    string[] regex = new string[] { ":::", ";;;" };

                    int rcCount = 0;
                    foreach (XmlElement removeElement in addElement.GetElementsByTagName("申請再開情報"))
                    {
                        string workProcId = removeElement.GetElementsByTagName("手続識別子").Item(0).InnerText;
                        string workMinistRefTypeExeFlagStr = removeElement.GetElementsByTagName("府省照会実施フラグ").Item(0).InnerText;
                        // reStartSaveFileId builds "procId:::flag" entries joined by ";;;", with
                        // no separator after the last one. For example, P1 with flag 0 and P2 with
                        // flag 1 give "P1:::0;;;P2:::1".
                        var workelementStr = reStartSaveFileId + workProcId + regex[0] + workMinistRefTypeExeFlagStr;

                        if (reStartCount - 1 == rcCount)
                        {
                            reStartSaveFileId = workelementStr;
                        }
                        else
                        {
                            reStartSaveFileId = workelementStr + regex[1];
                        }
                        ++rcCount;

                        // Procedures in the restart data whose imported file is kousei.xml are
                        // kept. When there is no match, FirstOrDefault returns a pair with a null
                        // Key, which the check below filters out.
                        var WORK_KEY_VALUE = keyValuePairs.FirstOrDefault(s => s.Key == workProcId && s.Value == "kousei.xml");
                        if (WORK_KEY_VALUE.Key != null && WORK_KEY_VALUE.Value is not null)
                        {
                            dummyProcType.Add(WORK_KEY_VALUE);
                        }
                    }
                }
            }

            ConfInfoDataBean confInfoDataBean = new ConfInfoDataBean();
            confInfoDataBean.identifierName = identifierPath;
            confInfoDataBean.noticeSubId = noticeSubId;

            // 実体読込
            foreach (var keyValue in dummyProcType)
            {
                var procid = keyValue.Key.ToString();
                var fileNameTemp = keyValue.Value.ToString();
                methodName = "loadConfFile";

                // Each kept procedure's configuration file is loaded, and a negative result ends
                // the call as continue.
                if (fileManageAppliClass.loadConfFile(confInfoDataBean, procid, fileNameTemp, false) < 0)
                {
                    return new ReturnValues(ApiConst.PROC_ERROR_CONTINUE, ApiConst.PROC_NORMAL, string.Empty, string.Empty, null);
                }

                if (confInfoDataBean.dummyConfFileDic.ContainsKey(procid))
                {
                    // When loading registered dummy form files for the procedure, the after-merge
                    // load is called once for each listed entry, with the procedure-level
                    // arguments.
                    foreach (var formFileName in confInfoDataBean.dummyConfFileDic[procid])
                    {
                        methodName = "loadDummyConfFileAfterMerge";
                        if (fileManageAppliClass.loadDummyConfFileAfterMerge(confInfoDataBean, procid, fileNameTemp, false) < 0)
                        {
                            return new ReturnValues(ApiConst.PROC_ERROR_CONTINUE, ApiConst.PROC_NORMAL, string.Empty, string.Empty, null);
                        }
                    }
                }
            }

            //申請書インスタンス作成
            foreach (KeyValuePair<string, string> keyValue in keyValuePairs.Where(x =>
                         {
                             // Every imported entry that is not kousei.xml, that is each form,
                             // gets the before-merge load. This runs after all configuration loads
                             // above.
                             KeyValuePair<string, string> s = x;
                             return !s.Value.Equals("kousei.xml");
                         })
                         .ToList())
            {
                var WORK_KEY = keyValue.Key.ToString();

                methodName = "loadDummyConfFileBeforeMerge";
                if (fileManageAppliClass.loadDummyConfFileBeforeMerge(confInfoDataBean, WORK_KEY) < 0)
                {
                    return new ReturnValues(ApiConst.PROC_ERROR_CONTINUE, ApiConst.PROC_NORMAL, string.Empty, string.Empty, null);
                }
            }

            // 取り込んだ申請書データ（'0'固定）
            var resultFlag = "0";

            //処理タイプ
            if (procType.Equals(CommonCodes.GetCode(CommonCodes.ProcTypeCode.NEW_APPLY)) ||
                procType.Equals(CommonCodes.GetCode(CommonCodes.ProcTypeCode.APPLY_SEND)))
            {
                // NEW_APPLY and APPLY_SEND codes both map to NEW_APPLY's name, and an unmatched
                // code leaves procType unchanged. A null procType throws at Equals.
                confInfoDataBean.procType = CommonCodes.GetCodeName(CommonCodes.ProcTypeCode.NEW_APPLY);
            }
            else if (procType.Equals(CommonCodes.GetCode(CommonCodes.ProcTypeCode.GROUP_APPLY)))
            {
                confInfoDataBean.procType = CommonCodes.GetCodeName(CommonCodes.ProcTypeCode.GROUP_APPLY);
            }
            else if (procType.Equals(CommonCodes.GetCode(CommonCodes.ProcTypeCode.PART_AMEND)))
            {
                confInfoDataBean.procType = CommonCodes.GetCodeName(CommonCodes.ProcTypeCode.PART_AMEND);
            }
            else if (procType.Equals(CommonCodes.GetCode(CommonCodes.ProcTypeCode.REAMEND)))
            {
                confInfoDataBean.procType = CommonCodes.GetCodeName(CommonCodes.ProcTypeCode.REAMEND);
            }

            // The restart string built above is stored here for the validity check and later
            // steps.
            confInfoDataBean.ministRefTypeExeFlagStr = reStartSaveFileId;

            //読み込んだデータの有効性チェック
            methodName = "checkUsefulData";
            // checkUsefulData returns an int. A negative value or 1 is returned as the status,
            // while 0 and other positive values go on to restart the input.
            var resultCheckUsefulData = fileManageAppliClass.checkUsefulData(webBrowser, confInfoDataBean, resultFlag, groupId);
            if (resultCheckUsefulData < 0 || resultCheckUsefulData == 1)
            {
                return new ReturnValues(resultCheckUsefulData, ApiConst.PROC_NORMAL, string.Empty, string.Empty, null);
            }

            // Pairs are written as "key___value" and joined by ":::". For example, {P1: a, P2: b}
            // becomes "P1___a:::P2___b".
            var procIdStr = new StringBuilder();
            foreach (var keyValuePair in confInfoDataBean.confFileStrDic)
            {
                if (procIdStr.Length != 0)
                {
                    procIdStr.Append(":::");
                }
                procIdStr.Append(keyValuePair.Key);
                procIdStr.Append("___");
                procIdStr.Append(keyValuePair.Value);
            }

            // The identifier name and ";;;" are put in front. That whole string is the only
            // argument of the page's restartInputApplication.
            var stringAll = confInfoDataBean.identifierName + ";;;" + procIdStr;

            webBrowser.InvokeScript("restartInputApplication", new object[] { stringAll });
            return new ReturnValues(ApiConst.PROC_SUCCESS, ApiConst.PROC_NORMAL, string.Empty, string.Empty, null);
        }
        finally
        {
            //ローカル申請データの削除処理
            if (!string.IsNullOrEmpty(returnAppliFileName))
            {
                // The decrypted file is deleted only if its path was computed.
                FileInfo work = new System.IO.FileInfo(returnAppliFileName);
                if (work.Exists)
                {
                    work.Delete();
                }
            }

            //一時作成中ファイルの削除
            FileInfo clientManage = new System.IO.FileInfo(AppliCommonUtility.CLIENT_MANAGE_FILE_PATH);
            // The in-progress file is removed whether the import succeeded, returned early or
            // threw.
            if (clientManage.Exists)
            {
                clientManage.Delete();
            }
        }
    }

    /// <summary>
    /// 申請書一覧取得
    /// </summary>
    /// <param name="identifier">識別名ユニークキー</param>
    /// <param name="procId">手続識別子ユニークキー</param>
    /// <return>処理結果を返す</return>
    /// <see cref="F3egclXMLDataAppli_getApplyList"/>
    public ReturnValues F3egclXMLDataAppli_getApplyList(string identifier, string procId)
    {
        string methodName = "F3egclXMLDataAppli_getApplyList";

        //パラメータチェック
        if (string.IsNullOrEmpty(identifier))
        {
            // The message labels the empty identifier as "fileName:", and procId is not checked.
            return new ReturnValues(ApiConst.PROC_FATAL, ApiConst.PROCFETAL_FILEIO, "FATAL", "fileName:" + identifier, null);
        }

        //申請情報一覧取得
        XMLDataAppli xmlDataAppliClass = new XMLDataAppli();
        methodName = "getApplyList";
        // A failed list lookup is returned as produced.
        var returnValues = xmlDataAppliClass.getApplyList(identifier, procId);
        if (returnValues.procStatus != ApiConst.PROC_SUCCESS)
        {
            return returnValues;
        }
        var applyInfoList = returnValues.others;

        // Each row's first item (procedure ID) and second item (form file name) go into two
        // comma-terminated strings. For example, two rows give "P1,P2," and "f1,f2,".
        var procId_forArray = new StringBuilder();
        var formName_forArray = new StringBuilder();

        // A failed getApplyList returns above. A successful one is expected to supply the list.
        foreach (List<string> applyRow in applyInfoList)
        {
            //手続識別子
            procId_forArray.Append(applyRow[0]);
            procId_forArray.Append(",");
            //様式ファイル名
            formName_forArray.Append(applyRow[1]);
            formName_forArray.Append(",");
        }

        // The page's checkApplicability gets both strings in that order, and the call then reports
        // success.
        webBrowser.InvokeScript("checkApplicability", new object[] { procId_forArray.ToString(), formName_forArray.ToString() }
            );
        return new ReturnValues(ApiConst.PROC_SUCCESS, ApiConst.PROC_NORMAL, string.Empty, string.Empty, null);
    }
}
