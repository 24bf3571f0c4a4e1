/*
 * Maps a numeric message ID to the Japanese text shown to the user, through one switch with a
 * fixed string per ID and a generic fallback. The method is static and keeps no state, so the same
 * ID always yields the same text. Unknown IDs never throw. They get a support-desk message that
 * ends with the ID itself, so a caller can pass any int.
 */
namespace zentaLio
{
    /// <summary>
    /// メッセージユーティリティ
    /// </summary>
    public class MessageUtil
    {
        /// <summary>
        /// メッセージIDからメッセージ内容を取得します。
        /// </summary>
        /// <param name="messageID">メッセージID</param>
        /// <returns>メッセージ内容</returns>
        public static string getMessage(int messageID)
        {
            // message is assigned in every branch, including default, so the compiler accepts the
            // single return at the end.
            string message;

            // Case order carries no meaning, since the switch matches on value, and IDs such as
            // 20052 and 20051 appear out of numeric order.
            switch (messageID)
            {
                // IDs 1 to 6 hold validation texts for the attachment screen. ID 1 is for when
                // none of attach, separate mailing or URL is chosen, and ID 2 and ID 3 give the
                // name rules for separate mailing.
                case 1:
                    message = "添付書類画面において、添付または別送またはURLが選択されていません。";
                    break;
                case 2:
                    message = "添付書類画面において、別送を選択した場合は、書類名を入力してください。";
                    break;
                case 3:
                    message = "添付書類画面において、別送を選択した場合は、ファイル名を入力しないでください。";
                    break;
                // IDs 4 and 5 apply when attach or URL is chosen: 4 asks for a file name or URL
                // and 5 for a document name. ID 6 is for a named file or URL location where no
                // file exists.
                case 4:
                    message = "添付書類画面において、添付またはURLを選択した場合は、ファイル名またはURLを入力してください。";
                    break;
                case 5:
                    message = "添付書類画面において、添付またはURLを選択した場合は、書類名を入力してください。";
                    break;
                case 6:
                    message = "添付書類画面において、添付またはURLが選択されていますが、ファイル名またはURLで指定された場所にファイルが存在しません。";
                    break;
                // IDs in the 1000s report inaccessible program files, a failed start-up and
                // problems with the processing identifier. IDs 1001 and 1002 ask the user to
                // reinstall the application.
                case 1001:
                    message = "電子申請アプリケーションに必要なファイルにアクセスできませんでした。"
                      + "\nお手数ですが、最新の電子申請アプリケーションを再度インストールし直してください。";
                    break;
                case 1002:
                    message = "電子申請アプリケーションの起動ができませんでした。"
                      + "\nお手数ですが、最新の電子申請アプリケーションを再度インストールし直してください。";
                    break;
                case 1003:
                    message = "申請時に必要なファイルが存在していないか、破損しているため、申請を続行できません。"
                      + "\n再度、申請を最初からやり直していただけますようお願いいたします。";
                    break;
                // Some texts open with their own ID line, such as メッセージID：1005, and others do not,
                // so callers cannot rely on the ID being visible in the text.
                case 1004:
                    message = "メッセージID:1004"
                      + "\n申請に必要な情報（処理識別子名）が妥当ではありません。"
                      + "\n再度、申請を最初からやり直していただけますようお願いいたします。";
                    break;
                case 1005:
                    message = "メッセージID：1005"
                      + "\n内部処理でエラーが発生しました。"
                      + "\n再度、申請を最初からやり直していただけますようお願いいたします。";
                    break;
                // IDs 1006 and 1007 are opposite cases: 1006 says the processing identifier is
                // already set, and 1007 says it is not set yet.
                case 1006:
                    message = "メッセージID：1006"
                      + "\n申請に必要な情報（処理識別子）が設定済です。"
                      + "\n再度、申請を最初からやり直していただけますようお願いいたします。";
                    break;
                case 1007:
                    message = "申請に必要な情報（処理識別子）が未設定です。"
                      + "\n再度、申請を最初からやり直していただけますようお願いいたします。";
                    break;
                case 1008:
                    message = "申請に必要なファイル（処理識別子／手続名管理ファイル）に不備がありました。"
                      + "\n再度、申請を最初からやり直していただけますようお願いいたします。";
                    break;
                // IDs 2001 to 2005 each name one required file kind missing from the work folder:
                // the configuration file, the form file, the tag mapping file, the input check
                // file and the XSL display file.
                case 2001:
                    message = "申請に必要なファイル（構成管理情報ファイル）がワークフォルダに存在しません。"
                      + "\n再度、申請を最初からやり直していただけますようお願いいたします。";
                    break;
                case 2002:
                    message = "申請に必要なファイル（申請書ファイル）がワークフォルダに存在しません。"
                      + "\n再度、申請を最初からやり直していただけますようお願いいたします。";
                    break;
                case 2003:
                    message = "申請に必要なファイル（タグマッピングファイル）がワークフォルダに存在しません。"
                      + "\n再度、申請を最初からやり直していただけますようお願いいたします。";
                    break;
                case 2004:
                    message = "申請に必要なファイル（入力チェックファイル）がワークフォルダに存在しません。"
                      + "\n再度、申請を最初からやり直していただけますようお願いいたします。";
                    break;
                case 2005:
                    message = "申請に必要なファイル（表示用XSLファイル）がワークフォルダに存在しません。"
                      + "\n再度、申請を最初からやり直していただけますようお願いいたします。";
                    break;
                // IDs 2006 to 2008 cover attachment and delegation files that cannot be found. IDs
                // 2006 and 2007 differ only in the file kind and in the screen the user is sent
                // back to.
                case 2006:
                    message = "指定された添付ファイルが確認できません。"
                      + "電子申請プログラムのワークフォルダ内にファイルが無いようです。"
                      + "\n添付書類画面で正しくファイルが添付されているか確認してください。";
                    break;
                case 2007:
                    message = "指定された委任登録票ファイルが確認できません。"
                      + "電子申請プログラムのワークフォルダ内にファイルが無いようです。"
                      + "\n基本情報入力画面で正しくファイルが添付されているか確認してください。";
                    break;
                case 2008:
                    message = "指定された添付ファイルが確認できません。"
                    + "\n再度、申請を最初からやり直していただけますようお願いいたします。";
                    break;
                // IDs 2009 and 2010 tell the user how to restore read or write permission, and
                // 2011 covers a file input/output error during the application.
                case 2009:
                    message = "指定されたファイルまたはフォルダに参照権がありません。"
                      + "指定されたファイルやフォルダの「読み取り」をチェックして読み取りできるようにし、再度実行してください。";
                    break;
                case 2010:
                    message = "指定されたファイルまたはフォルダに書込権がありません。"
                      + "「読み取り専用」を解除して書込みできるようにし、再度実行してください。";
                    break;
                case 2011:
                    message = "申請時にエラー（ファイル入出力エラー）が発生しました。"
                      + "\n再度、申請を最初からやり直していただけますようお願いいたします。";
                    break;
                // ID 2012 asks for a single configuration XML file when a folder holds more than
                // one.
                case 2012:
                    message = "指定されたフォルダ内に構成情報XMLファイルが複数存在します。"
                      + "\nフォルダに含まれる構成情報XMLファイルを１つに変更し、"
                      + "\n再度実行してください。";
                    break;
                // ID 2013 states a full-path limit of 256 characters in the text only, and this
                // method enforces no length.
                case 2013:
                    message = "ファイルのフルパスが最大長を超えています。"
                      + "\nファイル名のフルパスは256文字以内となるようにしてください。";
                    break;
                // The 3000s mostly report a wrong format or wrong content in a named required
                // file. The texts that carry an ID line also append the support desk contact
                // lines.
                case 3001:
                    message = "メッセージID：3001"
                      + "\n申請に必要なファイル（構成管理情報ファイル）の形式が正しくありません。"
                      + "\nエラーが発生した際の手順をお控えいただいたうえ、"
                      + "\ne-Gov利用者サポートデスクまでご連絡ください。"
                      + "\n\ne-Gov利用者サポートデスク連絡先URL"
                      + "\nhttps://www.e-gov.go.jp/contact/inquiry.html";
                    break;
                case 3002:
                    message = "メッセージID：3002"
                      + "\n申請に必要なファイル（構成管理情報ファイル）の内容が正しくありません。"
                      + "\nエラーが発生した際の手順をお控えいただいたうえ、"
                      + "\ne-Gov利用者サポートデスクまでご連絡ください。"
                      + "\n\ne-Gov利用者サポートデスク連絡先URL"
                      + "\nhttps://www.e-gov.go.jp/contact/inquiry.html";
                    break;
                case 3003:
                    message = "メッセージID：3003"
                      + "\n申請に必要なファイル（申請書ファイル）の形式が正しくありません。"
                      + "\nエラーが発生した際の手順をお控えいただいたうえ、"
                      + "\ne-Gov利用者サポートデスクまでご連絡ください。"
                      + "\n\ne-Gov利用者サポートデスク連絡先URL"
                      + "\nhttps://www.e-gov.go.jp/contact/inquiry.html";
                    break;
                case 3004:
                    message = "メッセージID：3004"
                      + "\n申請に必要なファイル（申請書ファイル）の内容が正しくありません。"
                      + "\nエラーが発生した際の手順をお控えいただいたうえ、"
                      + "\ne-Gov利用者サポートデスクまでご連絡ください。"
                      + "\n\ne-Gov利用者サポートデスク連絡先URL"
                      + "\nhttps://www.e-gov.go.jp/contact/inquiry.html";
                    break;
                case 3005:
                    message = "メッセージID：3005"
                      + "\n申請に必要なファイル（タグマッピングファイル）の形式が正しくありません。"
                      + "\nエラーが発生した際の手順をお控えいただいたうえ、"
                      + "\ne-Gov利用者サポートデスクまでご連絡ください。"
                      + "\n\ne-Gov利用者サポートデスク連絡先URL"
                      + "\nhttps://www.e-gov.go.jp/contact/inquiry.html";
                    break;
                case 3006:
                    message = "メッセージID：3006"
                      + "\n申請に必要なファイル（入力チェックファイル）の形式が正しくありません。"
                      + "\nエラーが発生した際の手順をお控えいただいたうえ、"
                      + "\ne-Gov利用者サポートデスクまでご連絡ください。"
                      + "\n\ne-Gov利用者サポートデスク連絡先URL"
                      + "\nhttps://www.e-gov.go.jp/contact/inquiry.html";
                    break;
                case 3007:
                    message = "メッセージID：3007"
                      + "\n指定されたファイルの形式が正しくありません。"
                      + "\nエラーが発生した際の手順をお控えいただいたうえ、"
                      + "\ne-Gov利用者サポートデスクまでご連絡ください。"
                      + "\n\ne-Gov利用者サポートデスク連絡先URL"
                      + "\nhttps://www.e-gov.go.jp/contact/inquiry.html";
                    break;
                case 3008:
                    message = "メッセージID：3008"
                      + "\n指定されたファイルの内容が正しくありません。"
                      + "\nエラーが発生した際の手順をお控えいただいたうえ、"
                      + "\ne-Gov利用者サポートデスクまでご連絡ください。"
                      + "\n\ne-Gov利用者サポートデスク連絡先URL"
                      + "\nhttps://www.e-gov.go.jp/contact/inquiry.html";
                    break;
                // IDs 3009, 3010 and 3018 return exactly the same text, so a caller that needs to
                // tell them apart must keep the ID itself.
                case 3009:
                    message = "読込元として指定されたファイルは、申請・届出パック"
                    + "\n（グループ申請）で作成した基本情報ファイルか、"
                    + "\n別の行政手続の申請届出様式ファイルか、"
                    + "\nまたは読み込みに対応していないファイルです。"
                    + "\n読み込み元として指定したファイルをご確認ください。";
                    break;
                case 3010:
                    message = "読込元として指定されたファイルは、申請・届出パック"
                    + "\n（グループ申請）で作成した基本情報ファイルか、"
                    + "\n別の行政手続の申請届出様式ファイルか、"
                    + "\nまたは読み込みに対応していないファイルです。"
                    + "\n読み込み元として指定したファイルをご確認ください。";
                    break;
                case 3011:
                    // ID 3011 is a confirmation prompt, not an error. It asks the user to press OK
                    // to load the items of a revised form, or Cancel to stop.
                    message = "指定された申請届出様式は改版されています。新たに追加された申請届出項目を除く申請届出項目の内容を読み込むことができますが、このまま続行しますか？"
                      + "\n続行する場合はOKボタンを押してください。"
                      + "\n中止する場合はキャンセルボタンを押してください。";
                    break;
                // IDs 3012 and 5017 have no case and fall to default, like every other ID without
                // a case.
                case 3013:
                    message = "メッセージID：3013"
                      + "\n申請に必要なファイル（タグマッピングファイル）の記述に誤りがありました。"
                      + "\nエラーが発生した際の手順をお控えいただいたうえ、"
                      + "\ne-Gov利用者サポートデスクまでご連絡ください。"
                      + "\n\ne-Gov利用者サポートデスク連絡先URL"
                      + "\nhttps://www.e-gov.go.jp/contact/inquiry.html";
                    break;
                case 3014:
                    message = "メッセージID：3014"
                      + "\n申請に必要なファイル（入力チェックファイル）の記述に誤りがありました。"
                      + "\nエラーが発生した際の手順をお控えいただいたうえ、"
                      + "\ne-Gov利用者サポートデスクまでご連絡ください。"
                      + "\n\ne-Gov利用者サポートデスク連絡先URL"
                      + "\nhttps://www.e-gov.go.jp/contact/inquiry.html";
                    break;
                // ID 3015 builds its text with += instead of one concatenated expression, and the
                // result is the same three lines.
                case 3015:
                    message = "同一ファイル名の添付ファイルが指定されています。";
                    message += "\nまたは、使用できない名称のファイルが指定されています。";
                    message += "\nファイル名を変更し、添付し直して下さい。";
                    break;
                case 3016:
                    message = "メッセージID：3016"
                      + "\nファイルの内容が正しくありません。"
                      + "\n再度、申請を最初からやり直していただけますようお願いいたします。";
                    break;
                // IDs 3016, 3017 and 3019 end by asking the user to start the application over,
                // rather than with the support desk lines.
                case 3017:
                    message = "申請に必要なファイル（スタイルシート）の内容が正しくありません。"
                      + "\n再度、申請を最初からやり直していただけますようお願いいたします。";
                    break;
                case 3018:
                    message = "読込元として指定されたファイルは、申請・届出パック"
                      + "\n（グループ申請）で作成した基本情報ファイルか、"
                      + "\n別の行政手続の申請届出様式ファイルか、"
                      + "\nまたは読み込みに対応していないファイルです。"
                      + "\n読み込み元として指定したファイルをご確認ください。";
                    break;
                case 3019:
                    message = "申請データが正常に保存されませんでした。 "
                      + "\n再度、申請を最初からやり直していただけますようお願いいたします。";
                    break;
                // IDs 3020 to 3023 cover disallowed characters in document names, file names, both
                // of these, or a file or folder path. Each points to the system's guide.
                case 3020:
                    message = "書類名に指定できない文字が使用されています。"
                      + "\n書類名を変更してください。"
                      + "\n指定できない文字については「e-Gov電子申請システム解説集」をご確認ください。";
                    break;
                case 3021:
                    message = "ファイル名に指定できない文字が使用されています。"
                      + "\nファイル名を変更し、添付し直してください。"
                      + "\n指定できない文字については「e-Gov電子申請システム解説集」をご確認ください。";
                    break;
                case 3022:
                    message = "書類名、ファイル名に指定できない文字が使用されています。"
                      + "\n書類名、ファイル名を変更し、添付し直してください。"
                      + "\n指定できない文字については「e-Gov電子申請システム解説集」をご確認ください。";
                    break;
                case 3023:
                    message = "指定されたファイルまたはフォルダに指定できない文字が含まれています。"
                      + "\nファイル名またはフォルダ名を変更してください。"
                      + "\n指定できない文字については「e-Gov電子申請システム解説集」をご確認ください。";
                    break;
                // IDs 4001 to 4009 report bad parameters, such as mismatched counts of form IDs,
                // versions, names and files, or duplicate procedure names.
                case 4001:
                    message = "メッセージID：4001"
                      + "\nパラメータに有効な値が指定されていません。"
                      + "\n再度、申請を最初からやり直していただけますようお願いいたします。";
                    break;

                case 4002:
                    message = "メッセージID：4002"
                      + "\n指定されたコピー元手続名とコピー先手続名が同一のため、コピーできません。"
                      + "\n再度、申請を最初からやり直していただけますようお願いいたします。";
                    break;
                // ID 4003 repeats the text of 4002 and differs only in its own ID in the header.
                case 4003:
                    message = "メッセージID：4003"
                      + "\n指定されたコピー元手続名とコピー先手続名が同一のため、コピーできません。"
                      + "\n再度、申請を最初からやり直していただけますようお願いいたします。";
                    break;
                case 4004:
                    message = "メッセージID：4004"
                      + "\n指定された様式ID/様式バージョン/様式名称/ファイル名称の数が一致しません。"
                      + "\n再度、申請を最初からやり直していただけますようお願いいたします。";
                    break;
                case 4005:
                    message = "メッセージID:4005"
                      + "\n指定されたチェック対象ファイル種別が正しくありません。"
                      + "\n再度、申請を最初からやり直していただけますようお願いいたします。";
                    break;
                case 4006:
                    message = "指定されたファイル名にフォルダ名が含まれています。"
                      + "\nファイル名を変更し、指定し直してください。";
                    break;
                case 4007:
                    message = "メッセージID：4007"
                      + "\n指定された手続名の中に同一の手続名が存在します。"
                      + "\n再度、申請を最初からやり直していただけますようお願いいたします。";
                    break;
                case 4008:
                    message = "メッセージID：4008"
                      + "\n指定された手続名と手続毎のファイルサイズの上限値の数が一致しません。"
                      + "\n再度、申請を最初からやり直していただけますようお願いいたします。";
                    break;
                case 4009:
                    message = "メッセージID：4009"
                      + "\n指定された手続名の配列にバックアップフォルダと同一の手続名が存在します。"
                      + "\n再度、申請を最初からやり直していただけますようお願いいたします。";
                    break;
                // The 5000s deal with calling the application, the server connection, signing,
                // certificates and card readers. ID 5003 builds its lines with += and has no ID
                // header.
                case 5001:
                    message = "電子申請に必要なプログラムの呼び出しに失敗しました。\n再度、申請を最初からやり直していただけますようお願いいたします。";
                    break;
                case 5002:
                    message = "メッセージID：5002"
                      + "\n電子申請に必要なプログラムの処理を実行できません(特権が許可されていません)。"
                      + "\nエラーが発生した際の手順をお控えいただいたうえ、"
                      + "\ne-Gov利用者サポートデスクまでご連絡ください。"
                      + "\n\ne-Gov利用者サポートデスク連絡先URL"
                      + "\nhttps://www.e-gov.go.jp/contact/inquiry.html";
                    break;
                case 5003:

                    message = "送信先のサーバに接続できません。";
                    message += "\nタイムアウトや通信エラー等が発生した可能性がありますので";
                    message += "\nエラーが発生した際の手順をお控えいただいたうえ、";
                    message += "\ne-Gov利用者サポートデスクまでご連絡ください。";
                    message += "\n\ne-Gov利用者サポートデスク連絡先ＵＲＬ";
                    message += "\nhttps://www.e-gov.go.jp/contact/inquiry.html";
                    break;
                case 5004:
                    message = "申請届出書の送信中にエラーが発生しました。"
                      + "\nお手数おかけしますが、もう一度最初から申請届出をやり直していただけるようお願いいたします。";
                    break;
                // ID 5005 asks the user to redo only the signature, not the whole application.
                case 5005:
                    message = "申請届出書等への電子署名の付与に失敗しました。"
                      + "\nもう一度電子署名をやり直してください。";
                    break;
                // IDs 5006 and 20052 return the same download prompt, and IDs 5007 and 20051
                // return the same update prompt.
                case 5006:
                    message = "e-Gov電子申請システムを利用して申請届出を行うには、e-Gov電子申請アプリケーションが必要です。"
                      + "\nご利用のパソコンには、e-Gov電子申請アプリケーションがインストールされていません。"
                      + "\nOKボタンを押してe-Gov電子申請アプリケーションをダウンロードしてください。";
                    break;
                case 5007:
                    message = "e-Gov電子申請アプリケーションの最新版が公開されています。"
                      + "\nOKボタンを押して、最新版のe-Gov電子申請アプリケーションをダウンロードしてください。";
                    break;
                // ID 5008 tells the user to close other programs because memory ran short.
                case 5008:
                    message = "パソコンのメモリ領域が足りません。"
                      + "\n現在起動中のその他のアプリケーションを終了し、再度、申請を最初からやり直していただけますようお願いいたします。";
                    break;
                case 5009:
                    message = "電子署名用の電子証明書が見つかりません。"
                      + "\n申請届出に利用できる電子証明書を設定してください。"
                      + "また、電子証明書の設定方法の詳細は、お手持ちの電子証明書の発行元認証局にご確認ください。";
                    break;
                case 5010:
                    message = "ご利用のICカードリーダライタの接続または設定に問題があります。"
                      + "\nICカードリーダライタの接続または設定を確認してください。";
                    break;
                case 5011:
                    message = "電子申請アプリケーションの呼出しに失敗しました。"
                      + "\n最新の電子申請アプリケーションをインストールしてください。";
                    break;
                // IDs 5011 to 5014 form two pairs with identical texts: 5012 and 5013 say the
                // application is not valid, and 5011 and 5014 say the call to it failed.
                case 5012:
                    message = "電子申請アプリケーションが正しくありません。"
                      + "\n最新の電子申請アプリケーションをインストールしてください。";
                    break;
                case 5013:
                    message = "電子申請アプリケーションが正しくありません。"
                      + "\n最新の電子申請アプリケーションをインストールしてください。";
                    break;
                case 5014:
                    message = "電子申請アプリケーションの呼出しに失敗しました。"
                      + "\n最新の電子申請アプリケーションをインストールしてください。";
                    break;
                case 5015:
                    message = "電子申請アプリケーションがインストールされていません。"
                      + "\n最新の電子申請アプリケーションをインストールしてください。";
                    break;
                // IDs 5016 and 5018 are short texts, and 5018 is returned in English as it stands.
                case 5016:
                    message = "認証に失敗しました。";
                    break;
                case 5018:
                    message = "WAF Error";
                    break;
                // ID 21041 reports a problem with the Java runtime environment.
                case 21041:
                    message = "Java実行環境に問題があります。設定をご確認いただくか、Javaの実行環境を新しくインストールしてください。";
                    break;
                case 20052:
                    message = "e-Gov電子申請システムを利用して申請届出を行うには、e-Gov電子申請アプリケーションが必要です。"
                      + "\nご利用のパソコンには、e-Gov電子申請アプリケーションがインストールされていません。"
                      + "\nOKボタンを押してe-Gov電子申請アプリケーションをダウンロードしてください。";
                    break;
                case 20051:
                    message = "e-Gov電子申請アプリケーションの最新版が公開されています。"
                      + "\nOKボタンを押して、最新版のe-Gov電子申請アプリケーションをダウンロードしてください。";
                    break;
                // The 21050s cover the install check and the work folder choice, and 21053 is a
                // plain notice rather than an error.
                case 21051:
                    message = "電子申請アプリケーションのインストールチェックでエラーが発生しました。"
                      + "\n再度、電子申請アプリケーションをインストールしてください。";
                    break;
                case 21052:
                    message = "ワークフォルダチェックでエラーが発生しました。"
                      + "\n再度、操作を最初からやり直していただけますようお願いいたします。";
                    break;
                case 21053:
                    message = "これからの作業で使用するワークフォルダの指定を行います。";
                    break;
                // ID 21054 returns the %%1%% marker unchanged. This method does no substitution,
                // so the caller has to put the work folder path in before display.
                case 21054:
                    message = "%%1%%をワークフォルダとして使用します。"
                      + "\nよろしければOKボタンを押して下さい。"
                      + "\nキャンセルしたい場合は、キャンセルボタンを押して下さい。";
                    break;
                case 21055:
                    message = "ワークフォルダが指定されなかったため、処理を中止しました。"
                      + "\nアプリケーションを一旦閉じた後、再度操作を行ってください。";
                    break;
                case 21056:
                    message = "ワークフォルダの指定時にエラーが発生しました。"
                      + "\nアプリケーションを一旦閉じた後、再度操作を行ってください。";
                    break;
                // IDs 20065 and 20061 report that an application was stopped, 20061 because no
                // work folder was chosen.
                case 20065:
                    message = "申請を中止しました。\n申請が必要な際は、アプリケーションを一旦閉じた後、再度申請の操作を行ってください。";
                    break;
                case 20061:
                    message = "ワークフォルダが指定されなかったため、申請を中止しました。"
                      + "\n申請が必要な際は、アプリケーションを一旦閉じた後、再度申請の操作を行ってください。";
                    break;
                case 21061:
                    message = "ワークフォルダチェックでエラーが発生しました。"
                      + "\n再度、申請を最初からやり直していただけますようお願いいたします。";
                    break;
                // IDs 21071 and 21081 ask the user to start over after a form could not be fetched
                // or a work file could not be read.
                case 21071:
                    message = "申請届出に必要な様式を正常に取得できませんでした。"
                      + "\nお手数おかけしますが、もう一度最初からやり直していただけるようお願いいたします。";
                    break;
                case 21081:
                    message = "申請届出の際に作成する作業用ファイルを正常に読み込めませんでした。"
                      + "\nお手数おかけしますが、もう一度最初からやり直していただけるようお願いいたします。";
                    break;
                // ID 20091 matches the text of 5015, and ID 21091 differs from 21051 only in its
                // second line.
                case 20091:
                    message = "電子申請アプリケーションがインストールされていません。"
                      + "\n最新の電子申請アプリケーションをインストールしてください。";
                    break;
                case 21091:
                    message = "電子申請アプリケーションのインストールチェックでエラーが発生しました。"
                      + "\n最新の電子申請アプリケーションをインストールしてください。";
                    break;
                // IDs 10000 to 10002 are install outcomes: success, cancelled, or already up to
                // date. ID 11001 reports a failed install.
                case 10002:
                    message = "最新の電子申請アプリケーションがインストールされていますので、インストール作業を行う必要はありません。";
                    break;
                case 10001:
                    message = "電子申請アプリケーションのインストールを中止しました。";
                    break;
                case 10000:
                    message = "電子申請アプリケーションのインストールが正常に終了しました。";
                    break;
                case 11001:
                    message = "電子申請アプリケーションのインストールでエラーが発生しました。"
                      + "\n再度、電子申請アプリケーションをインストールしてください。";
                    break;
                // Any other ID, including 0 and negative values, lands here. For 9999 the text
                // ends with エラーコード：9999, and for -1 it ends with エラーコード：-1.
                default:
                    message = "原因が不特定のエラーが発生いたしました。";
                    message += "\nエラーが発生した際の手順をお控えいただいたうえ、";
                    message += "\ne-Gov利用者サポートデスクまでご連絡ください。";
                    message += "\n\ne-Gov利用者サポートデスク連絡先URL";
                    message += "\nhttps://www.e-gov.go.jp/contact/inquiry.html";
                    message += "\nエラーコード：";
                    message += messageID.ToString();
                    break;
            }
            // The returned string is never null or empty, since every branch assigns a non-empty
            // literal.
            return message;
        }
    }
}
