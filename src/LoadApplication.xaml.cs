/*
 * A popup where the user picks saved application data, either from a cloud list or from a local
 * file, checks the input, and then runs a load. When the cloud option is chosen, the file is first
 * downloaded into a fixed folder. The load itself is done by LoadProc, which fills confInfoData.
 * Success closes the popup with OK. Failure shows a message and may delete work data named by
 * confInfoData. PC and SP layouts have separate controls but share folderPath, confInfoData and
 * one error display. After the popup closes, callers read the result through getConfFileStrDic and
 * getIdentifierName.
 */
using System.Runtime.InteropServices.JavaScript;
using CommunityToolkit.Maui.Core.Extensions;
using CommunityToolkit.Maui.Core.Primitives;
using CommunityToolkit.Maui.Extensions;
using CommunityToolkit.Maui.Views;
using zentaLio.application.common;
using zentaLio.application.windsys;
using zentaLio.bean;
using zentaLio.Properties;
using zentaLio.shim;
using Microsoft.Maui.Layouts;
using Microsoft.Maui.Storage;
using UIKit;
using UniformTypeIdentifiers;

namespace zentaLio;

/// <summary>
/// フォーム読込画面クラス
/// </summary>
public partial class LoadApplication : Popup<UIResult>
{

    /// <summary>
    /// フォームブラウザ呼出し用
    /// </summary>
    private IWebBrowserEx webBrowser;

    /// <summary>
    /// 読込結果
    /// </summary>
    private string procRsult;

    /// <summary>
    /// 設定情報取得Bean格納用
    /// </summary>

    ConfInfoDataBean confInfoData = new ConfInfoDataBean();

    /// <summary>
    /// フォーム読込画面で使用する関数呼出し用
    /// </summary>
    LoadApplicationCommon com = new LoadApplicationCommon();

    /// <summary>
    /// 選択ファイルのディレクトリ
    /// </summary>
    private string folderPath = string.Empty;
    /// <summary>
    /// コンストラクタ
    /// </summary>
    /// <param name="webBrowser">フォームブラウザ</param>
    public LoadApplication(IWebBrowserEx webBrowser)
    {
        // InitializeComponent must run before anything below, because chk_Pc, chk_Sp, the password
        // boxes and LoadApplicationFrame are created from the XAML and are null until then.
        InitializeComponent();
        this.webBrowser = webBrowser;
        // With outside taps disabled, the popup closes only through CloseAsync. That is reached
        // from the cancel button (Canceled) or from a successful load (OK).
        CanBeDismissedByTappingOutsideOfPopup = false;
        LoadApplicationFrame.Margin = new Thickness(0, 19, 0, 0);
        //ポップアップ画面がPCかスマホ判断
        if (ShimMethods.IsPC())
        {
            // Only one layout is shown. If neither IsPC nor IsSP is true, both keep their XAML
            // visibility and no TextChanged handler is attached to either password box.
            chk_Pc.IsVisible = true;
            chk_Sp.IsVisible = false;
            //ユーザーが入力するたびにエントリの値をリアルタイムで検証し、値が有効かどうかに基づいてエントリの外観を変更します。
            tbPassword_Pc.TextChanged += CustomEntry.OnTextChanged;
        }
        else if (ShimMethods.IsSP())
        {
            chk_Pc.IsVisible = false;
            chk_Sp.IsVisible = true;
            //ユーザーが入力するたびにエントリの値をリアルタイムで検証し、値が有効かどうかに基づいてエントリの外観を変更します。
            tbPassword_Sp.TextChanged += CustomEntry.OnTextChanged;
        }


    }

    /// <summary>
    /// Gives the popup and its inner frame the same 400 by 700 request, so the frame fills the
    /// popup.
    /// </summary>
    private void ResetLayoutForPhone()
    {
        //スマホ版には調整
        WidthRequest = 400;
        HeightRequest = 700;
        LoadApplicationFrame.WidthRequest = 400;
        LoadApplicationFrame.HeightRequest = 700;
    }


    /// <summary>
    /// ファイルドロップエリア読込イベント
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void TbFileDropArea_Loaded(object sender, EventArgs e)
    {
        //focus
        tbFileDropArea.Focus();
        // Loading the list here fills the cloud grid as soon as the drop area appears, not only
        // after the user switches to the first radio option.
        Read_List_Data();

    }

    /// <summary>
    /// アップロードファイルイベント
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private async void TbFileDropArea_DragEnter(object sender, DragEventArgs e)
    {
        // プロポーザル（移動提案）の設定
        e.PlatformArgs.SetDropProposal(new UIDropProposal(UIDropOperation.Move));
    }

    /// <summary>
    /// キャンセルボタンイベント
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private async void BtnCancel_Click(object sender, EventArgs e)
    {
        // Hands UIResult.Canceled to whoever awaited the popup. confInfoData is left untouched, so
        // the getters still return whatever the last load attempt left.
        await CloseAsync(UIResult.Canceled);
    }

    /// <summary>
    /// 変更ボタンイベント
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private async void BtnChange_Click(object sender, EventArgs e)
    {
        // tbの内容を初期化する
        tbFileName_Pc.Text = string.Empty;
        // Both layouts' name and password boxes are cleared before the picker opens, so a
        // cancelled pick leaves them empty.
        tbFileName_Sp.Text = string.Empty;
        tbPassword_Pc.Text = string.Empty;
        tbPassword_Sp.Text = string.Empty;
        // A null result means the picker was cancelled. folderPath then keeps its earlier value.
        FileResult result = await FilePicker.Default.PickAsync();
        //キャンセルボタン以外の場合
        if (result != null)
        {
            // パス未ファイル名を表示する
            tbFileName_Pc.Text = Path.GetFileName(result.FullPath);
            // Only the file name goes into the boxes. The directory is kept in folderPath, and the
            // load handlers join the box text back onto it.
            tbFileName_Sp.Text = Path.GetFileName(result.FullPath);
            // ディレクトリのパスを格納する
            folderPath = Path.GetDirectoryName(result.FullPath);
        }
    }

    /// <summary>
    /// 一時保存せずにローカルフォルダから申請データの選択ボタンクリック事件
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private async void Load_Change_Click(object sender, EventArgs e)
    {
        // Option 1 shows the cloud list and option 2 the local picker. Either way the name,
        // password and signature box are reset, so a value from the other mode is not carried
        // over.
        if (chk_RadioButton1_Pc.IsChecked)
        {
            tbFileName_Pc.Text = string.Empty;
            tbPassword_Pc.Text = string.Empty;
            checkAddSign_Pc.IsChecked = false;
            //電子通報サービスの一覧格子
            local_Pc.IsVisible = false;
            // Switching back to the cloud option re-reads the list, replacing the rows shown
            // before.
            denshiService_Pc.IsVisible = true;
            //オデータ読込
            Read_List_Data();
        }
        else if (chk_RadioButton2_Pc.IsChecked)
        {
            tbFileName_Pc.Text = string.Empty;
            tbPassword_Pc.Text = string.Empty;
            checkAddSign_Pc.IsChecked = false;
            //ローカルフォルダ申請データの選択の初期値
            local_Pc.IsVisible = true;
            denshiService_Pc.IsVisible = false;
        }
    }

    /// <summary>
    /// 電子通報サービスの一覧データ表示処理
    /// </summary>
    private async void Read_List_Data()
    {
        //一覧表示情報取得
        var task = Task.Run(() =>
        {
            // getCloudDataList runs on a thread-pool thread so the UI thread is not held while the
            // list is fetched.
            var result = this.com.getCloudDataList(this.webBrowser);

            return result;
        });

        try
        {
            // Awaiting inside the try means an exception from getCloudDataList surfaces here and
            // ends in the catch below with message 9999. The grid is not changed in that case.
            var result1 = await task;

            // 検索結果取得
            if (task.Result != null)
            {
                // 件数分ループ
                int count = 1;
                // Rows start at 1; rows from an earlier load are removed first.
                foreach (var child in saveDataList_Pc.Children.Where(c => saveDataList_Pc.GetRow(c) >= 1).ToList())
                    saveDataList_Pc.Remove(child);
                count = 1;
                // Entry number k goes to grid row k, so three entries fill rows 1 to 3. A null
                // result skips the clearing above, so old rows stay.
                foreach (var dto in result1)
                {
                    // 電子通報サービスの一覧格子のデータ表示処理
                    setViewData(dto, count);
                    count++;
                }
            }
        }
        catch (Exception ex)
        {
            // ロギング処理
            FormeGovLogger.writeExceptionMessage("LoadApplication", "Read_List_Data", ex);
            // The list error goes to the same message area the load buttons use, visible in both
            // layouts.
            setErrorMessage(MessageUtil.getMessage(9999));
        }
    }


    /// <summary>
    /// Fills one grid row with three cells. In each cell a white BoxView is added before the
    /// control, so the control draws over a white background.
    /// </summary>
    private void setViewData(FileManageAppli.CloudSavedDataEntry row, int count)
    {
        //申請データ名
        string name = row.Name;
        //保存日時
        DateTime dt = DateTimeOffset.FromUnixTimeSeconds(row.Mtime).LocalDateTime;
        // Mtime is read as Unix seconds, converted to local time, and shown as year, month, day,
        // 24-hour hour and minute with Japanese unit characters.
        string dt1 = dt.ToString("yyyy年MM月dd日　HH時mm分");
        //label
        var lblNo_Pc = new Label() { VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Start, Margin = new Thickness(0, 0, 0, 5), Text = dt1 };
        var lblContent_Pc = new Label() { VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Start, Margin = new Thickness(0, 0, 0, 5), Text = name };
        //radiobutton
        var radioPush = new RadioButton { Value = name, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, Margin = new Thickness(10, 0, 0, 0) };
        // The radio's Value is the entry name. RadioPush_Check copies it into the name boxes, and
        // that name is what getCloudDownlordData later receives.
        radioPush.CheckedChanged += RadioPush_Check;
        //四角
        var square1_Pc = new BoxView { Color = Color.FromArgb("FFFFFF") };
        var square2_Pc = new BoxView { Color = Color.FromArgb("FFFFFF") };
        var square3_Pc = new BoxView { Color = Color.FromArgb("FFFFFF") };
        //電子通報サービスの画面一覧の申請ファイル名
        saveDataList_Pc.Add(square1_Pc, 0, count);
        saveDataList_Pc.Add(radioPush, 0, count);
        saveDataList_Pc.Add(square2_Pc, 1, count);
        saveDataList_Pc.Add(lblNo_Pc, 1, count);
        saveDataList_Pc.Add(square3_Pc, 2, count);
        saveDataList_Pc.Add(lblContent_Pc, 2, count);
    }

    /// <summary>
    /// 一覧の所のラジオボタン選択した時のボタンイベント
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void RadioPush_Check(object sender, EventArgs e)
    {
        //選択した申請データ名を表示する
        tbFileName_Pc.Text = ((RadioButton)sender).Value.ToString();
        // Both boxes get the name, so the load button of either layout sees the selection.
        tbFileName_Sp.Text = ((RadioButton)sender).Value.ToString();
    }

    /// <summary>
    /// フォーム情報読込ボタンクリック事件
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private async void BtnLoad_Click(object sender, EventArgs e)
    {
        // Checks run in order: empty name, invalid characters, short password, path length, then
        // existence. The first failure shows its message and returns, so later checks and the load
        // do not run.
        try
        {
            tbErrorMessageArea_Pc.Text = string.Empty;
            tbErrorMessageArea_Pc.Text = string.Empty;
            tbErrorMessageArea_Pc.BackgroundColor = Colors.White;
            //入力チェック
            // ファイル名が未入力の場合は処理を中断する
            if (string.IsNullOrWhiteSpace(tbFileName_Pc.Text))
            {
                setErrorMessage(com.FILENAME_SELECT_MESSAGE);
                return;
            }

            // ファイル名に使用出来ない文字が入っている場合は、処理を中断する
            char[] fileNameInvalidChars = Path.GetInvalidFileNameChars();
            // Any character from GetInvalidFileNameChars, such as a path separator, rejects the
            // name, so the box can only hold a bare file name.
            if (tbFileName_Pc.Text.IndexOfAny(fileNameInvalidChars) >= 0)
            {
                setErrorMessage(com.BAN_CHARACTER_MESSAGE);
                return;
            }

            // パスワードが8桁未満の場合は、処理を中断する
            if (!string.IsNullOrWhiteSpace(tbPassword_Pc.Text)
                && tbPassword_Pc.Text.Length < 8)
            {
                // A blank password is allowed. A non-blank one needs at least 8 characters:
                // "abc1234" (7) fails, "abc12345" passes.
                setErrorMessage(com.PASSWORD_DIGIT_MESSAGE);
                return;
            }
            // パスワードが8桁未満の場合は、処理を中断する
            if (!string.IsNullOrWhiteSpace(tbPassword_Pc.Text)
                && tbPassword_Pc.Text.Length < 8)
            {
                setErrorMessage(com.PASSWORD_DIGIT_MESSAGE);
                return;
            }
            if (chk_RadioButton1_Pc.IsChecked)
            {
                // In cloud mode the file is downloaded into CLIENT_MANAGE_SAVED_FOLDER. The
                // download's return value is not examined; the existence check below is what
                // confirms the file arrived.
                folderPath = AppliCommonUtility.CLIENT_MANAGE_SAVED_FOLDER;

                // The name is copied into a local first, so the background download gets a plain
                // string rather than reading the text box.
                var fileName = tbFileName_Pc.Text;
                await Task.Run(() =>
                {
                    var result = com.getCloudDownlordData(webBrowser, fileName);

                    return result;
                });
            }
            //ファイルパスが最大文字数を超えた場合
            if (Path.Combine(folderPath, tbFileName_Pc.Text).Length > int.Parse(zentaLioCommonResources.FilePathMaxLength))
            {
                // Reached when folder plus name is longer than FilePathMaxLength. If that resource
                // does not parse as an integer, int.Parse throws and the general catch shows
                // message 9999.
                setErrorMessage(com.FILEPATH_NUMBER_MESSAGE);
                return;
            }
            // ファイル名がローカルフォルダの場合、存在チェックを行う
            if (!File.Exists(Path.Combine(folderPath, tbFileName_Pc.Text)))
            {
                // In local mode with no file ever picked, folderPath is empty and Path.Combine
                // returns the bare name. That name is then looked up relative to the current
                // directory.
                setErrorMessage(com.FILE_NOTEXIST_MESSAGE);
                return;
            }
            //初期化
            confInfoData = new ConfInfoDataBean();

            // confInfoData was just replaced, so this attempt starts from a fresh bean. The
            // getters read this same object after the popup closes.
            string sts = string.Empty;
            //読込処理実行
            sts = await Task.Run(() =>
            {
                // LoadProc returns a status string. It is compared with READ_SUCCESS below rather
                // than thrown, so an ordinary failure arrives here as text.
                return com.LoadProc(confInfoData, folderPath, tbFileName_Pc.Text,
                tbPassword_Pc.Text, webBrowser, checkAddSign_Pc.IsChecked);
            });
            //処理結果が「フォーム読み込みが成功した場合、
            if (sts.Equals(com.READ_SUCCESS))
            {
                // Only an exact match with com.READ_SUCCESS closes the popup. Any other string is
                // shown as the error message itself.
                await CloseAsync(UIResult.OK);
            }
            else
            {
                setErrorMessage(sts);
                PostProcessAppli postProcessAppli = new PostProcessAppli();
                //取得出来た申請データ名をエラーの場合、削除
                if (!string.IsNullOrEmpty(confInfoData.identifierName))
                {
                    // Work data is removed only when the attempt got far enough to set
                    // identifierName. "0" is passed as given.
                    postProcessAppli.deleteWorkData(confInfoData.identifierName, "0", webBrowser);
                }
            }
        }
        catch (FormApplicationException cae)
        {
            // ロギング処理
            FormeGovLogger.writeExceptionMessage("LoadApplication", "BtnLoad_Click", cae);
            // The exception's error code is mapped to a message by MessageUtil, and work data for
            // the current identifierName is deleted.
            setErrorMessage(MessageUtil.getMessage(cae.getErrorCode()));
            PostProcessAppli postProcessAppli = new PostProcessAppli();
            postProcessAppli.deleteWorkData(confInfoData.identifierName, "0", webBrowser);
        }
        catch (Exception ex)
        {
            // ロギング処理
            FormeGovLogger.writeExceptionMessage("LoadApplication", "BtnLoad_Click", ex);
            // Any other exception is logged and shown as message 9999, without deleting work data.
            setErrorMessage(MessageUtil.getMessage(9999));
        }
    }

    /// <summary>
    /// フォーム情報読込ボタンクリック事件（スマホ版）
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private async void BtnLoad_Click_Sp(object sender, EventArgs e)
    {
        // Mirrors BtnLoad_Click step for step, but reads the _Sp controls. It logs under the same
        // method name "BtnLoad_Click".
        try
        {
            tbErrorMessageArea_Sp.Text = string.Empty;
            tbErrorMessageArea_Sp.Text = string.Empty;
            tbErrorMessageArea_Sp.BackgroundColor = Colors.White;
            //入力チェック
            // ファイル名が未入力の場合は処理を中断する
            if (string.IsNullOrWhiteSpace(tbFileName_Sp.Text))
            {
                setErrorMessage(com.FILENAME_SELECT_MESSAGE);
                return;
            }

            // ファイル名に使用出来ない文字が入っている場合は、処理を中断する
            char[] fileNameInvalidChars = Path.GetInvalidFileNameChars();
            if (tbFileName_Sp.Text.IndexOfAny(fileNameInvalidChars) >= 0)
            {
                setErrorMessage(com.BAN_CHARACTER_MESSAGE);
                return;
            }

            // パスワードが8桁未満の場合は、処理を中断する
            if (!string.IsNullOrWhiteSpace(tbPassword_Sp.Text)
                && tbPassword_Sp.Text.Length < 8)
            {
                setErrorMessage(com.PASSWORD_DIGIT_MESSAGE);
                return;
            }
            // パスワードが8桁未満の場合は、処理を中断する
            if (!string.IsNullOrWhiteSpace(tbPassword_Sp.Text)
                && tbPassword_Sp.Text.Length < 8)
            {
                setErrorMessage(com.PASSWORD_DIGIT_MESSAGE);
                return;
            }
            if (chk_RadioButton1_Sp.IsChecked)
            {
                // Cloud mode again points folderPath at the shared saved folder, overriding any
                // directory picked earlier.
                folderPath = AppliCommonUtility.CLIENT_MANAGE_SAVED_FOLDER;

                var fileName = tbFileName_Sp.Text;
                await Task.Run(() =>
                {
                    var result = com.getCloudDownlordData(webBrowser, fileName);

                    return result;
                });
            }
            //ファイルパスが最大文字数を超えた場合
            if (Path.Combine(folderPath, tbFileName_Sp.Text).Length > int.Parse(zentaLioCommonResources.FilePathMaxLength))
            {
                setErrorMessage(com.FILEPATH_NUMBER_MESSAGE);
                return;
            }
            // ファイル名がローカルフォルダの場合、存在チェックを行う
            if (!File.Exists(Path.Combine(folderPath, tbFileName_Sp.Text)))
            {
                setErrorMessage(com.FILE_NOTEXIST_MESSAGE);
                return;
            }
            //初期化
            confInfoData = new ConfInfoDataBean();

            string sts = string.Empty;
            //読込処理実行
            sts = await Task.Run(() =>
            {
                // Same LoadProc call as the PC handler, fed from the SP name, password and
                // signature controls.
                return com.LoadProc(confInfoData, folderPath, tbFileName_Sp.Text,
                tbPassword_Sp.Text, webBrowser, checkAddSign_Sp.IsChecked);
            });
            //処理結果が「フォーム読み込みが成功した場合、
            if (sts.Equals(com.READ_SUCCESS))
            {
                await CloseAsync(UIResult.OK);
            }
            else
            {
                setErrorMessage(sts);
                PostProcessAppli postProcessAppli = new PostProcessAppli();
                //取得出来た申請データ名をエラーの場合、削除
                if (!string.IsNullOrEmpty(confInfoData.identifierName))
                {
                    // As in the PC handler, cleanup needs a non-empty identifierName from this
                    // attempt.
                    postProcessAppli.deleteWorkData(confInfoData.identifierName, "0", webBrowser);
                }
            }
        }
        catch (FormApplicationException cae)
        {
            // ロギング処理
            FormeGovLogger.writeExceptionMessage("LoadApplication", "BtnLoad_Click", cae);
            // The error code is mapped through MessageUtil the same way as in the PC handler.
            setErrorMessage(MessageUtil.getMessage(cae.getErrorCode()));
            PostProcessAppli postProcessAppli = new PostProcessAppli();
            postProcessAppli.deleteWorkData(confInfoData.identifierName, "0", webBrowser);
        }
        catch (Exception ex)
        {
            // ロギング処理
            FormeGovLogger.writeExceptionMessage("LoadApplication", "BtnLoad_Click", ex);
            setErrorMessage(MessageUtil.getMessage(9999));
        }
    }

    /// <summary>
    /// エラーメッセージ設定
    /// </summary>
    /// <param name="msg"></param>
    private void setErrorMessage(string msg)
    {
        // エラーメッセージ表示(ポップアップ保存画面)
        tbErrorMessageArea_Pc.Text = msg;
        // フォントカラー
        tbErrorMessageArea_Pc.TextColor = Color.FromRgb(202, 36, 30);
        //背景色
        tbErrorMessageArea_Pc.BackgroundColor = Color.FromRgb(255, 235, 235);

        // エラーメッセージ表示(ポップアップ保存画面)
        tbErrorMessageArea_Sp.Text = msg;
        // フォントカラー
        tbErrorMessageArea_Sp.TextColor = Color.FromRgb(202, 36, 30);
        //背景色
        tbErrorMessageArea_Sp.BackgroundColor = Color.FromRgb(255, 235, 235);
    }

    /// <summary>
    /// 設定ファイル情報取得
    /// </summary>
    /// <returns>設定ファイル情報格納DIC</returns>
    public SortedDictionary<string, string> getConfFileStrDic()
    {
        // Returns the dictionary held by the bean of the latest load attempt. Before any attempt,
        // it is whatever a new ConfInfoDataBean holds.
        return confInfoData.confFileStrDic;
    }

    /// <summary>
    /// 保存された申請データ名を取得
    /// </summary>
    /// <returns>保存された申請データ名</returns>
    public string getIdentifierName()
    {
        // Read from the same bean as getConfFileStrDic, so both describe the same attempt.
        return confInfoData.identifierName;
    }
}
