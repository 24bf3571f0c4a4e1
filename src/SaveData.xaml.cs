/*
 * A popup that collects a folder, a file name and an optional password for saving application
 * data, checks the input and passes it to SaveDataCommon.SaveProc. The constructor validates its
 * arguments, builds a two-column grid of application file names, attached document names and data
 * size, and loads or creates a hidden settings XML that holds the last chosen save folder.
 * cloudSaveFlag, set by the constructor and the radio buttons, decides whether an empty folder
 * falls back to the client work folder and whether local folder and file checks run. On success
 * the popup closes with OK and opens SaveDataDone; errors go through setErrorMessage to both
 * message areas. Choosing a folder writes it back to the settings XML so the next popup prefills
 * it.
 */
using CommunityToolkit.Maui.Extensions;
using zentaLio.application.common;
using zentaLio.application.windsys;
using zentaLio.bean;
using zentaLio.Properties;
using zentaLio.shim;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Maui.Views;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;
using System.Xml.Linq;

namespace zentaLio
{
    public partial class SaveData : Popup<UIResult>
    {
        /// <summary>
        /// Helper shared by every handler; it supplies the message texts, the data size, the zip
        /// extension handling and the save itself.
        /// </summary>
        private SaveDataCommon com = new SaveDataCommon();
        private List<ApplicationFileBean> applicationFileBeanList;
        private string identifier;
        private bool myPageFlag;
        /// <summary>
        /// Starts as an empty document and is replaced by the file contents in the constructor and
        /// again in BtnChangeSavePath_Click before each write.
        /// </summary>
        private XDocument saveDataManageXmlDoc = new XDocument();
        /// <summary>
        /// The settings file lives in the client manage folder; the constructor creates it on first
        /// use, so later handlers can expect it to exist.
        /// </summary>
        private string clientSettingsPath = Path.Combine(AppliCommonUtility.CLIENT_MANAGE_FOLDER, SAVE_DATA_INFO_MANAGE);

        private IWebBrowserEx webBrowser;

        private const string SAVE_DATA_INFO_MANAGE = "clientSettings.xml";
        /// <summary>
        /// Element names of the settings XML: the root TAG_APP_SAVE_DATA holds a single
        /// TAG_SAVE_DATA_PATH element whose text is the folder path.
        /// </summary>
        private const string TAG_APP_SAVE_DATA      = "申請データ保存";
        private const string TAG_SAVE_DATA_PATH     = "保存先フォルダパス";

        /// <summary>
        /// True means cloud save; it turns false when sendDataFlag is set or the local radio button
        /// is chosen, and both save handlers read it.
        /// </summary>
        private bool cloudSaveFlag = true;
        private bool sendDataFlag;

        public SaveData(string identifierName, List<ApplicationFileBean> applicationFileBeanList, bool myPageFlag, IWebBrowserEx webBrowser, bool sendDataFlag = false)
        {
            InitializeComponent();
            this.webBrowser = webBrowser;
            CanBeDismissedByTappingOutsideOfPopup = false;
            this.sendDataFlag = sendDataFlag; //全映対応

            // A null list and an empty list are rejected alike with code 4001, before any part of
            // the grid is built.
            if (applicationFileBeanList == null || applicationFileBeanList.Count == 0)
            {
                throw new FormApplicationException(4001, "applicationFileBeanList:null", com.CLASS_NO, "001");
            }

            // A whitespace-only identifier counts as missing, because SaveProc later needs it to
            // find the data.
            if (string.IsNullOrWhiteSpace(identifierName))
            {
                throw new FormApplicationException(4001, "identifierName:null", com.CLASS_NO, "002");
            }

            //（１）端末ごとの分岐処理（共通）
            chk_Pc.IsVisible = true; // Windows
            // Only the PC input block is shown; the phone block stays hidden.
            chk_Sp.IsVisible = false; // iPhone/Android

            // The PC password box shares the CustomEntry text handler.
            tbPassword_Pc.TextChanged += CustomEntry.OnTextChanged;

            //アップロードファイルとパスワード設定の保存対象の申請データファイルのサイズを取得する
            string strTargetDataSize = com.GetAppDataSize(identifierName);

            // Names from all beans are flattened into two lists in bean order, so the grid shows
            // one row per name.
            List<string> lstApplicationName = new List<string>();
            List<string> lstAttachedDocName = new List<string>();

            foreach (ApplicationFileBean applicationFileBean in applicationFileBeanList)
            {
                lstApplicationName.AddRange(applicationFileBean.applicationNameList);
                lstAttachedDocName.AddRange(applicationFileBean.attachedDocNameList);
            }

            // rowNumber is the next free grid row; value labels go in column 1 while each heading
            // sits in column 0 at the row where its group starts.
            int rowNumber = 0;
            var label = getTableLayoutLabel(com.APPLICATION_FILENAME, true);
            // Mac / PC用
            tlpApplyInfo_Pc.Add(label, 0, 0);// 列, 行

            foreach (string applicationName in lstApplicationName)
            {
                var label2 = getTableLayoutLabel(applicationName, false);
                // Mac / PC用
                tlpApplyInfo_Pc.Add(label2, 1, rowNumber);
                rowNumber++;
            }

            // The heading spans its whole group, e.g. three application names fill rows 0 to 2 and
            // the heading spans those three rows.
            if (lstApplicationName.Count > 1)
            {
                tlpApplyInfo_Pc.SetRowSpan(label, lstApplicationName.Count);
            }

            // The attached document group is added only when it has entries; with three
            // application names its heading starts at row 3.
            if (lstAttachedDocName.Count > 0)
            {
                var labelAttachedDoc = getTableLayoutLabel(com.ATTACHED_FILENAME, true);

                tlpApplyInfo_Pc.Add(labelAttachedDoc, 0, rowNumber);

                foreach (string AttachedDocName in lstAttachedDocName)
                {
                    var labelAttachedDoc2 = getTableLayoutLabel(AttachedDocName, false);

                    tlpApplyInfo_Pc.Add(labelAttachedDoc2, 1, rowNumber);
                    rowNumber++;
                }

                if (lstAttachedDocName.Count > 1)
                {
                    tlpApplyInfo_Pc.SetRowSpan(labelAttachedDoc, lstAttachedDocName.Count);
                }
            }
            //個人設定ファイルが存在する場合は保存先フォルダの情報を取得する
            if (File.Exists(clientSettingsPath))
            {
                FileInfo fi = new FileInfo(clientSettingsPath);
                // The settings file is re-hidden on every open, which also covers the case where a
                // folder selection left it visible.
                if ((fi.Attributes & FileAttributes.Hidden) != FileAttributes.Hidden)
                {
                    fi.Attributes |= FileAttributes.Hidden;
                }
                saveDataManageXmlDoc = XDocument.Load(clientSettingsPath);
                // Expects the root and path elements that the else branch writes when it creates
                // the file.
                string strSavePath = saveDataManageXmlDoc.Element(TAG_APP_SAVE_DATA).Element(TAG_SAVE_DATA_PATH).Value;

                // An empty stored path leaves the folder box at its default text.
                if(!string.IsNullOrEmpty(strSavePath))
                {
                    tbSavePath_Pc.Text = strSavePath;
                }

            }
            else
            {
                // First run: an XML with an empty path element is saved, then hidden; the
                // attribute can only be set once the file exists.
                XDocument doc = new XDocument(new XDeclaration("1.0", "utf-8", "true"), new XElement(TAG_APP_SAVE_DATA, new XElement(TAG_SAVE_DATA_PATH)));
                doc.Save(clientSettingsPath);
                FileInfo fileInfo = new FileInfo(clientSettingsPath);
                fileInfo.Attributes = fileInfo.Attributes | FileAttributes.Hidden;
            }

            // The size row goes after all name rows, e.g. two application names and one attached
            // document put it at row 3.
            var label3  = getTableLayoutLabel(com.APPLICATION_DATASIZE, true);
            tlpApplyInfo_Pc.Add(label3, 0, rowNumber);

            var label4 = getTableLayoutLabel(strTargetDataSize, false);
            tlpApplyInfo_Pc.Add(label4, 1, rowNumber);

            // Kept for the save handlers, which pass these values on to SaveProc and SaveDataDone.
            identifier = identifierName;
            this.applicationFileBeanList = applicationFileBeanList;
            this.myPageFlag = myPageFlag;

            //基本的に逓倍は無いため自動フォーカス付け設定
            tbFileName_Pc.Loaded += TbSavePath_Loaded;

            //ページの幅調整（共通）
            SaveDataFrame.Margin = new Thickness(0, 27, 0, 0);
            // Desktop size; ResetLayoutForPhone switches the popup and frame to 400 by 700.
            WidthRequest = 800;
            HeightRequest = 510;

            // When sending, cloud save is not offered: the cloud radio button is disabled and
            // cleared, local save is selected on both layouts with its panel shown, and the flag
            // matches.
            if (this.sendDataFlag)
            {
                //送信チェック対応2026
                chk_RadioButton1_Pc.IsEnabled = false;
                chk_RadioButton1_Pc.IsChecked = false;
                chk_RadioButton2_Pc.IsChecked = true;
                localPc_Pc.IsVisible = true;

                chk_RadioButton1_Sp.IsEnabled = false;
                chk_RadioButton1_Sp.IsChecked = false;
                chk_RadioButton2_Sp.IsChecked = true;
                localPc_Sp.IsVisible = true;

                cloudSaveFlag = false;
            }

        }

        //ページの幅調整（UI）
        private void ResetLayoutForPhone()
        {
            // Sets the popup and its frame to the same portrait size so the frame fills the popup.
            WidthRequest = 400;
            HeightRequest = 700;
            SaveDataFrame.WidthRequest = 400; // 400に設定
            SaveDataFrame.HeightRequest = 700;
        }

        private async void Strage_Change_Click(object sender, EventArgs e)
        {
            // Clears any earlier error on both layouts, since it may refer to the storage choice
            // that is being changed.
            tbErrorMessageArea_Pc.Text = string.Empty;
            tbErrorMessageArea_Pc.BackgroundColor = Colors.White;

            tbErrorMessageArea_Sp.Text = string.Empty;
            tbErrorMessageArea_Sp.BackgroundColor = Colors.White;

            // Only the PC radio buttons are read; either choice clears the file name, password and
            // password checkbox so that input for one storage target is not carried over to the
            // other.
            if (chk_RadioButton2_Pc.IsChecked)
            {
                tbFileName_Pc.Text = string.Empty;
                tbPassword_Pc.Text = string.Empty;
                cbPassword_Pc.IsChecked = false;

                localPc_Pc.IsVisible = true;
                cloudSaveFlag = false;

            } else if (chk_RadioButton1_Pc.IsChecked)
            {
                tbFileName_Pc.Text = string.Empty;
                tbPassword_Pc.Text = string.Empty;
                cbPassword_Pc.IsChecked = false;

                localPc_Pc.IsVisible = false;
                cloudSaveFlag = true;
            }
        }

        /// <summary>
        /// ファイル名にフォーカスを当てる（PCのみ使用）
        /// </summary>
        private void TbSavePath_Loaded(object sender, EventArgs e)
        {
            // Runs on Loaded because the entry can take focus only once it is on screen.
            tbFileName_Pc.Focus();
        }
    
        /// <summary>
        /// パスワードのチェックボックス有効無効
        /// </summary>
        private void CbPassword_CheckedChanged(object sender, EventArgs e)
        {
            //パソコンの場合
            if (cbPassword_Pc.IsChecked)
            {
                // Each password box is enabled only while its checkbox is ticked; both layouts are
                // updated on every change, whichever checkbox raised it.
                tbPassword_Pc.IsEnabled = true;
            }
            else
            {
                tbPassword_Pc.IsEnabled = false;
            }

            //スマホ・タブレットの場合
            if (cbPassword_Sp.IsChecked)
            {
                tbPassword_Sp.IsEnabled = true;
            }
            else
            {
                tbPassword_Sp.IsEnabled = false;
            }
        }

        /// <summary>
        /// キャンセルボタン押下
        /// </summary>
        private async void BtnCancel_Click(object sender, EventArgs e)
        {
            // Closes without saving; the caller sees Canceled.
            await CloseAsync(UIResult.Canceled);
        }

        /// <summary>
        /// 保存ボタン押下
        /// </summary>
        private async void BtnSave_Click(object sender, EventArgs e)
        {
            try
            {
                // Validation order: folder, file name, forbidden characters, password, folder
                // existence, file existence, path length; the first failure shows its message and
                // returns, and the finally block still hides the loading layout.
                tbErrorMessageArea_Pc.Text = string.Empty;
                tbErrorMessageArea_Pc.BackgroundColor = Colors.White;

                //保存先未入力
                if (string.IsNullOrWhiteSpace(tbSavePath_Pc.Text))
                {

                    // With no folder entered, cloud save writes the client work folder into the
                    // box, and that path then goes to SaveProc and SaveDataDone; local save
                    // reports the missing folder instead.
                    if(cloudSaveFlag)//入力していないかつクラウド保存の時はクライアントワークフォルダ
                    {
                        tbSavePath_Pc.Text = AppliCommonUtility.CLIENT_WORK_FOLDER;
                    }
                    else if(!cloudSaveFlag)
                    {
                        setErrorMessage(com.SAVE_PLACE_MESSAGE);
                        return;
                    }
                }

                //ファイル名未入力
                if (string.IsNullOrWhiteSpace(tbFileName_Pc.Text))
                {
                    setErrorMessage(com.FILENAME_INPUT_MESSAGE);
                    return;
                }

                // ファイルパスに含まれる禁止文字チェック
                char[] invalid = Path.GetInvalidFileNameChars();
                // Only the file name is checked against the forbidden characters; the folder text
                // is checked by the existence tests below.
                if (tbFileName_Pc.Text.IndexOfAny(invalid) >= 0)
                {
                    setErrorMessage(com.BAN_CHARACTER_MESSAGE);
                    return;
                }

                //パスワードチェックボックスにチェックが入っているがパスワード未入力の場合保存失敗メッセージ表示
                if (cbPassword_Pc.IsChecked && string.IsNullOrWhiteSpace(tbPassword_Pc.Text))
                {
                    setErrorMessage(com.PASSWORD_INPUT_MESSAGE);
                    return;
                }

                //パスワードチェックボックスにチェックが入っているがパスワードの桁数が足りていない場合パスワードの桁数不足メッセージを表示
                if (cbPassword_Pc.IsChecked && tbPassword_Pc.Text.Length < 8)
                {
                    // Runs after the empty check, so Text is not null here; a 7-character password
                    // is rejected and one of 8 is accepted.
                    setErrorMessage(com.PASSWORD_DIGIT_MESSAGE);
                    return;
                }

                //保存先の存在しないディレクトリを指定
                if (!cloudSaveFlag && !Directory.Exists(tbSavePath_Pc.Text))
                {
                    // The folder is checked only for local saves, because the cloud path is not a
                    // folder the user picked.
                    setErrorMessage(com.DIRECTORY_NOTEXISTS);
                    return;
                }

                //入力したファイル名に拡張子を追加する（ファイルの存在チェックのため）
                tbFileName_Pc.Text = com.AddZipExtension(tbFileName_Pc.Text);

                //ファイル存在チェック
                if (!cloudSaveFlag && File.Exists(Path.Combine(tbSavePath_Pc.Text, tbFileName_Pc.Text)))
                {
                    //「保存先に指定したフォルダにすでに同じファイルが存在するため保存できません」
                    setErrorMessage(com.FILE_ALREADY_EXISTS);
                    // The check uses the name after the zip extension is added, so it matches the
                    // file SaveProc would write.
                    return;
                }

                //次に、ファイルパスの文字数チェックを行う。
                //パス文字列長 = 保存先文字列長 + 区切り文字（フォルダ）1文字 + ファイル名 + 拡張子  をチェックする。
                int FilePathMaxLength = int.Parse(zentaLioCommonResources.FilePathMaxLength);  
                // The length includes the separator that Path.Combine adds, e.g. folder "C:\data"
                // and file "a.zip" give "C:\data\a.zip", 13 characters, compared with the limit
                // read from resources on each click.
                int FilePathLength = Path.Combine(tbSavePath_Pc.Text, tbFileName_Pc.Text).Length;//ファイルパスの文字数
                if (FilePathLength > FilePathMaxLength)
                {
                    setErrorMessage(com.FILEPATHLENGTH_MAXOVER);
                    return;
                }
                // With the checkbox off, SaveProc gets null instead of the text still in the box.
                string passwordText = String.Empty;
                if (cbPassword_Pc.IsChecked)
                {
                   passwordText = tbPassword_Pc.Text;
                }
                else
                {
                    passwordText = null;
                }
                //保存ボタンを押下後、ローディング画面を表示
                popupWaitingLayout.IsVisible = true;

                //少し遅延を持たせ、描画を強制更新
                await Task.Delay(100);
                //全映対応保存に送信内容を追加
                ReturnValues retVal = await com.SaveProc(identifier, tbSavePath_Pc.Text, tbFileName_Pc.Text, passwordText, myPageFlag, webBrowser, cloudSaveFlag);

                //成功した場合「保存完了メッセージ」を表示して、自身を閉じ、親の申請データ保存画面を閉じる
                if (retVal.procStatus == 0)
                {
                    // A procStatus of 0 means success: this popup closes first, then SaveDataDone
                    // gets the same path, name, password setting and flags and is shown on the
                    // main page if there is one.
                    await CloseAsync(UIResult.OK);

                    var popup = new SaveDataDone(applicationFileBeanList, cbPassword_Pc.IsChecked, tbSavePath_Pc.Text, tbFileName_Pc.Text, myPageFlag, cloudSaveFlag);

                    var page = MauiCompat.MainPage;
                    if (page != null)
                        await MauiCompat.ShowPopupResultAsync(page, popup);
                }
                else //失敗した場合アラートメッセージを表示する
                {
                    // Any other status keeps the popup open with the save failure message, so the
                    // user can change the input and try again.
                    setErrorMessage(com.SAVE_FAIL_MESSAGE);
                }
            }
            catch (FormApplicationException ex)
            {
                // Application exceptions carry an error code that selects the message; any other
                // exception shows message 9999.
                FormeGovLogger.writeExceptionMessage("SaveData", "BtnSave_Click", ex);

                setErrorMessage(MessageUtil.getMessage(ex.getErrorCode()));

            }
            catch (Exception ex)
            {
                FormeGovLogger.writeExceptionMessage("SaveData", "BtnSave_Click", ex);

                setErrorMessage(MessageUtil.getMessage(9999));

            }
            finally
            {
                //ローディング画面を非表示
                popupWaitingLayout.IsVisible = false;
            }
        }

        /// <summary>
        /// Same checks and order as the PC handler, but on the phone controls and with no loading
        /// layout; exceptions are logged under the same class and method names as the PC handler.
        /// </summary>
        private async void BtnSave_Click_Sp(object sender, EventArgs e)
        {
            try
            {
                tbErrorMessageArea_Sp.Text = string.Empty;
                tbErrorMessageArea_Sp.BackgroundColor = Colors.White;

                //保存先未入力
                if (string.IsNullOrWhiteSpace(tbSavePath_Sp.Text))
                {
                    if (cloudSaveFlag)//入力していないかつクラウド保存の時はクライアントワークフォルダ
                    {
                        tbSavePath_Sp.Text = AppliCommonUtility.CLIENT_WORK_FOLDER;
                    }
                    else if (!cloudSaveFlag)
                    {
                        setErrorMessage(com.SAVE_PLACE_MESSAGE);
                        return;
                    }
                } 

                //ファイル名未入力
                if (string.IsNullOrWhiteSpace(tbFileName_Sp.Text))
                {
                    setErrorMessage(com.FILENAME_INPUT_MESSAGE);
                    return;
                }

                // ファイルパスに含まれる禁止文字チェック
                char[] invalid = Path.GetInvalidFileNameChars();
                if (tbFileName_Sp.Text.IndexOfAny(invalid) >= 0)
                {
                    setErrorMessage(com.BAN_CHARACTER_MESSAGE);
                    return;
                }

                //パスワードチェックボックスにチェックが入っているがパスワード未入力の場合保存失敗メッセージ表示
                if (cbPassword_Sp.IsChecked && string.IsNullOrWhiteSpace(tbPassword_Sp.Text))
                {
                    setErrorMessage(com.PASSWORD_INPUT_MESSAGE);
                    return;
                }

                //パスワードチェックボックスにチェックが入っているがパスワードの桁数が足りていない場合パスワードの桁数不足メッセージを表示
                if (cbPassword_Sp.IsChecked && tbPassword_Sp.Text.Length < 8)
                {
                    setErrorMessage(com.PASSWORD_DIGIT_MESSAGE);
                    return;
                }

                //保存先の存在しないディレクトリを指定
                if (!cloudSaveFlag && !Directory.Exists(tbSavePath_Sp.Text))
                {
                    setErrorMessage(com.DIRECTORY_NOTEXISTS);
                    return;
                }

                //入力したファイル名に拡張子を追加する（ファイルの存在チェックのため）
                tbFileName_Sp.Text = com.AddZipExtension(tbFileName_Sp.Text);

                //ファイル存在チェック
                if (!cloudSaveFlag && File.Exists(Path.Combine(tbSavePath_Sp.Text, tbFileName_Sp.Text)))
                {
                    //「保存先に指定したフォルダにすでに同じファイルが存在するため保存できません」
                    setErrorMessage(com.FILE_ALREADY_EXISTS);
                    return;
                }

                //次に、ファイルパスの文字数チェックを行う。
                //パス文字列長 = 保存先文字列長 + 区切り文字（フォルダ）1文字 + ファイル名 + 拡張子  をチェックする。
                int FilePathMaxLength = int.Parse(zentaLioCommonResources.FilePathMaxLength);
                int FilePathLength = Path.Combine(tbSavePath_Sp.Text, tbFileName_Sp.Text).Length;//ファイルパスの文字数
                if (FilePathLength > FilePathMaxLength)
                {
                    setErrorMessage(com.FILEPATHLENGTH_MAXOVER);
                    return;
                }

                string tempPasswordText = String.Empty;
                if (cbPassword_Sp.IsChecked)
                {
                    tempPasswordText = tbPassword_Sp.Text;
                }
                else
                {
                    tempPasswordText = null;
                }

                // Access to the chosen folder is requested from the browser object before saving
                // and released once SaveProc returns, before the result is checked.
                webBrowser.GetAccessPermission(tbSavePath_Sp.Text);

                ReturnValues retVal = await com.SaveProc(identifier, tbSavePath_Sp.Text, tbFileName_Sp.Text, tempPasswordText, myPageFlag, webBrowser, cloudSaveFlag);

                webBrowser.ReleaseAccessPermission();
                //成功した場合「保存完了メッセージ」を表示して、自身を閉じ、親の申請データ保存画面を閉じる
                if (retVal.procStatus == 0)
                {
                    // Same success path as on PC: close with OK, then open SaveDataDone with the
                    // phone inputs.
                    await CloseAsync(UIResult.OK);

                    var popup = new SaveDataDone(applicationFileBeanList, cbPassword_Sp.IsChecked, tbSavePath_Sp.Text, tbFileName_Sp.Text, myPageFlag, cloudSaveFlag);

                    var page = MauiCompat.MainPage;
                    if (page != null)
                        await MauiCompat.ShowPopupResultAsync(page, popup);
                }
                else //失敗した場合アラートメッセージを表示する
                {
                    setErrorMessage(com.SAVE_FAIL_MESSAGE);
                }
            }
            catch (FormApplicationException ex)
            {
                FormeGovLogger.writeExceptionMessage("SaveData", "BtnSave_Click", ex);

                setErrorMessage(MessageUtil.getMessage(ex.getErrorCode()));

            }
            catch (Exception ex)
            {
                FormeGovLogger.writeExceptionMessage("SaveData", "BtnSave_Click", ex);

                setErrorMessage(MessageUtil.getMessage(9999));

            }
        }

        private async void BtnChangeSavePath_Click(object sender, EventArgs e)
        {
            //フォルダ選択
            string selectFolder = await StorageAppliDataChooser.showDialog(tbSavePath_Pc.Text);
            // The chooser starts at the current folder, and its result replaces the box text as
            // returned.
            tbSavePath_Pc.Text = selectFolder;

            FileInfo fi = new FileInfo(clientSettingsPath);
            // The hidden attribute is removed before loading and saving, because on Windows a
            // hidden file cannot be overwritten by a create-mode write.
            fi.Attributes &= ~FileAttributes.Hidden;

            //個人設定ファイルが存在する
            saveDataManageXmlDoc = XDocument.Load(clientSettingsPath);
            // Only a non-empty selection is saved and the file hidden again; otherwise it stays
            // visible until the next constructor run hides it.
            if (!string.IsNullOrEmpty(tbSavePath_Pc.Text))
            {
                saveDataManageXmlDoc.Element(TAG_APP_SAVE_DATA).Element(TAG_SAVE_DATA_PATH).Value = tbSavePath_Pc.Text;
                saveDataManageXmlDoc.Save(clientSettingsPath);
                fi.Attributes |= FileAttributes.Hidden;
            }
        }

        /// <summary>
        /// テーブルレイアウトラベル取得
        /// </summary>
        private Microsoft.Maui.Controls.Label getTableLayoutLabel(string text, bool isHead)
        {
             // Texts over 44 characters are cut to 44 and get "..." added, e.g. a 50-character
             // file name is shown as 47 characters.
             text = text.Length <= 44 ? text : text.Substring(0, 44) + "...";
             var label = new Microsoft.Maui.Controls.Label
             {
               Text = text,
               HorizontalTextAlignment = TextAlignment.Start,      // 左寄せ
               VerticalTextAlignment = TextAlignment.Center,       // 上下中央       
               LineBreakMode = LineBreakMode.WordWrap,             // WordWrapで改行して省略記号なし
               FontAttributes = FontAttributes.None,
               Margin = new Thickness(0, 5, 0, 5)
            };

            // Headings get a grey background and no margin so they fill their cell and show as a
            // header column; value labels keep 5 units of space above and below.
            if (isHead)
            {
                label.BackgroundColor = Color.FromRgb(224, 224, 224);
                label.Margin = new Thickness(0);
            }
            return label;
        }
        /// <summary>
        /// エラーメッセージ設定処理
        /// </summary>
        private void setErrorMessage(String msg)
        {
            // Both layouts get the same message in red text on a pale red background; the handlers
            // reset this by clearing the text and setting the background to white.
            tbErrorMessageArea_Pc.Text = msg;
            tbErrorMessageArea_Pc.TextColor = Color.FromRgb(202, 36, 30);
            tbErrorMessageArea_Pc.BackgroundColor = Color.FromRgb(255, 235, 235);

            tbErrorMessageArea_Sp.Text = msg;
            tbErrorMessageArea_Sp.TextColor = Color.FromRgb(202, 36, 30);
            tbErrorMessageArea_Sp.BackgroundColor = Color.FromRgb(255, 235, 235);
        }
    }
}
