/*
 * Handles a file dropped onto a row of the attachment list in the embedded browser page. dragEnter
 * records the row index and arms a flag, and drop does nothing unless that flag is set. drop reads
 * the label next to the row's send-type radio buttons through script and continues only if it
 * contains 添付. It then selects the first radio button, calls the page's selectSendType and hands
 * the file to SetAttachedFile2UIClass. The flag is cleared on every drop, so each drop needs its
 * own preceding dragEnter.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

using log4net;





using zentaLio;
using zentaLio.application.common;
using zentaLio.bean;

namespace  zentaLio.application.windsys {

	/// <summary>
	/// 申請書管理操作アプレットクラスクラス
	/// </summary>
	/// <version>1.0 2008/02/12 </version>
	[Serializable]
	public sealed class DragAndDropAppli : AbstractAppli {

		/// <summary>
		///対象ファイルタイプ
		/// </summary>
		private static readonly AttachedFileType[] AttachedFileSendType = new AttachedFileType[]{
			AttachedFileType.OnlyAttached,
			AttachedFileType.AttachedOrSeparated,
			AttachedFileType.AttachedOrURL,
			AttachedFileType.AllOk};

		/// <summary>
		///対象ファイルタイプ
		/// </summary>
		private static readonly AttachedFileType[] AttachedSendType = new AttachedFileType[]{
			AttachedFileType.NoSetting,
			AttachedFileType.OnlyAttached,
			AttachedFileType.AttachedOrSeparated,
			AttachedFileType.AttachedOrURL,
			AttachedFileType.AllOk};

		/// <summary>
		///対象ファイルタイプ
		/// </summary>
		private enum AttachedFileType {
			NoSetting = 0,
			OnlyAttached = 1,
			OnlySeparated = 2,
			OnlyURL = 3,
			AttachedOrSeparated = 4,
			AttachedOrURL = 5,
			SeparatedOrURL = 6,
			AllOk = 7
		};

		/// <summary>
		///送付方法最大値
		/// </summary>
		private enum AttachedType {
			Attached = 0,
			Separated = 1
		};

        /// <summary>
        ///選択した行数
        /// </summary>
        int paramValue = 100;


		/// <summary>
		/// Set by dragEnter and cleared in the finally block of drop; a drop without a preceding
		/// dragEnter returns success without changing the page.
		/// </summary>
		bool dropflg = false;

		/// <summary>
		/// 指定されたintが配列内で有るかのチェックを行います
		/// </summary>
		/// <param name="target">チェック対象int</param>
		/// <param name="AttachedFileTypeList">対象リスト</param>
		/// <returns>有る場合はTrue、無い場合はFalse</returns>
		private bool contains(int target, AttachedFileType[] AttachedFileTypeList) {
			// Compares by the enum's integer value; for example, target 4 matches
			// AttachedOrSeparated, and target 2 matches nothing in AttachedFileSendType.
			foreach (AttachedFileType fileType in AttachedFileTypeList) {
				if (target.Equals((int)fileType)) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// DragDropされた時に行うイベントです。
		/// </summary>
		/// <param name="wb">IWebBrowserEx</param>
		/// <param name="filepath">ドロップされたファイルのパス</param>
		/// <param name="attachDoneFileNameList">添付済のファイル名リスト</param>
		/// <returns> ReturnValues </returns>
		public ReturnValues drop(IWebBrowserEx wb, string filepath, List<string> attachDoneFileNameList) {

			FormeGovLogger.writeStartMessage(this.GetType().Name, MethodBase.GetCurrentMethod().Name);

			try {
				if (!dropflg) {
					return new ReturnValues(0, 0, string.Empty, string.Empty);
				}

				// 送付方法の判定
				Object obj = wb.InvokeScript("eval", new Object[] { "$('input[name=file-type-" + paramValue.ToString() + "]').next().text();" });
				String sendType = Convert.ToString(obj);
				if (!sendType.Contains("添付")) {
					string[] param = { "ファイル添付ができない添付書類" };
					string classNo = "001";
					return new ReturnValues(-1, 0, "ERROR", "ファイルは添付できません。", new FormApplicationException(4001,
							param,
							"CLASS_NO",classNo, 115, "drop"));
				}
				// 添付方法を添付にする
				wb.InvokeScript("eval", new Object[] { "$('input[name=file-type-" + paramValue.ToString() + "]:eq(0)').prop('checked', true);" });
				// 電子申請モードでの送信方法を添付データにする                
				wb.InvokeScript("selectSendType", new Object[] { paramValue });
				SetAttachedFile2UIClass setAttachedFile2UIClass = new SetAttachedFile2UIClass();
				ReturnValues returnValues = setAttachedFile2UIClass.setAttachedFile2UI(paramValue, filepath, wb, attachDoneFileNameList);

				int procStatus = returnValues.procStatus;
				return returnValues;
			} catch (IOException e) {
				FormeGovLogger.writeExceptionMessage(this.GetType().Name, MethodBase.GetCurrentMethod().Name, e);
				return new ReturnValues(-1, 0, "FATAL",
						string.Empty,
						e);
			} finally {
				dropflg = false;
				FormeGovLogger.writeEndMessage(this.GetType().Name, MethodBase.GetCurrentMethod().Name);
			}
		}

		/// <summary>
		/// DragDropされた行のインデックスを更新
		/// </summary>
		/// <param name="index">行</param>
		public void dragEnter(int index) {
			dropflg = true;
			paramValue = index;

		}

	}
}
