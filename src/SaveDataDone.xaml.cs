/*
 * Shows a popup confirming that application data was saved, as a two-column table of headings and
 * values. The constructor first checks its inputs, then gathers the application and attachment
 * names from every bean in list order. It places each value on its own row and stretches each
 * heading down across its group's rows. Every label comes from getTableLayoutLabel, which shortens
 * long text and, for a cloud save, shows the service name instead of the path. The button gets
 * focus once loaded, and clicking it closes the popup with UIResult.None.
 */
using CommunityToolkit.Maui.Views;
using zentaLio.application.windsys;
using zentaLio.bean;
using zentaLio.shim;
using log4net;

namespace zentaLio;

/// <summary>
/// 申請データ保存完了画面のコードビハインドクラス
/// </summary>
public partial class SaveDataDone : Popup<UIResult>
{
    // クラス番号
    private const string CLASS_NO = "0";

    // 見出し文字列
    private const string APPLICATION_FILENAME = "申請書名";
    private const string ATTACHED_FILENAME = "添付書類名";

    private const string FILE_NAME = "ファイル名";
    private const string PASSWORD_EXIST_CHECK = "パスワード設定有無";
    private const string PASSWORD_EXIST_CHECK_OK = "あり";
    private const string PASSWORD_EXIST_CHECK_NG = "なし";

    private const string SAVE_PLACE = "保存先";


    private const string CLOUD_PLACE = "電子申請サービス";

    /// <summary>
    /// 申請データ保存完了画面のコンストラクタ
    /// </summary>
    /// <param name="applicationFileBeanList">保存申請書ファイル情報リスト</param>
    /// <param name="isPassword">パスワード有無</param>
    /// <param name="savePath">保存先</param> 
    /// <param name="saveFile">保存ファイル名</param>
    /// <param name="myPageFlag">マイページから来たかどうかのフラグ</param>
    /// <param name="cloudSaveFlag">電子申請サービスへの保存かどうかのフラグ</param>
    public SaveDataDone(List<ApplicationFileBean> applicationFileBeanList, bool isPassword, string savePath, string saveFile, bool myPageFlag, bool cloudSaveFlag)
    {
        InitializeComponent();
        CanBeDismissedByTappingOutsideOfPopup = false; // ポップアップの外側のタッチによるキャンセルを無効化

        // 申請書情報がない場合
        if (applicationFileBeanList == null || applicationFileBeanList.Count == 0)
        {
            // All three checks throw with the same code 4001 and differ only by the last argument,
            // "001" to "003", which tells which input was missing.
            throw new FormApplicationException(4001, "applicationFileBeanList:null", CLASS_NO, "001");
        }

        // 保存先がない場合
        if (string.IsNullOrWhiteSpace(savePath))
        {
            throw new FormApplicationException(4001, "savePath:null", CLASS_NO, "002");
        }

        // 保存ファイル名がない場合
        if (string.IsNullOrWhiteSpace(saveFile))
        {
            throw new FormApplicationException(4001, "saveFile:null", CLASS_NO, "003");
        }

        List<string> applyNameList = new List<string>();
        List<string> attachedNameList = new List<string>();

        // 保存申請書ファイル情報から表示に使う申請書名と添付書類名を取得する
        foreach (var filebean in applicationFileBeanList)
        {
            // Names from all beans are concatenated into one list; AddRange throws
            // ArgumentNullException if a bean's list is null.
            applyNameList.AddRange(filebean.applicationNameList);
            attachedNameList.AddRange(filebean.attachedDocNameList);
        }
        // n is the next free row; each value goes in column 1 on its own row, while its heading
        // sits in column 0 on the group's first row. With 2 application names and 1 attachment,
        // rows run 0–1 application names, 2 attachment, 3 file name, 4 password, 5 save place.
        int n = 0;

        Label lbl1 = getTableLayoutLabel(APPLICATION_FILENAME, true, false, cloudSaveFlag);
        tlpApplyInfo.Add(lbl1, 0, n);
        foreach (var applyName in applyNameList)
        {
            Label lab = getTableLayoutLabel(applyName, false, false, cloudSaveFlag);
            tlpApplyInfo.Add(lab, 1, n);
            n++;
        }
        if (applyNameList.Count > 1)
        {
            // The heading was added at the group's first row, so spanning it over the group's row
            // count lines it up beside every name.
            tlpApplyInfo.SetRowSpan(lbl1, applyNameList.Count);
        }

        // With no attachments the whole attachment group is left out and the file-name row follows
        // the application names directly.
        if (attachedNameList.Count > 0)
        {
            Label lbl2 = getTableLayoutLabel(ATTACHED_FILENAME, true, false, cloudSaveFlag);
            tlpApplyInfo.Add(lbl2, 0, n);
            foreach (var attachedName in attachedNameList)
            {
                Label lab = getTableLayoutLabel(attachedName, false, false, cloudSaveFlag);
                tlpApplyInfo.Add(lab, 1, n);
                n++;
            }
            if (attachedNameList.Count > 1)
            {
                tlpApplyInfo.SetRowSpan(lbl2, attachedNameList.Count);
            }
        }

        Label lbl3 = getTableLayoutLabel(FILE_NAME, true, false, cloudSaveFlag);
        tlpApplyInfo.Add(lbl3, 0, n);
        Label lab1 = getTableLayoutLabel(saveFile, false, false, cloudSaveFlag);
        tlpApplyInfo.Add(lab1, 1, n);
        n++;

        Label lbl4 = getTableLayoutLabel(PASSWORD_EXIST_CHECK, true, false, cloudSaveFlag);
        tlpApplyInfo.Add(lbl4, 0, n);
        Label lab2 = getTableLayoutLabel(isPassword ? PASSWORD_EXIST_CHECK_OK : PASSWORD_EXIST_CHECK_NG, false, false, cloudSaveFlag);
        tlpApplyInfo.Add(lab2, 1, n);
        n++;

        Label lbl5 = getTableLayoutLabel(SAVE_PLACE, true, false, cloudSaveFlag);
        tlpApplyInfo.Add(lbl5, 0, n);
        // This is the only call with isSavePath set, so only the save place gets the cloud-name
        // swap or the punctuation-weighted shortening.
        Label lab3 = getTableLayoutLabel(savePath, false, true, cloudSaveFlag);
        tlpApplyInfo.Add(lab3, 1, n);

        // マイページから来たかどうかで表示を切り替え
        if (myPageFlag)
        {
            btnMyPage.Text = "マイページトップへ";
        }
        else
        {
            btnMyPage.Text = "閉じる";
        }

        // ロードイベントを設定して、ページ読み込み完了後にフォーカスを設定する
        btnMyPage.Loaded += BtnMyPage_Loaded;
    }

    /// <summary>
    /// スマートフォン用にレイアウトを設定する
    /// </summary>
    private void ResetLayoutForPhone()
    {
        // ポップアップ自体のサイズを設定する
        WidthRequest = 400;
        HeightRequest = 500;

        // Frameの大きさを戻す
        SaveDataDoneFrame.WidthRequest = 400;

        // ボタン位置を中央に寄せる
        btnMyPage.Margin = new Thickness(200, 10, 0, 0);

    }

    /// <summary>
    /// ボタンが読み込まれたときに呼び出されるイベントハンドラ
    /// </summary>
    private void BtnMyPage_Loaded(object? sender, EventArgs e)
    {
        // 「マイページトップへ」ボタンにフォーカスを設定
        btnMyPage.Focus();
    }

    /// <summary>
    /// 「マイページトップへ」ボタンクリック時の処理
    /// </summary>
    private async void BtnMyPage_Click(object? sender, EventArgs e)
    {
        // The same result is returned whichever text the button shows.
        await CloseAsync(UIResult.None);
    }


    /// <summary>
    /// ラベルを作成する
    /// </summary>
    /// <param name="text">表示文字列</param>
    /// <param name="isHead">見出し欄かどうか</param>
    /// <param name="isSavePath">保存先かどうか</param>
    /// <param name="cloudSaveFlag">電子申請サービスへの保存かどうか</param>
    /// <returns>作成したラベル</returns>
    private Label getTableLayoutLabel(string text, bool isHead, bool isSavePath, bool cloudSaveFlag)
    {
        // 基本文字数の指定
        int writeBaseLength = 43;

        // 保存先の場合
        if (isSavePath && cloudSaveFlag)
        {
            // For a cloud save the path is replaced by the service name and is not shortened.
            text = CLOUD_PLACE;
        }
        else if (isSavePath)
        {
            // 句読点・記号を2文字と数えて文字数を数える
            int count = 0;
            int count2 = 0;

            // The limit is 43 * 2 - 22 = 64 weighted units, where punctuation such as '.' or '/'
            // counts as 2.
            int writeLength = writeBaseLength * 2 - 22;
            foreach (char c in text)
            {
                count += char.IsPunctuation(c) ? 2 : 1;
                count2++;

                // 設定した文字数まで取ったら処理中断
                if (count > writeLength)
                {
                    break;
                }
            }
            // count2 includes the character that pushed count past the limit, so that character is
            // kept. For 70 plain letters, the loop stops at the 65th (count 65), giving 65 letters
            // plus "..."; 64 plain letters stay unchanged.
            text = count > writeLength ? text.Substring(0, count2) + "..." : text;
        }
        else
        {
            // Other text is cut by plain character count: a 50-character name shows its first 43
            // characters plus "...", while 43 or fewer stay as they are.
            text = text.Length > writeBaseLength ? text.Substring(0, writeBaseLength) + "..." : text;
        }

        // ラベルを作成
        var label = new Label
        {
            HorizontalTextAlignment = TextAlignment.Start
            ,
            VerticalTextAlignment = TextAlignment.Center
            ,
            FontAttributes = FontAttributes.None
            ,
            Margin = new Thickness(0, 5, 0, 5)
        };

        // ラベルの文章を設定
        label.Text = text;

        // 見出し欄の場合はラベルの色を変えて余白をなくす
        if (isHead)
        {
            label.BackgroundColor = Color.FromRgb(224, 224, 224);
            // Headings lose the 5-unit top and bottom margin so their gray background fills the
            // cell.
            label.Margin = new Thickness(0);
        }

        // 作成したラベルを返す
        return label;
    }
}
