/*
 * Removes one file entry from the client information XML, which is kept on disk in encrypted form.
 * The method loads the temporary file data and decrypts the .enc file unless a plain copy already
 * exists. It then deletes the first entry whose ファイル名 matches the identifier, saves and reloads
 * the XML, saves the temporary data, and encrypts the result again. Failures come back as
 * ReturnValues rather than exceptions, and the finally step deletes the .enc file whenever one
 * exists.
 */
using System;
using System.IO;
using zentaLio.application.common;

namespace zentaLio.application.windsys {
    /* =========================================
     * 【DeleteClientInfoManageFileClassクラス】
     * クライアント情報ファイル内の指定した情報削除処理を行う
     * ========================================= */
    class DeleteClientInfoManageFileClass {
        // エラーハンドリング用変数
        private const String CLASS_NO = "99"; //クラス番号

        // ファイル名
        private static readonly String CLIENT_MANAGE_FILE_NAME = zentaLio.Properties.zentaLioCommonResources.clientManagementFile;
        // ファイル拡張子
        private const String ENC_EXTENSION = ".enc";
        private const String ZIP_EXTENSION = ".zip";

        // タグ名
        private const String TAG_FILE_NAME = "ファイル名";
        // 属性名
        private const String ATTRIBUTE_FILE_NAME = "FileName";

        /* =========================================
         * 【DeleteClientInfoManageFile クラス】
         * クライアント情報ファイル内の指定した情報削除を行う
         * ========================================= */
        public ReturnValues deleteClientInfoManageFile(String identifierName, IWebBrowserEx webBrowser) {
            FormeGovLogger.writeStartMessage(GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);

            string clintInfoPath = AppliCommonUtility.CLIENT_MANAGE_FOLDER;
            string encClientInfoPath = Path.Combine(clintInfoPath, CLIENT_MANAGE_FILE_NAME + ENC_EXTENSION);
            string decClientInfoPath = Path.Combine(clintInfoPath, CLIENT_MANAGE_FILE_NAME);

            try {
                // This check sits inside try, so the finally step still runs and deletes an
                // existing .enc file even when the argument is empty.
                if (string.IsNullOrEmpty(identifierName)) {
                    // 引数がnullの場合
                    return new ReturnValues(ReturnValues.EXCEPTION_RESULT_CODE, 0, ReturnValues.LOG_LEVEL_FATAL, string.Empty,
                        new FormApplicationException(EGOVEXCODES.INVALID_PARAMETER, "inputParam:null", CLASS_NO, "001", 68, "deleteClientInfoManageFile"), null);
                }

                // 暗号化クラス
                DataEncryptoClass dataEncrypto = new DataEncryptoClass();

                // 一時ファイル情報のロード
                FileManageAppli fileManageAppli = new FileManageAppli();
                // Temporary data is loaded first. With no encrypted client file, the method skips
                // the XML work and returns success.
                fileManageAppli.loadTempDataManage(webBrowser);

                // 暗号化クライアント情報ファイルがない場合は何もしない
                if (File.Exists(encClientInfoPath)) {

                    // クライアント情報ファイル初期化
                    // クライアント情報ファイルがない場合のみ複合化する
                    if (!File.Exists(decClientInfoPath)) {
                        // 暗号化クライアント情報ファイルを複合
                        ReturnValues returnValue = dataEncrypto.dataDecrypto(encClientInfoPath);
                        // Failure is detected by a non-null cause, which is how DataEncryptoClass
                        // marks every failing result.
                        if (returnValue.cause != null) {
                            return returnValue;
                        }
                    }

                    ClientInfoManageFile clientInfoManageFile = new ClientInfoManageFile(decClientInfoPath);

                    System.Xml.XmlElement root = clientInfoManageFile.getXmlDoc().DocumentElement;
                    var nodeList = root.GetElementsByTagName(TAG_FILE_NAME);

                    //削除するXML要素名
                    String deleteFileName = identifierName + ZIP_EXTENSION + ENC_EXTENSION;
                    // The match string is identifierName plus .zip.enc, so ABC gives ABC.zip.enc,
                    // compared case-sensitively with each element's text.
                    int deleteCount = 0;
                    //ファイル名タグの値に一致する情報を削除
                    foreach (System.Xml.XmlNode node in nodeList) {
                        var element = (System.Xml.XmlElement)node;
                        var elementFileName = node.InnerText;

                        if (deleteFileName.Equals(elementFileName)) {
                            // 削除
                            root.RemoveChild(((System.Xml.XmlElement)node).ParentNode);
                            // The node removed just above is the parent of the matching ファイル名
                            // element. RemoveChild accepts it only if it is a direct child of the
                            // root; otherwise the ArgumentException ends in the catch.
                            deleteCount = 1;
                            // Only the first match is removed, and stopping here also avoids
                            // walking the live node list after it has changed.
                            break;
                        }
                    }

                    // 削除件数がある場合のみ処理
                    if (deleteCount == 1) {
                        // 属性情報を削除してクライアント情報XMLを保存
                        clientInfoManageFile.saveXmlDoc(decClientInfoPath);
                        // 属性情報を整えるため再ロード、保存
                        ClientInfoManageFile work_clientInfoManageFile = new ClientInfoManageFile(decClientInfoPath);
                        work_clientInfoManageFile.saveXmlDoc(decClientInfoPath);

                        // 一時ファイル情報更新＆退避
                        SignatureAppli signatureAppli = new SignatureAppli();
                        signatureAppli.saveTempDataManage(webBrowser);

                        // クライアント情報ファイル暗号化
                        ReturnValues returnValue = dataEncrypto.dataEncrypto(decClientInfoPath);
                        if (returnValue.cause != null) {
                            return returnValue;
                        }
                    }
                }
                return new ReturnValues(0, 0, string.Empty, string.Empty, null, null);
            }catch (Exception ex) {
                return new ReturnValues(ReturnValues.EXCEPTION_RESULT_CODE, (int)EGOVEXCODES.EXPECTED_EXCEPTION, ReturnValues.LOG_LEVEL_FATAL, ex.Message, ex, null);
            }finally {
                // 暗号化クライアント情報ファイルがある場合は削除する
                if (File.Exists(encClientInfoPath)) {
                    // This runs on every path through try, including early returns and after
                    // re-encryption. After the method, any .enc file is gone and the decrypted
                    // file remains.
                    System.IO.File.Delete(encClientInfoPath);
                }
                FormeGovLogger.writeEndMessage(GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }
    }
}
