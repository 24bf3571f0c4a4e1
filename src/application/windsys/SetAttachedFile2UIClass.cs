/*
 * 作成日: 2018/10/09
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using zentaLio.application.common;
using zentaLio.shim;


namespace zentaLio.application.windsys
{
	/// <summary>
	///  添付ファイル項目の値と総容量を画面に出力する
	/// </summary>
	class SetAttachedFile2UIClass
	{
		/// <summary>
		/// クラス番号
		/// </summary>
		private const string CLASS_NO = "100";

		/// <summary>
		/// 対象添付ファイル番号の添付可能な拡張子を取得し、
		/// 添付されるファイルが添付可能な拡張子であれば添付ファイル項目に設定して
		/// 添付ファイルの総容量を表示する
		/// </summary>
		/// <param name="attachedFileNo">設定先の添付ファイル番号</param>
		/// <param name="filePath">添付ファイルのフルパス</param>
		/// <param name="wb">Browser上で読み込んだ申請用画面</param>
		/// <param name="attachDoneFileNameList">添付完了済みファイルリスト</param>
		/// <returns>
		/// 実行結果<br/>
		/// 処理結果のReturnValues
		/// </returns>
		public ReturnValues setAttachedFile2UI(int attachedFileNo, string filePath, IWebBrowserEx wb, List<string> attachDoneFileNameList)
		{
			FormeGovLogger.writeStartMessage(GetType().Name, MethodInfo.GetCurrentMethod().Name);
			try
			{
				// パラメータ存在チェック
				if (string.IsNullOrEmpty(filePath))
				{
					string message = "filePath:null";
					string detailNo = "001";
					// Parameter problems return "FATAL" with no user message. Problems the user
					// can fix, later in the method, return "ERROR" with a user-facing message, and
					// all of them use class number 100.
					return new ReturnValues(-1, 0, "FATAL", string.Empty, new FormApplicationException(4001, message, CLASS_NO, detailNo));
				}
				else if (!File.Exists(filePath))
				{
					string message = "filePath:notExist";
					string detailNo = "002";
					return new ReturnValues(-1, 0, "FATAL", string.Empty, new FormApplicationException(4001, message, CLASS_NO, detailNo));
				}

				// 添付ファイルのファイルサイズ上限を取得する
				string fileSizeStr = (string)wb.InvokeScript("eval", new object[] { "$('#file-size-limit-" + attachedFileNo + "').text();" });

				// 添付ファイルの添付可能な拡張子を取得する
				String attachableExtensionStr = (string)wb.InvokeScript("eval", new object[] { "$('#attachableExtension').text();" });
				// 取得できない場合は添付ファイル番号ごとの項目から取得する
				if (string.IsNullOrEmpty(attachableExtensionStr))
				{
					// A page-wide #attachableExtension takes precedence; the per-number element is
					// read only when the page-wide text is empty.
					attachableExtensionStr = (string)wb.InvokeScript("eval", new object[] { "$('#attachableExtension-" + attachedFileNo + "').text();" });
				}

				// HTMLファイル上の添付可能拡張子指定が存在しない場合は処理を終了する
				if (string.IsNullOrEmpty(attachableExtensionStr))
				{
					string message = "attachedFileNo:" + attachedFileNo;
					string detailNo = "003";
					return new ReturnValues(-1, 0, "FATAL", string.Empty, new FormApplicationException(4001, message, CLASS_NO, detailNo));
				}

				// ファイルのインスタンスを作成する
				FileInfo addFile = new FileInfo(filePath);
				// Existence is checked again through FileInfo, and this failure uses code 2001
				// instead of 4001.
				if (!addFile.Exists)
				{
					string message = "filePath:" + filePath;
					string detailNo = "004";
					return new ReturnValues(-1, 0, "FATAL", string.Empty, new FormApplicationException(2001, message, CLASS_NO, detailNo));
				}

				// ファイルサイズ上限が指定されている場合のみチェックする
				if (!string.IsNullOrEmpty(fileSizeStr))
				{
					// 添付ファイルのファイルサイズが上限を超えている場合はエラーを返す
					int fileSizeMax = int.Parse(fileSizeStr);
					// The page gives the limit in KB: the text "500" allows up to 512000 bytes, so
					// a 512001-byte file fails. Text that is not a number makes int.Parse throw,
					// which ends as FATAL 9999.
					if (addFile.Length > fileSizeMax * 1024)
					{
						string message = "fileSize:" + addFile.Length + ",ファイルサイズ上限:" + fileSizeMax;
						string detailNo = "005";
						string userMessage = "添付可能なファイルサイズを超えています。";
						return new ReturnValues(-1, 0, "ERROR", userMessage, new FormApplicationException(5013, message, CLASS_NO, detailNo));
					}
				}

				// ファイル名に添付できない文字が含まれていたらエラーを返す
				char[] xml_unpermittedCharForFileNameList = new char[] { '\\', '%', '<', '>', '{', '}', '[', ']', ' ', '　', '#', '^', '?' };
				// Only the file name is checked, not the folders in the path; both the half-width
				// and the full-width space are rejected.
				if (addFile.Name.IndexOfAny(xml_unpermittedCharForFileNameList) >= 0)
				{
					string message = "fileName:" + addFile.Name;
					string detailNo = "009";
					string userMessage = "ファイル名に指定できない文字が使用されています。";
					return new ReturnValues(-1, 0, "ERROR", userMessage, new FormApplicationException(3021, message, CLASS_NO, detailNo));
				}

				// 添付可能拡張子を配列化する
				string[] afterAttachableExtensionList = Regex.Match(attachableExtensionStr, @"\[(.*?)\]").Value.Trim(new char[] { '[', ']' }).Replace(" ", "").Split(',');

				// 添付可能拡張子ではない場合はエラーを返す
				string fileExtension = Path.GetExtension(addFile.FullName).Trim('.');
				// The allowed list is the first [...] group in the page text with spaces removed,
				// so "[pdf, xml]" gives pdf and xml. The check ignores case and the dot, so
				// Report.PDF matches pdf, while a file with no extension gives "" and matches no
				// such entry.
				if (!Array.Exists(afterAttachableExtensionList, element => element.Equals(fileExtension, StringComparison.OrdinalIgnoreCase)))
				{
					string message = "fileName:" + addFile.FullName + ",添付可能拡張子:" + string.Join(",", afterAttachableExtensionList);
					string detailNo = "006";
					string userMessage = "添付可能な拡張子ではありません。";
					return new ReturnValues(-1, 0, "ERROR", userMessage, new FormApplicationException(5105, message, CLASS_NO, detailNo));
				}

				// zipファイルの場合、ファイルの中身をチェックする
				string zipFileUploadApplyFlag = (string)wb.InvokeScript("eval", new object[] { "$('#zipFileUploadApplyFlag').val();" });
				// The archive contents are checked only for zip files, and only when
				// #zipFileUploadApplyFlag holds exactly "0"; any other value skips the check.
				if (fileExtension.Equals("zip", StringComparison.OrdinalIgnoreCase) && "0".Equals(zipFileUploadApplyFlag))
				{
					try
					{
						// zipファイルの中身チェックを行う
						string[] zipChecked = zipCheck(filePath, afterAttachableExtensionList);

						// Unzipしたフォルダを削除
						Directory.Delete(Path.Combine(AppliCommonUtility.CLIENT_WORK_FOLDER, "tmp"), true);

						// The extraction folder is deleted before the result is inspected, so it
						// is gone for every outcome. On success zipChecked[1] is empty, so none of
						// these branches match.
						if (zipChecked[1].Equals("007"))
						{
							string userMessage = "添付できるフォルダ構成になっていません。";
							return new ReturnValues(-1, 0, "ERROR", userMessage, new FormApplicationException(5014, zipChecked[0], CLASS_NO, zipChecked[1]));
						}
						if (zipChecked[1].Equals("008"))
						{
							string userMessage = "zipファイルに添付できない拡張子のファイルが含まれています。";
							return new ReturnValues(-1, 0, "ERROR", userMessage, new FormApplicationException(5015, zipChecked[0], CLASS_NO, zipChecked[1]));
						}
						if (zipChecked[1].Equals("009"))
						{
							string userMessage = "zipファイルの中にzipファイルが含まれています。";
							return new ReturnValues(-1, 0, "ERROR", userMessage, new FormApplicationException(5014, zipChecked[0], CLASS_NO, zipChecked[1]));
						}
					}
					catch (ICSharpCode.SharpZipLib.Zip.ZipException ee) when(ee.Message == "Invalid password")
					{
						// Only a ZipException whose message is exactly "Invalid password" counts
						// as a password-protected archive; any other exception reaches the outer
						// catch as FATAL 9999.
						string message = "fileName:" + Path.GetFileName(filePath) + ",パスワード付きzipファイル";
						string detailNo = "010";
						string userMessage = "パスワード付きzipファイルは添付できません。";
						return new ReturnValues(-1, 0, "ERROR", userMessage, new FormApplicationException(5014, message, CLASS_NO, detailNo));
					}
				}

				//添付完了したファイル名をリストへセット
				if (!string.IsNullOrEmpty(addFile.Name) && !attachDoneFileNameList.Contains(addFile.Name))
				{
					// The name is added before the page is updated, so it stays in the caller's
					// list even if a later script call throws. A name already in the list is not
					// added twice.
					attachDoneFileNameList.Add(addFile.Name);
				}

				//添付ファイルのパスをjs用に変換する
				String fileUploadPath = addFile.FullName.Replace("\\", "/").Replace("'", "\\'");
				//attachedFileNoの値を利用して各要素を表すjsを作成し実行する
				String setFileNameJs = "$('#file-upload-" + attachedFileNo + "').val('" + addFile.Name.Replace("'", "\\'") + "');";
				// Backslashes become slashes and single quotes are escaped so the path fits in a
				// single-quoted JS string: C:\a\b'c.pdf becomes C:/a/b\'c.pdf.
				String setFileUploadPathJs = "$('#file-upload-path-" + attachedFileNo + "').val('" + fileUploadPath + "');";

				// wbを利用してjsを実行する
				if (ShimMethods.IsMacOS())
				{
					// On macOS, only these two value-setting scripts go through the shim; the
					// size, checkbox and total scripts below still use InvokeScript.
					ShimMethods.OSX_WebViewExecuteJSCode(wb, setFileNameJs);
					ShimMethods.OSX_WebViewExecuteJSCode(wb, setFileUploadPathJs);
				}
				else
				{
					wb.InvokeScript("eval", new object[] { setFileNameJs });
					wb.InvokeScript("eval", new object[] { setFileUploadPathJs });
				}

				//ファイルサイズをKB単位に変換する
				string fileSizeKbStr = (Math.Ceiling(((double)addFile.Length / 1024) * 10) / 10).ToString();

				// The size is shown in KB, rounded up to one decimal place: 1500 bytes gives
				// 1.4648… KB, ×10 gives 14.648, the ceiling is 15, and the result is 1.5. The
				// value is inserted as a bare number, not a quoted string.
				String setFileSizeJs = "$('#file-size-" + attachedFileNo + "').text(" + fileSizeKbStr + ");";
				wb.InvokeScript("eval", new object[] { setFileSizeJs });

				//チェックボックスが存在する場合はチェックする
				String chkExistCheck = "document.getElementById('checbox-" + attachedFileNo + "') != null;";
				// The page is first asked whether the element exists, so the checkbox is set only
				// when the page has one for this number.
				bool exist = Convert.ToBoolean(wb.InvokeScript("eval", new object[] { chkExistCheck }));

				if (exist)
				{
					String checkStr = "$('#checbox-" + attachedFileNo + "').prop('checked', true);";
					wb.InvokeScript("eval", new object[] { checkStr });
				}

				//添付ファイル総容量の表記変更
				wb.InvokeScript("sumFileSize");

				//正常終了
				return new ReturnValues(0, 0, string.Empty, string.Empty);
			}
			catch (Exception e)// システムエラー
			{
				// Any unexpected exception, including a failing script call, is returned as FATAL
				// 9999 instead of being thrown.
				return new ReturnValues(-1, 9999, "FATAL", e.Message, e, null);
			}
			finally
			{
				FormeGovLogger.writeEndMessage(GetType().Name, MethodInfo.GetCurrentMethod().Name);
			}
		}

		/// <summary>
		/// 指定ファイルのzipファイルを解凍し、添付できないフォルダ構成やファイルが存在しないか確認を行う
		/// </summary>
		/// <param name="filePath">zipファイルのファイルパス</param>
		/// <param name="afterAttachableExtensionList">添付可能拡張子</param>
		/// <returns>
		/// 実行結果<br/>
		/// String[] : 0番目にエラーメッセージ、1番目にエラーコードを返却する<br/>
		/// </returns>
		private string[] zipCheck(string filePath, string[] afterAttachableExtensionList)
		{
			// Element 0 holds a message and element 1 holds detail "007", "008" or "009", or empty
			// strings on success.
			string[] errorList = new string[2];

			// 解凍先フォルダ
			string zipOutputFolder = Path.Combine(AppliCommonUtility.CLIENT_WORK_FOLDER, "tmp");

			// The archive is extracted into tmp under CLIENT_WORK_FOLDER; the caller deletes that
			// folder after this method returns.
			ZipArchiveUtil.ExtractAll(filePath, zipOutputFolder, null);

			// 解凍したフォルダ配下の全フォルダパスを取得
			var folderList = Directory.GetDirectories(zipOutputFolder, "*", SearchOption.AllDirectories);
			foreach (var identifierFile in folderList)
			{
				// Each path is made relative to CLIENT_WORK_FOLDER, so it starts with tmp. For
				// example, tmp/a has one separator and is allowed, but tmp/a/b has two and returns
				// 007, so only folders directly at the archive root are accepted.
				var fileName = identifierFile.Replace(AppliCommonUtility.CLIENT_WORK_FOLDER + Path.DirectorySeparatorChar, "");
				// 2階層以上のフォルダが存在した場合は添付不可
				if (fileName.Length - (fileName.Replace(Path.DirectorySeparatorChar.ToString(), "")).Length >= 2)
				{
					errorList[0] = "fileName:" + fileName + ",ファイル名が２階層以上";
					errorList[1] = "007";
					return errorList;
				}
			}

			// 解凍したフォルダ配下の全ファイルパスを取得し、添付可能拡張子以外とzipファイルがないかチェック
			var fileList = Directory.GetFiles(zipOutputFolder, "*", SearchOption.AllDirectories);
			foreach (var identifierFile in fileList)
			{
				// Every extracted file, at any depth, must have an allowed extension; the first
				// file that does not returns 008.
				if (!Array.Exists(afterAttachableExtensionList, element => element.Equals(Path.GetExtension(identifierFile).Trim('.'), StringComparison.OrdinalIgnoreCase)))
				{
					errorList[0] = "fileName:" + identifierFile + ",添付可能拡張子:" + string.Join(",", afterAttachableExtensionList);
					errorList[1] = "008";
					return errorList;
				}
				// ファイル拡張子がzip拡張子の場合はエラーを返す
				else if (Path.GetExtension(identifierFile).Trim('.').Equals("zip", StringComparison.OrdinalIgnoreCase))
				{
					// A nested zip is caught here only when zip itself is in the allowed list.
					// Otherwise the previous test has already returned 008 for it.
					errorList[0] = "fileName:" + identifierFile + ",添付不可拡張子:zip";
					errorList[1] = "009";
					return errorList;
				}
			}

			// 正常な場合は、空文字を返す
			errorList[0] = string.Empty;
			errorList[1] = string.Empty;
			// Empty strings in both elements tell setAttachedFile2UI that no error code applies.
			return errorList;
		}
	}
}
