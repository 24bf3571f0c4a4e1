/*
 * Loads a saved application data file into a form-state object and reports the outcome as one of
 * the message strings declared here. LoadProc first prepares work data and imports the file
 * through FileManageAppli. It then applies the configuration entries in two passes: first the
 * entries mapped to "kousei.xml" together with their dummy-variable files, then all other entries.
 * Finally it asks the service whether the data may be used. Each step's integer code becomes a
 * message through checkLoadResult or the final mapping, and the calling form treats only
 * READ_SUCCESS as success. The two cloud methods hand their work straight to a new
 * FileManageAppli.
 */
using System;
using zentaLio.bean;
using System.Linq;
using zentaLio.application.windsys;
using System.Collections.Generic;

namespace zentaLio
{
    /// <summary>
    /// MacCatalystの申請データ呼び出しフォーム・共通処理クラス
    /// </summary>
    public class LoadApplicationCommon : AbstractAppli
    {
        /// <summary>
        /// The calling form compares LoadProc's return value with this field by value, so this is
        /// the only message that counts as a successful load.
        /// </summary>
        public readonly string READ_SUCCESS = "正常に読み込みました。";
        /** 認証できませんでした。 */
        public readonly string AUTH_FAILED_MESSAGE = "認証できませんでした。";
        public readonly string BAN_CHARACTER_MESSAGE = "ファイル名に使用できない文字が使用されています。";
        /** ファイル名を指定して下さい。 */
        public readonly string FILENAME_SELECT_MESSAGE = "ファイル名を指定してください。";

        /** ファイルパスは256文字以下で指定して下さい。 */
        public readonly string FILEPATH_NUMBER_MESSAGE = "ファイルパスを256文字以下で指定してください。";
        /** ファイルが存在しません。 */
        public readonly string FILE_NOTEXIST_MESSAGE = "ファイルが存在しません。";

        /** パスワードが規定の桁数ではありません。 */
        public readonly string PASSWORD_DIGIT_MESSAGE = "パスワードは8桁以上で入力してください。";

        /** 読込処理に失敗しました。 */
        public readonly string READ_FAIL_MESSAGE = "読込処理に失敗しました。";

        /** 読み込みした申請データは受付期間外の手続です。 */
        public readonly string READ_FAIL_NOT_USE_NOW = "読み込みした申請データは受付期間外の手続です。";

        /** 読み込みした申請データは現在使用できません。申し訳ございませんが、もう一度手続検索からやり直して下さい。 */
        public readonly string READ_FAIL_NOT_USE_ALREADY = "読み込みした申請データは現在使用できません。申し訳ございませんが、もう一度手続検索からやり直して下さい。";

        /** 読み込みした申請データは様式バージョンが最新ではありません。申し訳ございませんが、もう一度手続検索からやり直して下さい。 */
        public readonly string READ_FAIL_OLD = "読み込みした申請データは様式バージョンが最新ではありません。申し訳ございませんが、もう一度手続検索からやり直して下さい。";

        /** 読み込みした申請データは署名されていないため、署名追加は行えません。 */
        public readonly string READ_FAIL_NOT_SIGN = "読み込みした申請データは署名されていないため、署名追加は行えません。";

        /** 読み込みした申請データは署名されています。[署名を追加する場合]を選択し読込ボタンを押してください。 */
        public readonly string READ_FAIL_ALREADY_SIGN = "読み込みした申請データは署名されています。[署名を追加する場合]を選択し読込ボタンを押してください。";

        /// <summary>
        /// 保存データを選択するとき
        /// </summary>
        public List<FileManageAppli.CloudSavedDataEntry> getCloudDataList(IWebBrowserEx webBrowser)
        {
            // A new FileManageAppli is created on every call, so no state is kept in this class
            // between listing and downloading.
            FileManageAppli fileManageAppli = new FileManageAppli();
            return fileManageAppli.getCloudDataList(webBrowser);
        }
        /// <summary>
        /// Downloads the named cloud entry through FileManageAppli and returns its bool outcome
        /// unchanged.
        /// </summary>
        public bool getCloudDownlordData(IWebBrowserEx webBrowser, string fileName)
        {
            FileManageAppli fileManageAppli = new FileManageAppli();
            return fileManageAppli.getCloudDownlordData(webBrowser, fileName);
        }

        /// <summary>
        /// 申請データの読込処理を行う
        /// </summary>
        /// <param name="confInfoData">フォーム情報保持クラス</param>
        /// <param name="folderPath">読込ファイルのフォルダパス</param>
        /// <param name="fileName">読込ファイル名</param>
        /// <param name="password">パスワード</param>
        /// <returns>処理結果メッセージ</returns>
        public string LoadProc(ConfInfoDataBean confInfoData, string folderPath, string fileName, string password, IWebBrowserEx webBrowser, Boolean checkAddSign)
        {
            // Starts as the generic failure message, so every early return, and every status code
            // not mapped below, yields READ_FAIL_MESSAGE unless a later step overwrites it.
            string result = READ_FAIL_MESSAGE;

            InitWorkDataClass initWorkDataClass = new InitWorkDataClass();
            ReturnValues returnValues = initWorkDataClass.initWorkData();
            // Any non-zero status from the work data setup stops the load before the file is read;
            // the cause is logged, not shown to the user.
            if (returnValues.procStatus != 0)
            {
                FormeGovLogger.writeExceptionMessage("LoadApplication", "LoadProc", returnValues.cause);
                return result;
            }

            // The same instance serves the import and every load call below.
            FileManageAppli fileManageAppli = new FileManageAppli();

            // インポート済みデータの取得
            returnValues = fileManageAppli.importAppliData("kousei.xml", folderPath, fileName, password);

            // 読込みに失敗した場合は終了
            if (returnValues.procStatus != 0)
            {
                FormeGovLogger.writeExceptionMessage("LoadApplication", "LoadProc", returnValues.cause);
                return result;
            }

            // 構成ファイル辞書、ユニークキー取得
            Dictionary<string, string> confFileStrDic = (Dictionary<string, string>)returnValues.others[0];
            // The identifier is stored right after the import and before any configuration file is
            // applied, so a later failure still leaves the key the form uses to delete the work
            // data.
            confInfoData.identifierName = (string)returnValues.others[1];

            // kousei.xmlの値を反映させる処理
            foreach (var pairKousei in confFileStrDic.Where(x => x.Value.Equals("kousei.xml")).ToList())
            {
                // ToList above takes a snapshot of the matching entries, so the loop walks a fixed
                // list, and every "kousei.xml" entry is applied before any other entry.
                string key = pairKousei.Key;
                string value = pairKousei.Value;

                // 構成ファイル読込処理
                int resultVal = fileManageAppli.loadConfFile(confInfoData, key, value, checkAddSign);
                // checkLoadResult writes a specific message into result only when it returns
                // false; on code 0, result keeps its initial value.
                if (!checkLoadResult(resultVal, ref result))
                {
                    return result;
                }

                // ダミー変数付きファイル読込処理
                if (confInfoData.dummyConfFileDic.ContainsKey(key))
                {
                    // Dummy-variable files registered for this key are merged after the key's own
                    // configuration file, and the first failing file ends the whole load.
                    foreach (string encDummyFilePath in confInfoData.dummyConfFileDic[key])
                    {
                        resultVal = fileManageAppli.loadDummyConfFileAfterMerge(confInfoData, key, encDummyFilePath, checkAddSign);
                        if (!checkLoadResult(resultVal, ref result))
                        {
                            return result;
                        }
                    }
                }
            }

            // kousei.xml以外の値を反映させる処理
            foreach (var pairKousei in confFileStrDic.Where(x => !x.Value.Equals("kousei.xml")).ToList())
            {
                string key = pairKousei.Key;
                // Entries mapped to anything other than "kousei.xml" go through the before-merge
                // loader, and only after all "kousei.xml" entries have been handled.
                int resultVal = fileManageAppli.loadDummyConfFileBeforeMerge(confInfoData, key);
                if (!checkLoadResult(resultVal, ref result))
                {
                    return result;
                }
            }

            // checkUsefulData takes the add-signature choice as the string "1" when checked and
            // "0" otherwise.
            string checkAddSignFlag = "0";
            if (checkAddSign) checkAddSignFlag = "1";

            string exclusionIdentifier = string.Empty; //新規作成時、restoreは設Empty
            int checkResultCode = fileManageAppli.checkUsefulData(webBrowser, confInfoData, checkAddSignFlag, exclusionIdentifier);
            // Only the codes 0, 1, -2, -3 and -4 are mapped; any other code, for example -1 or 2,
            // returns the initial READ_FAIL_MESSAGE.
            if (checkResultCode == 0)
            {
                result = READ_SUCCESS;
            }
            else if (checkResultCode == 1)
            {
                result = AUTH_FAILED_MESSAGE;
            }
            else if (checkResultCode == -2)
            {
                result = READ_FAIL_NOT_USE_NOW;
            }
            else if (checkResultCode == -3)
            {
                result = READ_FAIL_NOT_USE_ALREADY;
            }
            else if (checkResultCode == -4)
            {
                result = READ_FAIL_OLD;
            }
            return result;
        }

        /// <summary>
        /// 構成ファイル、ダミー変数付きファイル読込みの結果内容を判定し、メッセージを格納する
        /// </summary>
        /// <param name="result">返却値</param>
        /// <param name="resultStr">処理結果文字列</param>
        /// <returns>true：正常, false：異常</returns>
        private bool checkLoadResult(int result, ref string resultStr)
        {
            // 取得した値で使用可能、または警告の場合
            if (result == 0)
            {
                // Code 0 covers both usable values and the warning case, and lets the caller
                // continue.
                return true;
            }
            // 読み込み失敗
            else if (result == -1)
            {
                resultStr = READ_FAIL_MESSAGE;
                return false;
            }
            // 署名ファイル読込みエラー
            else if (result == -2)
            {
                // Code -2 maps to the unsigned-data message and -3 below to the already-signed
                // message; going by their texts, the two cover a mismatch between the data's
                // signature state and the add-signature choice.
                resultStr = READ_FAIL_NOT_SIGN;
                return false;
            }
            // 署名ファイル読込みエラー
            else if (result == -3)
            {
                resultStr = READ_FAIL_ALREADY_SIGN;
                return false;
            }
            else
            {
                // Codes other than 0, -1, -2 and -3 fail without touching resultStr. In LoadProc
                // that leaves READ_FAIL_MESSAGE, because successful checks never overwrite it; for
                // example, a code of -5 makes LoadProc return READ_FAIL_MESSAGE.
                return false;
            }
        }
    }
}
