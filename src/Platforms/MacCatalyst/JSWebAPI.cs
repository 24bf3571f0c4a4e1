/*
 * Writes the given HTML to a temporary file in the client work folder, opens that file in Safari,
 * and deletes it five seconds later on a background task. The browser is held only through a weak
 * reference, so this object never keeps it alive.
 */
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using zentaLio.application.common;

namespace zentaLio.Platforms.MacCatalyst;

public class JSWebAPI
{
    private WeakReference<WebBrowserEx> _browser;

    public JSWebAPI( WebBrowserEx wb )
    {
        this._browser = new WeakReference<WebBrowserEx>( wb );
    }
    
    /// <summary>
    /// Returns null once the browser has been collected.
    /// </summary>
    private WebBrowserEx GetWebBrowser()
    {
        WebBrowserEx browser;
        this._browser.TryGetTarget( out browser );
        return ( browser );
    }

    public void OpenSafariUseHtml(string data)
    {
        // Documents tempにファイルを保存する
        string clientWorkFolder = AppliCommonUtility.CLIENT_WORK_FOLDER;
        string tempFile = Path.Combine(clientWorkFolder, "temp.html");
        // The file name is fixed, so an earlier copy is removed first; FileMode.CreateNew would
        // otherwise throw on an existing file.
        if (File.Exists(tempFile)) {
            File.Delete(tempFile);
        }
        using( FileStream fileStream = new FileStream( tempFile, FileMode.CreateNew, FileAccess.Write ) ) {
            using( StreamWriter writer = new StreamWriter( fileStream, Encoding.GetEncoding( "utf-8" ) ) ) {
                writer.Write(data);
                writer.Flush();
            }
        }
        // プロセスを呼び出してブラウザを開く
        ThunkMethods.SafariOpenUrl(new Uri(tempFile));
            
        Task.Run(() => {
            System.Threading.Thread.Sleep(5000); // ブラウザが起動する時間を考慮して十分な時間を取る
            // タイムアップと共にtempファイルを削除する
            try {
                File.Delete(tempFile);
            } catch (Exception) {
                // ここでブレイクすることがありますが処理終了に問題ないので無視する
            }
        });
    }
}
