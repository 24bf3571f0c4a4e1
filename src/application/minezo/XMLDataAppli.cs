/*
 * Keeps the form-data state for one application session and moves XML form documents between
 * callers and files in the client work folder. Most public methods check their arguments, do their
 * work inside a try, and return a ReturnValues. On failure it has status -1 and carries an
 * exception, usually a FormApplicationException tagged with CLASS_NO and a method number. Results
 * come back in an ArrayList. One of setXMLFormInfo, setIdentificationXMLFormInfo or getXMLFormInfo
 * must run first to fill itemMapping, repeatItem and dataStructure; the item and repeat accessors
 * then read or change that shared state, and getXMLDoc or getHexXMLDoc serialize it.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Collections;
using System.Collections.Generic;

using zentaLio;
using zentaLio.Properties;
using zentaLio.application.windsys;
using zentaLio.application.common;

namespace zentaLio.application.minezo
{
    /// <summary>
    /// XMLデータアプリケーションクラス
    /// </summary>
    /// <remarks>
    /// XMLデータアプリ
    /// </remarks>
    [Serializable]
    public sealed class XMLDataAppli : AbstractAppli
    {
        /// <summary>クラス番号</summary>
        private const String CLASS_NO = "45";

        /// <summary>様式バージョン一致</summary>
        private const int EQUAL_VERSION = 0;

        /// <summary>様式バージョン不一致</summary>
        private const int DIFFER_VERSION = 1;

        /// <summary>手続・申請書様式名</summary>
        private string[] procNames;

        /// <summary>作業用フォルダのパス</summary>
        private string workFolderPath;

        /// <summary>マッピング情報</summary>
        private ItemXMLMapping itemMapping;

        /// <summary>繰返し項目定義</summary>
        private RepeatItem repeatItem;

        /// <summary>データ構成</summary>
        private DataStructure dataStructure;

        /// <summary>様式バージョンが一致したかどうか</summary>
        private bool equalVersion;

        /// <summary> 
        /// 入力された XML 文書から、作業用フォルダ配下に XML 文書を生成、又は入力された XML 文書を用いて、申請等データと一致させ
        /// 現在の作業用フォルダ上に保存を行う。<br>
        /// identifierName：識別情報名、指定された識別情報名に該当するフォルダが内部に存在するかを確認する。<br>
        /// procName:手続き名、テンプレート格納フォルダ配下に指定された手続きを示すフォルダが内部に存在するかを確認する。<br>
        /// workXmlFile：ファイル名、エントリポイント以下に保存するファイル名で、作業ファイルとも呼ばれる。<br>
        /// xmlDoc：XML文書、WEBブラウザ上から参照された際に保存される fab_main ファイルの URL を指定する。格納される内容は x_multiple_form_data フォルダ配下の XML となる。<br>
        /// </summary>
        /// <remarks>
        /// 入力された XML 文書から、作業用フォルダ配下に XML 文書を生成、又は入力された XML 文書を用いて、申請等データと一致させ
        /// 現在の作業用フォルダ上に保存を行う。<br>
        /// identifierName：識別情報名、指定された識別情報名に該当するフォルダが内部に存在するかを確認する。<br>
        /// procName:手続き名、テンプレート格納フォルダ配下に指定された手続きを示すフォルダが内部に存在するかを確認する。<br>
        /// workXmlFile：ファイル名、エントリポイント以下に保存するファイル名で、作業ファイルとも呼ばれる。<br>
        /// xmlDoc：XML文書、WEBブラウザ上から参照された際に保存される fab_main ファイルの URL を指定する。格納される内容は x_multiple_form_data フォルダ配下の XML となる。<br>
        /// </remarks>
        /// <param name="identifierName">識別情報名</param>
        /// <param name="procName">手続き名</param>
        /// <param name="workXmlFile">ファイル名</param>
        /// <param name="xmlDoc">XML文書</param>
        /// <returns>ReturnValues</returns>
        public ReturnValues storeWorkXMLFile(string identifierName, string procName, string workXmlFile, string xmlDoc)
        {
            // The start message here pairs with the end message in the finally block, so every
            // exit writes both log lines, including the early validation returns below. The other
            // public methods that log follow the same pattern, so a new early return needs no
            // logging of its own.
            FormeGovLogger.writeStartMessage(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);

            try
            {
                //エラーチェック
                //procNameがnull
                if (String.IsNullOrEmpty(procName))
                {
                    // Arguments are checked in a fixed order: procName, workXmlFile, xmlDoc, the
                    // form of workXmlFile, then identifierName. The first failure returns at once,
                    // so a call with several bad arguments reports only the first. Each check has
                    // its own methodNo, which is how the log tells them apart, since several share
                    // code 4001.
                    String s = "procName:null";
                    String methodNo = "001";
                    return new ReturnValues(-1, 0, "FATAL", String.Empty,
                                            new FormApplicationException(4001, s, CLASS_NO, methodNo, 89, "storeWorkXMLFile"), null);
                }

                //workXmlFileがnull
                if (String.IsNullOrEmpty(workXmlFile))
                {
                    String s = "workXmlFile:null";
                    String methodNo = "002";
                    return new ReturnValues(-1, 0, "FATAL", String.Empty,
                                            new FormApplicationException(4001, s, CLASS_NO, methodNo, 96, "storeWorkXMLFile"), null);
                }

                //xmlDocがnull
                if (String.IsNullOrEmpty(xmlDoc))
                {
                    String s = "xmlDoc:null";
                    String methodNo = "003";
                    return new ReturnValues(-1, 0, "FATAL", String.Empty,
                                            new FormApplicationException(4001, s, CLASS_NO, methodNo, 103, "storeWorkXMLFile"), null);
                }

                // isFilename is applied only after the emptiness check, so it never receives null
                // or an empty string. A rejected name is reported with code 4006 rather than the
                // 4001 used for missing arguments, and the detail text includes the rejected name.
                if (!AppliCommon.isFilename(workXmlFile))
                {
                    String s = "workXmlFile:" + workXmlFile;
                    String methodNo = "004";
                    return new ReturnValues(-1, 0, "FATAL", String.Empty, 
                                            new FormApplicationException(4006, s, CLASS_NO, methodNo, 111, "storeWorkXMLFile"), null);
                }

                // 指定された識別情報名に該当する識別情報フォルダの存在チェックを行う
                if (String.IsNullOrEmpty(identifierName))
                {
                    // An empty identifierName is reported with 1007 and methodNo 005 before any
                    // folder is looked at; the folder check itself happens later inside
                    // initialize.
                    String s = "identifierName:null";
                    String methodNo = "005";
                    //識別情報フォルダが存在しない
                    return new ReturnValues(-1, 0, "FATAL", String.Empty, 
                                            new FormApplicationException(1007, s, CLASS_NO, methodNo, 119, "storeWorkXMLFile"), null);
                }
                // The single procName is wrapped in a one-element array because initialize and the
                // identifier/procedure check take an array. getWorkFolderPath later reads element
                // 0 of the field set from this array.
                String[] procNames = new String[] { procName };
                // initialize must run before the path is built, because it sets workFolderPath and
                // checks the identifier and procedure folders. Any exception it throws ends in the
                // generic catch below and comes back as a 9999 result with the exception attached.
                initialize(identifierName, procNames);
                // The field is assigned only after initialize returns, so when the folder check
                // throws, procNames keeps whatever an earlier call stored. getWorkFolderPath reads
                // this field, not the local array, so this line must stay ahead of the path
                // building.
                this.procNames = procNames;

                // The target is the work folder, then identifierName, then procName, then
                // workXmlFile. The first three parts come from getWorkFolderPath(identifierName,
                // 0), and Path.Combine adds the file name.
                String path = Path.Combine(getWorkFolderPath(identifierName, 0), workXmlFile);

                int.Parse(zentaLio.Properties.zentaLioCommonResources.FilePathMaxLength);

                //ファイルの存在チェックをする
                if (!File.Exists(path))
                {
                    // Only an existing work file is overwritten here: an absent file returns 2008
                    // with the full path in the detail, and nothing is created. The work file
                    // therefore has to exist before this method is called.
                    String s = "filePath:" + path;
                    String methodNo = "007";
                    //ファイルが見つからない
                    return new ReturnValues(-1, 0, "FATAL", String.Empty, 
                                            new FormApplicationException(2008, s, CLASS_NO, methodNo, 146, "storeWorkXMLFile"), null);
                }

                // パラメータのファイルに、入力された XML 文書を作成、
                saveFile(path, xmlDoc, false);

                // 正常
                return new ReturnValues(0, 0, String.Empty, String.Empty, null, null);
            }
            catch (Exception e)
            {
                // 予期せぬ例外のエラー処理
                return new ReturnValues(-1, 9999, "FATAL", e.Message, e, null);
            }
            finally
            {
                // The end message is written in finally, so it also follows returns from inside
                // the try and the 9999 result from the catch.
                FormeGovLogger.writeEndMessage(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary> 
        /// 入力された XML 文書から、エントリポイントからの相対パスにXML文書を生成する。<br>
        /// しくみ：アプリ配置サーバ上に配置された a_common.jsp を利用して署名付き申請を開始すると、利用者はアプリ配置サーバに申請者情報等を登録する。その後、e-Gov電子申請アプリは fab_main.xml を取得し、ブラウザ経由で署名後、申請もしくは届出が行われる。
        /// workXmlFile：ファイル名、エントリポイント以下に保存するファイル名で、作業ファイルとも呼ばれる。<br>
        /// xmlDoc：XML文書、WEBブラウザ上から参照された際に保存される fab_main ファイルの URL を指定する。格納される内容は x_multiple_form_data フォルダ配下の XML となる。<br>
        /// </summary>
        /// <remarks>
        /// 入力された XML 文書から、エントリポイントからの相対パスにXML文書を生成する。<br>
        /// | しくみ：アプリ配置サーバ上に配置された a_common.jsp を利用して署名付き申請を開始すると、利用者はアプリ配置サーバに申請者情報等を登録する。その後、e-Gov電子申請アプリは fab_main.xml を取得し、ブラウザ経由で署名後、申請もしくは届出が行われる。
        /// workXmlFile：ファイル名、エントリポイント以下に保存するファイル名で、作業ファイルとも呼ばれる。<br>
        /// xmlDoc：XML文書、ファイルに保存する値が記載された XML 文書。<br>
        /// </remarks>
        /// <param name="workXmlFile">ファイル名</param>
        /// <param name="xmlDoc">XML文書</param>
        /// <returns>ReturnValues</returns>
        public ReturnValues getIdentificationXMLDoc(string workXmlFile, string xmlDoc)
        {
            FormeGovLogger.writeStartMessage(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);

            try
            {
                // パラメータのチェックを行う
                if (String.IsNullOrEmpty(workXmlFile))
                {
                    // The checks mirror storeWorkXMLFile minus the identifier and procedure parts,
                    // because the target folder here is the fixed INDIVIDUAL_AUTHORIZATION_FOLDER
                    // and no work-folder lookup or initialize call is involved.
                    String s = "workXmlFile:null";
                    String methodNo = "001";
                    return new ReturnValues(-1, 0, "FATAL", String.Empty, 
                                            new FormApplicationException(4001, s, CLASS_NO, methodNo, 178, "getIdentificationXMLDoc"), null);
                }
                if (String.IsNullOrEmpty(xmlDoc))
                {
                    String s = "xmlDoc:null";
                    String methodNo = "002";
                    return new ReturnValues(-1, 0, "FATAL", String.Empty, 
                                            new FormApplicationException(4001, s, CLASS_NO, methodNo, 185, "getIdentificationXMLDoc"), null);
                }
                // As above, the file-name form is checked only after both arguments are known to
                // be non-empty, and a rejected name returns 4006.
                if (!AppliCommon.isFilename(workXmlFile))
                {
                    String s = "workXmlFile:" + workXmlFile;
                    String methodNo = "003";
                    return new ReturnValues(-1, 0, "FATAL", String.Empty, 
                                            new FormApplicationException(4006, s, CLASS_NO, methodNo, 193, "getIdentificationXMLDoc"), null);
                }

                // パスを結合し、フルパスを求める
                String path = Path.Combine(AppliCommon.addFileSeparator(AppliCommonUtility.INDIVIDUAL_AUTHORIZATION_FOLDER), workXmlFile);

                // ファイルパスの長さをチェック
                if (int.Parse(zentaLio.Properties.zentaLioCommonResources.FilePathMaxLength) < path.Length)
                {
                    // The path is INDIVIDUAL_AUTHORIZATION_FOLDER with a separator added, combined
                    // with workXmlFile, and its length is compared with the FilePathMaxLength
                    // resource parsed as an int. A path exactly at the limit passes, and one
                    // character more fails with 4001 and the text 'filePath:overMax'.
                    String s = "filePath:overMax";
                    String methodNo = "004";
                    return new ReturnValues(-1, 0, "FATAL", String.Empty, 
                                            new FormApplicationException(4001, s, CLASS_NO, methodNo, 206, "getIdentificationXMLDoc"), null);
                }

                //ファイルの存在チェック
                if (!File.Exists(path))
                {
                    // As in storeWorkXMLFile, only an existing file in that folder is overwritten;
                    // a missing one yields 2008 with the path in the detail.
                    String s = "filePath:" + path;
                    String methodNo = "005";
                    //ファイルが見つからない
                    return new ReturnValues(-1, 0, "FATAL", String.Empty,
                                            new FormApplicationException(2008, s, CLASS_NO, methodNo, 215, "getIdentificationXMLDoc"), null);
                }

                // パラメータのファイルに、入力された XML 文書を作成、
                saveFile(path, xmlDoc, false);

                // 正常
                return new ReturnValues(0, 0, String.Empty, String.Empty, null, null);
            }
            catch (Exception e)
            {
                // 予期せぬ例外のエラー処理
                return new ReturnValues(-1, 9999, "FATAL", e.Message, e, null);
            }
            finally
            {
                FormeGovLogger.writeEndMessage(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// 入力されたXML文書で指定されたフォルダにXML文書を生成する。<br>
        /// xmlDoc：XML文書、ファイルに保存する値が記載された XML 文書。<br>
        /// folderPath:フォルダパス、ファイルを出力するフォルダのパスを指定する。<br>
        /// fileName：ファイル名、ファイル名のみ。<br>
        /// </summary>
        /// <remarks>
        /// 入力されたXML文書で指定されたフォルダにXML文書を生成する。<br>
        /// xmlDoc：XML文書、ファイルに保存する値が記載された XML 文書。<br>
        /// folderPath:フォルダパス、ファイルを出力するフォルダのパスを指定する。<br>
        /// fileName：ファイル名、ファイル名のみ。<br>
        /// </remarks>
        /// <param name="xmlDoc">XML文書</param>
        /// <param name="folderPath">フォルダパス名</param>
        /// <param name="fileName">ファイル名</param>
        /// <returns>ReturnValues</returns>
        public ReturnValues storeFile(String xmlDoc, String folderPath, String fileName)
        {
            FormeGovLogger.writeStartMessage(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);

            // The same builder is cleared between messages so each debug line carries one
            // parameter. These lines run before any check, so the whole xmlDoc text is written to
            // the debug log even when a later check rejects the call.
            StringBuilder builder = new StringBuilder();
            FormeGovLogger.writeDebugMessage(builder.Append(" xmlDoc :").Append(xmlDoc).ToString());
            builder.Clear();
            FormeGovLogger.writeDebugMessage(builder.Append(" folderPath   :").Append(folderPath).ToString());
            builder.Clear();
            FormeGovLogger.writeDebugMessage(builder.Append(" fileName   :").Append(fileName).ToString());

            try
            {
                // パラメータのチェックを行う
                if (String.IsNullOrEmpty(xmlDoc))
                {
                    // storeFile checks xmlDoc, folderPath and fileName only for emptiness, in that
                    // order, each with code 4001 and its own methodNo.
                    String s = "xmlDoc:null";
                    String methodNo = "007";
                    return new ReturnValues(-1, 0, "FATAL", String.Empty, 
                                            new FormApplicationException(4001, s, CLASS_NO, methodNo, 257, "storeFile"), null);
                }
                if (String.IsNullOrEmpty(folderPath))
                {
                    String s = "folderPath:null";
                    String methodNo = "008";
                    return new ReturnValues(-1, 0, "FATAL", String.Empty, 
                                            new FormApplicationException(4001, s, CLASS_NO, methodNo, 265, "storeFile"), null);
                }
                if (String.IsNullOrEmpty(fileName))
                {
                    String s = "fileName:null";
                    String methodNo = "009";
                    return new ReturnValues(-1, 0, "FATAL", String.Empty, 
                                            new FormApplicationException(4001, s, CLASS_NO, methodNo, 273, "storeFile"), null);
                }

                // パスを結合し、フルパスを求める
                String path = Path.Combine(folderPath, fileName);

                // ファイルパスの長さをチェック
                if (int.Parse(zentaLio.Properties.zentaLioCommonResources.FilePathMaxLength) < path.Length)
                {
                    // Path.Combine(folderPath, fileName) is measured against FilePathMaxLength as
                    // in getIdentificationXMLDoc: equal length passes and longer fails with 4001.
                    String s = "filePath:overMax";
                    String methodNo = "010";
                    return new ReturnValues(-1, 0, "FATAL", String.Empty, 
                                            new FormApplicationException(4001, s, CLASS_NO, methodNo, 284, "storeFile"), null);
                }

                // パラメータのファイルに、入力された XML 文書を作成、
                try
                {
                    // Unlike the two methods above, the target need not exist, because save opens
                    // it with FileMode.Create, creating the file or truncating an existing one.
                    // saveBtnFlag is true here, so an IOException inside save is reported with
                    // 2010 and methodNo 142 instead of 2011.
                    saveFile(path, xmlDoc, true);
                }
                catch (System.Text.EncoderFallbackException e)
                {
                    // EncoderFallbackException from the UTF-8 encoding step becomes a 2011 result
                    // with methodNo 143 and the exception attached, instead of falling to the
                    // generic 9999 catch.
                    String s = "message:" + e.Message;
                    String methodNo = "143";
                    //文字コードが変換できない
                    return new ReturnValues(-1, 0, "FATAL", String.Empty, 
                                            new FormApplicationException(2011, s, CLASS_NO, methodNo, e, 296, "storeFile"), null);
                }
                catch (System.IO.FileNotFoundException e)
                {
                    // Both the path and the exception message go into the detail array, reported
                    // with code 2010.
                    String[] s = {
										"filePath:" + path,
										"message:" + e.Message
								 };
                    String methodNo = "010";
                    // ファイルが見つからない
                    return new ReturnValues(-1, 0, "FATAL", String.Empty,
											new FormApplicationException(2010, s, CLASS_NO, methodNo, e, "storeFile", 307), null);
                }

                // RETURN 値の配列リストにファイル名を追加
                ArrayList returnValues = new ArrayList();
                // On success the only returned value is fileName as passed in, not the combined
                // path, so callers that need the full path must combine it themselves.
                returnValues.Add(fileName);
                return new ReturnValues(0, 0, String.Empty, String.Empty, null, returnValues);
            }
            catch (Exception e)
            {
                // 予期せぬ例外のエラー処理
                return new ReturnValues(-1, 9999, "FATAL", e.Message, e, null);
            }
            finally
            {
                FormeGovLogger.writeEndMessage(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary> 
        /// エントリポイントである作業用フォルダ上に存在する XML 文書を読み込み、読み込んだ XML 文書を返す。<br>
        /// path：フォルダパス、XML文書を保存しているフォルダのパスを指定する。<br>
        /// procId:手続き名、XML文書を格納しているフォルダ名を指定する。<br>
        /// fileName：ファイル名、XML文書を格納しているフォルダ名を指定する。<br>
        /// </summary>
        /// <remarks>
        /// エントリポイントである作業用フォルダ上に存在する XML 文書を読み込み、読み込んだ XML 文書を返す。<br>
        /// path：フォルダパス、XML文書を保存しているフォルダのパスを指定する。<br>
        /// procId:手続き名、XML文書を格納しているフォルダ名を指定する。<br>
        /// fileName：ファイル名、XML文書を格納しているフォルダ名を指定する。<br>
        /// </remarks>
        /// <param name="path">フォルダパス</param>
        /// <param name="procId">手続き名</param>
        /// <param name="fileName">ファイル名</param>
        /// <returns>ReturnValues</returns>
        public ReturnValues readXMLDocFile2(string path, string procId, string fileName)
        {
            // Joins the three parts with Path.Combine and hands the result to readXMLDocFile,
            // which does the checks, logging and error mapping. For example path 'w', procId 'p'
            // and fileName 'f.xml' give w\p\f.xml on Windows.
            String workXmlFileXlsFile = Path.Combine(path, procId, fileName);
            return readXMLDocFile(workXmlFileXlsFile);
        }

        /// <summary> 
        /// 指定された XML ファイルを読み込み、XML 文書の文字列を出力。<br>
        /// filePath：フォルダパス、XML文書を保存しているフォルダのパスを指定する。<br>
        /// </summary>
        /// <remarks>
        /// 指定された XML ファイルを読み込み、XML 文書の文字列を出力。<br>
        /// filePath：フォルダパス、XML文書を保存しているフォルダのパスを指定する。<br>
        /// </remarks>
        /// <param name="filePath">フォルダパス</param>
        /// <returns>ReturnValues</returns>
        public ReturnValues readXMLDocFile(string filePath)
        {
            // From here on the method logs start and end like the others; readXMLDocFile2 adds no
            // logging of its own.
            FormeGovLogger.writeStartMessage(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);

            try
            {
                // パラメータのチェックを行う
                if (String.IsNullOrEmpty(filePath))
                {
                    // An empty path reports 2009 and an over-long path 4001; both return before
                    // any file access, so neither case touches the disk.
                    String s = "filePath:null";
                    String methodNo = "011";
                    return new ReturnValues(-1, 0, "FATAL", String.Empty, 
                                            new FormApplicationException(2009, s, CLASS_NO, methodNo, 355, "readXMLDocFile"), null);
                }
                // ファイルパスの文字数チェック
                if (int.Parse(zentaLio.Properties.zentaLioCommonResources.FilePathMaxLength) < filePath.Length)
                {
                    String s = "filePath:overMax";
                    String methodNo = "007";
                    return new ReturnValues(-1, 0, "FATAL", String.Empty, 
                                            new FormApplicationException(4001, s, CLASS_NO, methodNo, 365, "readXMLDocFile"), null);
                }

                // パラメータのファイルを読み込む
                String XMLDoc = readFileForDialog(filePath);
                // readFileForDialog turns a missing or unreadable file into a
                // FormApplicationException, which the catch below returns as 9999 with that
                // exception attached. On success the single returned value is the file text with
                // every line ending turned into '\n'.
                ArrayList returnValues = new ArrayList();
                returnValues.Add(XMLDoc);

                return new ReturnValues(0, 0, String.Empty, String.Empty, null, returnValues);
            }
            catch (Exception e)
            {
                // 予期せぬ例外のエラー処理
                return new ReturnValues(-1, 9999, "FATAL", e.Message, e, null);
            }
            finally
            {
                FormeGovLogger.writeEndMessage(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }
        /// <summary> 
        /// 作業用フォルダ上のファイルに正しい XML 文書が存在するかを調べ、取得した XML 文書から編集用 XML 文書を参照、編集するか、
        /// 編集用 XML 文書を用いて一致した文書を返す、及び保存を行う。<br>
        /// identifierName：識別情報名、指定された識別情報名に該当するフォルダが内部に存在するかを確認する。<br>
        /// procName:手続き名 手続き名、テンプレート格納フォルダ配下に指定された手続きを示すフォルダが内部に存在するかを確認する。<br>
        /// targetFile：ファイル名、作業テーブルの登録されているファイル名を指定する。<br>
        /// xmlDoc：XML文書、チェック及び編集対象のファイル。<br>
        /// fileType：ファイルの種類、ファイルの種類を判別する定数値を指定する。<br>
        /// editDoc：編集用のXML文書、lib_mainファイルの URL を指定する。<br>
        /// presentationOrgFlag：申請意思の有無、0：代理申請の場合<br><br>
        /// で指定された情報に該当するフォルダの存在確認を行う。<br>
        /// </summary>
        /// <remarks>
        /// 作業用フォルダ上のファイルに正しい XML 文書が存在するかを調べ、取得した XML 文書から編集用 XML 文書を参照、編集するか、
        /// 編集用 XML 文書を用いて一致した文書を返す、及び保存を行う。<br>
        /// identifierName：識別情報名、指定された識別情報名に該当するフォルダが内部に存在するかを確認する。<br>
        /// procName:手続き名 手続き名、テンプレート格納フォルダ配下に指定された手続きを示すフォルダが内部に存在するかを確認する。<br>
        /// targetFile：ファイル名、作業テーブルの登録されているファイル名を指定する。<br>
        /// xmlDoc：XML文書、チェック及び編集対象のファイル。<br>
        /// fileType：ファイルの種類、ファイルの種類を判別する定数値を指定する。<br>
        /// editDoc：編集用のXML文書、lib_mainファイルの URL を指定する。<br>
        /// presentationOrgFlag：申請意思の有無、0：代理申請の場合<br>
        /// </remarks>
        /// <param name="identifierName">識別情報名</param>
        /// <param name="procName">手続き名</param>
        /// <param name="targetFile">ファイル名</param>
        /// <param name="fileType">ファイルの種類</param>
        /// <param name="editDoc">編集用のXML文書</param>
        /// <returns>ReturnValues</returns>
        public ReturnValues checkAndEditXMLDoc(string identifierName, string procName,
												string targetFile, string xmlDoc,
												int fileType, string editDoc,
												string presentationOrgFlag)
        {
            // Logging is paired with the finally block as elsewhere; the body checks arguments,
            // prepares folders, and then delegates to checkAndEdit.
            FormeGovLogger.writeStartMessage(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);

            try
            {
                //パラメータのチェックを行う
                //procNameのnullチェック
                if (String.IsNullOrEmpty(procName))
                {
                    // The validation order is procName, targetFile, xmlDoc, the form of
                    // targetFile, the fileType range, editDoc, then identifierName. The first
                    // failure returns, and each check has its own methodNo.
                    String s = "procName:null";
                    String methodNo = "016";
                    //引数がnull
                    return new ReturnValues(-1, 0, "FATAL", String.Empty, 
                                            new FormApplicationException(4001, s, CLASS_NO, methodNo, 411, "checkAndEditXMLDoc"), null);
                }
                //ターゲットファイル名のnullチェック
                if (String.IsNullOrEmpty(targetFile))
                {
                    String s = "targetFile:null";
                    String methodNo = "017";
                    //引数がnull
                    return new ReturnValues(-1, 0, "FATAL", String.Empty, 
                                            new FormApplicationException(4001, s, CLASS_NO, methodNo, 418, "checkAndEditXMLDoc"), null);
                }
                //XML文書のnullチェック
                if (String.IsNullOrEmpty(xmlDoc))
                {
                    String s = "xmlDoc:null";
                    String methodNo = "018";
                    //引数がnull
                    return new ReturnValues(-1, 0, "FATAL", String.Empty, 
                                            new FormApplicationException(4001, s, CLASS_NO, methodNo, 425, "checkAndEditXMLDoc"), null);
                }
                // ファイル名の不正チェック
                if (!AppliCommon.isFilename(targetFile))
                {
                    String s = "targetFile:" + targetFile;
                    String methodNo = "019";
                    return new ReturnValues(-1, 0, "FATAL", String.Empty, 
                                            new FormApplicationException(4006, s, CLASS_NO, methodNo, 434, "checkAndEditXMLDoc"), null);
                }
                //ファイルタイプの不正値チェック
                if ((fileType < 0) || (4 < fileType))
                {
                    // fileType must lie in 0 to 4, and any other value returns 4005 with the value
                    // in the detail. Values 2 and 3 pass this range check, but checkAndEdit's
                    // switch has no case for them, so they return status 0 with a null document in
                    // the list.
                    String s = "fileType:" + fileType;
                    String methodNo = "020";
                    //ファイルの種類が定数ではない
                    return new ReturnValues(-1, 0, "FATAL", String.Empty,
                                            new FormApplicationException(4005, s, CLASS_NO, methodNo, 442, "checkAndEditXMLDoc"), null);
                }
                //編集用XML文書のnullチェック（申請書ファイル以外）
                if (fileType != 1)
                {
                    // editDoc is required for every type except 1, the application-file type.
                    // Types 0 and 4 parse editDoc as the template the copied values go into, while
                    // type 1 works from xmlDoc alone.
                    if (String.IsNullOrEmpty(editDoc))
                    {
                        String s = "editDoc:null";
                        String methodNo = "114";
                        //引数がnull
                        return new ReturnValues(-1, 0, "FATAL", String.Empty, 
                                                new FormApplicationException(4001, s, CLASS_NO, methodNo, 449, "checkAndEditXMLDoc"), null);
                    }
                }
                // 指定された識別情報名に該当する識別情報フォルダの存在チェックを行う
                if (String.IsNullOrEmpty(identifierName))
                {
                    // An empty identifierName returns 1007 before initialize runs, the same code
                    // storeWorkXMLFile uses for this case.
                    String s = "identifierName:null";
                    String methodNo = "021";
                    //識別情報フォルダが存在しない
                    return new ReturnValues(-1, 0, "FATAL", String.Empty,
                                            new FormApplicationException(1007, s, CLASS_NO, methodNo, 456, "checkAndEditXMLDoc"), null);
                }

                // 指定された手続き名に該当する手続き名フォルダ存在チェックを行う
                String[] procNames = new String[]{procName};
                // Same preparation as storeWorkXMLFile: initialize sets workFolderPath and checks
                // the folders, and procNames is stored only after it returns, for
                // getWorkFolderPath inside checkAndEdit.
                initialize(identifierName, procNames);
                this.procNames = procNames;

                // 取得した XML 文書から編集用 XML 文書を参照、編集するか、編集用 XML 文書を用いて一致した文書を取得する
                String editxmlDoc = null;
                // List
                ArrayList returnValues = new ArrayList();
                try
                {
                    // checkAndEdit reads the stored work file, compares form ID and version with
                    // xmlDoc, and returns the edited text. A version mismatch arrives as
                    // FormDifferFormVersionException and is handled just below; other failures
                    // reach the outer catch as 9999.
                    editxmlDoc = checkAndEdit(identifierName, targetFile, xmlDoc, fileType, editDoc, presentationOrgFlag);
                }
                catch (FormDifferFormVersionException e)
                {
                    // バージョンが異なる場合
                    equalVersion = false;
                    // On a version mismatch the edited document is still delivered: the exception
                    // carries the text built before it was thrown, and the list holds that text
                    // followed by false. The status is -1 with code 9999, so callers must inspect
                    // the list to tell this case from an ordinary failure.
                    returnValues.Add(e.getXMLDoc());
                    returnValues.Add(equalVersion);
                    return new ReturnValues(-1, 9999, "FATAL", e.Message, e, returnValues);
                }

                // バージョンが一致した場合
                equalVersion = true;
                // On a match the list holds the edited text followed by true. The flag is also
                // kept in the equalVersion field for isEqualVersion.
                returnValues.Add(editxmlDoc);
                returnValues.Add(equalVersion);
                return new ReturnValues(0, 0, String.Empty, String.Empty, null, returnValues);
            }
            catch (Exception e)
            {
                // 予期せぬ例外のエラー処理
                return new ReturnValues(-1, 9999, "FATAL", e.Message, e, null);
            }
            finally
            {
                FormeGovLogger.writeEndMessage(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Returns the flag from the last checkAndEditXMLDoc call that finished checkAndEdit or
        /// caught its version mismatch: true after a match, false after a mismatch. On a new
        /// instance it is false, and it keeps its old value when a call fails for any other reason.
        /// </summary>
        public bool isEqualVersion()
        {
            return equalVersion;
        }

        /// <summary>
        /// 作業用フォルダ上のファイルに正しいXML文書が存在するかを調べ、取得したXML文書から編集用XML文書を参照、編集するか、
        /// 編集用XML文書を　　用いて一致した文書を取得する。<br>
        /// また、指定された識別情報名に該当する識別情報フォルダの存在チェックを行う。<br>
        /// identifierName：識別情報名、指定された識別情報名に該当するフォルダが内部に存在するかを確認する。<br>
        /// targetFile：XML文書を格納しているファイル名を指定する。<br>
        /// xmlDoc：XML文書、チェック及び編集対象のファイル<br>
        /// editDoc：編集用のXML文書<br>
        /// presentationOrgFlag：0：代理申請の場合<br>
        /// で指定された情報に該当するフォルダの<br>
        /// </summary>
        /// <remarks>
        /// 作業用フォルダ上のファイルに正しいXML文書が存在するかを調べ、取得したXML文書から編集用XML文書を参照、編集するか、<br>
        /// 編集用XML文書を　　用いて一致した文書を取得する。<br>
        /// また、指定された識別情報名に該当する識別情報フォルダの存在チェックを行う。<br>
        /// identifierName：識別情報名、指定された識別情報名に該当するフォルダが内部に存在するかを確認する。<br>
        /// targetFile：XML文書を格納しているファイル名を指定する。<br>
        /// xmlDoc：XML文書、チェック及び編集対象のファイル<br>
        /// editDoc：編集用のXML文書<br>
        /// presentationOrgFlag：0：代理申請の場合<br>
        /// で指定された情報に該当するフォルダの<br>
        /// </remarks>
        /// <param name="identifierName">識別情報名</param>
        /// <param name="targetFile">ファイル名</param>
        /// <param name="xmlDoc">XML文書</param>
        /// <param name="fileType">ファイルの種類</param>
        /// <param name="editDoc">編集用のXML文書</param>
        /// <returns>編集用の XML 文書</returns>
        private String checkAndEdit(String identifierName, String targetFile, String xmlDoc, int fileType, string editDoc, string presentationOrgFlag)
        {
            FormeGovLogger.writeStartMessage(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);

            // Declared outside the try so the catch blocks can put the work-file path into their
            // detail text; it stays null if the failure happens while building the path.
            string targetFilePath = null;
            try
            {
                // 指定された識別情報名に該当する識別情報フォルダの存在チェックを行う
                targetFilePath = Path.Combine(identifierName, getWorkFolderPath(identifierName, 0), targetFile);
				// parseFile reads the stored work file and parses it. A missing file becomes 2008
				// and malformed XML becomes 3007, both thrown as FormApplicationException.
				XmlDocument document = parseFile(targetFilePath);
                // フォーム ID、様式バージョン
                String targetFormID = OperateDocument.getFormID(document);
                // The form ID and version of the stored work file are the reference values. Each
                // per-type method compares the incoming xmlDoc against them.
                String targetFormVersion = OperateDocument.getFormVersion(document);

                // 編集する xml の編集用 XML 文書の取得を行う
                String editdocXML = null;
                // fileType selects the document kind: 0 for a confirmation-info file, 1 for an
                // application file, 4 for a withdrawal. Any other value matches no case, leaving
                // editdocXML null, and null is returned.
                switch (fileType)
                {
                    // 確認情報ファイル
                    case 0:
                        // The confirmation-info path builds a new document from editDoc. It copies
                        // applicant and contact nodes from xmlDoc into it, and presentation nodes
                        // too when presentationOrgFlag is '1', then serializes it with getString.
                        editdocXML = checkAndEditConfInfo(targetFormID, targetFormVersion, xmlDoc, editDoc, presentationOrgFlag).getString();
                        break;
                    // 申請書ファイル
                    case 1:
						// The application-file path returns xmlDoc itself, re-serialized by
						// AppliFile.getString after the ID and version checks. editDoc is not read
						// on this path.
						editdocXML = checkAndEditAppliFile(targetFormID, targetFormVersion, xmlDoc).getString();
						// Removes the space before self-closing tags, so '<a />' becomes '<a/>'.
						// This applies only to the application-file output.
						editdocXML = editdocXML.Replace(" />", "/>");
						// Inserts a CRLF after each closing 様式コピー情報 tag that is directly followed
						// by another tag, so '</様式コピー情報><x>' becomes '</様式コピー情報>', CRLF, '<x>'. A
						// closing tag followed by text or whitespace is left alone.
						editdocXML = editdocXML.Replace("</様式コピー情報><", "</様式コピー情報>\r\n<");
                        break;
                    // 申請の取り下げ
                    case 4:
                        // The withdrawal path, like case 0, fills a fresh document parsed from
                        // editDoc with values copied from xmlDoc, here the applicant name and the
                        // reason.
                        editdocXML = checkAndEditWithdrawal(targetFormID, targetFormVersion, xmlDoc, editDoc).getString();
                        break;
                }
                return editdocXML;
            }
            catch (FormIllegalDocumentException e)
            {
                // FormIllegalDocumentException and FormNotExpectedElementException both become
                // code 3008 with the work-file path in the detail. Only methodNo 024 or 025 tells
                // them apart.
                String[] s = {
									"targetFilePath:" + targetFilePath,
									"message:" + e.Message
							 };
                String methodNo = "024";
                //ファイルの記述内容が不正
                throw new FormApplicationException(3008, s, CLASS_NO, methodNo, e, "checkAndEdit", 589);
            }
			catch (FormNotExpectedElementException e)
			{
				String[] s = {
									"targetFilePath:" + targetFilePath,
									"message:" + e.Message
							 };
                String methodNo = "025";
                //XPathの解析に失敗
                throw new FormApplicationException(3008, s, CLASS_NO, methodNo, e, "checkAndEdit", 599);
			}
            finally
            {
                FormeGovLogger.writeEndMessage(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// 確認情報ファイルが申請できる情報であるかを確認した上での編集用の XML 文書を取得する。<br>
        /// targetFormID：正しい XML 文書内の様式 ID<br>
        /// targetFormVersion：取得した XML 文書内の様式バージョン<br>
        /// xmlDoc：XML 文書<br>
        /// editDoc：編集用のXML文書<br>
        /// presentationOrgFlag："0"：代理申請の場合<br>
        /// </summary>
        /// <remarks>
        /// 確認情報ファイルが申請できる情報であるかを確認した上での編集用の XML 文書を取得する。<br>
        /// targetFormID：正しい XML 文書内の様式 ID<br>
        /// targetFormVersion：取得した XML 文書内の様式バージョン<br>
        /// xmlDoc：XML 文書<br>
        /// editDoc：編集用のXML文書<br>
        /// presentationOrgFlag："0"：代理申請の場合<br>
        /// </remarks>
        /// <param name="targetFormID">様式ID</param>
        /// <param name="targetFormVersion">様式バージョン</param>
        /// <param name="xmlDoc">XML文書</param>
        /// <param name="editDoc">編集用XML文書</param>
        /// <returns>編集用の XML 文書</returns>
        private ConfInfoFile checkAndEditConfInfo(String targetFormID, String targetFormVersion,
                                String xmlDoc, String editDoc, String presentationOrgFlag)
        {
            try
            {
                // xmlDoc is parsed once. The same XmlDocument backs confInfoFile and supplies the
                // ID and version to compare, so malformed input surfaces here as an XmlException
                // and ends in the 3009 catch below.
                XmlDocument document = OperateDocument.parse(xmlDoc);
                ConfInfoFile confInfoFile = new ConfInfoFile(document);

                // フォーム ID、様式バージョン
                String oharaiFormID = OperateDocument.getFormID(document);
                String formVersion = OperateDocument.getFormVersion(document);

				// checkFormID throws 3010 on an ID mismatch, which stops everything. A version
				// mismatch only yields DIFFER_VERSION, so the edited document can still be built
				// before the method decides to throw.
				checkFormID(targetFormID, oharaiFormID);
                int result = checkFormVersion(targetFormVersion, formVersion);

                // createConfInfoDoc runs before the version result is acted on. Its output is
                // therefore available both on the normal return and inside the mismatch exception.
                ConfInfoFile confinfo = createConfInfoDoc(confInfoFile, editDoc, presentationOrgFlag);
                if (result == DIFFER_VERSION)
                {
                    // The mismatch exception carries code 3011, both version strings, and
                    // confinfo.getString(), which checkAndEditXMLDoc returns to its caller through
                    // e.getXMLDoc().
                    String[] s = {
									"targetFormVersion:" + targetFormVersion,
									"formVersion:" + formVersion
								 };
                    String methodNo = "026";
                    //編集用XMLの様式バージョンが異なる
                    throw new FormDifferFormVersionException(3011, 
                                                             s, CLASS_NO, methodNo, confinfo.getString(), 645, "checkAndEditConfInfo");
                }
				return confinfo;
            }
            catch (FormIllegalDocumentException e)
            {
				// Missing or unexpected elements map to 3018 and malformed XML to 3009. The detail
				// names the document kind ConfInfoFile rather than a path, since the input arrived
				// as a string.
				String[] s = {
									"document:ConfInfoFile",
 									"message:" + e.Message
								 };
                String methodNo = "027";
                //書類に必要な情報が含まれていない
                throw new FormApplicationException(3018, s, CLASS_NO, methodNo, e, "checkAndEditConfInfo", 658);
            }
			catch (FormNotExpectedElementException e)
			{
				String[] s = {
									"document:ConfInfoFile",
 									"message:" + e.Message
								 };
                String methodNo = "028";
                //XPathの解析に失敗
                throw new FormApplicationException(3018, s, CLASS_NO, methodNo, e, "checkAndEditConfInfo", 667);
			}
			catch (System.Xml.XmlException e)
			{
				String[] s = {
									"document:ConfInfoFile",
									"message:" + e.Message
								 };
                String methodNo = "029";
                //XML文書のパースエラー
                throw new FormApplicationException(3009, s, CLASS_NO, methodNo, e, "checkAndEditConfInfo", 676);
			}
        }

        /// <summary>
        /// 申請書ファイルが申請できる情報であるかを確認した上での編集用の XML 文書を取得する。<br>
        /// targetFormID：正しい XML 文書内の様式 ID<br>
        /// targetFormVersion：取得した XML 文書内の様式バージョン<br>
        /// xmlDoc：XML 文書<br>
        /// </summary>
        /// <remarks>
        /// 申請書ファイルが申請できる情報であるかを確認した上での編集用の XML 文書を取得する。<br>
        /// targetFormID：正しい XML 文書内の様式 ID<br>
        /// targetFormVersion：取得した XML 文書内の様式バージョン<br>
        /// xmlDoc：XML 文書<br>
        /// </remarks>
        /// <param name="targetFormID">様式ID</param>
        /// <param name="targetFormVersion">様式バージョン</param>
        /// <param name="xmlDoc">XML文書</param>
        /// <returns>編集用の XML 文書</returns>
        private AppliFile checkAndEditAppliFile(String targetFormID, String targetFormVersion, String xmlDoc)
        {
			try
			{
				// No editDoc is involved for application files, so the document returned is the
				// one parsed from xmlDoc, wrapped in AppliFile.
				XmlDocument document = OperateDocument.parse(xmlDoc);
				AppliFile appliFile = new AppliFile(document);

				String oharaiFormID = OperateDocument.getFormID(document);
				String formVersion = OperateDocument.getFormVersion(document);

				// The ID check throws before the version check runs. On a version mismatch the
				// exception carries appliFile.getString(), the same text a match would return.
				checkFormID(targetFormID, oharaiFormID);
				if (checkFormVersion(targetFormVersion, formVersion) == DIFFER_VERSION)
                {
					String[] s = {
										"targetFormVersion:" + targetFormVersion,
										"formVersion:" + formVersion
								 };
                    String methodNo = "030";
                    //編集用XML文書の様式バージョンが異なる場合
                    throw new FormDifferFormVersionException(3011, 
                                                             s, CLASS_NO, methodNo, appliFile.getString(), 716, "checkAndEditAppliFile");
                }
				return appliFile;
			}
			catch (FormIllegalDocumentException e)
			{
				// Failure mapping matches the confirmation-info path: 3018 for document and
				// element problems, 3009 for parse errors, with AppliFile named in the detail.
				String[] s = {
									"document:AppliFile",
									"message:" + e.Message
								 };
                String methodNo = "031";
                //書類に必要な情報が含まれていない
                throw new FormApplicationException(3018, s, CLASS_NO, methodNo, e, "checkAndEditAppliFile", 728);
			}
			catch (FormNotExpectedElementException e)
			{
				String[] s = {
									"document:AppliFile",
									"message:" + e.Message
								 };
                String methodNo = "032";
                //XPathの解析に失敗
                throw new FormApplicationException(3018, s, CLASS_NO, methodNo, e, "checkAndEditAppliFile", 737);
			}
			catch (System.Xml.XmlException e)
			{
				String[] s = {
									"document:AppliFile",
									"message:" + e.Message
								 };
                String methodNo = "033";
                //XML文書のパースエラー
                throw new FormApplicationException(3009, s, CLASS_NO, methodNo, e, "checkAndEditAppliFile", 746);
			}
        }

        /// <summary>
        /// 申請の取り下げのXML文書が申請できる情報であるかを確認した上での編集用の XML 文書を取得する。<br>
        /// targetFormID：正しい XML 文書内の様式 ID<br>
        /// targetFormVersion：取得した XML 文書内の様式バージョン<br>
        /// xmlDoc：XML 文書<br>
        /// editDoc：編集用のXML文書<br>
        /// </summary>
        /// <remarks>
        /// 申請の取り下げのXML文書が申請できる情報であるかを確認した上での編集用の XML 文書を取得する。<br>
        /// targetFormID：正しい XML 文書内の様式 ID<br>
        /// targetFormVersion：取得した XML 文書内の様式バージョン<br>
        /// xmlDoc：XML 文書<br>
        /// editDoc：編集用のXML文書<br>
        /// </remarks>
        /// <param name="targetFormID">様式ID</param>
        /// <param name="targetFormVersion">様式バージョン</param>
        /// <param name="xmlDoc">XML文書</param>
        /// <param name="editDoc">編集用XML文書</param>
        /// <returns>編集用の XML 文書</returns>
        private WithdrawalFile checkAndEditWithdrawal(String targetFormID, String targetFormVersion, String xmlDoc, String editDoc)
        {
			try
			{
				// The incoming withdrawal text is parsed once and used both for the ID and version
				// checks and as the source of the copied values.
				XmlDocument document = OperateDocument.parse(xmlDoc);
				WithdrawalFile withdrawal = new WithdrawalFile(document);

				// フォーム ID、様式バージョン
				String oharaiFormID = OperateDocument.getFormID(document);
				String formVersion = OperateDocument.getFormVersion(document);

				checkFormID(targetFormID, oharaiFormID);
				// As in checkAndEditConfInfo, the version result is held until the withdrawal
				// document has been built from editDoc, so a mismatch can still hand that document
				// back.
				int result = checkFormVersion(targetFormVersion, formVersion);

				// createWithdrawalDoc copies the applicant-name and reason nodes from the incoming
				// document into a document parsed from editDoc, which becomes the result.
				WithdrawalFile inscription = createWithdrawalDoc(withdrawal, editDoc);
				if (result == DIFFER_VERSION)
                {
					// Code 3011 with methodNo 042 and inscription.getString() as the carried
					// document, matching the other two mismatch paths.
					String[] s = {
										"targetFormVersion:" + targetFormVersion,
										"formVersion:" + formVersion
								 };
                    String methodNo = "042";
                    //取り下げ用XMLの様式バージョンが異なる場合
                    throw new FormDifferFormVersionException(3011, 
                                                             s, CLASS_NO, methodNo, inscription.getString(), 789, "checkAndEditWithdrawal");
                }
				return inscription;
			}
			catch (FormIllegalDocumentException e)
			{
				// Same mapping as the other per-type methods, with WithdrawalFile named in the
				// detail and methodNo 043 to 045.
				String[] s = {
									"document:WithdrawalFile",
									"message:" + e.Message
								 };
                String methodNo = "043";
                //書類に必要な情報が含まれていない
                throw new FormApplicationException(3018, s, CLASS_NO, methodNo, e, "checkAndEditWithdrawal", 801);
			}
			catch (FormNotExpectedElementException e)
			{
				String[] s = {
									"document:WithdrawalFile",
									"message:" + e.Message
								 };
                String methodNo = "044";
                //XPathの解析に失敗
                throw new FormApplicationException(3018, s, CLASS_NO, methodNo, e, "checkAndEditWithdrawal", 810);
			}
			catch (System.Xml.XmlException e)
			{
				String[] s = {
									"document:WithdrawalFile",
									"message:" + e.Message
								 };
                String methodNo = "045";
                //XML文書のパースエラー
                throw new FormApplicationException(3009, s, CLASS_NO, methodNo, e, "checkAndEditWithdrawal", 819);
			}
        }

		/// <summary>
		/// 確認情報ファイルの編集用XML文書を作成する。<br>
		/// confInfo：確認情報ファイル<br>
		/// editDoc：編集用のXML文書<br>
		/// presentationOrgFlag：申請意思の有無<br>
		/// "0"：処理していない場合（初期値）<br>
		/// "1"：処理している場合<br>
		/// </summary>
		/// <remarks>
		/// 確認情報ファイルの編集用XML文書を作成する。<br>
		/// confInfo：確認情報ファイル<br>
		/// editDoc：編集用のXML文書<br>
		/// presentationOrgFlag：申請意思の有無<br>
		/// "0"：処理していない場合（初期値）<br>
		/// "1"：処理している場合<br>
		/// </remarks>
		/// <param name="confInfo">確認情報ファイル</param>
		/// <param name="editDoc">編集用XML文書</param>
		/// <param name="presentationOrgFlag">申請意思</param>
		/// <returns>編集用の確認情報ファイルの ConfInfoFile クラス</returns>
		private ConfInfoFile createConfInfoDoc(ConfInfoFile confInfo, String editDoc, String presentationOrgFlag)
		{
			try
			{
				// Both lists come from the incoming confirmation-info file. Only the first node of
				// each list is copied below, so any later entries are not carried into the output.
				ArrayList applicantNodeList = confInfo.getApplicantNodeList();
				ArrayList contactNodeList = confInfo.getContactNodeList();
				// The presentation list is read only when presentationOrgFlag is exactly '1'. Any
				// other value, including null or '0', leaves it null and skips the presentation
				// copy below.
				ArrayList presentationNodeList = null;
                if ("1".Equals(presentationOrgFlag))
                {
					presentationNodeList = confInfo.getPresentationNodeList();
                }

				// editDoc is parsed into a fresh ConfInfoFile that becomes the output. Values flow
				// from the incoming file into this template, never the other way round.
				ConfInfoFile inscription = new ConfInfoFile(OperateDocument.parse(editDoc));
				// An empty list skips the copy, so the template's own applicant or contact content
				// stays as it was in editDoc.
				if (applicantNodeList.Count > 0)
				{
					inscription.copyApplicant((XmlNode)applicantNodeList[0]);
				}
				if (contactNodeList.Count > 0)
				{
					inscription.copyContact((XmlNode)contactNodeList[0]);
				}
				// The flag is tested again together with the null and count checks, so both a flag
				// other than '1' and an empty presentation list skip the copy.
				if ("1".Equals(presentationOrgFlag) && (presentationNodeList != null) && (0 < presentationNodeList.Count))
				{
					inscription.copyPresentation((XmlNode)presentationNodeList[0]);
				}

				return inscription;
			}
			catch (FormIllegalDocumentException e)
			{
				// Document and element problems map to 3018 with methodNo 046; a parse failure of
				// editDoc maps to 3009 with methodNo 047.
				String[] s = {
									"document:ConfInfoFile",
									"message:" + e.Message
								 };
                String methodNo = "046";
                //書類に必要な情報が含まれていない
                throw new FormApplicationException(3018, s, CLASS_NO, methodNo, e, "createConfInfoDoc", 878);
			}
			catch (System.Xml.XmlException e)
			{
				String[] s = {
 									"document:ConfInfoFile",
									"message:" + e.Message
								 };
                String methodNo = "047";
                //XML文書のパースエラー
                throw new FormApplicationException(3009, s, CLASS_NO, methodNo, e, "createConfInfoDoc", 887);
			}
		}

		/// <summary>
		/// 申請の取り下げの編集用XML文書を作成する。<br>
		/// withdrawal：申請の取り下げ<br>
		/// editDoc：編集用のXML文書<br>
		/// </summary>
		/// <remarks>
		/// 申請の取り下げの編集用XML文書を作成する。<br>
		/// withdrawal：申請の取り下げ<br>
		/// editDoc：編集用のXML文書<br>
		/// </remarks>
		/// <param name="withdrawal">申請の取り下げ</param>
		/// <param name="editDoc">編集用のXML文書</param>
		/// <returns>編集用の申請の取り下げの WithdrawalFile クラス</returns>
		private WithdrawalFile createWithdrawalDoc(WithdrawalFile withdrawal, String editDoc)
		{
			try
			{
				// Unlike createConfInfoDoc there are no count checks: the name and reason nodes
				// are handed to the copy methods exactly as the getters return them.
				XmlNode applicantNameNode = withdrawal.getApplicantNameNode();
				XmlNode reasonNode = withdrawal.getReasonNode();
				// The editDoc template is parsed only after both nodes have been read from the
				// incoming document, so a malformed editDoc is reported as 3009 only when the
				// source is readable.
				WithdrawalFile inscription = new WithdrawalFile(OperateDocument.parse(editDoc));
				inscription.copyApplicantName(applicantNameNode);
				inscription.copyReason(reasonNode);
				return inscription;
			}
			catch (FormIllegalDocumentException e)
			{
				String[] s = {
									"document:WithdrawalFile",
									"message:" + e.Message
								 };
                String methodNo = "052";
                //書類に必要な情報が含まれていない
                throw new FormApplicationException(3018, s, CLASS_NO, methodNo, e, "createWithdrawalDoc", 925);
			}
			catch (System.Xml.XmlException e)
			{
				String[] s = {
 									"document:WithdrawalFile",
									"message:" + e.Message
								 };
                String methodNo = "053";
                //XML文書のパースエラー
                throw new FormApplicationException(3009, s, CLASS_NO, methodNo, e, "createWithdrawalDoc", 934);
			}
		}

        /// <summary>
        /// 取得した識別情報フォルダから正しい様式IDを取得し、取得した様式IDとの一致をチェックする。<br>
        /// targetFormID：正しいXML文書内の様式ID<br>
        /// formID：取得したXML文書内の様式ID<br>
        /// </summary>
        /// <remarks>
        /// 取得した識別情報フォルダから正しい様式IDを取得し、取得した様式IDとの一致をチェックする。<br>
        /// targetFormID：正しいXML文書内の様式ID<br>
        /// formID：取得したXML文書内の様式ID<br>
        /// </remarks>
        /// <param name="targetFormID">正しい様式ID</param>
        /// <param name="formID">取得した様式ID</param>
        private void checkFormID(String targetFormID, String formID)
        {
            // Uses String.Equals, so the match is exact and case-sensitive. A null targetFormID
            // throws NullReferenceException rather than reporting 3010.
            if (!targetFormID.Equals(formID))
            {
				// Both IDs go into the detail with code 3010. Unlike a version mismatch, an ID
				// mismatch carries no document back to the caller.
				String[] s = {
									"targetFormID:" + targetFormID,
									"formID:" + formID
								         };
                String methodNo = "054";
                //XMLの様式IDが異なる
                throw new FormApplicationException(3010, s, CLASS_NO, methodNo, 953, "checkFormID");
            }
        }

		/// <summary>
		/// 取得した識別情報フォルダから、正しい様式バージョンを取得し、取得した様式バージョンとの一致をチェックする。<br>
		/// targetFormVersion：正しいXML文書内の様式バージョン<br>
		/// formVersion：取得したXML文書内の様式バージョン<br>
		/// </summary>
		/// <remarks>
		/// 取得した識別情報フォルダから、正しい様式バージョンを取得し、取得した様式バージョンとの一致をチェックする。<br>
		/// targetFormVersion：正しいXML文書内の様式バージョン<br>
		/// formVersion：取得したXML文書内の様式バージョン<br>
		/// </remarks>
		/// <param name="targetFormVersion">正しい様式バージョン</param>
		/// <param name="formVersion">取得した様式バージョン</param>
        private int checkFormVersion(String targetFormVersion, String formVersion)
        {
            // Exact string comparison: '1.0' and '1.00' count as different and return
            // DIFFER_VERSION (1), while equal strings return EQUAL_VERSION (0). No numeric
            // ordering is applied.
            if (targetFormVersion.Equals(formVersion))
            {
                return EQUAL_VERSION;
            }
            else
            {
                return DIFFER_VERSION;
            }
        }

        /// <summary>
        /// 入力された書式と整合性を図りながら、様式 ID、様式バージョン、申請者メールアドレスの記述されたファイルを生成する
        /// </summary>
        /// <remarks>
        /// 入力された書式と整合性を図りながら、様式 ID、様式バージョン、申請者メールアドレスの記述されたファイルを生成する
        /// </remarks>
        /// <param name="xmlDoc">xmlDoc - workXMLFile.xml の文書</param>
        /// <param name="stylesheetFlag">stylesheetFlag - スタイルシートの有無</param>
        /// <returns>ファイル用の XML 文書</returns>
        public ReturnValues getEditXMLHeader(string xmlDoc, bool stylesheetFlag)
        {
            FormeGovLogger.writeStartMessage(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);

            try
            {
                // パラメータのチェックを行う
                if (String.IsNullOrEmpty(xmlDoc))
                {
                    // Only emptiness is checked before parsing. Well-formedness is checked by the
                    // parse below, which returns 3009 with methodNo 056 on failure.
                    String s = "xmlDoc:null";
                    String methodNo = "055";
                    return new ReturnValues(-1, 0, "FATAL", String.Empty, 
                                            new FormApplicationException(4001, s, CLASS_NO, methodNo, 996, "getEditXMLHeader"), null);
                }

                XmlDocument document = null;
                try
                {
                    document = OperateDocument.parse(xmlDoc); 
                }
                catch (System.Xml.XmlException e)
                {
					String[] s = {
                                    "document:WorkXMLFile",
                                    "message:"+ e.Message
                                 };
                    String methodNo = "056";
                    //XML文書のパースエラー
                    return new ReturnValues(-1, 0, "FATAL", String.Empty,
                                            new FormApplicationException(3009, s, CLASS_NO, methodNo, 1012, "getEditXMLHeader"), null);

                }
				// WorkXMLFile wraps the parsed document and produces the output text through
				// getString, after any stylesheet header has been set on it.
				WorkXMLFile workHeaderFile = new WorkXMLFile(document);

                //xmlDocに XML 宣言が既に記述されていた場合
                if (OperateDocument.hasXMLHeader(xmlDoc) && !stylesheetFlag)
                {
                    // An XML declaration in the raw xmlDoc text is rejected with 3016 only when
                    // stylesheetFlag is false. With the flag set, a document that already has a
                    // declaration continues.
                    String s = "XMLHeader:has";
                    String methodNo = "057";
                    return new ReturnValues(-1, 0, "FATAL", String.Empty,
                                            new FormApplicationException(3016, s, CLASS_NO, methodNo, 1021, "getEditXMLHeader"), null);
                }

                //xmlDocにスタイルシート指定がされていた場合
                if (OperateDocument.hasStyleSheetHeader(document))
                {
                    // A stylesheet header already present in the parsed document is rejected with
                    // 3017 whatever stylesheetFlag says, so the header set below is never added a
                    // second time.
                    String s = "StyleSheetHeader:has";
                    String methodNo = "058";
                    return new ReturnValues(-1, 0, "FATAL", String.Empty, 
                                            new FormApplicationException(3017, s, CLASS_NO, methodNo, 1029, "getEditXMLHeader"), null);
                }

				//スタイルシートフラグがONの時、スタイルシートをセットする
				if (stylesheetFlag)
				{
					try
					{
						// The stylesheet name is read from the document itself and must pass
						// isFilename before it is written into the header. A rejected name is
						// reported as 3009 with methodNo 136.
						String styleSheet = OperateDocument.getStyleSheet(document);
						if (!AppliCommon.isFilename(styleSheet))
						{
							String s = "StyleSheet:" + styleSheet;
							String methodNo = "136";
							return new ReturnValues(-1, 0, "FATAL", String.Empty, 
								new FormApplicationException(3009, s, CLASS_NO, methodNo, 1045, "getEditXMLHeader"), null);
						}
						// setStyleSheetHeader changes workHeaderFile, so the getString call below
						// includes the new header in the returned text.
						workHeaderFile.setStyleSheetHeader(styleSheet);
					}
					catch (FormIllegalDocumentException e)
					{
						// Lookup failures while reading the stylesheet name are returned here as
						// 3009 results with methodNo 059 or 060, instead of reaching the generic
						// 9999 catch.
						String[] s = {
                                        "document:WorkXMLFile",
                                        "message:"+ e.Message
                                     };
                        String methodNo = "059";
                        //書類に必要な情報が含まれていない
                        return new ReturnValues(-1, 0, "FATAL", String.Empty, 
                                                new FormApplicationException(3009, s, CLASS_NO, methodNo, e, "getEditXMLHeader", 1057), null);
					}
					catch (FormNotExpectedElementException e)
					{
						String[] s = {
                                        "document:WorkXMLFile",
                                        "message:"+ e.Message
                                     };
                        String methodNo = "060";
                        //XPathの解析に失敗
                        return new ReturnValues(-1, 0, "FATAL", String.Empty,
                                                new FormApplicationException(3009, s, CLASS_NO, methodNo, e, "getEditXMLHeader", 1066), null);
					}
				}

				String editdoc = workHeaderFile.getString();

                // 結合名対応
                ArrayList returnValues = new ArrayList();
                // When isJoinName holds, every occurrence of REPLACE_NEWAPPLY in the output text
                // is replaced with REPLACE_JOINNAME. Otherwise the text is returned exactly as
                // getString produced it.
                if (isJoinName(document))
                {
                    returnValues.Add(editdoc.Replace(REPLACE_NEWAPPLY, REPLACE_JOINNAME));
                }
                else
                {
                    returnValues.Add(editdoc);
                }

                // 正常
                return new ReturnValues(0, 0, String.Empty, String.Empty, null, returnValues);
            }
            catch (Exception e)
            {
                // 予期せぬ例外のエラー処理
                return new ReturnValues(-1, 9999, "FATAL", e.Message, e, null);
            }
            finally
            {
                FormeGovLogger.writeEndMessage(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// 結合名でかつ新規申請の判定
        /// </summary>
        /// <remarks>
        /// 結合名でかつ新規申請の判定
        /// </remarks>
        /// <param name="document">XMLドキュメント</param>
        /// <returns>真偽値</returns>
        private bool isJoinName(XmlDocument document)
        {
            // Only the first value of the FAB_APPLY_TYPE tag counts. A document without that tag,
            // or with a null result, is not treated as a joint-name case.
            ArrayList applyTypes = OperateDocument.getValuesByTagName(document, FAB_APPLY_TYPE);
            if (applyTypes == null || applyTypes.Count == 0)
            {
                return false;
            }
            // Any apply type other than FABMANAGE_APPLY_KIND_NEWAPPLY returns false before the
            // contact tags are even read.
            if (!FABMANAGE_APPLY_KIND_NEWAPPLY.Equals(applyTypes[0]))
            {
                return false;
            }
            ArrayList joinNames = OperateDocument.getValuesByTagName(document, FAB_APPLICANT_CONTACT);

            // At least two FAB_APPLICANT_CONTACT values are needed. With 0 or 1 values the method
            // returns false, and with 2 or more it returns true.
            if (joinNames == null || joinNames.Count <= 1)
            {
                return false;
            }
            return true;
        }
        
        /// <summary>
        /// XMLデータアプリケーションクラス内のデータの設定処理を行う
        /// </summary>
        /// <remarks>
        /// XMLデータアプリケーションクラス内のデータの設定処理を行う
        /// <ol>
        /// <li>項目配置、記入方法定義 XML 文書（テンプレート文書）のマッピング情報を読み込む</li>
        /// <li>繰り返し項目定義 XML 文書（テンプレート文書）から、繰返し項目の XPath を得ることができるクラスの生成</li>
        /// <li>マッピング情報と、繰り返し項目の XMLPath 情報をデータ構造クラスに渡し、フォームデータ、フォームデータテーブル生成とデータ構成情報、スキーマ情報テーブル作成</li>
        /// </ol>
        /// </remarks>
        /// <param name="xmlDoc">XMLドキュメント</param>
        /// <param name="mappingXMLDoc">マッピング情報XMLドキュメント</param>
        /// <param name="structureXMLDoc">XMLドキュメント構造</param>
        /// <param name="repeatXMLDoc">繰返しXMLドキュメント</param>
        /// <returns>ReturnValues</returns>
        public ReturnValues setXMLFormInfo(string xmlDoc, string mappingXMLDoc, string structureXMLDoc, string repeatXMLDoc)
        {
            FormeGovLogger.writeStartMessage(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);

            try
            {
                //引数のチェック
                if (String.IsNullOrEmpty(xmlDoc))
                {
                    // xmlDoc failures use 4001, while the mapping and structure documents use
                    // 9999. repeatXMLDoc is checked only later, and only if some item repeats.
                    String s = "xmlDoc:null";
                    String methodNo = "062";
                    return new ReturnValues(-1, 0, "FATAL", String.Empty, 
                                            new FormApplicationException(4001, s, CLASS_NO, methodNo, 1154, "setXMLFormInfo"), null);
                }
                if (String.IsNullOrEmpty(mappingXMLDoc))
                {
                    String s = "mappingXMLDoc:null";
                    String methodNo = "063";
                    return new ReturnValues(-1, 0, "FATAL", String.Empty, 
                                            new FormApplicationException(9999, s, CLASS_NO, methodNo, 1161, "setXMLFormInfo"), null);
                }
                if (String.IsNullOrEmpty(structureXMLDoc))
                {
                    String s = "structureXMLDoc:null";
                    String methodNo = "064";
                    return new ReturnValues(-1, 0, "FATAL", String.Empty,
                                            new FormApplicationException(9999, s, CLASS_NO, methodNo, 1168, "setXMLFormInfo"), null);
                }

                // ItemXMLMapping クラス（項目配置、記入方法定義 XML 文書のマッピング情報管理クラス）
                XmlDocument document = null;
                try
                {
                    // The mapping document is parsed as plain XML, without the hexToDecimal step
                    // applied to the repeat and structure documents.
                    document = OperateDocument.parse(mappingXMLDoc);
                }
                catch (System.Xml.XmlException e)
                {
                    String[] s = {
                                     "document:ItemXMLMapping",
                                     "message:" + e.Message
                                 };
                    String methodNo = "065";
					return new ReturnValues(-1, 0, "FATAL", String.Empty,
										    new FormApplicationException(9999, s, CLASS_NO, methodNo, e, "setXMLFormInfo", 1182), null);

                }

                // 繰り返し項目がある場合はＲＰＩクラス（繰返し項目定義XML文書管理クラス）
                bool hasRepeatItem = false;
                // itemMapping is replaced here, before the remaining documents are checked. A
                // later failure therefore leaves the new mapping paired with the previous
                // repeatItem and dataStructure.
                itemMapping = new ItemXMLMapping(document);
                int itemCount = itemMapping.getItemCount();
                // Stops at the first repeating item, since one is enough to make repeatXMLDoc
                // required. With an item count of 0 the loop does not run and no repeat definition
                // is needed.
                for (int i = 0; i < itemCount; i++)
                {
                    if (itemMapping.isRepeatItem(i))
                    {
                        hasRepeatItem = true;
                        break;
                    }
                }
                // When no item repeats, repeatItem is not touched. It keeps whatever an earlier
                // call on this instance stored, and that value is what DataStructure receives
                // below.
                if (hasRepeatItem)
                {
                    // Null and empty are both rejected here with 9999 and methodNo 066, before any
                    // conversion is attempted.
                    if ((repeatXMLDoc == null) || repeatXMLDoc.Equals(string.Empty))
                    {
                        String s = "repeatXMLDoc:null";
                        String methodNo = "066";
                        return new ReturnValues(-1, 0, "FATAL", String.Empty, 
                                                new FormApplicationException(9999, s, CLASS_NO, methodNo, 1204, "setXMLFormInfo"), null);
                    }
                    // XML 文書（16進数）を、10 進数の XML 文書に変換
                    string cnvxml = OperateDocument.hexToDecimal(repeatXMLDoc);
                    // The repeat definition passes through OperateDocument.hexToDecimal first, and
                    // the converted text is what gets parsed. A parse failure returns 9999 with
                    // methodNo 067.
                    try
                    {
                        //RepeatItem クラス取得
                        document = OperateDocument.parse(cnvxml);
                    }
                    catch (System.Xml.XmlException e)
                    {
						String[] s = {
                                        "document:RepeatItem",
                                        "message:" + e.Message
                                     };
                        String methodNo = "067";
						//XMLのパースに失敗
						return new ReturnValues(-1, 0, "FATAL", String.Empty,
												new FormApplicationException(9999, s, CLASS_NO, methodNo, e, "setXMLFormInfo", 1219), null);
                    }
                    repeatItem = new RepeatItem(document);
                }

                // FormData クラス（フォームデータ管理クラス）
                try
                {
                    // xmlDoc, the form data itself, is parsed without conversion and wrapped in
                    // FormData. A parse failure here uses 3009, unlike the 9999 used for the
                    // definition documents.
                    document = OperateDocument.parse(xmlDoc);
                }
                catch (System.Xml.XmlException e)
                {
                    String[] s = {
                                     "document:FormData",
                                     "message:"+ e.Message
                                 };
                    String methodNo = "068";
                    //XML文書のパースエラー
                    return new ReturnValues(-1, 0, "FATAL", String.Empty, 
                                            new FormApplicationException(3009, s, CLASS_NO, methodNo, e, "setXMLFormInfo", 1236), null);
                }
                FormData form = new FormData(document);


                // DataStructure クラス（データ構成クラス）取得
                string cnvstructure = OperateDocument.hexToDecimal(structureXMLDoc);
                // The structure document also goes through hexToDecimal before parsing, as the
                // repeat definition does.
                try
                {
                    document = OperateDocument.parse(cnvstructure);
                }
                catch (System.Xml.XmlException e)
                {
					String[] s = {
										"document:DataStructure",
										"message:" + e.Message 
								     };
                    String methodNo = "069";
                    return new ReturnValues(-1, 0, "FATAL", String.Empty, 
                                            new FormApplicationException(9999, s, CLASS_NO, methodNo, e, "setXMLFormInfo", 1252), null);
                }
                // DataStructure receives the structure document together with the mapping, the
                // form data and the repeat definition. The item and repeat accessors below read
                // and change this object, and getXMLDoc serializes it.
                dataStructure = new DataStructure(document,itemMapping,form,repeatItem);

                // 正常
                return new ReturnValues(0, 0, String.Empty, String.Empty, null, null);
            }
            catch (Exception e)
            {
                // 予期せぬ例外のエラー処理
                return new ReturnValues(-1, 9999, "FATAL", e.Message, e, null);
            }
            finally
            {
                FormeGovLogger.writeEndMessage(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// XMLデータアプリケーションクラス内のデータの設定処理を行う
        /// </summary>
        /// <remarks>
        /// XMLデータアプリケーションクラス内のデータの設定処理を行う
        /// <ol>
        /// <li>項目配置、記入方法定義 XML 文書（テンプレート文書）のマッピング情報を読み込む</li>
        /// <li>繰り返し項目定義 XML 文書（テンプレート文書）から、繰返し項目の XPath を得ることができるクラスの生成</li>
        /// <li>マッピング情報と、繰り返し項目の XMLPath 情報をデータ構造クラスに渡し、フォームデータ、フォームデータテーブル生成とデータ構成情報、スキーマ情報テーブル作成</li>
        /// </ol>
        /// </remarks>
        /// <param name="xmlDoc">XMLドキュメント</param>
        /// <param name="mappingXMLDoc">マッピング情報XMLドキュメント</param>
        /// <param name="structureXMLDoc">XMLドキュメント構造</param>
        /// <param name="repeatXMLDoc">繰返しXMLドキュメント</param>
        /// <returns>ReturnValues</returns>
        public ReturnValues setIdentificationXMLFormInfo(string xmlDoc, string mappingXMLDoc, string structureXMLDoc, string repeatXMLDoc)
        {
            FormeGovLogger.writeStartMessage(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);

            try
            {
                //引数のチェック
                if (String.IsNullOrEmpty(xmlDoc))
                {
                    // Same steps, codes and method numbers as setXMLFormInfo; only the method name
                    // in the error details differs. The two stay consistent only if they are
                    // changed together.
                    String s = "xmlDoc:null";
                    String methodNo = "062";
                    return new ReturnValues(-1, 0, "FATAL", String.Empty, 
                                            new FormApplicationException(4001, s, CLASS_NO, methodNo, 1303, "setIdentificationXMLFormInfo"), null);
                }
                if (String.IsNullOrEmpty(mappingXMLDoc))
                {
                    String s = "mappingXMLDoc:null";
                    String methodNo = "063";
                    return new ReturnValues(-1, 0, "FATAL", String.Empty, 
                                            new FormApplicationException(9999, s, CLASS_NO, methodNo, 1310, "setIdentificationXMLFormInfo"), null);
                }
                if (String.IsNullOrEmpty(structureXMLDoc))
                {
                    String s = "structureXMLDoc:null";
                    String methodNo = "064";
                    return new ReturnValues(-1, 0, "FATAL", String.Empty,
                                            new FormApplicationException(9999, s, CLASS_NO, methodNo, 1317, "setIdentificationXMLFormInfo"), null);
                }

                // ItemXMLMapping クラス（項目配置、記入方法定義 XML 文書のマッピング情報管理クラス）
                XmlDocument document = null;
                try
                {
                    document = OperateDocument.parse(mappingXMLDoc);
                }
                catch (System.Xml.XmlException e)
                {
                    String[] s = {
                                     "document:ItemXMLMapping",
                                     "message:" + e.Message
                                 };
                    String methodNo = "065";
					return new ReturnValues(-1, 0, "FATAL", String.Empty,
										    new FormApplicationException(9999, s, CLASS_NO, methodNo, e, "setIdentificationXMLFormInfo", 1331), null);

                }

                // 繰り返し項目がある場合はＲＰＩクラス（繰返し項目定義XML文書管理クラス）
                bool hasRepeatItem = false;
                // As in setXMLFormInfo, itemMapping is replaced before the repeat check and before
                // the other documents are validated.
                itemMapping = new ItemXMLMapping(document);
                int itemCount = itemMapping.getItemCount();
                for (int i = 0; i < itemCount; i++)
                {
                    if (itemMapping.isRepeatItem(i))
                    {
                        hasRepeatItem = true;
                        break;
                    }
                }
                // repeatItem is replaced only when some item repeats; otherwise the value from an
                // earlier call is what reaches DataStructure.
                if (hasRepeatItem)
                {
                    if ((repeatXMLDoc == null) || repeatXMLDoc.Equals(string.Empty))
                    {
                        String s = "repeatXMLDoc:null";
                        String methodNo = "066";
                        return new ReturnValues(-1, 0, "FATAL", String.Empty, 
                                                new FormApplicationException(9999, s, CLASS_NO, methodNo, 1353, "setIdentificationXMLFormInfo"), null);
                    }
                    // XML 文書（16進数）を、10 進数の XML 文書に変換
                    string cnvxml = OperateDocument.hexToDecimal(repeatXMLDoc);
                    try
                    {
                        //RepeatItem クラス取得
                        document = OperateDocument.parse(cnvxml);
                    }
                    catch (System.Xml.XmlException e)
                    {
						String[] s = {
                                        "document:RepeatItem",
                                        "message:" + e.Message
                                     };
                        String methodNo = "067";
						//XMLのパースに失敗
						return new ReturnValues(-1, 0, "FATAL", String.Empty,
												new FormApplicationException(9999, s, CLASS_NO, methodNo, e, "setIdentificationXMLFormInfo", 1368), null);
                    }
                    repeatItem = new RepeatItem(document);
                }

                // FormData クラス（フォームデータ管理クラス）
                try
                {
                    document = OperateDocument.parse(xmlDoc);
                }
                catch (System.Xml.XmlException e)
                {
                    String[] s = {
                                     "document:FormData",
                                     "message:"+ e.Message
                                 };
                    String methodNo = "068";
                    //XML文書のパースエラー
                    return new ReturnValues(-1, 0, "FATAL", String.Empty, 
                                            new FormApplicationException(3009, s, CLASS_NO, methodNo, e, "setIdentificationXMLFormInfo", 1385), null);
                }
                FormData form = new FormData(document);


                // DataStructure クラス（データ構成クラス）取得
                string cnvstructure = OperateDocument.hexToDecimal(structureXMLDoc);
                try
                {
                    document = OperateDocument.parse(cnvstructure);
                }
                catch (System.Xml.XmlException e)
                {
					String[] s = {
										"document:DataStructure",
										"message:" + e.Message 
								     };
                    String methodNo = "069";
                    return new ReturnValues(-1, 0, "FATAL", String.Empty, 
                                            new FormApplicationException(9999, s, CLASS_NO, methodNo, e, "setIdentificationXMLFormInfo", 1401), null);
                }
                dataStructure = new DataStructure(document,itemMapping,form,repeatItem);

                // 正常
                return new ReturnValues(0, 0, String.Empty, String.Empty, null, null);
            }
            catch (Exception e)
            {
                // 予期せぬ例外のエラー処理
                return new ReturnValues(-1, 9999, "FATAL", e.Message, e, null);
            }
            finally
            {
                FormeGovLogger.writeEndMessage(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// XMLデータアプリケーションクラス内のデータの設定処理を行う。<br>
        /// 引数として受取った XML 文書が null ならば、項目配置、記入方法定義 XML 文書（テンプレート文書）のマッピング情報を読み込みRepeatItem クラス（繰返し項目定義XML文書管理クラス）を生成後、XML 文書（16進数）を、10 進数の XML 文書に変換し、マッピング情報と、繰り返し項目の XMLPath 情報をデータ構造クラスに渡し、フォームデータ、フォームデータテーブル生成とデータ構成情報、スキーマ情報テーブル作成を行う。<br>
        /// structureXMLDoc：帳票テーブルデータ（XML）<br>
        /// mappingXMLDoc：マッピング定義書<br>
        /// repeatXMLDoc：繰り返し項目定義（XML） null 時は対象なし<br>
        /// </summary>
        /// <remarks>
        /// XMLデータアプリケーションクラス内のデータの設定処理を行う。<br>
        /// 引数として受取った XML 文書が null ならば、項目配置、記入方法定義 XML 文書（テンプレート文書）のマッピング情報を読み込みRepeatItem クラス（繰返し項目定義XML文書管理クラス）を生成後、XML 文書（16進数）を、10 進数の XML 文書に変換し、マッピング情報と、繰り返し項目の XMLPath 情報をデータ構造クラスに渡し、フォームデータ、フォームデータテーブル生成とデータ構成情報、スキーマ情報テーブル作成を行う。<br>
        /// structureXMLDoc：帳票テーブルデータ（XML）<br>
        /// mappingXMLDoc：マッピング定義書<br>
        /// repeatXMLDoc：繰り返し項目定義（XML） null 時は対象なし<br>
        /// </remarks>
        /// <param name="mappingXMLDoc">マッピング情報XMLドキュメント</param>
        /// <param name="structureXMLDoc">XMLドキュメント構造</param>
        /// <param name="repeatXMLDoc">繰返しXMLドキュメント</param>
        /// <returns>ReturnValues</returns>
        public ReturnValues getXMLFormInfo(string structureXMLDoc, string mappingXMLDoc, string repeatXMLDoc)
        {
            FormeGovLogger.writeStartMessage(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);

            try
            {
                //引数のチェック
                if (String.IsNullOrEmpty(structureXMLDoc))
                {
                    // This variant takes no form data. structureXMLDoc and mappingXMLDoc are
                    // required, repeatXMLDoc only when an item repeats, and the codes are 9999
                    // with methodNo 071 onward.
                    String s = "structureXMLDoc:null";
                    String methodNo = "071";
                    return new ReturnValues(-1, 0, "FATAL", String.Empty, 
                                            new FormApplicationException(9999, s, CLASS_NO, methodNo, 1451, "getXMLFormInfo"), null);
                }
                if (String.IsNullOrEmpty(mappingXMLDoc))
                {
                    String s = "mappingXMLDoc:null";
                    String methodNo = "072";
                    return new ReturnValues(-1, 0, "FATAL", String.Empty,
                                            new FormApplicationException(9999, s, CLASS_NO, methodNo, 1457, "getXMLFormInfo"), null);
                }

                // ItemXMLMapping クラス（項目配置、記入方法定義 XML 文書のマッピング情報管理クラス）
                XmlDocument document = null;
                try
                {
                    document = OperateDocument.parse(mappingXMLDoc);
                }
                catch (System.Xml.XmlException e)
                {
                    String[] s = {
                                     "document:ItemXMLMapping",
                                     "message:" + e.Message
                                 };
                    String methodNo = "073";
					return new ReturnValues(-1, 0, "FATAL", String.Empty,
                                            new FormApplicationException(9999, s, CLASS_NO, methodNo, e, "getXMLFormInfo", 1472), null); 
                }
                // As in the set methods, itemMapping is replaced before the repeat check, and
                // repeatItem is replaced only when an item repeats.
                itemMapping = new ItemXMLMapping(document);

                // 繰り返し項目がある場合はＲＰＩクラス（繰返し項目定義XML文書管理クラス）
                bool hasRepeatItem = false;
                int itemCount = itemMapping.getItemCount();
                for (int i = 0; i < itemCount; i++)
                {
                    if (itemMapping.isRepeatItem(i))
                    {
                        hasRepeatItem = true;
                        break;
                    }
                }
                if (hasRepeatItem)
                {
                    if ((repeatXMLDoc == null) || repeatXMLDoc.Equals(string.Empty))
                    {
                        String s = "repeatXMLDoc:null";
                        String methodNo = "074";
                        return new ReturnValues(-1, 0, "FATAL", String.Empty, 
                                                new FormApplicationException(9999, s, CLASS_NO, methodNo, 1496, "getXMLFormInfo"), null);
                    }
                    // XML 文書（16進数）を、10 進数の XML 文書に変換
                    string cnvxml = OperateDocument.hexToDecimal(repeatXMLDoc);
                    try
                    {
                        //RepeatItem クラス取得
                        document = OperateDocument.parse(cnvxml);
                    }
                    catch (System.Xml.XmlException e)
                    {
						String[] s = {
                                        "document:RepeatItem",
                                        "message:" + e.Message
                                     };
                        String methodNo = "075";
						//XMLのパースに失敗
						return new ReturnValues(-1, 0, "FATAL", String.Empty,
												new FormApplicationException(9999, s, CLASS_NO, methodNo, e, "getXMLFormInfo", 1511), null);
                    }
                    repeatItem = new RepeatItem(document);
                }

                // DataStructure クラス（データ構成クラス）取得
                string cnvstructure = OperateDocument.hexToDecimal(structureXMLDoc);
                try
                {
                    document = OperateDocument.parse(cnvstructure);
                }
                catch (System.Xml.XmlException e)
                {
					String[] s = {
										"document:DataStructure",
										"message:" + e.Message 
								     };
                    String methodNo = "076";
                    return new ReturnValues(-1, 0, "FATAL", String.Empty, 
                                            new FormApplicationException(9999, s, CLASS_NO, methodNo, e, "getXMLFormInfo", 1528), null);
                }

                // DataStructure is built from the structure document alone. No mapping, form data
                // or repeat definition is passed in this variant.
                dataStructure = new DataStructure(document);

                // 正常
                ArrayList returnValues = new ArrayList();
                // The returned value is the structure text after hexToDecimal, not the original
                // argument.
                returnValues.Add(cnvstructure);
                return new ReturnValues(0, 0, String.Empty, String.Empty, null, returnValues);
            }
            catch (Exception e)
            {
                // 予期せぬ例外のエラー処理
                return new ReturnValues(-1, 9999, "FATAL", e.Message, e, null);
            }
            finally
            {
                FormeGovLogger.writeEndMessage(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// 値を含んでいる XML 文書を取得する。<br>
        /// dataStructure：値を含んでいる XML 文書<br>
        /// </summary>
        /// <remarks>
        /// 値を含んでいる XML 文書を取得する。<br>
        /// dataStructure：値を含んでいる XML 文書<br>
        /// </remarks>
        /// <returns>値を含んでいる XML 文書</returns>
        public ReturnValues getXMLDoc()
        {
            FormeGovLogger.writeStartMessage(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);

            try
            {
                // 引数のチェック
                if (dataStructure == null)
                {
                    // Needs one of the three setup methods to have filled dataStructure. Before
                    // that, it returns 9999 with 'dataStructure:null'.
                    String s = "dataStructure:null";
                    String methodNo = "078";
                    //引数がnull
                    return new ReturnValues(-1, 0, "FATAL", String.Empty, 
                                            new FormApplicationException(9999, s, CLASS_NO, methodNo, 1563, "getXMLDoc"), null);
                }

                ArrayList returnValues = new ArrayList();
                // dataStructure.getString() is read at call time, so the text reflects the shared
                // dataStructure as it stands now.
                returnValues.Add(dataStructure.getString());

                // 正常
                return new ReturnValues(0, 0, String.Empty, String.Empty, null, returnValues);
            }
            catch (Exception e)
            {
                // 予期せぬ例外のエラー処理
                return new ReturnValues(-1, 9999, "FATAL", e.Message, e, null);
            }
            finally
            {
                FormeGovLogger.writeEndMessage(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// 値を含んでいる XML文書を16進数に変換した文を取得する。<br>
        /// dataStructure：値を含んでいる XML 文書<br>
        /// </summary>
        /// <remarks>
        /// 値を含んでいる XML文書を16進数に変換した文を取得する。<br>
        /// dataStructure：値を含んでいる XML 文書<br>
        /// </remarks>
        /// <returns>値を含んでいる XML 文書を 16 進数に変換した文</returns>
        public ReturnValues getHexXMLDoc()
        {
            FormeGovLogger.writeStartMessage(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);

            try
            {
                // 引数のチェック
                if (dataStructure == null)
                {
                    String s = "dataStructure:null";
                    String methodNo = "080";
                    return new ReturnValues(-1, 0, "FATAL", String.Empty, 
                                            new FormApplicationException(9999, s, CLASS_NO, methodNo, 1599, "getHexXMLDoc"), null);
                }

                ArrayList returnValues = new ArrayList();
                // Same serialized text as getXMLDoc, passed through OperateDocument.decimalToHex
                // before it is returned.
                returnValues.Add(OperateDocument.decimalToHex(dataStructure.getString()));
                return new ReturnValues(0, 0, String.Empty, String.Empty, null, returnValues);
            }
            catch (Exception e)
            {
                // 予期せぬ例外のエラー処理
                return new ReturnValues(-1, 9999, "FATAL", e.Message, e, null);
            }
            finally
            {
                FormeGovLogger.writeEndMessage(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// 項目配置、記入方法定義 XML 文書（テンプレート文書）のマッピング情報の項目数を取得する。<br>
        /// itemMapping：項目配置、記入方法定義 XML 文書（テンプレート文書）のマッピング情報<br>
        /// </summary>
        /// <remarks>
        /// 項目配置、記入方法定義 XML 文書（テンプレート文書）のマッピング情報の項目数を取得する。<br>
        /// itemMapping：項目配置、記入方法定義 XML 文書（テンプレート文書）のマッピング情報<br>
        /// </remarks>
        /// <returns>項目の数</returns>
        public ReturnValues getItemCount()
        {
            FormeGovLogger.writeStartMessage(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);

            try
            {
                // 引数のチェック
                if (itemMapping == null)
                {
                    // Needs itemMapping from a setup method. The count comes straight from
                    // ItemXMLMapping.getItemCount, the same value the setup loops iterate over.
                    String s = "itemMapping:null";
                    String methodNo = "082";
                    return new ReturnValues(-1, 0, "FATAL", String.Empty, 
                                            new FormApplicationException(9999, s, CLASS_NO, methodNo, 1636, "getItemCount"), null);
                }

                ArrayList returnValues = new ArrayList();
                returnValues.Add(itemMapping.getItemCount());

                // 正常
                return new ReturnValues(0, 0, String.Empty, String.Empty, null, returnValues);
            }
            catch (Exception e)
            {
                // 予期せぬ例外のエラー処理
                return new ReturnValues(-1, 9999, "FATAL", e.Message, e, null);
            }
            finally
            {
                FormeGovLogger.writeEndMessage(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// 指定した index の項目名を取得する。<br>
        /// itemMapping：項目配置、記入方法定義 XML 文書（テンプレート文書）のマッピング情報<br>
        /// index：インデックス<br>
        /// </summary>
        /// <remarks>
        /// 指定した index の項目名を取得する。<br>
        /// itemMapping：項目配置、記入方法定義 XML 文書（テンプレート文書）のマッピング情報<br>
        /// index：インデックス<br>
        /// </remarks>
        /// <param name="index">インデックス</param>
        /// <returns>項目名</returns>
        public ReturnValues getItemName(int index)
        {
            FormeGovLogger.writeStartMessage(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);

            try
            {
                // 引数のチェック
                if (itemMapping == null)
                {
                    String s = "itemMapping:null";
                    String methodNo = "084";
                    return new ReturnValues(-1, 0, "FATAL", String.Empty, 
                                            new FormApplicationException(9999, s, CLASS_NO, methodNo, 1675, "getItemName"), null);
                }

                ArrayList returnValues = new ArrayList();
                // index is passed to getItemName as given. If getItemName throws for an index out
                // of range, the catch turns that into 9999.
                returnValues.Add(itemMapping.getItemName(index));

                // 正常
                return new ReturnValues(0, 0, String.Empty, String.Empty, null, returnValues);
            }
            catch (Exception e)
            {
                // 予期せぬ例外のエラー処理
                return new ReturnValues(-1, 9999, "FATAL", e.Message, e, null);
            }
            finally
            {
                FormeGovLogger.writeEndMessage(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// 指定した index の繰りかえし項目の有無を得る。<br>
        /// itemMapping：項目配置、記入方法定義 XML 文書（テンプレート文書）のマッピング情報<br>
        /// index：インデックス<br>
        /// </summary>
        /// <remarks>
        /// 指定した index の繰りかえし項目の有無を得る。<br>
        /// itemMapping：項目配置、記入方法定義 XML 文書（テンプレート文書）のマッピング情報<br>
        /// index：インデックス<br>
        /// </remarks>
        /// <param name="index">インデックス</param>
        /// <returns>繰りかえし項目の有無</returns>
        public ReturnValues isRepeatItem(int index)
        {
            FormeGovLogger.writeStartMessage(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);

            try
            {
                // 引数のチェック
                if (itemMapping == null)
                {
                    String s = "itemMapping:null";
                    String methodNo = "086";
                    return new ReturnValues(-1, 0, "FATAL", String.Empty, 
                                            new FormApplicationException(9999, s, CLASS_NO, methodNo, 1713, "isRepeatItem"), null);
                }

                ArrayList returnValues = new ArrayList();
                // The list holds the boolean from ItemXMLMapping.isRepeatItem for the given index.
                returnValues.Add(itemMapping.isRepeatItem(index));

                // 正常
                return new ReturnValues(0, 0, String.Empty, String.Empty, null, returnValues);
            }
            catch (Exception e)
            {
                // 予期せぬ例外のエラー処理
                return new ReturnValues(-1, 9999, "FATAL", e.Message, e, null);
            }
            finally
            {
                FormeGovLogger.writeEndMessage(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// 繰返し項目の数 に値する内容を返却する。<br>
        /// itemMapping：項目配置、記入方法定義 XML 文書（テンプレート文書）のマッピング情報<br>
        /// repeatItem：繰り返し項目定義 XML 文書（テンプレート文書）から、繰返し項目の XPath を得ることができるクラスの生成情報<br>
        /// index：インデックス<br>
        /// </summary>
        /// <remarks>
        /// 繰返し項目の数 に値する内容を返却する。<br>
        /// itemMapping：項目配置、記入方法定義 XML 文書（テンプレート文書）のマッピング情報<br>
        /// repeatItem：繰り返し項目定義 XML 文書（テンプレート文書）から、繰返し項目の XPath を得ることができるクラスの生成情報<br>
        /// index：インデックス<br>
        /// </remarks>
        /// <param name="index">インデックス</param>
        /// <returns>繰返し項目数</returns>
        public ReturnValues getRepeatItemCount(int index)
        {
            FormeGovLogger.writeStartMessage(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);

            try
            {
                // 引数のチェック
                if (itemMapping == null)
                {
                    String s = "itemMapping:null";
                    String methodNo = "088";
                    return new ReturnValues(-1, 0, "FATAL", String.Empty, 
                                            new FormApplicationException(9999, s, CLASS_NO, methodNo, 1752, "getRepeatItemCount"), null);
                }
                // Both the mapping and the repeat definition are needed: the item name found by
                // index selects a Group by name in repeatItem.
                if (repeatItem == null)
                {
                    String s = "repeatItem:null";
                    String methodNo = "089";
                    return new ReturnValues(-1, 0, "FATAL", String.Empty, 
                                            new FormApplicationException(9999, s, CLASS_NO, methodNo, 1759, "getRepeatItemCount"), null);
                }

                String itemName = itemMapping.getItemName(index);
                Group group = repeatItem.getGroupFromName(itemName);

                ArrayList returnValues = new ArrayList();
                // The count comes from the group definition in repeatItem. getRepeatCount, by
                // contrast, counts occurrences in dataStructure.
                returnValues.Add(group.getItemCount());

                // 正常
                return new ReturnValues(0, 0, String.Empty, String.Empty, null, returnValues);
            }
            catch (Exception e)
            {
                // 予期せぬ例外のエラー処理
                return new ReturnValues(-1, 9999, "FATAL", e.Message, e, null);
            }
            finally
            {
                FormeGovLogger.writeEndMessage(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// 指定した index の繰返し項目の数を取得する。<br>
        /// itemMapping：項目配置、記入方法定義 XML 文書（テンプレート文書）のマッピング情報<br>
        /// repeatItem：繰り返し項目定義 XML 文書（テンプレート文書）から、繰返し項目の XPath を得ることができるクラスの生成情報<br>
        /// index：インデックス<br>
        /// </summary>
        /// <remarks>
        /// 指定した index の繰返し項目の数を取得する。<br>
        /// itemMapping：項目配置、記入方法定義 XML 文書（テンプレート文書）のマッピング情報<br>
        /// repeatItem：繰り返し項目定義 XML 文書（テンプレート文書）から、繰返し項目の XPath を得ることができるクラスの生成情報<br>
        /// index：インデックス<br>
        /// </remarks>
        /// <param name="index">インデックス</param>
        /// <returns>繰り返し回数</returns>
        public ReturnValues getRepeatCount(int index)
        {
            FormeGovLogger.writeStartMessage(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);

            try
            {
                // 引数のチェック
                if (dataStructure == null)
                {
                    // This method checks dataStructure and itemMapping before it resolves the
                    // group through repeatItem.
                    String s = "dataStructure:null";
                    String methodNo = "091";
                    return new ReturnValues(-1, 0, "FATAL", String.Empty, 
                                            new FormApplicationException(9999, s, CLASS_NO, methodNo, 1796, "getRepeatCount"), null);
                }
                if (itemMapping == null)
                {
                    String s = "itemMapping:null";
                    String methodNo = "092";
                    return new ReturnValues(-1, 0, "FATAL", String.Empty, 
                                            new FormApplicationException(9999, s, CLASS_NO, methodNo, 1803, "getRepeatCount"), null);
                }

                String itemName = itemMapping.getItemName(index);
                Group group = repeatItem.getGroupFromName(itemName);

                ArrayList returnValues = new ArrayList();
                // The count is read from the data through the group's XPath, so it changes when
                // setRepeatCount adds or removes entries.
                returnValues.Add(dataStructure.getRepeatCount(group.getXPath()));

                // 正常
                return new ReturnValues(0, 0, String.Empty, String.Empty, null, returnValues);
            }
            catch (Exception e)
            {
                // 予期せぬ例外のエラー処理
                return new ReturnValues(-1, 9999, "FATAL", e.Message, e, null);
            }
            finally
            {
                FormeGovLogger.writeEndMessage(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }

		/// <summary>
		/// 繰返し回数を設定する。<br>
		/// 指定された繰返し回数になるように繰返し項目を作成する。<br>
		/// itemindex：インデックス<br>
		/// dispcount：繰返し回数<br>
		/// </summary>
		/// <remarks>
		/// 繰返し回数を設定する。<br>
		/// 指定された繰返し回数になるように繰返し項目を作成する。<br>
		/// itemindex：インデックス<br>
		/// dispcount：繰返し回数<br>
		/// </remarks>
		/// <param name="itemindex">項目の index 位置</param>
		/// <param name="dispcount">表示回数</param>
		/// <returns>ReturnValues</returns>
		public ReturnValues setRepeatCount(int itemindex, int dispcount)
		{
			FormeGovLogger.writeStartMessage(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);

			try
			{
				if (dataStructure == null)
				{
					String s = "dataStructure:null";
					String methodNo = "094";
					return new ReturnValues(-1, 0, "FATAL", String.Empty, 
                                            new FormApplicationException(9999, s, CLASS_NO, methodNo, 1845, "setRepeatCount"), null);
				}
				if (itemMapping == null)
				{
					String s = "itemMapping:null";
					String methodNo = "095";
					return new ReturnValues(-1, 0, "FATAL", String.Empty, 
                                            new FormApplicationException(9999, s, CLASS_NO, methodNo, 1852, "setRepeatCount"), null);
				}
				if (repeatItem == null)
				{
					String s = "repeatItem:null";
					String methodNo = "096";
					return new ReturnValues(-1, 0, "FATAL", String.Empty, 
                                            new FormApplicationException(9999, s, CLASS_NO, methodNo, 1859, "setRepeatCount"), null);
				}

				// The item index leads to the item name, then to the repeating Group and its
				// XPath. datacount is how many entries dataStructure currently holds for that
				// XPath.
				String itemName = itemMapping.getItemName(itemindex);
				Group group = repeatItem.getGroupFromName(itemName);
				String groupxpath = group.getXPath();
				int datacount = dataStructure.getRepeatCount(groupxpath);
				// When the requested count already matches, nothing is changed and refresh is not
				// called.
				if (dispcount != datacount)
				{
					// The first child of the group definition is the template for every entry
					// added below.
					XmlNode children = group.getDefinition().FirstChild;
					StringBuilder buffer = new StringBuilder();
					// Nodes are looked up under 'DataRoot/' followed by the group XPath, so group
					// XPath 'G' gives 'DataRoot/G'.
					buffer.Append("DataRoot").Append("/").Append(groupxpath);
					String xPath = buffer.ToString();
					ArrayList elementNodes = dataStructure.getNodesByOrderXPath(xPath);
					// A null list means the group has no nodes at that XPath. This is reported as
					// 9999 with the XPath in the message.
					if (elementNodes == null)
					{
						StringBuilder builder = new StringBuilder();
						builder.Append("グループ情報なし XPATH:").Append(xPath);
						String s = builder.ToString();
						String methodNo = "097";
						return new ReturnValues(-1, 0, "FATAL", String.Empty, 
                                                new FormApplicationException(9999, s, CLASS_NO, methodNo, 1885, "setRepeatCount"), null);
					}

					// Shrinking removes entries from the end. With datacount 3 and dispcount 1, i
					// runs 3 then 2 and removes elementNodes[2] and elementNodes[1], keeping the
					// first entry.
					if (dispcount < datacount)
					{
						for (int i = datacount; i > dispcount; i--)
						{
							// Positions beyond the node list returned for the XPath are skipped
							// rather than indexed.
							if (i <= elementNodes.Count)
							{
								dataStructure.removeElement((XmlNode)elementNodes[i - 1]);
							}
						}
					}
					else
					{
						// New entries go under the parent of the first existing entry, so growing
						// reads elementNodes[0]. With datacount 1 and dispcount 3, the loop runs
						// for i 1 and 2 and appends two entries.
						XmlNode elementNode = ((XmlNode)elementNodes[0]).ParentNode;
						for (int i = datacount; i < dispcount; i++)
						{
							// Each new element is built from the definition template and given the
							// group XPath before it is appended to that parent.
							FormDataElement element = new FormDataElement(children);
							element.setXPath(groupxpath);
							dataStructure.appendElement(elementNode, element);
						}
					}
					// refresh is called once, after all removals or additions for this call are
					// done.
					dataStructure.refresh();
				}

                // 正常
                return new ReturnValues(0, 0, String.Empty, String.Empty, null, null);
			}
			catch (Exception e)
			{
			    // 予期せぬ例外のエラー処理
			    return new ReturnValues(-1, 9999, "FATAL", e.Message, e, null);
			}
			finally
			{
				FormeGovLogger.writeEndMessage(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
			}
		}

        /// <summary>
        /// 指定した index 番地の項目名を、指定した繰返し回数の項目名を取得する。<br>
        /// index:　項目の index 位置<br>
        /// repeatItemIndex：繰り返しアイテムの Index 番地<br>
        /// </summary>
        /// <remarks>
        /// 指定した index 番地の項目名を、指定した繰返し回数の項目名を取得する。<br>
        /// index:　項目の index 位置<br>
        /// repeatItemIndex：繰り返しアイテムの Index 番地<br>
        /// </remarks>
        /// <param name="index">項目の index 位置</param>
        /// <param name="repeatItemIndex">繰り返しアイテムの Index 番地</param>
        /// <returns>アイテム名</returns>
        public ReturnValues getRepeatItemName(int index , int repeatItemIndex)
        {
            FormeGovLogger.writeStartMessage(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);

            try
            {
                // 引数のチェック
                if (dataStructure == null)
                {
                    String s = "dataStructure:null";
                    String methodNo = "099";
                    return new ReturnValues(-1, 0, "FATAL", String.Empty, 
                                            new FormApplicationException(9999, s, CLASS_NO, methodNo, 1949, "getRepeatItemName"), null);
                }
                if (itemMapping == null)
                {
                    String s = "itemMapping:null";
                    String methodNo = "100";
                    return new ReturnValues(-1, 0, "FATAL", String.Empty, 
                                            new FormApplicationException(9999, s, CLASS_NO, methodNo, 1956, "getRepeatItemName"), null);
                }
                if (repeatItem == null)
                {
                    String s = "repeatItem:null";
                    String methodNo = "101";
                    return new ReturnValues(-1, 0, "FATAL", String.Empty, 
                                            new FormApplicationException(9999, s, CLASS_NO, methodNo, 1963, "getRepeatItemName"), null);
                }

                // Resolves the item index to its Group and asks the group for the name at
                // repeatItemIndex. The name comes from the definition and does not depend on the
                // data.
                String itemName = itemMapping.getItemName(index);
                Group group = repeatItem.getGroupFromName(itemName);

                ArrayList returnValues = new ArrayList();
                returnValues.Add(group.getItemName(repeatItemIndex));

                // 正常
                return new ReturnValues(0, 0, String.Empty, String.Empty, null, returnValues);
            }
            catch (Exception e)
            {
                // 予期せぬ例外のエラー処理
                return new ReturnValues(-1, 9999, "FATAL", e.Message, e, null);
            }
            finally
            {
                FormeGovLogger.writeEndMessage(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// 指定した index 番地の項目名からフォームデータ要素の値を取得する。<br>
        /// index：項目の index 位置<br>
        /// </summary>
        /// <remarks>
        /// 指定した index 番地の項目名からフォームデータ要素の値を取得する。<br>
        /// index：項目の index 位置<br>
        /// </remarks>
        /// <param name="index">項目の index 位置</param>
        /// <returns>値</returns>
        public ReturnValues getItemValue(int index)
        {
            FormeGovLogger.writeStartMessage(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);

            try
            {
                // 引数のチェック
                if (dataStructure == null)
                {
                    String s = "dataStructure:null";
                    String methodNo = "103";
                    return new ReturnValues(-1, 0, "FATAL", String.Empty, 
                                            new FormApplicationException(9999, s, CLASS_NO, methodNo, 2005, "getItemValue"), null);
                }
                if (itemMapping == null)
                {
                    String s = "itemMapping:null";
                    String methodNo = "104";
                    return new ReturnValues(-1, 0, "FATAL", String.Empty, 
                                            new FormApplicationException(9999, s, CLASS_NO, methodNo, 2012, "getItemValue"), null);
                }

                // The XPath comes from the mapping for this index.
                String itemxpath = itemMapping.getItemXPath(index);
                FormDataElement element = null;
                // 繰り返しの項目に URL をセットすると値取得に失敗する対応
                if(dataStructure.hasElement(itemxpath)){
                    // The plain XPath is used when dataStructure has an element for it. Otherwise
                    // the first occurrence is tried through createItemXPath(itemxpath, 0), so
                    // 'A/B' becomes 'A/B[1]'.
                    element = dataStructure.getElement(itemxpath);
                }else{
                    element = dataStructure.getElement(createItemXPath(itemxpath,0));
                }

                String value = null;
                // A missing element is not an error here: the list holds null and the status is 0.
                // setItemValue, by contrast, returns 9999 in the same case.
                if (element != null)
                {
                    value = element.getValue();
                }

                ArrayList returnValues = new ArrayList();
                returnValues.Add(value);

                // 正常
                return new ReturnValues(0, 0, String.Empty, String.Empty, null, returnValues);
            }
            catch (Exception e)
            {
                // 予期せぬ例外のエラー処理
                return new ReturnValues(-1, 9999, "FATAL", e.Message, e, null);
            }
            finally
            {
                FormeGovLogger.writeEndMessage(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// 指定した index 番地の項目名にフォームデータ要素に値をセットする。<br>
        /// index：項目の index 位置<br>
        /// value：値<br>
        /// </summary>
        /// <remarks>
        /// 指定した index 番地の項目名にフォームデータ要素に値をセットする。<br>
        /// index：項目の index 位置<br>
        /// value：値<br>
        /// </remarks>
        /// <param name="index">項目の index 位置</param>
        /// <param name="value">値</param>
        /// <returns>boolean型値</returns>
        public ReturnValues setItemValue(int index, String value)
        {
            FormeGovLogger.writeStartMessage(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);

            try
            {
                // 引数のチェック
                if (dataStructure == null)
                {
                    String s = "dataStructure:null";
                    String methodNo = "106";
                    return new ReturnValues(-1, 0, "FATAL", String.Empty, 
                                            new FormApplicationException(9999, s, CLASS_NO, methodNo, 2069, "setItemValue"), null);
                }
                if (itemMapping == null)
                {
                    String s = "itemMapping:null";
                    String methodNo = "107";
                    return new ReturnValues(-1, 0, "FATAL", String.Empty, 
                                            new FormApplicationException(9999, s, CLASS_NO, methodNo, 2076, "setItemValue"), null);
                }

                String itemxpath = itemMapping.getItemXPath(index);
                FormDataElement element = null;
                // Same lookup as getItemValue, falling back to the first occurrence '[1]' when the
                // plain XPath is absent.
                if(dataStructure.hasElement(itemxpath)){
                    element = dataStructure.getElement(itemxpath);
                }else{
                    element = dataStructure.getElement(createItemXPath(itemxpath,0));
                }

                // Without an element there is nothing to set, so the index and XPath are reported
                // with 9999 and methodNo 108.
                if (element == null)
                {
					String[] s = {
										"index:" + index,
										"XPATH:" + itemxpath
								 };
                    String methodNo = "108";
                    //データ構成の設定生成は完了していない
                    return new ReturnValues(-1, 0, "FATAL", String.Empty, 
                                            new FormApplicationException(9999, s, CLASS_NO, methodNo, 2102, "setItemValue"), null);
                }

                // The value is written into the element object returned by
                // dataStructure.getElement.
                element.setValue(value);

                // 正常
                return new ReturnValues(0, 0, String.Empty, String.Empty, null, null);
            }
            catch (Exception e)
            {
                // 予期せぬ例外のエラー処理
                return new ReturnValues(-1, 9999, "FATAL", e.Message, e, null);
            }
            finally
            {
                FormeGovLogger.writeEndMessage(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// 指定した index 番地の項目名、指定した繰り返し回数の項目名、指定した繰り返し回数から、フォームデータ要素の値を取得する。<br>
        /// itemIndex：項目の index 位置<br>
        /// repeatItemIndex：繰り返しアイテムの Index 番地<br>
        /// repeatIndex：繰り返し回数のIndex 番地<br>
        /// </summary>
        /// <remarks>
        /// 指定した index 番地の項目名、指定した繰り返し回数の項目名、指定した繰り返し回数から、フォームデータ要素の値を取得する。<br>
        /// itemIndex：項目の index 位置<br>
        /// repeatItemIndex：繰り返しアイテムの Index 番地<br>
        /// repeatIndex：繰り返し回数のIndex 番地<br>
        /// </remarks>
        /// <param name="itemIndex">項目の index 位置</param>
        /// <param name="repeatItemIndex">繰り返しアイテムの Index 番地</param>
        /// <param name="repeatIndex">繰り返し回数のIndex 番地</param>
        /// <returns>値</returns>
        public ReturnValues getRepeatItemValue(int itemIndex, int repeatItemIndex, int repeatIndex)
        {
            FormeGovLogger.writeStartMessage(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);

            try
            {
                // 引数のチェック
                if (dataStructure == null)
                {
                    String s = "dataStructure:null";
                    String methodNo = "110";
                    return new ReturnValues(-1, 0, "FATAL", String.Empty,
                                            new FormApplicationException(9999, s, CLASS_NO, methodNo, 2141, "getRepeatItemValue"), null);
                }
                if (itemMapping == null)
                {
                    String s = "itemMapping:null";
                    String methodNo = "111";
                    return new ReturnValues(-1, 0, "FATAL", String.Empty, 
                                            new FormApplicationException(9999, s, CLASS_NO, methodNo, 2148, "getRepeatItemValue"), null);
                }
                if (repeatItem == null)
                {
                    String s = "repeatItem:null";
                    String methodNo = "112";
                    return new ReturnValues(-1, 0, "FATAL", String.Empty,
                                            new FormApplicationException(9999, s, CLASS_NO, methodNo, 2155, "getRepeatItemValue"), null);
                }

                // Group XPath and item XPath come from the repeat definition. repeatItemIndex
                // picks the item inside the group, and repeatIndex picks the occurrence of the
                // group.
                String itemName = itemMapping.getItemName(itemIndex);
                Group group = repeatItem.getGroupFromName(itemName);
                String groupxpath = group.getXPath();
                String itemxpath = group.getItemXPath(repeatItemIndex);

                // Builds the group XPath, then the position repeatIndex+1 in brackets, then '/',
                // then the item XPath. Group 'G', item 'I' and repeatIndex 2 give 'G[3]/I', the
                // third entry.
                String repeatItemXPath = createRepeatItemXPath(groupxpath, itemxpath, repeatIndex);

                // FormData クラス（フォームデータ管理クラス）から、フォームデータ要素処理クラスを取得する
                FormDataElement element = dataStructure.getElement(repeatItemXPath);

                String value = null;
                // As in getItemValue, a missing element yields null with status 0 rather than an
                // error.
                if (element != null)
                {
                    value = element.getValue();
                }

                ArrayList returnValues = new ArrayList();
                returnValues.Add(value);

                // 正常
                return new ReturnValues(0, 0, String.Empty, String.Empty, null, returnValues);
            }
            catch (Exception e)
            {
                // 予期せぬ例外のエラー処理
                return new ReturnValues(-1, 9999, "FATAL", e.Message, e, null);
            }
            finally
            {
                FormeGovLogger.writeEndMessage(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// 指定された index、指定した繰りかえし回数再、指定した繰り返し回数の項目名、値から、フォームデータ要素に値を設定する。<br>
        /// index：項目の index 位置<br>
        /// repeatItemIndex：繰り返しアイテムの Index 番地<br>
        /// repeatIndex：繰り返し回数のIndex 番地<br>
        /// value：値<br>
        /// </summary>
        /// <remarks>
        /// 指定された index、指定した繰りかえし回数再、指定した繰り返し回数の項目名、値から、フォームデータ要素に値を設定する。<br>
        /// index：項目の index 位置<br>
        /// repeatItemIndex：繰り返しアイテムの Index 番地<br>
        /// repeatIndex：繰り返し回数のIndex 番地<br>
        /// value：値<br>
        /// </remarks>
        /// <param name="index">項目の index 位置</param>
        /// <param name="repeatItemIndex">繰り返しアイテムの Index 番地</param>
        /// <param name="repeatIndex">繰り返し回数のIndex 番地</param>
        /// <param name="value">値</param>
        /// <returns>値</returns>
        public ReturnValues setRepeatItemValue(int index, int repeatItemIndex, int repeatIndex, String value)
        {
            FormeGovLogger.writeStartMessage(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);

            try
            {
                // 引数のチェック
                if (dataStructure == null)
                {
                    String s = "dataStructure:null";
                    String methodNo = "114";
                    return new ReturnValues(-1, 0, "FATAL", String.Empty,
                                            new FormApplicationException(9999, s, CLASS_NO, methodNo, 2212, "setRepeatItemValue"), null);
                }
                if (itemMapping == null)
                {
                    String s = "itemMapping:null";
                    String methodNo = "115";
                    return new ReturnValues(-1, 0, "FATAL", String.Empty,
                                            new FormApplicationException(9999, s, CLASS_NO, methodNo, 2218, "setRepeatItemValue"), null);
                }
                if (repeatItem == null)
                {
                    String s = "repeatItem:null";
                    String methodNo = "116";
                    return new ReturnValues(-1, 0, "FATAL", String.Empty,
                                            new FormApplicationException(9999, s, CLASS_NO, methodNo, 2224, "setRepeatItemValue"), null);
                }

                String itemName = itemMapping.getItemName(index);
                Group group = repeatItem.getGroupFromName(itemName);
                String groupxpath = group.getXPath();
                String itemxpath = group.getItemXPath(repeatItemIndex);

                // Same path building as getRepeatItemValue, so repeatIndex is zero-based here too.
                String repeatItemXPath = createRepeatItemXPath(groupxpath, itemxpath, repeatIndex);

                // FormData クラス（フォームデータ管理クラス）から、フォームデータ要素処理クラスを取得する
                FormDataElement element = dataStructure.getElement(repeatItemXPath);

                // A missing element is reported with all three indexes and the built XPath, code
                // 9999 and methodNo 117.
                if (element == null)
                {
                    String[] s = {
                                     "index:" + index,
                                     "repeatItemIndex:" + repeatItemIndex,
                                     "repeatIndex:" + repeatIndex,
                                     "XPATH:" + repeatItemXPath
                                 };
                    String methodNo = "117";
                    //データ構成の設定生成は完了していない
                    return new ReturnValues(-1, 0, "FATAL", String.Empty, 
                                            new FormApplicationException(9999, s, CLASS_NO, methodNo, 2245, "setRepeatItemValue"), null);
                }

                // The value goes into the element object returned for that repeat position.
                element.setValue(value);

                // 正常
                return new ReturnValues(0, 0, String.Empty, String.Empty, null, null);
            }
            catch (Exception e)
            {
                // 予期せぬ例外のエラー処理
                return new ReturnValues(-1, 9999, "FATAL", e.Message, e, null);
            }
            finally
            {
                FormeGovLogger.writeEndMessage(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// 構成情報ファイルに設定されている申請書様式ID、申請書様式バージョンをArrayListの配列内に2次元配列として格納し、リターン値として返す。
        /// </summary>
        /// <remarks>
        /// 構成情報ファイルに設定されている申請書様式ID、申請書様式バージョンをArrayListの配列内に2次元配列として格納し、リターン値として返す。
        /// </remarks>
        /// <param name="identifierName">識別情報名</param>
        /// <param name="procName">手続き名</param>
        /// <returns>ReturnValues</returns>
        public ReturnValues getApplyList(string identifierName, string procName)
        {
            FormeGovLogger.writeStartMessage(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);

            try
            {
                // 引数のチェック
                if (String.IsNullOrEmpty(identifierName))
                {
                    String s = "dataStructure:null";
                    String methodNo = "114";
                    return new ReturnValues(-1, 0, "FATAL", String.Empty,
                                            new FormApplicationException(9999, s, CLASS_NO, methodNo, 2278, "getApplyList"), null);
                }

                // 構成情報ファイルから申請書属性情報を取得
                IEnumerable<XElement> applyInfos = XDocument.Load(Directory.GetFiles(AppliCommonUtility.getProcFolderPath(identifierName, procName), "kousei.xml")[0])
                                                       .Element("DataRoot").Element("構成情報").Elements("申請書属性情報");

                // 申請書様式ID、申請書様式バージョンを格納
                ArrayList returnValues = new ArrayList();
                // The file is the first match for 'kousei.xml' in the procedure folder; with no
                // match, indexing [0] throws and the catch returns 9999. Each 申請書属性情報 element
                // under DataRoot/構成情報 becomes one entry, in document order.
                foreach (XElement applyInfo in applyInfos)
                {
                    // Each entry is a two-element List<string>: 申請書様式ID first, then 申請書様式バージョン. A
                    // missing child element throws, and the whole call returns 9999.
                    List<string> formInfo = new List<string>() { applyInfo.Element("申請書様式ID").Value, applyInfo.Element("申請書様式バージョン").Value };
                    returnValues.Add(formInfo);
                }

                // With no 申請書属性情報 elements the list is empty and the status is still 0.
                return new ReturnValues(0, 0, String.Empty, String.Empty, null, returnValues);
            }
            catch (Exception e)
            {
                // 予期せぬ例外のエラー処理
                return new ReturnValues(-1, 9999, "FATAL", e.Message, e, null);
            }
            finally
            {
                FormeGovLogger.writeEndMessage(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// 指定された URL の ItemPath に対応するパスを作成する。<br>
        /// itemxpath:<br>
        /// index:<br>
        /// </summary>
        /// <remarks>
        /// 指定された URL の ItemPath に対応するパスを作成する。<br>
        /// itemxpath:<br>
        /// index:<br>
        /// </remarks>
        /// <param name="itemxpath"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        private String createItemXPath(String itemxpath, int index)
        {
            // Converts the zero-based index to XPath's one-based position, so index 0 gives
            // itemxpath followed by '[1]'.
            return string.Format("{0}[{1}]", itemxpath, index + 1);
        }

        /// <summary>
        /// 指定された URL の RepeatPath に対応するパスを作成する。<br>
        /// groupxpath：グループ XPath の最終形式<br>
        /// itemxpath：Item XPath の最終形式<br>
        /// index：インデックス<br>
        /// </summary>
        /// <remarks>
        /// 指定された URL の RepeatPath に対応するパスを作成する。<br>
        /// groupxpath：グループ XPath の最終形式<br>
        /// itemxpath：Item XPath の最終形式<br>
        /// index：インデックス<br>
        /// </remarks>
        /// <param name="groupxpath">グループXPath</param>
        /// <param name="itemxpath">Item XPath</param>
        /// <param name="index">インデックス</param>
        /// <returns>対応するパス</returns>
        private String createRepeatItemXPath(String groupxpath, String itemxpath, int index)
        {
            // The position applies to the group step, not the item step: the bracket follows
            // groupxpath and the item path comes after the slash.
            return string.Format("{0}[{1}]/{2}", groupxpath, index + 1, itemxpath);
        }

        /// <summary>
        /// 指定された URL のファイルが存在するかを判定する。<br>
        /// file：ファイル
        /// </summary>
        /// <remarks>
        /// 指定された URL のファイルが存在するかを判定する。<br>
        /// file：ファイル
        /// </remarks>
        /// <param name="file">ファイル</param>
        /// <returns>true：存在する false：存在しない</returns>
        private static bool isExists(String file)
        {
            return File.Exists(file);
        }

        /// <summary>
        /// 指定された URL のフォルダが存在するかを判定する。<br>
        /// file：ファイル
        /// </summary>
        /// <remarks>
        /// 指定された URL のフォルダが存在するかを判定する。<br>
        /// file：ファイル
        /// </remarks>
        /// <param name="file">ファイル</param>
        /// <returns>true：存在する false：存在しない</returns>
        private static bool isExistsFolder(String file)
        {
            return Directory.Exists(file);
        }

        /// <summary>
        /// 指定された URL のファイルを OperateDocument を利用して文書化を取得する。<br>
        /// xmlFile：ファイルの URL
        /// </summary>
        /// <remarks>
        /// 指定された URL のファイルを OperateDocument を利用して文書化を取得する。<br>
        /// xmlFile：ファイルの URL
        /// </remarks>
        /// <param name="xmlFile">ファイルの URL</param>
        /// <returns>XML 文書</returns>
        private static XmlDocument parseFile(String xmlFile)
        {
            try
            {
                // readFile supplies the text, so a file with CRLF endings reaches the parser with
                // LF endings and a trailing '\n'.
                return OperateDocument.parse(readFile(xmlFile));
            }
            catch (FileNotFoundException e)
            {
				// A FileNotFoundException rethrown by readFile, meaning the file is absent,
				// becomes 2008. Other read errors have already been wrapped as 2011 by read or
				// readFile.
				String[] s = {
									"filePath:" + xmlFile ,
									"message:" + e.Message
								 };
                String methodNo = "119";
                // ファイルが見つからない
                throw new FormApplicationException(2008, s, CLASS_NO, methodNo, e, "parseFile", 2378);
            }
            catch (XmlException e)
            {
				// Malformed content becomes 3007 with the file path, which is distinct from the
				// 3009 used when parsing string arguments.
				String[] s = {
									"filePath:" + xmlFile ,
									"message:" + e.Message
								 };
                String methodNo = "120";
                // XMLのパースに失敗
                throw new FormApplicationException(3007, s, CLASS_NO, methodNo, e, "parseFile", 2389);
            }
            
        }

        /// <summary> 
        /// 指定された URL のファイルを読み込む。<br>
        /// filePath:ファイルの URL
        /// </summary>
        /// <remarks>
        /// 指定された URL のファイルを読み込む。<br>
        /// filePath:ファイルの URL
        /// </remarks>
        /// <param name="filePath">ファイルの URL</param>
        /// <returns>読み込んだファイル</returns>
        private static String readFile(String filePath)
        {
            try
            {
                return read(filePath);
            }
            catch (FileNotFoundException e)
            {
                // A FileNotFoundException for a path that exists when checked is reported as 2011.
                // If the file is really absent, the original exception is rethrown for parseFile
                // to turn into 2008.
                if (isExists(filePath))
                {
                    String[] s = {
                                     "filePath:" + filePath,
                                     "message:" + e.Message
                                 };
                    String methodNo = "134";
                    // ファイルが読み込めない
                    throw new FormApplicationException(2011, s, CLASS_NO, methodNo, e, "readFile", 2420);
                }
                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// ダイアログ用に指定された URL のファイルを読み込む。<br>
        /// filePath：ファイルの URL
        /// </summary>
        /// <remarks>
        /// ダイアログ用に指定された URL のファイルを読み込む。<br>
        /// filePath：ファイルの URL
        /// </remarks>
        /// <param name="file">ファイルの URL</param>
        /// <returns>読み込んだファイル</returns>
        private static String readFileForDialog(String file)
        {
            try
            {
                return read(file);
            }
            catch (FileNotFoundException e)
            {
                int exceptionMessage;
                // The codes here run the other way from readFile: an existing file gets 2009 and
                // an absent one 2011.
                if (isExists(file))
                {
                    exceptionMessage = 2009;
                }
                else
                {
                    exceptionMessage = 2011;
                }
                String[] s = {
                                 "filePath:" + file,
                                 "message:" + e.Message
                             };
                String methodNo = "135";
                //ファイルの読み込みに失敗
                throw new FormApplicationException(exceptionMessage, s, CLASS_NO, methodNo, e, "readFileForDialog", 2461);
            }
        }

        /// <summary>
        /// 指定された URL のファイルを読み込む。<br>
        /// filePath：ファイルの URL
        /// </summary>
        /// <remarks>
        /// 指定された URL のファイルを読み込む。<br>
        /// filePath：ファイルの URL
        /// </remarks>
        /// <param name="filePath">ファイルの URL</param>
        /// <returns>読み込んだファイル</returns>
        private static String read(String filePath)
        {
            FileStream fileStream = null;
            BufferedStream bufferedStream = null;
            StreamReader sr = null;

            try
            {
                // FileShare.ReadWrite lets the file be opened while other handles have it open for
                // reading or writing.
                fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                bufferedStream = new BufferedStream(fileStream);
                // The text is decoded as UTF-8.
                sr = new StreamReader(fileStream, Encoding.UTF8);

                StringBuilder builder = new StringBuilder();
                String line = null;
                // ReadLine strips '\r\n', '\n' or '\r', and each line is re-terminated with '\n'.
                // So 'a\r\nb' comes back as 'a\nb\n', and an empty file as an empty string.
                while ((line = sr.ReadLine()) != null)
                {
                    builder.Append(line).Append("\n");
                }
                return builder.ToString();
            }
            catch (FileNotFoundException)
            {
                // FileNotFoundException is rethrown unchanged so callers can detect the
                // absent-file case. This catch must stay ahead of the IOException catch because
                // FileNotFoundException derives from IOException.
                throw;
            }
            catch (System.IO.IOException e)
            {
				// Other IOException types, such as a missing directory or a sharing violation,
				// become 2011 with methodNo 125.
				String[] s = {
									"filePath:" + filePath,
									"message:" + e.Message
								 };
                String methodNo = "125";
                // ファイルが読み込めない
                throw new FormApplicationException(2011, s, CLASS_NO, methodNo, e, "read", 2508);
            }
            finally
            {
                // Each of the three objects is disposed only if it was created, so a failure
                // partway through construction still closes whatever was opened.
                if (fileStream != null)
                {
                    fileStream.Dispose();
                }
                if (bufferedStream != null)
                {
                    bufferedStream.Dispose();
                }
                if (sr != null)
                {
                    sr.Dispose();
                }
            }
        }

        /// <summary>
        /// 指定された URL へ、入力された XML を保存する。
        /// </summary>
        /// <remarks>
        /// 指定された URL へ、入力された XML を保存する。
        /// </remarks>
        /// <param name="xmlFile">ファイルの URL</param>
        /// <param name="xmlDoc">XML 文書</param>
        /// <param name="saveBtnFlag">保存ボタンからの保存かどうか</param>
        private static void saveFile(String xmlFile, String xmlDoc, bool saveBtnFlag)
        {
            save(xmlFile, xmlDoc, saveBtnFlag);
        }

        /// <summary>
        /// 指定された URL へ、入力された XML を保存する。<br>
        /// filePath：ファイルパス<br>
        /// xmlDoc：XML 文書
        /// saveBtnFlag：保存ボタンからの保存かどうか[true:保存ボタンからの保存時trueとなる,false:上記以外]
        /// </summary>
        /// <remarks>
        /// 指定された URL へ、入力された XML を保存する。<br>
        /// filePath：ファイルパス<br>
        /// xmlDoc：XML 文書
        /// saveBtnFlag：保存ボタンからの保存かどうか[true:保存ボタンからの保存時trueとなる,false:上記以外]
        /// </remarks>
        /// <param name="filePath">ファイルパス</param>
        /// <param name="xmlDoc">XML 文書</param>
        private static void save(String filePath, String xmlDoc, bool saveBtnFlag)
        {
            BufferedStream bufferedStream = null;

            try
            {
                // 文字列を byte 配列に変換
                Byte[] bytes = System.Text.Encoding.UTF8.GetBytes(xmlDoc.Replace("\r\n", "\n"));
                // The text was normalized to '\n' and encoded as UTF-8 just above, so 'a\r\nb' is
                // written as the three bytes of 'a\nb' with no byte-order mark. FileMode.Create
                // creates the file or truncates an existing one, replacing all old content.
                bufferedStream = new BufferedStream(new FileStream(filePath, FileMode.Create));
                bufferedStream.Write(bytes, 0, bytes.Length);
                // Flushed here so that a write error reaches the catch below; the stream is closed
                // in the finally block.
                bufferedStream.Flush();
                return;
            }
            catch (System.IO.IOException e)
            {
                String[] s = {
                                 "filePath:" + filePath,
                                 "message:" + e.Message
                             };
                String methodNo;
                // saveBtnFlag only chooses the code. true, passed by storeFile, gives 2010 with
                // methodNo 142; false, passed by storeWorkXMLFile and getIdentificationXMLDoc,
                // gives 2011 with methodNo 126.
                if (saveBtnFlag)
                {
                    methodNo = "142";
                    throw new FormApplicationException(2010, s, CLASS_NO, methodNo, e, "save", 2574);
                }
                else
                {
                    methodNo = "126";
                    throw new FormApplicationException(2011, s, CLASS_NO, methodNo, e, "save", 2579);
                }
            }
            finally
            {
                try
                {
                    // Disposing the BufferedStream also disposes the FileStream it wraps. An
                    // IOException from closing is logged, not thrown, so it cannot replace an
                    // exception already on its way out or fail a completed write.
                    if (bufferedStream != null)
                    {
                        bufferedStream.Dispose();
                    }
                }
                catch (System.IO.IOException ex)
                {
                    // 予期せぬ例外のエラー処理
                    FormeGovLogger.writeExceptionMessage(typeof(XMLDataAppli).Name, System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                }
            }
        }

        /// <summary>
        /// アプリケーションの初期化の作成を行う。<br>
        /// identifierName<br>
        /// procNames<br>
        /// </summary>
        /// <remarks>
        /// アプリケーションの初期化の作成を行う。<br>
        /// identifierName<br>
        /// procNames<br>
        /// </remarks>
        /// <param name="identifierName">識別情報名</param>
        /// <param name="procNames">手続・申請書様式名</param>
        private void initialize(String identifierName, String[] procNames)
        {
            // 作業用フォルダを確認する
            createWorkFolderFile();

            // 識別情報・手続フォルダのチェックを行う
            CheckIdentifierProcClass check = new CheckIdentifierProcClass();
            // createWorkFolderFile runs first and sets workFolderPath. The identifier and
            // procedure folder check follows, and either step throws on failure.
            check.checkIdentifierProc(identifierName, procNames);
        }

        /// <summary>
        /// 手続・申請書様式用のフォルダを取得する。<br>
        /// </summary>
        /// <remarks>
        /// 手続用以下のフォルダを取得する。<br>
        /// </remarks>
        /// <param name="identifierName"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        private String getWorkFolderPath(String identifierName, int index)
        {
            // Requires workFolderPath from createWorkFolderFile and procNames set by the caller.
            // index picks the procedure, and each of the three parts goes through addFileSeparator
            // before they are concatenated.
            return AppliCommon.addFileSeparator(workFolderPath) +
                    AppliCommon.addFileSeparator(identifierName) +
                                AppliCommon.addFileSeparator(procNames[index]);
        }

        /// <summary>
        /// 前回実行した 作業用フォルダ作成フォルダ情報ファイル が存在するかを調べます。<br>
        /// </summary>
        /// <remarks>
        /// 前回実行した 作業用フォルダ作成フォルダ情報ファイル が存在するかを調べます。<br>
        /// 存在　true 存在しない false<br>
        /// </remarks>
        /// <returns>前回実行した 作業用フォルダ作成フォルダ情報ファイル が存在するかを調べます</returns>
        private bool existsCPInstFolderInfoFile()
        {
            // The path comes from getCPInstFolderFilePath and is logged at debug level; only its
            // existence is tested, and the file is not opened.
            String path = getCPInstFolderFilePath();

            StringBuilder builder = new StringBuilder();
            FormeGovLogger.writeDebugMessage(builder.Append("CPInstPath: ").Append(path).ToString());
            return isExists(path);
        }

        /// <summary>
        /// 前回実行した 作業用フォルダ作成フォルダ情報ファイル を読み込み作業用フォルダ情報ファイルから作業用フォルダのパスを取得する。<br>
        /// </summary>
        /// <remarks>
        /// 前回実行した 作業用フォルダ作成フォルダ情報ファイル を読み込み作業用フォルダ情報ファイルから作業用フォルダのパスを取得する。<br>
        /// </remarks>
        /// <returns>作業用フォルダのパス</returns>
        private String readCPInstFolderFile()
        {
            String path = getCPInstFolderFilePath();

            try
            {
                // read keeps the trailing '\n', so the returned text ends with a newline. An
                // absent file becomes 2011 with methodNo 141, and other read errors arrive as 2011
                // from read.
                return read(path);
            }
            catch (FileNotFoundException e)
            {
                String s = "message:" + e.Message;
                String methodNo = "141";
                //ファイルが読み込めない
                throw new FormApplicationException(2011, s, CLASS_NO, methodNo, e, 2664, "readCPInstFolderFile");
            }
        }

        /// <summary>
        /// HOMEパス取得メソッド<br>
        /// </summary>
        /// <remarks>
        /// HOMEパス取得メソッド<br>
        /// </remarks>
        /// <returns>作業用フォルダ作成フォルダのパス</returns>
        private String getCPInstFolderFilePath()
        {
            // The HOMEPATH value is expanded and given a trailing separator, then passed through
            // addWritablePath, and CPInstFolderFile.FILENAME is appended.
            return AppliCommon.addWritablePath(AppliCommon.addFileSeparator(getSystemProperty(HOMEPATH))) + CPInstFolderFile.FILENAME;
        }

        /// <summary>
        /// 環境変数の取得
        /// </summary>
        /// <remarks>
        /// 環境変数の取得
        /// </remarks>
        /// <param name="KEY">環境変数名</param>
        /// <returns>環境変数名に対応する文字列</returns>
        private String getSystemProperty(String KEY)
        {
            // ExpandEnvironmentVariables replaces each %NAME% with that variable's value and
            // leaves unknown names and text without % unchanged. KEY is therefore the text to
            // expand, and a bare name comes back as is.
            return Environment.ExpandEnvironmentVariables(KEY);
        }

        /// <summary>
        /// 作業用フォルダの存在を確認し、アプリケーション内の作業用フォルダに設定する。<br>
        /// </summary>
        /// <remarks>
        /// 作業用フォルダの存在を確認し、アプリケーション内の作業用フォルダに設定する。<br>
        /// </remarks>
        private void createWorkFolderFile()
        {
            // CLIENT_WORK_FOLDER must be non-null and name an existing directory. Otherwise 1002
            // is thrown, and workFolderPath keeps its previous value.
            String WorkFolderPath = AppliCommonUtility.CLIENT_WORK_FOLDER;
            if (WorkFolderPath == null || (!isExistsFolder(FileInfoUtill.GetFileInfoInstance(WorkFolderPath))))
            {
                String s = "workfolderPath:" + WorkFolderPath;
                String methodNo = "071";
                throw new FormApplicationException(1002, s, CLASS_NO, methodNo, 2704, "createWorkFolderFile");
            }
            // アプリケーション内の作業用フォルダにセット
            workFolderPath = WorkFolderPath;
        }

        /// <summary>
        /// 指定された URL のフォルダが存在するかを判定する。<br>
        /// file：ファイル
        /// </summary>
		/// <remarks>
		/// 指定された URL のフォルダが存在するかを判定する。<br>
		/// file：ファイル
		/// </remarks>
        /// <param name="file">ファイル</param>
        /// <returns>true：存在する false：存在しない</returns>
        private static bool isExistsFolder(FileInfo file)
        {
            // Tests the FileInfo's FullName, so a relative path is resolved against the current
            // directory. A FileInfo naming a directory works here because only its name is used.
            return Directory.Exists(file.FullName);
        }
    }
}
