/*
 * Downloads the application data for one identifier from the server and unpacks it into a folder
 * of that name under the client work folder. downloadAppliForm validates the identifier, makes
 * sure the folder exists, and posts an empty request through ProxyUtil. It then checks that the
 * response is an octet stream and hands the body to unzip. unzip spools the body to a temporary
 * zip inside the target folder, extracts entries through resolveEntryPath, and deletes the spool
 * file. Outcomes come back as ReturnValues rather than thrown exceptions, and on failure a folder
 * that the call itself created is removed again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Reflection;
using System.Text;

using log4net;

using zentaLio;
using zentaLio.application.common;
using zentaLio.bean;

namespace zentaLio.application.windsys {
	/// <summary>
	/// 申請書ダウンロード側クラス
	/// </summary>
	/// <version>1.0 2009/12/28</version>
	public sealed class DownloadAppliFormClass : AbstractAppli {
		/// <summary>
		/// クラス番号
		/// </summary>
		private const string CLASS_NO = "17";
		/// <summary>
		/// 申請書ダウンロード結果
		/// 
		/// true=正常 / false=異常
		/// </summary>
		private bool downloadAppliFormResult;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="webBrowser">webBrowser</param>
		public DownloadAppliFormClass(IWebBrowserEx webBrowser) {
			// URLのセット
			setCodeBase(ClientApi.codeBase);
			this.webBrowser = webBrowser;
		}

		/// <summary>
		/// <pre>
		/// 引き数として指定された識別子に対応した申請データをダウンロードし、
		/// クライアントの作業フォルダに保存する。識別子名フォルダ下の直下に保存する。
		/// </pre>
		/// </summary>
		/// <param name="identifier">識別子名</param>
		/// <param name="overwrite">同名ファイルが存在した場合、上書きするか否か(ただし、applicationDataは常に上書きされる。)</param>
		/// <param name="copyOnly">同名ファイルが存在した場合、上書きするか否か。</param>
		/// <returns>ReturnValues</returns>
		public ReturnValues downloadAppliForm(
				string identifier,
				bool overwrite = false,
				bool copyOnly = false) {

			// Paired with writeEndMessage in the finally block, so the end message is logged on
			// every exit path, including the early error returns.
			FormeGovLogger.writeStartMessage(this.GetType().Name, MethodBase.GetCurrentMethod().Name);

			FileStream fs = null;
			string appliZipFilePath = null;
			string tmpDir = null;
			DirectoryInfo newDir = null;
			// True only when the identifier folder did not exist before this call. It limits
			// cleanup to folders this call made, so a working folder that already existed is never
			// deleted here.
			bool createdDir = false;

			try {

				// 引数チェック
				if (string.IsNullOrEmpty(identifier)) {
					string[] param = { "identifierName:null" };
					string classNo = "001";
					// An empty identifier would make Path.Combine return the work folder itself,
					// so it is rejected before any folder is touched; the result carries status -1
					// and error number 1007.
					return new ReturnValues(-1, 0, "FATAL",
						string.Empty,
						new FormApplicationException(1007, param, DownloadAppliFormClass.CLASS_NO, classNo, 68, "downloadAppliForm"));
				}

				string path = Path.Combine(AppliCommonUtility.CLIENT_WORK_FOLDER, identifier);

				newDir = new DirectoryInfo(path);
				// 本来は存在チェックが必要だが、古いタイプの申請書はクライアント「作業中の申請書」に明示的なフォルダが作成されなかったため、値の有無に関わらずforceで作成する。（※通常時は申請開始時点で当該フォルダが作成されているため、本関数は申請フォルダダウンロードのケースしか存在しないが、古いタイプの申請書対応において、強制作成が必要になったため）
				createdDir = !Directory.Exists(path);
				Directory.CreateDirectory(path);

				// Re-checks after creation; the failure result names the path and uses error
				// number 2011.
				if (!Directory.Exists(path)) {
					// フォルダを作成できていない場合判定
					StringBuilder sb = new StringBuilder();
					string[] param = { sb.Append("folderPath:").Append(path).ToString(), "message:フォルダの作成に失敗しました。" };
					string classNo = "002";
					return new ReturnValues(-1, 0, "FATAL",
						string.Empty,
						new FormApplicationException(2011, param, DownloadAppliFormClass.CLASS_NO, classNo, 83, "downloadAppliForm"));
				}

				// 引数から申請書ダウンロード処理のURLと通信方法(GET|POST) を決定
				string command = "/application-form-entry/AppFormDocDist";
				// The command path is appended to the virtual path and resolved against the code
				// base set in the constructor, giving the POST target.
				Uri url = new Uri(getCodeBase(), getVirtualPath(false) + command);

				string method = "POST";
				string contentType = "application/x-www-form-urlencoded";

				ProxyUtil proxyUtil = new ProxyUtil(webBrowser);
				HttpWebRequest request = proxyUtil.getHttpWebRequest(url, method, contentType);

				// A null request is reported as a cancelled proxy authentication with status 1
				// rather than -1, so callers can tell it apart from an error.
				if (request == null) {

					return new ReturnValues(1, 0, "FATAL", "プロキシ認証がキャンセルされました。", null);
				}

				// The POST carries no body, so a zero length is declared before the response is
				// requested.
				request.ContentLength = 0;

				WebResponse response = AppliCommonUtility.GetResponseWithLog(request, "downloadAppliForm", "/Users/user/Desktop/devuser/zentaliomac_dotnet10/dalraren-ap-cuiin-planb/zentaLio/application/windsys/DownloadAppliFormClass.cs");
				// This stream is handed to unzip, which disposes it. checkContentType runs first,
				// so a response of another type throws before anything is written to disk.
				Stream inputStream = response.GetResponseStream();

				// content-typeチェック
				checkContentType(response);

				// 一時格納フォルダに申請書格納フォルダをzip解凍する
				unzip(inputStream, newDir, overwrite, copyOnly);

				// 正常終了
				downloadAppliFormResult = true;
				// Success returns the full path of the identifier folder as the single element of
				// the result list.
				return new ReturnValues(0, 0, string.Empty, string.Empty, null, new ArrayList() { newDir.FullName });

			} catch (Exception e) {
				// Any exception becomes status -1 with detail 9999 and the exception's message.
				// This includes the FormApplicationException thrown by unzip or checkContentType
				// and IO errors from extraction.
				return new ReturnValues(-1, 9999, "FATAL", e.Message, e);
			} finally {
				// リソース解放
				if (fs != null) {
					fs.Dispose();
				}

				// When the download did not succeed, the identifier folder is deleted only if
				// this method created it.
				if (!downloadAppliFormResult && newDir != null && createdDir) {
					if (Directory.Exists(newDir.FullName)) {
						// The recursive delete removes whatever was extracted before the failure,
						// together with the folder.
						newDir.Delete(true);
					}
				}
				if (Directory.Exists(tmpDir)) {
					Directory.Delete(tmpDir, true);
				}
				if (File.Exists(appliZipFilePath)) {
					File.Delete(appliZipFilePath);
				}

				FormeGovLogger.writeEndMessage(this.GetType().Name, MethodBase.GetCurrentMethod().Name);
			}
		}

		/// <summary>
		/// ZIPファイルを解凍する
		/// </summary>
		/// <param name="inStream">ストリーム</param>
		/// <param name="dest">解凍先ディレクトリ情報</param>
		/// <param name="overwrite">申請書(tmp)上書き有無</param>
		/// <param name="copyOnly">上書き禁止の場合のエラー出力有無</param>
		/// <returns>解凍したファイル一覧</returns>
		private string[] unzip(Stream inStream, DirectoryInfo dest, bool overwrite, bool copyOnly) {
			ZipArchive archive = null;
			FileStream fs = null;
			try {
				// Zipファイルを展開するパスを指定。
				fs = new FileStream(Path.Combine(dest.FullName, "tmp.zip"), FileMode.Create, FileAccess.ReadWrite);

				// The body is copied in 1 KB chunks into tmp.zip inside the destination folder,
				// because ZipArchive in read mode needs a seekable stream.
				byte[] buffer = new byte[1024];
				// ストリームから直接読み込むことが出来ないのでテンポラリファイルに出力してから展開する
				int read = 0;
				while (true) {
					read = inStream.Read(buffer, 0, buffer.Length);
					if (read == 0) {
						break;
					}
					fs.Write(buffer, 0, read);
				}
				// The archive is opened on the same FileStream with its position at the end;
				// ZipArchive seeks to the central directory itself, so no rewind is needed.
				archive = new ZipArchive(fs, ZipArchiveMode.Read);

				// 解凍後のファイル名を取得しリターンさせるための配列
				string fullName = null;
				ArrayList arrayListFileName = new ArrayList();
				foreach (ZipArchiveEntry entry in archive.Entries) {

					fullName = entry.FullName;

					// Entries whose name ends in a slash are directory entries. Only these are
					// added to the returned list, with slashes trimmed; for example, "forms/sub/"
					// becomes "forms/sub".
					if (fullName.EndsWith("/")) {
						//フォルダの場合
						DirectoryInfo tmpNewDir = new DirectoryInfo(resolveEntryPath(dest, fullName));

						// 解凍したファイルを入れる配列に追加
						// 最後の文字は/のため削除
						string toResult = fullName.Trim('/');
						arrayListFileName.Add(toResult);

						StringBuilder sb = new StringBuilder();

						// An existing folder is an error only when both overwrite and copyOnly are
						// false; with either flag set, the folder is reused as it is.
						if (tmpNewDir.Exists) {
							if (!overwrite) {
								if (!copyOnly) {
									//すでにある場合でファイルを壊さない場合はエラー
									string[] param = { sb.Append("folderPath:").Append(tmpNewDir.FullName).ToString() };
									string classNo = "004";
									throw new FormApplicationException(9999, param, DownloadAppliFormClass.CLASS_NO, classNo, 212, "unzip");
								}
							}
						} else {
							Directory.CreateDirectory(tmpNewDir.FullName);
						}
						if (!Directory.Exists(tmpNewDir.FullName)) {
							// フォルダを作成できていない場合判定
							string[] paramIO = { sb.Append("folderPath:").Append(tmpNewDir.FullName).ToString(), "message:フォルダの作成に失敗しました。" };
							string classNoIO = "027";
							throw new FormApplicationException(2011, paramIO, DownloadAppliFormClass.CLASS_NO, classNoIO, 225, "unzip");
						}
					} else {
						string entryPath = resolveEntryPath(dest, fullName);
						FileInfo tmpNewFile = new FileInfo(entryPath);
						// With copyOnly, files that already exist are left untouched. Otherwise
						// ExtractToFile receives overwrite, and it throws IOException for an
						// existing file when overwrite is false.
						if (!copyOnly || !tmpNewFile.Exists) {
							entry.ExtractToFile(entryPath, overwrite);
						}
					}
				}

				string[] fileNameList = new string[arrayListFileName.Count];
				arrayListFileName.CopyTo(fileNameList, 0);
				return fileNameList;
			} finally {
				// リソース解放
				if (archive != null) {
					archive.Dispose();
				}

				// The caller's response stream is disposed here, so it cannot be read again after
				// unzip returns.
				if (inStream != null) {
					inStream.Dispose();
				}

				if (fs != null) {
					fs.Dispose();
				}
				// tmp.zip is deleted after its FileStream is closed, so the delete does not meet
				// an open handle; File.Delete does nothing if the file is absent.
				File.Delete(Path.Combine(dest.FullName, "tmp.zip"));
			}
		}

		/// <summary>
		/// ZIPエントリ名から解凍先ディレクトリ配下のフルパスを求める
		/// </summary>
		/// <param name="dest">解凍先ディレクトリ情報</param>
		/// <param name="entryName">エントリ名</param>
		/// <returns>解凍先のフルパス</returns>
		private static string resolveEntryPath(DirectoryInfo dest, string entryName) {
			string basePath = Path.GetFullPath(dest.FullName);
			// The base gets a trailing separator so that a sibling folder such as "id2" cannot
			// pass the prefix test for "id". Example with dest C:\work\id: entry "a/b.xml" gives
			// C:\work\id\a\b.xml and is returned, while "../x.xml" gives C:\work\x.xml and throws
			// IOException.
			string baseDir = basePath.EndsWith(Path.DirectorySeparatorChar.ToString()) ? basePath : basePath + Path.DirectorySeparatorChar;
			string fullPath = Path.GetFullPath(Path.Combine(baseDir, entryName));
			// The second test admits an entry that resolves to the destination folder itself, such
			// as "./". The prefix test alone would reject it, because that full path lacks the
			// trailing separator.
			if (!fullPath.StartsWith(baseDir, StringComparison.Ordinal)
					&& !fullPath.Equals(baseDir.TrimEnd(Path.DirectorySeparatorChar), StringComparison.Ordinal)) {
				throw new IOException("Invalid zip entry path:" + entryName);
			}
			return fullPath;
		}

		/// <summary>
		/// webサーバ側から渡されたMinetYpeが「application/octet-stream」または「application/octet-stream;」で始まっているかチェックを行います
		/// </summary>
		/// <param name="connection">Webサーバ側から渡されたコネクション</param>
		private void checkContentType(WebResponse connection) {

			// ヘッダからコンテンツタイプを取得;
			string contentType = connection.ContentType;

			StringBuilder message = new StringBuilder();
			FormeGovLogger.writeDebugMessage(message.Append("Content-type:").Append(contentType).ToString());

			// application/octet-stream;ではない場合エラー
			string workContentType = "application/octet-stream";
			// This is a prefix test, so "application/octet-stream; charset=..." also passes. Any
			// other type throws FormApplicationException 9999 with the received type as parameter,
			// which downloadAppliForm turns into a failed result.
			if (!contentType.StartsWith(workContentType)) {
				message.Clear();
				string[] param = { message.Append("Content-type:").Append(contentType).ToString() };
				string classNo = "028";
				throw new FormApplicationException(9999, param, DownloadAppliFormClass.CLASS_NO, classNo, 276, "checkContentType");
			}

			return;
		}

	}
}
