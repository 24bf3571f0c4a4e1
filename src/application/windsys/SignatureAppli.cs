/*
 * Handles requests from the application-form signing client, each working in a folder prepared per
 * procedure. It copies a document inside that folder, runs an XML input-check definition against a
 * target form and exposes the errors one index at a time. It also saves the work folder either as
 * a local password zip or as cloud data, and uploads encrypted temporary files by HTTP POST.
 * File-based public methods validate their arguments and call initialize(identifier, procIds)
 * before resolving any path. checkInputItem stores its findings in inputCheckErrorInfo, which the
 * three getters read afterwards. copyApplication, checkInputItem and saveAppliData return failures
 * as ReturnValues with status -1, while init, the getters and both upload methods have no catch.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Net;
using System.Reflection;
using System.Security.Cryptography.Xml;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Threading.Tasks;
using ICSharpCode.SharpZipLib.Zip;
using zentaLio.application.common;
using zentaLio.application.minezo;
using zentaLio.application.windsys.common;
using System.Net.Http;

namespace zentaLio.application.windsys
{
    ///-------------------------------------------------------------------------------
    /// <summary>
    /// SignatureAppli Class - 申請書署名アプレットのローカル定義クラス
    /// </summary>
    /// <overview>
    ///     申請書署名アプレットへの要求に対し処理を行う
    /// </overview>
    ///-------------------------------------------------------------------------------
    [Serializable]
    public sealed partial class SignatureAppli : AbstractAppli
    {
        // クラス番号
        private const string CLASS_NO = "30";

        /// <summary>
        /// 送出時メッセージ文字列（正常）
        /// </summary>
        private const string SEND_NORMAL = "\0" + "" + "" + "" + "" + "" + "" + "" + "" + "\t" + "F3EGFORMOK";

        /// <summary>
        /// 送出時メッセージ文字列（HTTP送信失敗）
        /// </summary>
        private const string SEND_HTTP_NG = "\0" + "" + "" + "" + "" + "" + "" + "" + "" + "\t" + "F3EHTTPNG";

        /// <summary>
        /// 送出時メッセージ文字列（WAFメールサーバーエラー）
        /// </summary>
        private const string SEND_WAF_NG = "\0" + "" + "" + "" + "" + "" + "" + "" + "" + "\t" + "F3EWAFNG";

        /// <summary>
        /// 送出時メッセージ文字列（申請書処理サーバーエラー発生）
        /// </summary>
        private const string SEND_FORM_NG = "\0" + "" + "" + "" + "" + "" + "" + "" + "" + "\t" + "F3EGFORMNG";

        /// <summary>
        /// 送出時メッセージ文字列（プレインストールプログラム予期せぬエラー）
        /// </summary>
        private const string SEND_EXCEPTION_NG = "\0" + "" + "" + "" + "" + "" + "" + "" + "" + "\t" + "F3EGEXCEPTIONNG";

        /// <summary>
        /// 送出時メッセージ文字列（認証キャンセル）
        /// </summary>
        private const string SEND_AUTH_CANCEL = "\0" + "" + "" + "" + "" + "" + "" + "" + "" + "\t" + "F3EGAUTHCN";

        /// <summary>
        /// 送出時メッセージ文字列（期待しないレスポンス含めエラー判定できなかった場合）
        /// </summary>
        private const string SEND_RESPONSE_NG = "\0" + "" + "" + "" + "" + "" + "" + "" + "" + "\t" + "F3EGOTHERRESPONSE";

        // 入力チェック項目エラー発生時の種別を表す定数
        /// <summary>
        /// 無効型エラー
        /// </summary>
        public const int CODE_INVALID_TYPE = 1;
        /// <summary>
        /// 添付書類ファイル名称の未記載エラー
        /// </summary>
        public const int CODE_LACK_ATTACHED_DOCNAME = 2;
        /// <summary>
        /// 添付属性情報の記載有りエラー
        /// </summary>
        public const int CODE_EXIST_ATTACHED_ATTRIBUTE = 3;
        /// <summary>
        /// 整合性エラー種別1
        /// </summary>
        public const int CODE_ONLY_ATTACHED_DOCNAME = 4;
        /// <summary>
        /// 整合性エラー種別2
        /// </summary>
        public const int CODE_ONLY_ATTACHED_ATTRIBUTE = 5;
        /// <summary>
        /// 存在しないファイルエラー
        /// </summary>
        public const int CODE_NOT_EXIST_FILE = 6;
        /// <summary>
        /// 添付ファイル複写エラー種別2
        /// </summary>
        private const int ATTACHED_COPY_IO_ERROR = 2011;

        /// <summary>
        /// 添付ファイル複写エラー種別1
        /// </summary>
        private const int ATTACHED_COPY_WRITING_ERROR = 2010;

        /// <summary>
        /// 暗号化方式SHA1
        /// </summary>
        private const int ENCRYPTION_SCHEME_SHA1 = 1;

        /// <summary>
        /// 暗号化方式SHA256
        /// </summary>
        private const int ENCRYPTION_SCHEME_SHA256 = 2;

        // ダイジェストURI

        /// <summary>
        /// ダイジェストURI(SHA256)
        /// </summary>
        private const string DIAGEST_SHA256 = "http://www.w3.org/2001/04/xmlenc#sha256";

        /// <summary>
        /// アプリケーションの作業フォルダを保持
        /// </summary>
        private string workFolderPath;

        /// <summary>
        /// 作業フォルダの外部(html)より渡される手続IDを保持する配列
        /// </summary>
        private System.Collections.ArrayList sendProcNameList;
        
        /// <summary>
        /// 入力チェックの結果を保持するArrayList
        /// </summary>
        private System.Collections.ArrayList inputCheckErrorInfo;

        /// <summary>
        /// 添付属性情報データを保持する配列
        /// </summary>
        private System.Collections.ArrayList appliAttributeList;

        /// <summary>
        /// 添付ファイルチェック結果を保持するHashTable
        /// </summary>
        private System.Collections.Generic.Dictionary<int, int> attachedErrDic;

        /// <summary>
        /// 手続ごとのファイルサイズを保持する
        /// </summary>
        private Hashtable procedureSizeTable;

        /// <summary>
        /// 手続きごとのファイルサイズのチェック結果を保持する
        /// </summary>
        private Hashtable sizeCheckResultMap;

        /// <summary>
        /// 全体のファイルサイズのチェック結果を保持する
        /// </summary>
        private bool allSizeCheckResult;

        /// <summary>
        /// 署名処理手続ID
        /// </summary>
        private System.Collections.ArrayList signProcNameList;

        /// <summary>
        /// コピー処理手続ID
        /// </summary>
        private System.Collections.ArrayList copyProcNameList;

        // パスワード

        /// <summary>
        /// パスワードの暗号方式
        /// Microsoft RSA SChannel Cryptographic Provider使われている
        /// </summary>
        private const string RSA_SHA1 = "RSAwithSHA1";

        /// <summary>
        /// SHA256パスワード
        /// </summary>
        private const string RSA_SHA256 = "RSAwithSHA256";

        // 署名結果

        /// <summary>
        /// 署名チェック結果(SHA256)
        /// </summary>
        private const string RESULT_SHA256 = "OK RSAwithSHA256";

        /// <summary>
        /// 添付種別重複エラーの一覧を保持するHashTable
        /// </summary>
        private System.Collections.Generic.Dictionary<int, string> duplicateFileDic;

        /// <summary>
        /// 添付書類ファイル名称記載されていないエラーの一覧を保持するHashTable
        /// </summary>
        private System.Collections.Generic.Dictionary<int, string> unusableDocNameDic;

        /// <summary>
        /// ファイル名称使用不可能エラーの一覧を保持するHashTable
        /// </summary>
        private System.Collections.Generic.Dictionary<int, string> unusableFileNameDic;

        /// <summary>
        /// ファイルサイズ超過エラーの一覧を保持するHashTable
        /// </summary>
        private System.Collections.Generic.Dictionary<int, string> sizeOrverFileNameDic;

        /// <summary>
        /// 添付可能なファイル形式誤りエラーの一覧を保持するHashTable
        /// </summary>
        private System.Collections.Generic.Dictionary<int, string> unusableExtentionFileNameDic;

        /// <summary>
        /// zipファイル誤りエラーの一覧を保持するHashTable
        /// </summary>
        private System.Collections.Generic.Dictionary<int, string> zipFolderLayerErrorFileNameDic;

        /// <summary>
        /// zipファイル誤りエラーの一覧を保持するHashTable
        /// </summary>
        private System.Collections.Generic.Dictionary<int, string> zipInnerFileExtentionErrorFileNameDic;

        /// <summary>
        /// zipファイル誤りエラーの一覧を保持するHashTable
        /// </summary>
        private System.Collections.Generic.Dictionary<int, string> zipInZipFileNameDic;

        /// <summary>
        /// zipファイルパスワードエラーの一覧を保持するHashTable
        /// </summary>
        private System.Collections.Generic.Dictionary<int, string> zipPasswordNameDic;

        /// <summary>
        /// 添付ファイルの数
        /// </summary>
        private int attachedListSize;

        /// <summary>
        /// OSと対の各OS
        /// </summary>
        private string clientPartsName;

        /// <summary>
        /// 送信情報を格納
        /// </summary>
        private System.Collections.Hashtable sendMap;

        /// <summary>
        /// HTTP接続用オブジェクト
        /// </summary>
        private System.Net.HttpWebRequest sendconnection;

        // 入力チェック用の区切り文字
        private const string sep = ":::";

        /// <summary>
        /// SignedInfoタグ
        /// </summary>
        private const string SIGNEDINFO = "SignedInfo";

        /// <summary>
        /// 認証キャンセル
        /// </summary>
        private const string CANCEL_MESSAGE = "認証キャンセル";

        /// <summary>
        /// 添付種別
        /// </summary>
        public const string TAG_ATTACHE_ATTRIBUTE_TYPE = "添付種別";

        /// <summary>
        /// 添付種別文書
        /// </summary>
        public const string TAG_ATTACHE_ATTRIBUTE_FILENAME = "添付書類ファイル名称";

        /// <summary>
        /// ZIP添付ファイルチェックに成功した場合の返却値
        /// </summary>
        public const string CHECK_ZIP_FILE_SUCCESS = "0";
        /// <summary>
        /// ZIP添付ファイルチェックでzipフォルダ誤りの場合の返却値
        /// </summary>
        public const string CHECK_ZIP_FILE_ERROR_FOLDER_LAYER = "1";
        /// <summary>
        /// ZIP添付ファイルチェックでzip内ファイルの拡張子誤りの場合の返却値
        /// </summary>
        public const string CHECK_ZIP_FILE_ERROR_EXTENTION = "2";
        /// <summary>
        /// ZIP添付ファイルチェックでzipファイル誤りの場合の返却値
        /// </summary>
        public const string CHECK_ZIP_FILE_ERROR_IN_ZIP = "3";

        /** 初期化処理 */
        public void init(IWebBrowserEx webBrowser)
        {
            // The end entry sits in finally, so it is written even when setCodeBase or the OS
            // lookup throws, because this method has no catch and lets the exception reach the
            // caller.
            FormeGovLogger.writeStartMessage(GetType().Name, MethodBase.GetCurrentMethod().Name);
            try
            {

                // WebBrowserExObjectの設定
                this.webBrowser = webBrowser;

                // codeBase取得
                setCodeBase(ClientApi.codeBase);

                // OS判別の為、クライアント名の取得
                int clientkind = getOSClassification(System.Environment.OSVersion.ToString());
                // The OS version text is first reduced to a numeric kind by getOSClassification,
                // and only that kind selects the client parts name kept in the field.
                clientPartsName = getClientPartsName(clientkind);

            }
            finally
            {
                FormeGovLogger.writeEndMessage(GetType().Name, MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// 文書を複製する
        /// @param	identifier      クライアント固有識別子
        /// @param	procId          作業フォルダを識別する手続き名
        /// @param	srcAppliName    複製元文書ファイル名
        /// @param	destAppliName   複製先文書ファイル名
        /// @return	ReturnValues    処理結果
        /// </summary>
        public ReturnValues copyApplication(string identifier, string procId,
            string srcAppliName, string destAppliName)
        {
            FormeGovLogger.writeStartMessage(GetType().Name, MethodBase.GetCurrentMethod().Name);
            try
            {
                // Arguments are checked in a fixed order and the first failure wins, each with its
                // own returnPoint from 001 to 007, so a caller can tell which check rejected the
                // call; nothing touches the file system until all seven pass.
                if (string.IsNullOrEmpty(procId))
                {
                    string desc = "procId:null";
                    string returnPoint = "001";
                    return new ReturnValues(
                        -1, 0, "FATAL", String.Empty,
                        new FormApplicationException(FormApplicationException.
                        NOT_EXIST_PARAM, desc, CLASS_NO, returnPoint,
                        300, "copyApplication"), null);
                }

                // 2.複製元文書ファイル名チェック
                if (string.IsNullOrEmpty(srcAppliName))
                {
                    string desc = "srcAppliName:null";
                    string returnPoint = "002";
                    return new ReturnValues(
                        -1, 0, "FATAL", String.Empty,
                        new FormApplicationException(FormApplicationException.
                        NOT_EXIST_PARAM, desc, CLASS_NO, returnPoint,
                        308, "copyApplication"), null);
                }

                // 3.複製先文書ファイル名チェック
                if (string.IsNullOrEmpty(destAppliName))
                {
                    string desc = "destAppliName:null";
                    string returnPoint = "003";
                    return new ReturnValues(
                        -1, 0, "FATAL", String.Empty,
                        new FormApplicationException(FormApplicationException.
                        NOT_EXIST_PARAM, desc, CLASS_NO, returnPoint,
                        316, "copyApplication"), null);
                }

                // 4.コピー元文書ファイル名チェック
                if (!AppliCommon.isFilename(srcAppliName))
                {
                    // A non-empty name that isFilename rejects is reported as ILLEGAL_PARAM,
                    // unlike the NOT_EXIST_PARAM used above for empty arguments; the destination
                    // name gets the same treatment with returnPoint 005.
                    String desc = "srcAppliName:" + srcAppliName;
                    string returnPoint = "004";
                    return new ReturnValues(
                        -1, 0, "FATAL", String.Empty,
                        new FormApplicationException(FormApplicationException.
                        ILLEGAL_PARAM, desc, CLASS_NO, returnPoint,
                        326, "copyApplication"), null);
                }

                // 5.コピー先文書ファイル名チェック
                if (!AppliCommon.isFilename(destAppliName))
                {
                    String desc = "destAppliName:" + destAppliName;
                    string returnPoint = "005";
                    return new ReturnValues(
                        -1, 0, "FATAL", String.Empty,
                        new FormApplicationException(FormApplicationException.
                        ILLEGAL_PARAM, desc, CLASS_NO, returnPoint,
                        336, "copyApplication"), null);
                }

                // 6.文書ファイル名重複チェック
                if (srcAppliName.Equals(destAppliName))
                {
                    // Copying a file onto itself is refused before any path is built;
                    // string.Equals compares ordinally and case-sensitively, so "A.xml" and
                    // "a.xml" pass this check.
                    String desc  ="appliName:" + srcAppliName;
                    string returnPoint = "006";
                    return new ReturnValues(
                        -1, 0, "FATAL", String.Empty,
                        new FormApplicationException(FormApplicationException.
                        OVERLAP_APPLI_NAME, desc, CLASS_NO, returnPoint,
                        345, "copyApplication"), null);
                }

                // 7.クライアント固有識別子チェック
                if (string.IsNullOrEmpty(identifier))
                {
                    // The identifier is checked last even though it selects the work folder, and a
                    // missing one is reported as NOT_EXIST_KEY rather than as a parameter error.
                    string desc = "identifier:null";
                    string returnPoint = "007";
                    return new ReturnValues(
                        -1, 0, "FATAL", String.Empty,
                        new FormApplicationException(FormApplicationException.
                        NOT_EXIST_KEY, desc, CLASS_NO, returnPoint,
                        353, "copyApplication"), null);
                }
                // 作業ディレクトリの準備
                string[] procIds = new string[] { procId };
                // initialize prepares the work folder for this single procedure; getWorkFolderPath
                // with index 0 then resolves the folder of that procedure, the only entry in
                // procIds.
                initialize(identifier, procIds);

                // コピー元ファイルパス取得
                String srcAppliPath = Path.Combine(getWorkFolderPath(identifier, procIds, 0), srcAppliName);

                // 最大長取得（共通定義）
                int maxFilePath = int.Parse(zentaLio.Properties.zentaLioCommonResources.FilePathMaxLength);

                // コピー元ファイルパスが許容できる長さ以下であるかの確認を行う
                if (maxFilePath < srcAppliPath.Length)
                {
                    // The limit comes from a shared resource string parsed as an integer, and a
                    // path exactly at the limit passes: with a limit of 260, a 260-character path
                    // is accepted and a 261-character one returns returnPoint 008.
                    string desc = "filePath:overMax";
                    string returnPoint = "008";
                    return new ReturnValues(
                        -1, 0, "FATAL", String.Empty,
                        new FormApplicationException(FormApplicationException.
                        NOT_EXIST_PARAM, desc, CLASS_NO, returnPoint,
                        370, "copyApplication"), null);
                }

                // コピー元の文書ファイルが作業フォルダ内に存在していることを確認する
                if (!File.Exists(getWorkFolderPath(identifier, procIds, 0) + srcAppliName))
                {
                    // Only the source is tested for existence; the destination is not checked here
                    // before copyFile runs.
                    String desc =  "appliFilePath:" + srcAppliPath;
                    string returnPoint = "009";
                    return new ReturnValues(
                       -1, 0, "FATAL", String.Empty,
                       new FormApplicationException(FormApplicationException.
                       NOT_EXIST_FILE, desc, CLASS_NO, returnPoint,
                       379, "copyApplication"), null);
                }

                // コピー先ファイルパス取得
                String destAppliPath = Path.Combine(getWorkFolderPath(identifier, procIds,0), destAppliName);

                // コピー先ファイルパスが許容できる長さ以下であるかの確認を行う
                if (maxFilePath < destAppliPath.Length)
                {
                    // The destination path gets the same length limit, reported as returnPoint
                    // 010, and is checked only after all source checks pass.
                    string desc = "filePath:overMax";
                    string returnPoint = "010";
                    return new ReturnValues(
                        -1, 0, "FATAL", String.Empty,
                        new FormApplicationException(FormApplicationException.
                        NOT_EXIST_PARAM, desc, CLASS_NO, returnPoint,
                        389, "copyApplication"), null);
                }
                // コピー元からコピー先へファイルをコピーする
                copyFile(srcAppliPath, destAppliPath);

                //  配列構築
                System.Collections.ArrayList retArray = new System.Collections.ArrayList();
                // On success the only payload is the full destination path, which callers read as
                // element 0 of the result list.
                retArray.Add(destAppliPath);

                return new ReturnValues(
                    0, 0, String.Empty,
                    String.Empty, null, retArray);
            }
            catch (FormApplicationException ex)
            {
                // A FormApplicationException carrying ATTACHED_COPY_WRITING_ERROR (2010) is
                // relabelled ATTACHED_COPY_IO_ERROR (2011) before being returned, so callers of
                // this method see the second code; any other code passes through unchanged.
                if (ex.getErrorCode() == ATTACHED_COPY_WRITING_ERROR)
                {
                    ex.setErrorCode(ATTACHED_COPY_IO_ERROR);
                    return new ReturnValues(
                        -1, 0, "FATAL",
                        String.Empty, ex, null);
                }
                return new ReturnValues(
                    -1, 0, "FATAL",
                    string.Empty, ex, null);

            }
            catch (System.Security.SecurityException ex)
            {
                // A SecurityException gets its own returnPoint 202 and is wrapped as
                // EXCEPTION_UNKNOWN, with the original message kept in the description.
                string desc = "message:" + ex.Message;
                string returnPoint = "202";
                return new ReturnValues(
                    -1, 0, "FATAL", string.Empty,
                    new FormApplicationException(FormStatus.EXCEPTION_UNKNOWN,
                    desc, CLASS_NO, returnPoint, ex, 417, "copyApplication"), null);
            }
            catch (Exception ex)
            {
                // Any other exception is returned with EXCEPTION_UNKNOWN as the status code and
                // its message as the detail, without a FormApplicationException wrapper.
                return new ReturnValues(
                    -1, FormStatus.EXCEPTION_UNKNOWN, "FATAL",
                    ex.Message, ex, null);
            }
            finally
            {
                FormeGovLogger.writeEndMessage(GetType().Name, MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// XMLの各入力チェック項目に対してチェックを行う（共通）
        /// </summary>
        /// <param name="identifier">クライアント固有識別子</param>
        /// <param name="procId">作業フォルダを識別する手続き名</param>
        /// <param name="targetFileName">判定要素の含まれるファイル名</param>
        /// <param name="checkFileName">入力チェックファイル名</param>
        public ReturnValues checkInputItem(string identifier, string procId, string targetFileName, string checkFileName)
        {
            FormeGovLogger.writeStartMessage(GetType().Name, MethodBase.GetCurrentMethod().Name);
            try
            {
                // 4.手続IDチェック
                if (string.IsNullOrEmpty(procId))
                {
                    // Validation mirrors copyApplication: empty procId, targetFileName and
                    // checkFileName give returnPoints 011 to 013, names rejected by isFilename
                    // give 014 and 015, and an empty identifier gives 016.
                    string desc = "procId:null";
                    string returnPoint = "011";
                    return new ReturnValues(
                        -1, 0, "FATAL", string.Empty,
                        new FormApplicationException(FormApplicationException.
                        NOT_EXIST_PARAM, desc, CLASS_NO, returnPoint,
                        450, "checkInputItem"), null);
                }
                // 4.対象ファイルチェック
                if (string.IsNullOrEmpty(targetFileName))
                {
                    string desc = "targetFileName:null";
                    string returnPoint = "012";
                    return new ReturnValues(
                        -1, 0, "FATAL", string.Empty,
                        new FormApplicationException(FormApplicationException.
                        NOT_EXIST_PARAM, desc, CLASS_NO, returnPoint,
                        458, "checkInputItem"), null);
                }
                // 5.ファイル名チェック
                if (string.IsNullOrEmpty(checkFileName))
                {
                    string desc = "checkFileName:null";
                    string returnPoint = "013";
                    return new ReturnValues(
                        -1, 0, "FATAL", string.Empty,
                        new FormApplicationException(FormApplicationException.
                        NOT_EXIST_PARAM, desc, CLASS_NO, returnPoint,
                        466, "checkInputItem"), null);
                }
                // 6.対象ファイル名チェック
                if (!AppliCommon.isFilename(targetFileName))
                {
                    String desc = "targetFileName:" + targetFileName;
                    string returnPoint = "014";
                    return new ReturnValues(
                        -1, 0, "FATAL", string.Empty,
                        new FormApplicationException(FormApplicationException.
                        ILLEGAL_PARAM, desc, CLASS_NO, returnPoint,
                        476, "checkInputItem"), null);
                }
                // 7.ファイル名チェック
                if (!AppliCommon.isFilename(checkFileName))
                {
                    String desc = "checkFileName:" + checkFileName;
                    string returnPoint = "015";
                    return new ReturnValues(
                        -1, 0, "FATAL", string.Empty,
                        new FormApplicationException(FormApplicationException.
                        ILLEGAL_PARAM, desc, CLASS_NO, returnPoint,
                        486, "checkInputItem"), null);
                }

                // 2.クライアント固有識別子チェック
                if (string.IsNullOrEmpty(identifier))
                {
                    string desc = "identifier:null";
                    string returnPoint = "016";
                    return new ReturnValues(
                        -1, 0, "FATAL", string.Empty,
                        new FormApplicationException(FormApplicationException.
                        NOT_EXIST_KEY, desc, CLASS_NO, returnPoint,
                        494, "checkInputItem"), null);
                }

                // 作業ディレクトリの準備
                string[] procIds = new string[] { procId };
                // initialize must precede checkItem, which resolves both the target form and the
                // check definition inside the work folder of this procedure.
                initialize(identifier, procIds);

                // 入力チェック処理
                inputCheckErrorInfo = checkItem(identifier, procIds, targetFileName, checkFileName, procId);

                // 配列構築
                int retCount = 0;
                // The field is replaced only when checkItem returns; if it throws, the errors from
                // an earlier call stay in place for the getters. A null result, meaning no errors
                // were found, gives a count of 0.
                if (inputCheckErrorInfo != null)
                {
                    retCount = inputCheckErrorInfo.Count;
                }
                System.Collections.ArrayList retArray = new System.Collections.ArrayList();
                // The caller receives only the error count; each entry is then fetched by index
                // through getCheckItemErrorCode, getErrorItemName and getErrorItemOrder, which all
                // read the stored list.
                retArray.Add(retCount);

                return new ReturnValues(
                    0, 0, String.Empty,
                    String.Empty, null, retArray);
            }
            catch (System.UnauthorizedAccessException ex)
            {
                // Access denials while working on the files are returned with returnPoint 017, and
                // a SecurityException below gets 203, both wrapped as EXCEPTION_UNKNOWN.
                string desc = "message:" + ex.Message;
                string returnPoint = "017";
                return new ReturnValues(
                    -1, 0, "FATAL", string.Empty,
                    new FormApplicationException(FormStatus.EXCEPTION_UNKNOWN,
                    desc, CLASS_NO, returnPoint, ex, 523, "checkInputItem"), null);
            }
            catch (System.Security.SecurityException ex)
            {
                string desc = "message:" + ex.Message;
                string returnPoint = "203";
                return new ReturnValues(
                    -1, 0, "FATAL", string.Empty,
                    new FormApplicationException(FormStatus.EXCEPTION_UNKNOWN,
                    desc, CLASS_NO, returnPoint, ex, 530, "checkInputItem"), null);
            }
            catch (Exception ex)
            {
                // Exceptions thrown by checkItem, including the FormApplicationExceptions it
                // builds for a malformed check file or a missing element, are returned here with
                // EXCEPTION_UNKNOWN and the exception message.
                return new ReturnValues(
                    -1, FormStatus.EXCEPTION_UNKNOWN, "FATAL",
                    ex.Message, ex, null);
            }
            finally
            {
                FormeGovLogger.writeEndMessage(GetType().Name, MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// XMLの各入力チェック項目に対してチェックを行う（内部処理）
        /// </summary>
        /// <param name="identifier">クライアント固有識別子</param>
        /// <param name="procIds">作業フォルダを識別する手続き名配列</param>
        /// <param name="targetFilename">判定要素の含まれるファイル名</param>
        /// <param name="checkFilename">入力チェックファイル名</param>
        /// <param name="procId">エラー項目の色付け情報に含める手続ID</param>
        /// <returns>
        /// チェック結果
        /// チェック結果を保持したArrayListの戻り値。エラーが無い場合はnull。
        /// </returns>
        private System.Collections.ArrayList checkItem(string identifier, string[] procIds, string targetFilename, string checkFilename, string procId)
        {
            // Both paths start as null so the catch blocks can name whichever file was reached; a
            // failure while parsing the target form leaves checkFilePath null in the description.
            string targetFilePath = null;
            string checkFilePath = null;
            try
            {
                // 対象XMLファイルパスの生成とパース
                targetFilePath = Path.Combine(getWorkFolderPath(identifier, procIds, 0), targetFilename);
                // The target form is parsed once and the same document is reused for every check
                // item below.
                System.Xml.XmlDocument targetXmlDoc = parseFile(targetFilePath);

                // 入力チェックXMLファイルパスの生成とパース
                checkFilePath = Path.Combine(getWorkFolderPath(identifier, procIds, 0), checkFilename);
                // InputItemCheckFile wraps the parsed definition and supplies the item nodes and,
                // for each item, its XPath, tag, repeat limit, check node and color flag.
                InputItemCheckFile checkFile = new InputItemCheckFile(parseInputCheckFile(checkFilePath));

                int retCount = 0;
                ArrayList itemCheckNodeList = checkFile.getCheckItemNodeList();
                System.Collections.ArrayList retArrayList = new System.Collections.ArrayList();    // 要素 = エラー情報文字列型配列
                // A definition without item nodes produces no entries, so the method ends by
                // returning null.
                if (itemCheckNodeList != null)
                {
                    retCount = itemCheckNodeList.Count;
                    for (int itemIndex = 0; itemIndex < retCount; itemIndex++)
                    {
                        // 個別チェックノードを一つ取得
                        System.Xml.XmlNode itemCheckNode = (System.Xml.XmlNode)itemCheckNodeList[itemIndex];
                        // Items that carry a correlation check are skipped entirely in this loop;
                        // only single-item checks are evaluated here.
                        if (!checkFile.hasCorrelationCheckItem(itemCheckNode))
                        {
                            // 判定要素のXPathを取得して、形式をチェック
                            string targetNodeXPath = checkFile.getItemXPath(itemCheckNode);
                            // The XPath format is verified before it is evaluated; a bad format
                            // throws FormIllegalDocumentException, which the catch below reports
                            // as an illegal check file with returnPoint 021.
                            checkCorrectXPath(targetNodeXPath);

                            // 判定要素のタグを取得
                            string targetNodeTag = checkFile.getItemTag(itemCheckNode);

                            // 判定要素の繰り返し属性を取得
                            string repeat = checkFile.getRepeat(itemCheckNode);

                            // 判定の定義部分のノードを取得
                            System.Xml.XmlNode inputCheckNode = checkFile.getInputCheckNode(itemCheckNode);

                            // 異常時色付けフラグ取得
                            bool isItemCheckColor = checkFile.getItemCheckColor(itemCheckNode);

                            // 各入力チェック項目への判定要素のチェックを行う
                            System.Collections.ArrayList targetXmlNodeList = OperateDocument.getNodesByOrderXPath(targetXmlDoc, targetNodeXPath);
                            // A null result means the path could not be resolved in the target
                            // form, which is fatal with returnPoint 019; an empty list is not an
                            // error and simply runs no checks.
                            if (targetXmlNodeList == null)
                            {
                                string[] descs = new string[2];
                                descs[0] = "targetFilePath:" + targetFilePath;
                                descs[1] = "xPath:" + targetNodeXPath;
                                string returnPoint = "019";
                                throw new FormApplicationException(
                                    FormApplicationException.NOT_EXIST_ELEMENT, descs, CLASS_NO, returnPoint,
                                    622, "checkItem");
                            }
                            // The node count drives both the repeat limit and whether occurrence
                            // numbers are recorded in the entries.
                            int targetXmlNodeSize = targetXmlNodeList.Count;

                            // 繰り返し属性のチェック
                            if (repeat != null)
                            {
                                // repeat is an upper bound on matching nodes: with repeat "2" and
                                // three matches, one INPUT_CHECK_COUNT_OVER_REPEAT entry is added
                                // with no occurrence number or color key, ahead of the per-node
                                // errors. A non-numeric repeat makes the check file illegal,
                                // returnPoint 020.
                                int count = 0;
                                try
                                {
                                    count = int.Parse(repeat);
                                }
                                catch (FormatException ex)
                                {
                                    string[] descs = new string[2] { "targetFilePath:" + targetFilePath, "repeat:" + repeat };
                                    throw new FormApplicationException(
                                        FormApplicationException.ILLEGAL_INPUT_CHECK_FILE, descs, CLASS_NO, "020",
                                        ex, "checkItem", 642);
                                }
                                if (count < targetXmlNodeSize)
                                {
                                    string[] retInfo = { FormStatus.INPUT_CHECK_COUNT_OVER_REPEAT, targetNodeTag, null, null };
                                    retArrayList.Add(retInfo);
                                }
                            }

                            // Every matching node is checked against the same definition node, and
                            // each code returned by InputCheck.check becomes its own entry.
                            for (int nodeIndex = 0; nodeIndex < targetXmlNodeSize; nodeIndex++)
                            {
                                string[] retInfos = zentaLio.application.windsys.common.InputCheck.check((System.Xml.XmlNode)targetXmlNodeList[nodeIndex], inputCheckNode);

                                // A null result from InputCheck.check means the node passed every
                                // rule and adds nothing to the list.
                                if (retInfos != null)
                                {
                                    for (int loop = 0, max = retInfos.Length; loop < max; loop++)
                                    {
                                        // Each entry is a four-element array of error code, item
                                        // tag, 1-based occurrence number and color key; the
                                        // getters read positions 0, 1 and 2.
                                        string[] retInfo = new string[] { retInfos[loop], targetNodeTag, null, null };
                                        // The occurrence number is filled only when the path
                                        // matched more than one node, so a single match reads back
                                        // as 0 from getErrorItemOrder; for the second of three
                                        // nodes it is "2".
                                        if (targetXmlNodeSize > 1)
                                        {
                                            retInfo[2] = (nodeIndex + 1).ToString();
                                        }
                                        else
                                        {
                                            retInfo[2] = null;
                                        }

                                        if (isItemCheckColor)
                                        {
                                            // The color key joins procedure ID, target file and
                                            // XPath with ":::" and appends the 0-based node index,
                                            // unlike the 1-based occurrence number: procId "P1",
                                            // file "a.xml", XPath "/root/item" and the second node
                                            // give "P1:::a.xml:::/root/item_1".
                                            StringBuilder str = new StringBuilder();
                                            str.Append(procId).Append(sep).Append(targetFilename).Append(sep).Append(targetNodeXPath).Append("_").Append(nodeIndex);
                                            retInfo[3] = str.ToString();
                                        }

                                        retArrayList.Add(retInfo);
                                    }
                                }
                            } //  for(int nodeIndex = 0; nodeIndex < targetXmlNodeSize; nodeIndex++)
                        } //  if(! checkFile.hasCorrelationCheckItem(itemCheckNode))
                    }
                }
                // An empty list becomes null, which checkInputItem reports as a count of 0 and the
                // getters treat as having no data.
                if (retArrayList.Count == 0)
                {
                    return null;
                }

                return retArrayList;
            }
            catch (FormIllegalDocumentException ex)
            {
                // Problems in the definition file are rethrown as ILLEGAL_INPUT_CHECK_FILE naming
                // the check file path, with returnPoints 021 and 022 for the two exception kinds.
                string[] descs = new string[] { ("filePath:" + checkFilePath), ("message:" + ex.Message) };
                string returnPoint = "021";
                throw new FormApplicationException(FormApplicationException.
                    ILLEGAL_INPUT_CHECK_FILE, descs, CLASS_NO, returnPoint,
                    ex, "checkItem", 719);
            }
            catch (FormNotExpectedElementException ex)
            {
                string[] descs = new string[] { ("filePath:" + checkFilePath), ("message:" + ex.Message) };
                string returnPoint = "022";
                throw new FormApplicationException(FormApplicationException.ILLEGAL_INPUT_CHECK_FILE,
                    descs, CLASS_NO, returnPoint, ex, "checkItem", 729);
            }
            catch (FormeGovException ex)
            {
                string[] descs = new string[] { ("targetFilePath:" + targetFilePath), ("checkFilePath:" + checkFilePath), ("message:" + ex.Message) };
                string returnPoint;
                // The exception's type selects the outcome: type 1 gives returnPoint 023 and type
                // 2 gives 024, both as illegal check files, while any other type gives 025 as
                // EXCEPTION_UNKNOWN; all three name both file paths.
                if (1 == ex.getType())
                {
                    returnPoint = "023";
                    throw new FormApplicationException(FormApplicationException.
                        ILLEGAL_INPUT_CHECK_FILE, descs, CLASS_NO, returnPoint, ex, "checkItem", 743);
                }
                else if (2 == ex.getType())
                {
                    returnPoint = "024";
                    throw new FormApplicationException(FormApplicationException.
                        ILLEGAL_INPUT_CHECK_FILE, descs, CLASS_NO, returnPoint, ex,
                        "checkItem", 750);
                }
                else
                {
                    returnPoint = "025";
                    throw new FormApplicationException(FormStatus.EXCEPTION_UNKNOWN,
                        descs, CLASS_NO, returnPoint, ex, "checkItem", 755);
                }
            }
        }


        /**
         * 判定要素のXPathが、規約によって定められた形式であるかをチェック。
         * エラーになる場合、FormIllegalDocumentExceptionを投げる。
         */
        private void checkCorrectXPath(string xpath)
        {
            // Splitting on "/" with empty entries removed makes leading, trailing and doubled
            // slashes harmless, so "/root//item/" yields "root" and "item"; a path made only of
            // slashes yields no segments and is rejected.
            String[] pathes = xpath.Split(new String[] { "/" }, StringSplitOptions.RemoveEmptyEntries);
            if (pathes == null || pathes.Length == 0)
            {
                throw new FormIllegalDocumentException(
                    ("XPath:" + xpath), 775, "checkCorrectXPath");
            }

            // 正しいパスの確認
            foreach (String s in pathes)
            {
                // Each segment must be a name without brackets or a name followed by one
                // positional index starting at 1: "item" and "item[10]" pass, while "item[0]",
                // "item[01]", "[2]", "item[1][2]" and predicates such as "item[@id]" fail.
                if (!System.Text.RegularExpressions.Regex.Match(s, "^([^\\[\\]]+|[^\\[\\]]+\\[[1-9]+[0-9]*\\])$").Success)
                {
                    throw new FormIllegalDocumentException(
                        ("XPath:" + xpath), 791, "checkCorrectXPath");
                }
            }
        }

        /// <summary>
        /// 指定されたインデックス番目に格納されているチェック結果のエラーコードを取得する
        /// @param	index   チェック記述リストのインデックス
        ///                 ※このチェック記述リストはcheckItemメソッドのリターン値の配列
        /// @return エラーコードかnull
        /// </summary>
        public ReturnValues getCheckItemErrorCode(int index)
        {
            FormeGovLogger.writeStartMessage(GetType().Name, MethodBase.GetCurrentMethod().Name);

            try
            {
                // Without a stored error list the call still succeeds and carries null as its
                // value.
                string ret = null;
                if (inputCheckErrorInfo != null)
                {
                    // Only a null entry is reported as FATAL with returnPoint 026; an index
                    // outside the list makes ArrayList throw, and with no catch here that
                    // exception reaches the caller.
                    if (inputCheckErrorInfo[index] == null)
                    {
                        string[] desc = new string[2];
                        desc[0] = "index:" + index;
                        desc[1] = "errorListSize:" + inputCheckErrorInfo.Count;
                        string returnPoint = "026";
                        return new ReturnValues(
                            -1, 0, "FATAL", string.Empty,
                            new FormApplicationException(FormStatus.EXCEPTION_UNKNOWN,
                            desc, CLASS_NO, returnPoint, 830, "getCheckItemErrorCode"), null);
                    }
                    // Position 0 of the entry is the error code, either one returned by
                    // InputCheck.check or INPUT_CHECK_COUNT_OVER_REPEAT.
                    ret = ((string[])inputCheckErrorInfo[index])[0];
                }

                //  配列構築
                System.Collections.ArrayList retArray = new System.Collections.ArrayList();
                // The value is wrapped in a one-element list, the same result shape the other two
                // getters use.
                retArray.Add(ret);

                return new ReturnValues(
                    0, 0, String.Empty,
                    String.Empty, null, retArray);
            }
            finally
            {
                FormeGovLogger.writeEndMessage(GetType().Name, MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// 指定されたインデックス番目に格納されているチェック項目名を取得する
        /// </summary>
        /// <param name="index"> チェック記述リストのインデックス ※チェック記述リストはcheckItemメソッドのリターン値の配列</param>
        /// <returns>エラー発生項目タグ名かnull</returns>
        public ReturnValues getErrorItemName(int index)
        {
            FormeGovLogger.writeStartMessage(GetType().Name, MethodBase.GetCurrentMethod().Name);
            try
            {
                string ret = null;
                if (inputCheckErrorInfo != null)
                {
                    // The same lookup as getCheckItemErrorCode, with returnPoint 028 for a null
                    // entry.
                    if (inputCheckErrorInfo[index] == null)
                    {
                        string[] desc = new string[2];
                        desc[0] = "index:" + index;
                        desc[1] = "errorListSize:" + inputCheckErrorInfo.Count;
                        string returnPoint = "028";
                        return new ReturnValues(
                            -1, 0, "FATAL", string.Empty,
                            new FormApplicationException(FormStatus.EXCEPTION_UNKNOWN,
                            desc, CLASS_NO, returnPoint, 883, "getErrorItemName"), null);
                    }
                    // Position 1 holds the tag of the checked item, which is the same for every
                    // entry produced by one check item.
                    ret = ((string[])inputCheckErrorInfo[index])[1];
                }

                //  配列構築
                System.Collections.ArrayList retArray = new System.Collections.ArrayList();
                retArray.Add(ret);

                return new ReturnValues(
                    0, 0, String.Empty,
                    String.Empty, null, retArray);
            }
            finally
            {
                FormeGovLogger.writeEndMessage(GetType().Name, MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// 指定されたインデックス番目に格納されているチェック結果の発生番号を取得する
        /// @param	index   チェック記述リストのインデックス
        ///                 ※このチェック記述リストはcheckItemメソッドのリターン値の配列
        /// @return エラーの発生順番または0
        /// </summary>
        public ReturnValues getErrorItemOrder(int index)
        {
            FormeGovLogger.writeStartMessage(GetType().Name, MethodBase.GetCurrentMethod().Name);
            try
            {
                int retNum = 0;
                if (inputCheckErrorInfo != null)
                {
                    // As in the other two getters, a null entry is fatal, here with returnPoint
                    // 030.
                    if (inputCheckErrorInfo[index] == null)
                    {
                        string[] desc = new string[2];
                        desc[0] = "index:" + index;
                        desc[1] = "errorListSize:" + inputCheckErrorInfo.Count;
                        string returnPoint = "030";
                        return new ReturnValues(
                            -1, 0, "FATAL", string.Empty,
                            new FormApplicationException(FormStatus.EXCEPTION_UNKNOWN,
                            desc, CLASS_NO, returnPoint, 935, "getErrorItemOrder"), null);
                    }
                    string[] results = (string[])inputCheckErrorInfo[index];
                    // Position 2 is null for a single match or an over-repeat entry, leaving the
                    // result 0; otherwise it is parsed, so "3" returns 3, and a value that does
                    // not parse returns FATAL with returnPoint 031.
                    if (results[2] != null && !int.TryParse(results[2], out retNum))
                    {
                        String desc = "info[2]:" + results[2];
                        string returnPoint = "031";
                        return new ReturnValues(
                            -1, 0, "FATAL", String.Empty,
                            new FormApplicationException(FormStatus.EXCEPTION_UNKNOWN,
                            desc, CLASS_NO, returnPoint, 946, "getErrorItemOrder"), null);
                    }
                }

                //  配列構築
                System.Collections.ArrayList retArray = new System.Collections.ArrayList();
                retArray.Add(retNum);

                return new ReturnValues(
                    0, 0, String.Empty,
                    String.Empty, null, retArray);
            }
            finally
            {
                FormeGovLogger.writeEndMessage(GetType().Name, MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// クラウド保存フラグに応じて、クラウドへの文書保存処理か
        /// ローカルへのzip文書保存処理を行う
        /// </summary>
        /// <param name="identifier">クライアント固有識別子</param>
        /// <param name="procIds">作業フォルダを識別する手続き名配列</param>
        /// <param name="targetFolderPath">保存先になるzipファイル圧縮対象になるディレクトリパス</param>
        /// <param name="saveFolderPath">保存先になるzipファイル保存先のディレクトリパス</param>
        /// <param name="saveFileName">保存先になるzipファイルのファイル名</param>
        /// <param name="password">圧縮時のパスワード</param>
        /// <param name="webBrowser">IWebBrowserの実装クラスオブジェクト</param>
        /// <param name="cloudSaveFlag">クラウド提出のフラグ</param>
        /// <returns>処理結果の戻り値。 procStatusに-1はエラー、0は正常終了</returns>
        public async Task<ReturnValues> saveAppliData(string identifier, string[] procIds, string targetFolderPath, string saveFolderPath
            , string saveFileName, string password, IWebBrowserEx webBrowser, bool cloudSaveFlag = false)
        {
            FormeGovLogger.writeStartMessage(GetType().Name, MethodBase.GetCurrentMethod().Name);
            StringBuilder str = new StringBuilder();
            FormeGovLogger.writeDebugMessage(str.Append(" targetFolderPath :").Append(targetFolderPath).ToString());
            str.Clear();
            FormeGovLogger.writeDebugMessage(str.Append(" saveFolderPath   :").Append(saveFolderPath).ToString());
            str.Clear();
            FormeGovLogger.writeDebugMessage(str.Append(" saveFileName     :").Append(saveFileName).ToString());
            str.Clear();
            // The password never reaches the log: a non-empty one is masked as eight asterisks,
            // and an empty or null one logs as nothing.
            FormeGovLogger.writeDebugMessage(str.Append(" password         :").Append(string.IsNullOrEmpty(password) ? string.Empty : "********").ToString());

            try
            {
                //　引数のクライアント固有識別子がnullだった場合のエラー
                if (string.IsNullOrEmpty(identifier))
                {
                    // Here the identifier is checked first (035), followed by target folder, save
                    // folder and file name (032 to 034); procIds and password are not validated.
                    string desc = "identifier:null";
                    string returnPoint = "035";
                    return new ReturnValues(
                        -1, 0, "FATAL", string.Empty,
                        new FormApplicationException(FormApplicationException.
                        NOT_EXIST_KEY, desc, CLASS_NO, returnPoint, 991, "saveAppliData"), null);
                }

                // 対象フォルダパスがnullの場合はエラー
                if (string.IsNullOrEmpty(targetFolderPath))
                {
                    string desc = "targetFolderPath:null";
                    string returnPoint = "032";
                    return new ReturnValues(
                        -1, 0, "FATAL", string.Empty,
                        new FormApplicationException(FormApplicationException.
                        NOT_EXIST_PARAM, desc, CLASS_NO, returnPoint, 999, "saveAppliData"), null);
                }

                // 保存先フォルダパスがnullの場合はエラー
                if (string.IsNullOrEmpty(saveFolderPath))
                {
                    string desc = "saveFolderPath:null";
                    string returnPoint = "033";
                    return new ReturnValues(
                        -1, 0, "FATAL", string.Empty,
                        new FormApplicationException(FormApplicationException.
                        NOT_EXIST_PARAM, desc, CLASS_NO, returnPoint, 1007, "saveAppliData"), null);
                }

                // 対象ファイル名がnullの場合はエラー
                if (string.IsNullOrEmpty(saveFileName))
                {
                    string desc = "saveFileName:null";
                    string returnPoint = "034";
                    return new ReturnValues(
                        -1, 0, "FATAL", string.Empty,
                        new FormApplicationException(FormApplicationException.
                        NOT_EXIST_PARAM, desc, CLASS_NO, returnPoint, 1015, "saveAppliData"), null);
                }

                // 作業ディレクトリの準備
                initialize(identifier, procIds);
                // The cloud branch zips into AppliCommonUtility.CLIENT_WORK_FOLDER rather than
                // saveFolderPath, then hands the same names to chkSaveCloudData; saveFolderPath is
                // used only by the local branch, though it is required for both.
                if (cloudSaveFlag)
                {
                    try
                    {
                        // The zip work runs on a thread-pool thread, and ConfigureAwait(false)
                        // lets the rest of the method continue on whichever thread completes it.
                        await Task.Run(() => makeZipCloudData(targetFolderPath, AppliCommonUtility.CLIENT_WORK_FOLDER, saveFileName, password, webBrowser)).ConfigureAwait(false);
                    }
                    catch (Exception ex)
                    {
                        // A failure while building the cloud zip is returned with its message, and
                        // the cloud save is then never attempted.
                        return new ReturnValues(-1, FormStatus.EXCEPTION_UNKNOWN, "FATAL", ex.Message, ex, null);
                    }
                    //クラウドへの保存処理メソッドを呼び出す
                    ReturnValues ret = await chkSaveCloudData(targetFolderPath, AppliCommonUtility.CLIENT_WORK_FOLDER, saveFileName, password, webBrowser).ConfigureAwait(false);
                    //正常終了でない場合はそのままreturnする
                    if (ret.procStatus != FormStatus.RETURN_STATUS_SUCCESS)
                    {
                        // Any status other than RETURN_STATUS_SUCCESS is passed back as it came,
                        // keeping the cloud step's own code and message.
                        return ret;
                    }
                }
                else if (!cloudSaveFlag)
                {

                    //　申請情報からZip文書ファイル生成クラスのインスタンス生成
                    FileZipClass fileZipClass = new FileZipClass();
                    // FileZipClass compresses targetFolderPath into saveFileName under
                    // saveFolderPath with the given password, also off the calling thread.
                    ReturnValues retVal = await Task.Run(() => fileZipClass.fileZip(targetFolderPath, saveFolderPath,
                                                                saveFileName, password)).ConfigureAwait(false);
                    // Only RETURN_STATUS_ERROR stops the method here; any other status from
                    // fileZip falls through to the success result below.
                    if (retVal.procStatus == FormStatus.RETURN_STATUS_ERROR)
                    {
                        return retVal;
                    }
                }

                // Both branches end in a success result with no payload.
                return new ReturnValues(
                    0, 0, String.Empty,
                    String.Empty, null,
                    null);
            }
            catch (Exception ex)
            {
                // Exceptions raised after the argument checks, including those from initialize and
                // chkSaveCloudData, become EXCEPTION_UNKNOWN with the exception message.
                return new ReturnValues(
                    -1, FormStatus.EXCEPTION_UNKNOWN, "FATAL",
                    ex.Message, ex, null);
            }
            finally
            {
                FormeGovLogger.writeEndMessage(GetType().Name, MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// クラウド上に一時保存データを保存する
        /// </summary>
        public void saveTempDataManage(IWebBrowserEx webBrowser)
        {
            // The code base is refreshed from ClientApi on each call, so the URL does not rely on
            // an earlier init.
            string virtualPath = "/cloud-data/save-tempdatamanage";
            setCodeBase(ClientApi.codeBase);
            // The code base is combined with the virtual path from getVirtualPath(false) followed
            // by the fixed endpoint, using Uri's relative-resolution rules.
            Uri uri = new Uri(getCodeBase(), AbstractAppli.getVirtualPath(false) + virtualPath);

            string method = "POST";
            string contentType = "application/octet-stream";
            // The manage file is read whole, encrypted, before the request is built. A missing file throws
            // before any connection is made.
            new DataEncryptoClass().dataEncrypto(AppliCommonUtility.CLIENT_MANAGE_FILE_PATH);
            // The encrypted copy at CLIENT_MANAGE_ENC_FILE_PATH, not the plain manage file,
            // becomes the request body.
            byte[] postdata = File.ReadAllBytes(AppliCommonUtility.CLIENT_MANAGE_ENC_FILE_PATH);

            //HttpWebRequestの作成
            ProxyUtil proxyUtil = new ProxyUtil(webBrowser);
            // ProxyUtil creates the request from the browser object passed in, with POST and an
            // octet-stream content type.
            HttpWebRequest req = proxyUtil.getHttpWebRequest(uri, method, contentType);
            // The timeout is in milliseconds, so 300000 allows five minutes for opening the
            // request stream and for the response.
            req.Timeout = 300000;

            //データをPOST送信するためのStreamを取得
            using (Stream reqStream = req.GetRequestStream())
            {
                // The body is written in one call, and the stream is closed by using before the
                // response is requested, which completes the upload.
                reqStream.Write(postdata, 0, postdata.Length);
            }

            // GetResponseWithLog performs the exchange and logs it under this method and file
            // name; the response is disposed at once, so its body is not read and nothing is
            // returned.
            AppliCommonUtility.GetResponseWithLog(req, nameof(saveTempDataManage), "SignatureAppli.cs").Dispose();
        }

        /// <summary>
        /// クラウド上にzip作成に必要になる一時保存データを保存する
        /// </summary>
        /// <param name="webBrowser">IWebBrowserの実装クラスオブジェクト</param>
        /// <param name="saveFolderPath">文書提出に使われる提出用文書格納先フォルダのパス</param>
        /// <param name="zipFileName">圧縮済みzipファイル名称</param>
        public void saveTempData(IWebBrowserEx webBrowser, string saveFolderPath, string zipFileName)
        {
            // Unlike saveTempDataManage, this sends a zip chosen by the caller and names it in a
            // request header.
            string virtualPath = "/cloud-data/save-tempdata";

            setCodeBase(ClientApi.codeBase);
            Uri uri = new Uri(getCodeBase(), AbstractAppli.getVirtualPath(false) + virtualPath);

            string method = "POST";
            string contentType = "application/octet-stream";

            //HttpWebRequestの作成
            ProxyUtil proxyUtil = new ProxyUtil(webBrowser);
            // The request is built before the zip is encrypted, with the same POST method and
            // octet-stream type as the manage upload.
            HttpWebRequest req = proxyUtil.getHttpWebRequest(uri, method, contentType);

            // The zip is encrypted and sent whole as "<zip>.enc", the name the management file keeps and
            // loadCloudTempData asks for. Memory use grows with the zip size, and a missing file throws
            // before any request is sent.
            new DataEncryptoClass().dataEncrypto(Path.Combine(saveFolderPath, zipFileName));
            // From here on zipFileName carries the ".enc" suffix, so both the file read and the
            // header use the encrypted file's name: "a.zip" becomes "a.zip.enc".
            zipFileName += ".enc";
            byte[] postdata = File.ReadAllBytes(Path.Combine(saveFolderPath, zipFileName));

            //Zipファイル名をBase64エンコードしてヘッダー値を作成
            string base64FileName = Convert.ToBase64String(Encoding.UTF8.GetBytes(zipFileName));
            // The name is sent as a UTF-8 Base64 encoded-word so that non-ASCII file names fit in
            // an HTTP header: "a.zip.enc" becomes "=?utf-8?B?YS56aXAuZW5j?=".
            string zipNameHeader = string.Concat("=?utf-8?B?", base64FileName, "?=");

            //Zipファイル名ヘッダー追加
            req.Headers.Add("zipName", zipNameHeader);

            // The same five-minute timeout as the manage upload, set before the request stream is
            // opened.
            req.Timeout = 300000;

            //データをPOST送信するためのStreamを取得
            using (Stream reqStream = req.GetRequestStream())
            {
                reqStream.Write(postdata, 0, postdata.Length);
            }

            // The response is disposed without its body being read, so the caller gets no result
            // value and learns of failures only through exceptions.
            AppliCommonUtility.GetResponseWithLog(req, nameof(saveTempData), "SignatureAppli.cs").Dispose();
        }

    }
}
