/*
 * Bridges the embedded web page and the native side for the part-signature group flow, mostly by
 * pushing results into page scripts through the shared webBrowser field. One path reads
 * attached-file sizes from FAB files and hands them to the page. Another path reorganizes a
 * procedure folder before saving: it moves application files out of the procedure ID folder into
 * per-bean folders and copies shared part files to them. The remaining members open content in the
 * default browser, quit the app, load an application through a dialog and send a chosen
 * certificate's data to the page.
 */
using zentaLio.application.common;
using zentaLio.application.windsys;
using zentaLio.application.windsys.common;
using zentaLio.shim;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace zentaLio
{
    /// <summary>
    /// HTML と C# の JavaScript プロキシ
    /// </summary>
    public partial class ClientApi
    {
        /// <summary>
        /// For each bean, opens the FAB file in the folder of its normalOrSendProcId and collects
        /// attached-file sizes, emitting one "procId:::size" entry per size joined by ";;;".
        /// Example: bean A with sizes ["10"] and bean B with ["20","30"] give
        /// "A:::10;;;B:::20;;;B:::30".
        /// </summary>
        public void setAttachedFileSizePartSignGroup(string identifier, List<zentaLio.bean.ApplyInfoBean> applyInfos)
        {
            // Start and end log entries are paired through the finally block, so the end entry is
            // written even when a call inside throws.
            FormeGovLogger.writeStartInfo(
                    GetType().Name,
                    MethodBase.GetCurrentMethod().Name);
            try
            {
                StringBuilder sb = new StringBuilder();
                foreach (zentaLio.bean.ApplyInfoBean applyInfoBean in applyInfos)
                {
                    string procFolder = applyInfoBean.normalOrSendProcId;
                    string fabFile = Path.Combine(AppliCommonUtility.getProcFolderPath(identifier, procFolder), applyInfoBean.fabFileName);
                    // A fresh SignatureAppli is created and initialized with the same webBrowser
                    // for every bean.
                    SignatureAppli signatureAppli = new SignatureAppli();
                    signatureAppli.init(webBrowser);
                    List<String> sizes = signatureAppli.getAttachedFileSize(fabFile);
                    // A bean whose file reports no sizes contributes nothing to the string.
                    if (sizes.Count() != 0)
                    {
                        foreach (string size in sizes)
                        {
                            // The separator goes only between entries, so the result never starts
                            // or ends with ";;;".
                            if (sb.Length != 0)
                            {
                                sb.Append(";;;");
                            }
                            sb.Append(applyInfoBean.procId + ":::" + size);
                        }
                    }
                }

                // When no bean produced a size, the page's setAttachedFileSize is not called at
                // all rather than being called with an empty string.
                if (sb.Length != 0)
                {
                    this.webBrowser.InvokeScript("setAttachedFileSize", sb.ToString());
                }
            }
            finally
            {
                FormeGovLogger.writeEndInfo(
                        GetType().Name,
                        MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// 行政手続等の事前処理。
        /// </summary>
        /// <param name="identifier">行政手続ID</param>
        /// <param name="procId">手続ID</param>
        /// <returns>アプリケーションの実行結果 0：正常、1：キャンセル、9：エラー</returns>
        private ReturnValues preprocess_SaveApplicationPartSignGroup(string identifier,
                                              string procId)
        {
            FormeGovLogger.writeStartInfo(
                            GetType().Name,
                            MethodBase.GetCurrentMethod().Name);
            try
            {
                // 手続IDディレクトリ直下の共通部品ファイルを待避し、行政手続処理形態ごとのフォルダへ申請書等のファイルを移動する
                List<KeyValuePair<string, string>> copyList = new List<KeyValuePair<string, string>> {
                        new KeyValuePair<string, string>("4", "999000000000000001.xsl"),
                        new KeyValuePair<string, string>("4", "999000000000000001.xsd"),
                        new KeyValuePair<string, string>("4", "999000000000000001check.xml"),

                        new KeyValuePair<string, string>("3", "999000000000000001.xsl"),
                        new KeyValuePair<string, string>("3", "999000000000000001.xsd"),
                        new KeyValuePair<string, string>("3", "999000000000000001check.xml"),

                        new KeyValuePair<string, string>("2", "999000000000000009.xsl"),
                        new KeyValuePair<string, string>("2", "999000000000000009.xsd"),
                        new KeyValuePair<string, string>("2", "999000000000000009check.xml"),
                    };

                // 手続IDフォルダパスを取得する
                string srcProcFolder = AppliCommonUtility.getProcFolderPath(identifier, procId);
                // FAB直下から待避し、使いまわしをする共通部品ファイルを待避する作業ファォルダを作成
                string copyListTempFolder = Path.Combine(srcProcFolder, "_temp");
                // Each copyList pair maps an actionType key to a shared part file name. The same
                // names appear under both "4" and "3", so one file parked in _temp can later be
                // copied into folders of either action type.
                Directory.CreateDirectory(copyListTempFolder);
                foreach (var copyItem in copyList)
                {
                    // Move failures are ignored. The listed file may be absent, and a name listed
                    // twice finds its source already moved on the second pass.
                    try
                    {
                        // 共通部品ファイルをFABフォルダ配下の_tempフォルダに待避
                        File.Move(Path.Combine(srcProcFolder, copyItem.Value), Path.Combine(copyListTempFolder, copyItem.Value));
                    }
                    catch (Exception)
                    {
                        // スルー
                    }
                }
                // 行政手続処理形態の送信同梱情報からFABフォルダと行政手続処理形態フォルダがどのフォルダに対応しているか情報を取得する
                List<bean.ApplyInfoBean> applyInfoBeans = applyInfoBeanList.Where(x => x.normalOrSendProcId == procId).ToList();
                // カレントのFAB直下から処理対象の行政手続処理形態のフォルダへ移行する
                foreach (var applyInfoBean in applyInfoBeans)
                {
                    // Only beans whose normalOrSendProcId equals procId reach this loop, and each
                    // gets a folder named by its own procId. The FAB and tag-mapping files are
                    // moved rather than copied, and a missing source or existing destination
                    // throws into the outer catch.
                    string newFolder = AppliCommonUtility.getProcFolderPath(identifier, applyInfoBean.procId);
                    Directory.CreateDirectory(newFolder);
                    string from = Path.Combine(srcProcFolder, applyInfoBean.fabFileName);
                    string to = Path.Combine(newFolder, applyInfoBean.fabFileName);
                    File.Move(from, to);
                    string fromTagMapping = Path.Combine(srcProcFolder, applyInfoBean.tagMappingFileName);
                    string toTagMapping = Path.Combine(newFolder, applyInfoBean.tagMappingFileName);
                    File.Move(fromTagMapping, toTagMapping);
                    // A form file named in the bean must exist to be moved. The formId-named
                    // ".xsl" sheet and its ".xsd" twin (built with ChangeExtension, for example
                    // "F1.xsl" to "F1.xsd") move only when present.
                    if (applyInfoBean.formInfoList.Count > 0)
                    {
                        foreach (var formInfoBean in applyInfoBean.formInfoList)
                        {
                            if (!String.IsNullOrEmpty(formInfoBean.formFileName))
                            {
                                string from2 = Path.Combine(srcProcFolder, formInfoBean.formFileName);
                                string to2 = Path.Combine(newFolder, formInfoBean.formFileName);
                                File.Move(from2, to2);
                                string formConversionSheet = Path.Combine(srcProcFolder, formInfoBean.formId) + ".xsl";
                                string newFormConversionSheet = Path.Combine(newFolder, formInfoBean.formId) + ".xsl";
                                string formConversionCheckSheet = Path.ChangeExtension(formConversionSheet, "xsd");
                                string newFormConversionCheckSheet = Path.ChangeExtension(newFormConversionSheet, "xsd");
                                if (File.Exists(formConversionSheet))
                                {
                                    File.Move(formConversionSheet, newFormConversionSheet);
                                }
                                if (File.Exists(formConversionCheckSheet))
                                {
                                    File.Move(formConversionCheckSheet, newFormConversionCheckSheet);
                                }
                            }

                            // The server check file is optional and is moved only if it exists in
                            // the source folder.
                            if (!String.IsNullOrEmpty(formInfoBean.serverCheckFileName))
                            {
                                string from2 = Path.Combine(srcProcFolder, formInfoBean.serverCheckFileName);
                                string to2 = Path.Combine(newFolder, formInfoBean.serverCheckFileName);
                                if (File.Exists(from2))
                                {
                                    File.Move(from2, to2);
                                }
                            }

                        }
                    }

                    // 処理対象の行政手続形態で再利用する共通部品ファイルのみ_tempから当該行政手続形態IDフォルダへコピーする
                    copyList.Where(x => x.Key == applyInfoBean.actionType).ToList().ForEach(copyItem =>
                    {
                        // Shared files are copied, not moved, so every bean with a matching
                        // actionType gets its own copy from _temp. File.Copy throws if the
                        // destination file already exists.
                        string tempFilePath = Path.Combine(copyListTempFolder, copyItem.Value);
                        string newFilePath = Path.Combine(newFolder, copyItem.Value);
                        if (File.Exists(tempFilePath))
                        {
                            File.Copy(tempFilePath, newFilePath);
                        }
                    });

                }
                // Removes _temp recursively, including any parked files that no bean used. If an
                // earlier step threw, this line is skipped and _temp stays on disk.
                Directory.Delete(copyListTempFolder, true);

                // The filtered bean list is returned as the first element of others for the caller
                // to use.
                ArrayList others = new ArrayList { applyInfoBeans };
                return new ReturnValues(FormeGovConstants.NORMAL_END, 0, string.Empty, string.Empty, null, others);
            }
            catch (Exception e)
            {
                // Any exception from the moves or copies becomes status -1 with code 9999,
                // carrying the message and the exception itself.
                return new ReturnValues(-1, 9999, "FATAL", e.Message, e, null);
            }
            finally
            {
                FormeGovLogger.writeEndInfo(
                    GetType().Name,
                    MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// 行政手続等の情報画面遷移時に行政手続情報設定処理
        /// </summary>
        /// <param name="identifier">行政手続ID</param>
        /// <param name="fabFormProcId">FABが格納された手続処理形態ID</param>
        /// <param name="fabFormFileName">FABファイル名</param>
        /// <param name="applyFormProcId">行政手続処理形態情報から取得した申請書の手続処理形態ID</param>
        /// <param name="applyFormFileName">行政手続処理形態情報から取得した申請書の手続処理形態IDに格納されたファイル名称</param>
        /// <param name="presentationOrgId">表示組織ID</param>
        /// <param name="presentationOrgName">表示組織名</param>
        /// <returns>アプリケーションの実行結果 0：正常、9：エラー</returns>
        public int SetPresentationOrgInfoPartSignGroup(
            string identifier,
            string fabFormProcId,
            string fabFormFileName,
            string applyFormProcId,
            string applyFormFileName,
            string presentationOrgId,
            String presentationOrgName)
        {
            FormeGovLogger.writeStartInfo(
                    GetType().Name,
                    MethodBase.GetCurrentMethod().Name);
            try
            {
                // The work is wrapped in a delegate so that ActionAppli runs it and turns its
                // ReturnValues into the int this method returns.
                Func<ReturnValues> act = delegate
                {
                    ReturnValues returnValues;
                    string methodName = "F3egclSetPresentationOrgInfoPartSignGroup";

                    returnValues = F3egclSetPresentationOrgInfoPartSignGroup(identifier, fabFormProcId, fabFormFileName,
                                 applyFormFileName, presentationOrgId, presentationOrgName);
                    if (returnValues.procStatus != FormeGovConstants.NORMAL_END)
                    {
                        return returnValues;
                    }
                    return returnValues;
                };

                return ActionAppli(act);
            }
            finally
            {
                FormeGovLogger.writeEndInfo(
                    GetType().Name,
                    MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// 現在保存中の申請内容HTMLファイルを別ウィンドウでデフォルトブラウザを使用して開く。
        /// </summary>
        /// <param name="data"></param>
        public void F3egclFileManageAppli_openApplicationConfirmInfo(Object data)
        {
            // Writes the string form of data as UTF-8 to a fixed file, overwriting any earlier
            // copy. The browser is launched only when ShimMethods.IsMacOS() is true.
            string file = Path.Combine(AppliCommonUtility.CLIENT_MANAGE_FOLDER, "ApplyInfoDetails.html");
            File.WriteAllText(file, data.ToString(), Encoding.UTF8);
            // Mac用のブラウザ起動コードを呼ぶ
            if (ShimMethods.IsMacOS())
                ShimMethods.OSX_OpenBrowser(new Uri(file));
        }

        /// <summary>
        /// 電子決済発生あり等の場合の定義体起動要求機能に伴う電子決済をブラウザ起動する
        /// </summary>
        /// <param name="url"></param>
        public void F3egclFileManageAppli_openElectronicPayment(Object url)
        {
            // A null url is ignored. The Uri constructor throws for a relative or malformed
            // string, and that exception reaches the caller.
            if (url == null) { return; }
            // Mac用のブラウザ起動コードを呼ぶ
            ShimMethods.OSX_OpenBrowser(new Uri(url.ToString()));
        }

        /// <summary>
        /// デフォルトブラウザで開く。（Mac版はmacOSのOpen起動）
        /// </summary>
        /// <param name="url">URL文字列</param>
        public void F3egclFileManageAppli_openInBrowser(Object url)
        {
            // Same path as the electronic-payment opener: ignores null, then builds an absolute
            // Uri from the string and opens it.
            if (url == null) { return; }
            // Mac用のブラウザ起動コードを呼ぶ
            ShimMethods.OSX_OpenBrowser(new Uri(url.ToString()));
        }

        /// <summary>
        /// アプリケーションを終了する。
        /// </summary>
        public void CloseWindow()
        {
            // The null-conditional call makes this a no-op when there is no current MAUI
            // Application.
            Microsoft.Maui.Controls.Application.Current?.Quit();
        }

        /// <summary>
        /// 並行期間対応（連携情報属性としては保持しない。ApplyInfoBeanの一時情報扱い)
        /// </summary>
        internal static string eraParallelPeriodFlag { get; private set; } = string.Empty;

        /// <summary>
        ///   <para>対象アプリケーションを実行する。</para>
        /// </summary>
        /// <returns>アプリケーションの実行結果 0：正常、1：キャンセル、9：エラー</returns>
        private void loadApplicationAction(out ReturnValues returnValues, out string methodName)
        {
            methodName = "F3egclFileManageAppli_LoadApplication";
            methodName = "la.ShowDialog";
            object iw = ShimMethods.GetUICaller().LoadApplicationWindow(webBrowser);
            // Cancelling the load window ends with status 1 and no script call; only a non-cancel
            // result goes on to read the window's data.
            if (ShimMethods.GetUICaller().ShowDialog(iw) == UIResult.Canceled)
            {
                returnValues = new ReturnValues(1, 0, string.Empty, string.Empty, null, null);
                return ;
            }
            StringBuilder inputApplicationJsonParams = new StringBuilder();
            // The window object is converted, and its methods are then found by name. If
            // getConfFileStrDic is missing or returns something other than a SortedDictionary,
            // confFileStrDic is null and error 2011 is thrown.
            iw = ShimMethods.ConvertSpecialObject(iw);
            var getConfFileStrDicMethodInfo = ShimMethods.GetMethodFromObject(iw, "getConfFileStrDic");
            SortedDictionary<string, string> confFileStrDic = getConfFileStrDicMethodInfo?.Invoke(iw, null) as SortedDictionary<string, string>;

            if (confFileStrDic is null)
            {
                string formeGovExceptionAdditionalInformation = "message:ファイル読込に失敗しました。";
                string formeGovExceptionCategory = "027";
                throw new FormApplicationException(2011, formeGovExceptionAdditionalInformation, CLASS_NO, formeGovExceptionCategory, 2853, "F3egclFileManageAppli_LoadApplication");
            }
            // Builds "key___value" pairs joined by ":::" in the dictionary's sorted key order.
            // Example: {"a":"1","b":"2"} gives "a___1:::b___2".
            foreach (KeyValuePair<string, string> kvp in confFileStrDic)
            {
                if (inputApplicationJsonParams.Length != 0)
                {
                    inputApplicationJsonParams.Append(":::");
                }
                inputApplicationJsonParams.Append(kvp.Key);
                inputApplicationJsonParams.Append("___");
                inputApplicationJsonParams.Append(kvp.Value);
            }
            //方針変更に伴い請情報作成画面の申請画面から行政手続情報画面に遷移する契機とは別に現在表示している行政手続で再利用している情報を再取得するために行政手続IDを取得し引き渡しを行う。
            var getIdentifierNameMethodInfo = ShimMethods.GetMethodFromObject(iw, "getIdentifierName");

            // The identifier name is prefixed with ";;;". If that method is not found, the null
            // concatenates as empty and the string starts with ";;;".
            string inputApplicationJsonParam = (getIdentifierNameMethodInfo?.Invoke(iw, null) as string) + ";;;" + inputApplicationJsonParams.ToString();

            this.webBrowser.InvokeScript("loadInputApplication", inputApplicationJsonParam);
            returnValues = new ReturnValues(FormeGovConstants.NORMAL_END, 0, string.Empty, string.Empty, null, null);
        }

        /// <summary>
        ///   <para>対象アプリケーションを実行する。</para>
        /// </summary>
        /// <returns>アプリケーションの実行結果 0：正常、1：キャンセル、9：エラー</returns>
        private void selectCertificateUIAction(out ReturnValues returnValues, out string methodName)
        {
            methodName = "F3egclXMLDataAppli_SelectCertificateUI";
            methodName = "userVerificationSelectCertificateUI";

            // The true flag is passed straight to userVerificationSelectCertificateUI. When its
            // status is not normal, that result is left in returnValues and nothing is sent to the
            // page.
            returnValues = userVerificationSelectCertificateUI(true);
            if (returnValues.procStatus != FormeGovConstants.NORMAL_END)
            {
                return;
            }
            // Relies on others holding the selected certificate at index 0 and the open Pkcs11
            // session at index 1. The CA certificate is then read from that session under the
            // label "CACERT".
            X509Certificate2 cert = (X509Certificate2)returnValues.others[0];
            Pkcs11 pkcs11 = (Pkcs11)returnValues.others[1];
            X509Certificate2 caCert = pkcs11.GetCert("CACERT");
            var serial = cert.GetSerialNumberString();
            // A null serial becomes an empty string, so the script always receives a string in the
            // last position.
            if (serial == null)
            {
                serial = "";
            }
            // Passes the user and CA certificates as hex strings of their raw data, four empty
            // strings, then the serial number, in the order the page's getCertInfo expects.
            this.webBrowser.InvokeScript("getCertInfo",
                cert.GetRawCertDataString(),
                caCert.GetRawCertDataString(),
                "",
                "",
                "",
                "",
                serial);

            // Logs out of the token before closing the session, the order in which the two calls
            // are made here.
            if (pkcs11 != null)
            {
                pkcs11.Logout();
            }
            if (pkcs11 != null)
            {
                pkcs11.CloseSession();
            }
            returnValues = default;
        }
    }
}
