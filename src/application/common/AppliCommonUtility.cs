using zentaLio.application.windsys;
using zentaLio.Properties;
using zentaLio.shim;
using System.Net;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using static zentaLio.application.windsys.FormeGovLogger;

namespace zentaLio.application.common;

/// <summary>
/// 共通のユーティリティクラスです。 <br />
/// </summary>
public static class AppliCommonUtility
{
    /// <summary>
    /// Windowsのバージョン
    /// </summary>
    public static Version? WindowsVersion { get => Environment.OSVersion.Version; }

    /// <summary>
    /// GetFolderPath
    /// </summary>
    private const Environment.SpecialFolder userProfile = Environment.SpecialFolder.UserProfile;


    /// <summary>
    /// Windows Vista のバージョン "6.0" を指定した場合に Windows Vista と判定する
    /// </summary>
    private const string TARGET_OS_VISTA = "6.0";

    /// <summary>
    /// Windows 7 のバージョン "6.1" を指定した場合に Windows 7 と判定する
    /// </summary>
    private const string TARGET_OS_7 = "6.1";


    /// <summary>
    /// デスクトップ用成果物フォルダパス
    /// AppData/Local/Temp/Low下に保存する。
    /// </summary>
    private static readonly string WINDOWS_LOW_FOLDER = $"AppData{Path.DirectorySeparatorChar}Local{Path.DirectorySeparatorChar}Temp{Path.DirectorySeparatorChar}Low";

    /// <summary>
    /// デスクトップ用成果物フォルダ名
    /// </summary>
    private const string EGOVFORM_WORKFOLDER = ".dalrarenForm";

    /// <summary>
    /// Builds the per-user work folder, for example "&lt;profile&gt;/.dalrarenForm/", inserting the
    /// Low temp folder only on Vista or 7.
    /// </summary>
    public static string getSystemWorkFolderPath()
    {
        // Each segment gets a trailing separator so the plain concatenation never joins two names
        // together.
        var path = addWritablePath(addFileSeparator(Environment.GetFolderPath(userProfile))) + addFileSeparator(EGOVFORM_WORKFOLDER);
        return path;
    }

    /// <summary>
    /// Returns the path unchanged on other OS versions; the caller's path must already end with a
    /// separator.
    /// </summary>
    public static string addWritablePath(string path)
    {
        string retVal = path;
        if (isWindowsVista() || isWindows7())
        {
            // The appended relative path also ends with a separator, so later segments can be
            // concatenated directly.
            retVal += addFileSeparator(WINDOWS_LOW_FOLDER);
        }
        return retVal;
    }

    /// <summary>
    /// 指定のバージョンが Windows Vista と一致するか。
    /// Windows Vista の場合、NET_FRAMEWORK でファイル作成権限がない。
    /// 回避するためにアプリに割り当てられているフォルダを作業場所として使用する。
    /// </summary>
    /// <returns>true:指定のバージョンはWindows Vista と一致する。
    /// false:指定のバージョンはWindows Vista と一致しない</returns>
    public static bool isWindowsVista()
    {
        return isTargetOS(TARGET_OS_VISTA);
    }

    /// <summary>
    /// 指定のバージョンが Windows 7 と一致するか。
    /// Windows 7 の場合、NET_FRAMEWORK でファイル作成権限がない。
    /// 回避するためにアプリに割り当てられているフォルダを作業場所として使用する。
    /// </summary>
    /// <returns>true:指定のバージョンはWindows 7 と一致する。
    /// false:指定のバージョンはWindows 7 と一致しない</returns>
    public static bool isWindows7()
    {
        return isTargetOS(TARGET_OS_7);
    }

    /// <summary>
    /// Windowsのバージョンから、指定のバージョンを含むか判定する
    /// </summary>
    /// <param name="targetOS">Windowsのバージョン</param>
    public static bool isTargetOS(string targetOS)
    {
        // Wraps the single version in a one-element array so both overloads share one matching
        // rule.
        return isTargetOS(new string[1] { targetOS });
    }

    /// <summary>
    /// Windowsのバージョンから、指定のバージョンを含むか判定する
    /// </summary>
    /// <param name="targetList">Windowsのバージョン</param>
    public static bool isTargetOS(string[] targetList)
    {
        // Returns true on the first prefix match; an empty list always yields false.
        for (int i = 0; i < targetList.Length; i++)
        {
            // This is a plain prefix test on the version text, so "6.1" also matches "6.10" or
            // "6.1.7601".
            if ($"{WindowsVersion}".StartsWith(targetList[i]))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// 文字列の最後がファイルセパレータではない場合、
    /// 最後に文字列を追加
    /// </summary>
    /// <param name="path">指定文字列</param>
    /// <returns>返信文字列</returns>
    public static string addFileSeparator(String path)
    {
        string retVal = path;
        // A path that already ends with the separator is returned unchanged, so repeated calls add
        // only one separator.
        if (!path.EndsWith(Path.DirectorySeparatorChar.ToString()))
            retVal = $"{retVal}{Path.DirectorySeparatorChar}";

        return retVal;
    }

    /// <summary>
    /// 申請管理フォルダパス
    /// /LocalAppData/Local/[クライアントソフト名]/[申請管理フォルダ名]
    /// </summary>
    private static readonly string APPLY_FOLDER = Path.Combine(ShimMethods.GetAppDataFolderPath(), zentaLioCommonResources.clientId);

    /// <summary>
    /// LocalApplicationDataフォルダ以下の、クライアントフォルダパスを取得
    /// </summary>
    public static readonly string CLIENT_MANAGE_FOLDER = Path.Combine(APPLY_FOLDER, "manage");

    /// <summary>
    /// LocalApplicationDataフォルダ以下の、クライアント管理ファイルパスを取得
    /// </summary>
    public static readonly string CLIENT_MANAGE_FILE_PATH = Path.Combine(CLIENT_MANAGE_FOLDER, zentaLioCommonResources.clientManagementFile);

    /// <summary>
    /// LocalApplicationDataフォルダ以下の、クライアント管理ファイルのEncrypt暗号化クライアント管理ファイルパスを取得
    /// </summary>
    public static readonly string CLIENT_MANAGE_ENC_FILE_PATH = CLIENT_MANAGE_FILE_PATH + ".enc";
    /// <summary>
    /// アプリケーション保存ファイルフォルダパスを取得
    /// </summary>
    public static readonly string CLIENT_MANAGE_SAVED_FOLDER = Path.Combine(CLIENT_MANAGE_FOLDER, "saved");

    /// <summary>
    /// アプリケーションファイル保存フォルダパスを取得
    /// </summary>
    public static readonly string CLIENT_WORK_FOLDER = Path.Combine(APPLY_FOLDER, "work");




    /// <summary>
    /// 機関より受信したアプリケーション添付ファイル(機関連携想定)の
    /// 一時格納フォルダパスを取得
    /// </summary>
    public static readonly string CLIENT_WORK_TEMP_FOLDER = Path.Combine(CLIENT_WORK_FOLDER, "attachmenttemp");

    /// <summary>
    /// logフォルダパスを取得
    /// </summary>
    public static readonly string CLIENT_LOG_FOLDER = Path.Combine(APPLY_FOLDER, "logs");

    /// <summary>
    /// identifier作業用フォルダパス
    /// File.WRITE用
    /// </summary>
    // The folder part is escaped so that braces in it (the {CLIENT_ID} placeholder) stay literal in String.Format.
    private static readonly string CLIENT_WORK_IDENTIFIER_FOLDER = Path.Combine(CLIENT_WORK_FOLDER.Replace("{", "{{").Replace("}", "}}"), "{0}");

    /// <summary>
    /// identifier_proc作業用フォルダパス
    /// File.WRITE用
    /// </summary>
    private static readonly string CLIENT_WORK_PROC_FOLDER = Path.Combine(CLIENT_WORK_FOLDER.Replace("{", "{{").Replace("}", "}}"), "{0}", "{1}");

    /// <summary>
    /// identifier+"_backup"作業用フォルダパス
    /// File.WRITE用
    /// </summary>
    private static readonly string CLIENT_WORK_BACKUP_FOLDER = Path.Combine(CLIENT_WORK_FOLDER.Replace("{", "{{").Replace("}", "}}"), "{0}");

    /// <summary>
    /// identifier+"_backup"作業用フォルダパスの接尾辞
    /// File.WRITE用
    /// </summary>
    private static readonly string CLIENT_WORK_BACKUP_FOLDERSUFFIX = "_backup";

    /// <summary>
    /// 個人認証情報ファイル作業用フォルダパス
    /// File.WRITE用
    /// </summary>
    public static readonly string INDIVIDUAL_AUTHORIZATION_FOLDER = Path.Combine(APPLY_FOLDER, "identification_work");

    /// <summary>
    /// identifierフォルダパスを取得
    /// </summary>
    /// <param name="identfier">バックアップ対象のidentifier</param>
    /// <returns>指定したidentifierのフォルダパス</returns>
    public static string getIdentifierFolderPath(string identifier)
    {
        // The identifier fills the "{0}" placeholder directly, so braces in it are not escaped and
        // no character check is made here.
        return String.Format(CLIENT_WORK_IDENTIFIER_FOLDER, identifier);
    }

    /// <summary>
    /// identifier配下のproc毎のフォルダパスを取得
    /// </summary>
    /// <param name="identfier">バックアップ対象のidentifier</param>
    /// <param name="proc">バックアップ対象の手続</param>
    /// <returns>指定したidentifier、proc配下のフォルダパス</returns>
    public static string getProcFolderPath(string identifier, string proc)
    {
        // Gives "work/<identifier>/<proc>" under the client folder.
        return String.Format(CLIENT_WORK_PROC_FOLDER, identifier, proc);
    }

    /// <summary>
    /// spec_id毎のbackupフォルダパスを取得
    /// </summary>
    /// <param name="identfier">バックアップ対象のidentifier</param>
    /// <returns>指定したidentifierのフォルダパス</returns>
    public static string getBackupFolderPath(string identifier)
    {
        // The suffix is appended before formatting, for example "abc" becomes "work/abc_backup".
        return String.Format(CLIENT_WORK_BACKUP_FOLDER, identifier + CLIENT_WORK_BACKUP_FOLDERSUFFIX);
    }

    /// <summary>
    /// Writes UTF-8 without a BOM, LF newlines and tab indentation, and overwrites any existing
    /// file.
    /// </summary>
    public static void SaveXml(XDocument document, string filePath)
    {
        XmlWriterSettings settings = new()
        {
            Encoding = new UTF8Encoding(false),
            NewLineChars = "\n",
            Indent = true,
            IndentChars = "\t"
        };
        using XmlWriter writer = XmlWriter.Create(filePath, settings);
        document.Save(writer);
    }

    /// <summary>
    /// Uses the same writer settings as the XDocument overload, so both document types produce
    /// identical formatting.
    /// </summary>
    public static void SaveXml(XmlDocument document, string filePath)
    {
        XmlWriterSettings settings = new()
        {
            Encoding = new UTF8Encoding(false),
            NewLineChars = "\n",
            Indent = true,
            IndentChars = "\t"
        };
        using XmlWriter writer = XmlWriter.Create(filePath, settings);
        document.Save(writer);
    }

    /// <summary>
    /// The caller's member name and file name are filled in automatically, so callers pass only the
    /// request.
    /// </summary>
    public static WebResponse GetResponseWithLog(HttpWebRequest req, [System.Runtime.CompilerServices.CallerMemberName] string memberName = "",
        [System.Runtime.CompilerServices.CallerFilePath] string filePath = "")
    {
        // System.Diagnosticsに直接参照することを避けるため、名前空間を除外したクラス名を使用
        string className = System.IO.Path.GetFileNameWithoutExtension(filePath);
        try
        {
            // START is logged before the request details, and END is logged in finally, so every
            // call leaves a paired entry even on failure.
            writeInfoMessage(className + "::" + memberName + " 内の GetResponse::START");
            writeWebRequestInfo(req);
            WebResponse wr = req.GetResponse();
            writeWebResponseInfo(wr);
            return wr;
        }
        catch (WebException we)
        {
            // Only WebException is logged here and then rethrown with its original stack; other
            // exceptions pass through with just the END entry.
            writeWebExceptionInfo(we);
            throw;
        }
        finally
        {
            writeInfoMessage(className + "::" + memberName + " 内の GetResponse::END");
        }
    }
    public static async Task<WebResponse> GetResponseWithLogAsync(HttpWebRequest req, [System.Runtime.CompilerServices.CallerMemberName] string memberName = "",
        [System.Runtime.CompilerServices.CallerFilePath] string filePath = "")
    {
        // System.Diagnosticsに直接参照することを避けるため、名前空間を除外したクラス名を使用
        string className = System.IO.Path.GetFileNameWithoutExtension(filePath);
        try
        {
            writeInfoMessage(className + "::" + memberName + " 内の GetResponse::START");
            writeWebRequestInfo(req);
            // ConfigureAwait(false) means logging and the return can run off the calling thread.
            WebResponse wr = await req.GetResponseAsync().ConfigureAwait(false);
            writeWebResponseInfo(wr);
            return wr;
        }
        catch (WebException we)
        {
            writeWebExceptionInfo(we);
            throw;
        }
        finally
        {
            writeInfoMessage(className + "::" + memberName + " 内の GetResponse::END");
        }
    }
}
