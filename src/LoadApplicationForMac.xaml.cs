/*
 * A modal MAUI page on Mac Catalyst lets the user pick saved application data, either from a cloud
 * list or from a local file, and loads it through LoadApplicationCommon. The cloud list is fetched
 * on a background thread when the file-name box loads, and each entry becomes a grid row whose
 * radio button copies its name into that box. Local files come from drag-and-drop or the file
 * picker, which also set folderPath. BtnLoad_Click validates the inputs, downloads cloud data into
 * the client saved folder when needed, runs LoadProc off the UI thread, and on success sets isDone
 * and result and pops the page. Callers then read the loaded data through the two getters at the
 * end.
 */
using System;
using System.Collections.Generic;
using Foundation;
using CommunityToolkit.Maui.Alerts;
using zentaLio.application.common;
using zentaLio.application.windsys;
using zentaLio.bean;
using zentaLio.shim;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Storage;
using UIKit;
using UniformTypeIdentifiers;

namespace zentaLio;

/// <summary>
/// MacCatalystの申請データ呼び出しフォーム
/// </summary>
public partial class LoadApplicationForMac : ContentPage
{

    // フォーム情報保持クラス
    private ConfInfoDataBean confInfoData = new ConfInfoDataBean();

    // 申請データ呼び出し処理共通クラス
    private LoadApplicationCommon com = new LoadApplicationCommon();

    /// <summary>
    /// ファイルDropからフォルダのパスを保持する
    /// </summary>
    private string folderPath = string.Empty;

    /// <summary>
    /// Browser bridge passed in by the caller and handed to every cloud, load and work-data
    /// deletion call.
    /// </summary>
    IWebBrowserEx webBrowser;

    /// <summary>
    /// Static, so it is shared by every instance of this page: the constructor resets it to false,
    /// and only a cancel or a successful load sets it to true.
    /// </summary>
    public static bool isDone;
    /// <summary>
    /// Set together with isDone: Canceled on cancel and OK on a successful load; otherwise it keeps
    /// its default value.
    /// </summary>
    public UIResult result;

    /// <summary>
    /// 申請データ呼び出しフォームコンストラクタ
    /// </summary>
    public LoadApplicationForMac(IWebBrowserEx webBrowser)
    {
        InitializeComponent();
        this.webBrowser = webBrowser;

        // 画面ロード後にイベント処理追加
        this.tbFileName.Loaded += TbFileName_Loaded;
        tbPassword.TextChanged += CustomEntry.OnTextChanged;
        isDone = false; // 画面生成時は「未選択」状態
    }

    /// <summary>
    /// ファイル名テキストボックスロード時
    /// </summary>
    /// <param name="sender">イベント送信者</param>
    /// <param name="e">イベント引数</param>
    private void TbFileName_Loaded(object sender, EventArgs e)
    {
        // ファイル名にフォーカスを移動
        tbFileName.Focus();
        // The cloud list is requested as soon as the file-name box has loaded, so the cloud option
        // shows its entries without any user action.
        Read_List_Data();

    }

    /// <summary>
    /// ファイルドロップエリアDragDropイベント
    /// </summary>
    private async void TbFileDropArea_DragDrop(object sender, DropEventArgs e)
    {
        this.tbFileName.Text = string.Empty; // ファイル名クリア
        this.tbPassword.Text = string.Empty; // パスワードクリア

        // Only the first dropped item is used, because the return below leaves the loop after one
        // pass.
        foreach (var item in e.PlatformArgs.DropSession.Items)
        {
            // LoadItem delivers its data in a callback after this handler has returned, so the
            // text box is filled later, not before the handler ends.
            item.ItemProvider.LoadItem(UTTypes.Item.Identifier, null, (data, error) =>
            {
                if (data is NSUrl nsData && !string.IsNullOrEmpty(nsData.Path))
                {
                    // The control updates are marshalled to the main thread; a drop with no file
                    // path leaves the fields as cleared above.
                    MainThread.InvokeOnMainThreadAsync(async () =>
                    {
                        this.tbFileName.Text = Path.GetFileName(nsData.Path);
                        folderPath = Path.GetDirectoryName(nsData.Path);
                    });
                }
            });
            return;
        }
    }

    /// <summary>
    /// ファイルドロップエリアDrapEnterイベント
    /// </summary>
    private async void TbFileDropArea_DragEnter(object sender, DragEventArgs e)
    {
        // Any dragged item that does not conform to the generic item type, or that is a directory,
        // sets the operation to None; otherwise the operation is left as the event set it.
        foreach (UIDragItem item in e.PlatformArgs.DropSession.Items)
        {
            if (!item.ItemProvider.HasItemConformingTo(UTTypes.Item.Identifier))
            {
                e.AcceptedOperation = DataPackageOperation.None;
            }
            if (item.ItemProvider.HasItemConformingTo(UTTypes.Directory.Identifier))
            {
                e.AcceptedOperation = DataPackageOperation.None;
            }
        }
    }

    /// <summary>
    /// キャンセルボタンイベント
    /// </summary>
    private async void BtnCancel_Click(object sender, EventArgs e)
    {
        // Marks the page as finished with Canceled before closing; no load data is changed.
        isDone = true;
        result = UIResult.Canceled;
        await Navigation.PopModalAsync(false);
    }

    /// <summary>
    /// 変更ボタンイベント
    /// </summary>
    private async void BtnChange_Click(object sender, EventArgs e)
    {
        this.tbFileName.Text = string.Empty; // ファイル名クリア
        this.tbPassword.Text = string.Empty; // パスワードクリア

        FileResult fileResult;

        // A cancelled pick returns null, which leaves both fields cleared and folderPath at its
        // previous value.
        fileResult = await FilePicker.Default.PickAsync();
        if (fileResult != null)
        {
            //表示テキストはファイルパスから「ファイル名」のみを取得し表示する
            this.tbFileName.Text = Path.GetFileName(fileResult.FullPath);
            // folderPath keeps only the directory; BtnLoad_Click joins the name back onto it with
            // Path.Combine.
            folderPath = Path.GetDirectoryName(fileResult.FullPath); //WIndowsだとローカルにファイルが保存されるため直接生成不可
        }
    }

    /// <summary>
    /// 呼び出し先変更ラジオボタンイベント
    /// </summary>
    private async void Load_Change_Click(object sender, EventArgs e)
    {
        // chk_RadioButton1 selects the cloud source (denshiService panel, list reloaded) and
        // chk_RadioButton2 the local source (localPc panel). Both branches clear the name, the
        // password and the add-signature choice, so no value from the other source is carried
        // over.
        if (this.chk_RadioButton1.IsChecked)
        {
            this.tbFileName.Text = string.Empty; // ファイル名クリア
            this.tbPassword.Text = string.Empty; // パスワードクリア
            this.checkAddSign.IsChecked = false; //署名確認クリア
            this.localPc.IsVisible = false;
            this.denshiService.IsVisible = true;
            Read_List_Data();
        }
        else if (this.chk_RadioButton2.IsChecked)
        {
            this.tbFileName.Text = string.Empty; // ファイル名クリア
            this.tbPassword.Text = string.Empty; // パスワードクリア
            this.checkAddSign.IsChecked = false; //署名確認クリア
            this.localPc.IsVisible = true;
            this.denshiService.IsVisible = false;
        }
    }

    /// <summary>
    /// クラウドサーバー一覧を読み込み表示する
    /// </summary>
    private async void Read_List_Data()
    {
        // The list request runs on a thread-pool thread; after the await, execution continues on
        // the UI context, where the grid is changed.
        Task<List<FileManageAppli.CloudSavedDataEntry>> task = Task.Run(() =>
        {
            return com.getCloudDataList(webBrowser);
        });
        List<FileManageAppli.CloudSavedDataEntry> tuppleTRows = await task;
        // A null list adds no rows; entries are placed in the order returned, starting at grid row
        // 1.
        if (task.Result != null)
        {
            int rowCount = 1;
            foreach (var row in tuppleTRows)
            {
                setViewData(row, rowCount);
                rowCount = rowCount + 1;
            }
        }
    }

    /// <summary>
    /// 保存データDBから読み込んだデータをViewに紐づける
    /// </summary>
    /// <param name="row">専用クラス</param>
    /// <param name="count">何件目か</param>
    private void setViewData(FileManageAppli.CloudSavedDataEntry row, int count)
    {

        string identifierName = row.Name;
        DateTime startDate = DateTimeOffset.FromUnixTimeSeconds(row.Mtime).LocalDateTime;
        string formatted = startDate.ToString("yyyy年MM月dd日　HH時mm分");


        // The radio's Value holds the entry name; checking it only copies that name into
        // tbFileName, and the download itself happens later in BtnLoad_Click.
        RadioButton radioButton = new RadioButton
        {
            Value = identifierName, //手動設定が必要。データのロードはBtnLoad_Clickで保存
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center,
            Margin = new Thickness(10, 0, 0, 0)
        };
        radioButton.CheckedChanged += RadioPush_Check;

        Label numberLabel = new Label
        {
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Start,
            Margin = new Thickness(0, 0, 0, 5),
            Text = formatted
        };

        Label fileNameLabel = new Label
        {
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Start,
            Margin = new Thickness(0, 0, 0, 5),
            Text = identifierName
        };


        //列ボーダー
        BoxView RigthBorder = new BoxView
        {
            Color = Color.FromArgb("FFFFFF"),
        };
        //列ボーダー
        BoxView breakBorder = new BoxView
        {
            Color = Color.FromArgb("FFFFFF"),
        };
        //左ボーダー
        BoxView leftBorder = new BoxView
        {
            Color = Color.FromArgb("FFFFFF"),
        };

        // Each white BoxView is added to a cell before that cell's control, so the control is
        // drawn on top of it; column 0 holds the radio button, column 1 the date and column 2 the
        // name.
        this.saveDataList.Add(leftBorder, 0, count);
        this.saveDataList.Add(radioButton, 0, count);

        this.saveDataList.Add(RigthBorder, 1, count);

        this.saveDataList.Add(numberLabel, 1, count);

        this.saveDataList.Add(breakBorder, 2, count);
        this.saveDataList.Add(fileNameLabel, 2, count);

    }

    /// <summary>
    /// クラウドデータリストのラジオボタンのvalueと一致したか
    /// </summary>
    private void RadioPush_Check(object sender, EventArgs e)
    {
        // CheckedChanged is raised on unchecking as well as checking, and in either case the
        // sender's Value is written into the file-name box.
        this.tbFileName.Text = ((RadioButton)sender).Value.ToString();
    }


    /// <summary>
    /// 読込ボタンボタンイベント
    /// </summary>
    private async void BtnLoad_Click(object sender, EventArgs e)
    {
        try
        {
            tbErrorMessageArea.Text = string.Empty; // エラー表示欄クリア
            tbErrorMessageArea.BackgroundColor = Colors.White;

            // 入力値チェック
            // ファイル名、パスワード項目未入力の場合、処理を終了
            if (string.IsNullOrWhiteSpace(tbFileName.Text))
            {
                setErrorMessage(com.FILENAME_SELECT_MESSAGE);
                return;
            }

            // On this platform the invalid characters include '/', so a name that contains a path
            // separator is rejected here.
            char[] BANCHARCTER = Path.GetInvalidFileNameChars();  // ファイル名に使用してはいけない文字を取得
            if (tbFileName.Text.IndexOfAny(BANCHARCTER) >= 0)
            {
                setErrorMessage(com.BAN_CHARACTER_MESSAGE);
                return;
            }

            // パスワードが規定の桁数にない場合、処理を終了

            if (!string.IsNullOrWhiteSpace(tbPassword.Text) && tbPassword.Text.Length < 8)
            {
                // A blank password skips this check; a non-blank one needs at least 8 characters,
                // so "abc1234" (7 characters) is rejected.
                setErrorMessage(com.PASSWORD_DIGIT_MESSAGE);
                return;
            }


            //クラウドサーバーの場合
            if (chk_RadioButton1.IsChecked)
            {
                // In cloud mode the file is first downloaded into the client saved folder and
                // folderPath is pointed there; the existence check below catches a file that did
                // not arrive.
                folderPath = AppliCommonUtility.CLIENT_MANAGE_SAVED_FOLDER;
                string fileName = tbFileName.Text;
                await Task.Run(() =>
                {
                    return com.getCloudDownlordData(webBrowser, fileName);
                });
            }

            // ファイルパス項目が256文字以上の場合、処理を終了
            var filepath = Path.Combine(folderPath, tbFileName.Text);
            // The limit is read from a resource string with int.Parse; a non-numeric value throws
            // FormatException, which reaches the general catch and shows message 9999.
            if (filepath.Length > int.Parse(Properties.zentaLioCommonResources.FilePathMaxLength))
            {
                setErrorMessage(com.FILEPATH_NUMBER_MESSAGE);
                return;
            }

            // ファイルの存在チェック、存在しない場合、処理を終了
            if (!File.Exists(Path.Combine(folderPath, tbFileName.Text)))
            {
                setErrorMessage(com.FILE_NOTEXIST_MESSAGE);
                return;
            }

            //申請データ呼び出し処理
            confInfoData = new ConfInfoDataBean(); // フォーム情報保持クラス
            // A fresh ConfInfoDataBean is assigned just above, so the getters and the cleanup
            // below see only this attempt's state; LoadProc then runs on a worker thread.
            string result = await Task.Run(() =>
            {
                return com.LoadProc(confInfoData, folderPath, tbFileName.Text, tbPassword.Text, webBrowser, checkAddSign.IsChecked);
            });
            // Success is decided by string equality with READ_SUCCESS; any other message is shown
            // as an error.
            if (result.Equals(com.READ_SUCCESS))
            {
                isDone = true;
                this.result = UIResult.OK;
                await Navigation.PopModalAsync(false);
            }
            else
            {
                setErrorMessage(result);
                // After a failed load, the work data created under identifierName is deleted, but
                // only when the import got far enough to set that key.
                PostProcessAppli postProcessAppli = new PostProcessAppli(); //Restore→非Restore→Restoreとなったときに、データカタログが上書き保存されWorkDataエラーになるため
                if (!string.IsNullOrEmpty(confInfoData.identifierName))
                {
                    postProcessAppli.deleteWorkData(confInfoData.identifierName, "0", webBrowser);
                }

                return;
            }
        }
        catch (FormApplicationException ex)
        {
            // The exception's error code selects the shown message, and work data is then deleted
            // using whatever identifierName the current bean holds.
            FormeGovLogger.writeExceptionMessage("LoadApplication", "BtnLoad_Click", ex);
            // メッセージ取得
            setErrorMessage(MessageUtil.getMessage(ex.getErrorCode()));

            //WorkDataの削除処理を行う
            PostProcessAppli postProcessAppli = new PostProcessAppli();
            postProcessAppli.deleteWorkData(confInfoData.identifierName, "0", webBrowser);

        }
        catch (Exception ex)
        {
            // Any other exception is logged and shows the generic message 9999; no work data is
            // deleted in this branch.
            FormeGovLogger.writeExceptionMessage("LoadApplication", "BtnLoad_Click", ex);
            // メッセージ取得
            setErrorMessage(MessageUtil.getMessage(9999));
        }
    }

    /// <summary>
    /// エラーメッセージを画面に表示する
    /// </summary>
    /// <param name="msg">通知メッセージ</param>
    private void setErrorMessage(string msg)
    {
        this.tbErrorMessageArea.Text = msg;
        // The text is dark red on a light red background; BtnLoad_Click resets the text and
        // background at the start of each attempt.
        this.tbErrorMessageArea.TextColor = Color.FromRgb(202, 36, 30);
        this.tbErrorMessageArea.BackgroundColor = Color.FromRgb(255, 235, 235); // エラー表示欄を薄い赤色に変更

    }

    /// <summary>
    /// 構成ファイル辞書を返却する
    /// </summary>
    /// <returns>構成ファイル辞書</returns>
    public SortedDictionary<string, string> getConfFileStrDic()
    {
        // Returns data from the bean that is replaced on each load click, so it reflects the
        // latest attempt, whether it succeeded or not.
        return confInfoData.confFileStrDic;
    }

    /// <summary>
    /// ユニークキーを返却する
    /// </summary>
    /// <returns>ユニークキー</returns>
    public string getIdentifierName()
    {
        // Like the dictionary getter, it reads from the bean of the most recent load attempt.
        return confInfoData.identifierName;
    }

}
