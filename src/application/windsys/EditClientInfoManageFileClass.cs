/*
 * Records one saved application case in the client information management XML file.
 * editClientInfoManageFile validates its arguments through parameterCheck, builds a document for
 * the case with ClientInfoManageFile, and loads the temporary data management state. If the
 * encrypted management file exists, it is decrypted and editClientInfo merges the new case into
 * the existing file; otherwise the new document is written as the file. The temporary data
 * management state is then saved through SignatureAppli. Validation failures come back as the
 * checks' own ReturnValues, and exceptions become status -1 with detail 9999.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;

using log4net;

using zentaLio;
using zentaLio.application.common;
using zentaLio.bean;

namespace zentaLio.application.windsys {

	public class EditClientInfoManageFileClass {

		/// <summary>
		/// クラス番号
		/// </summary>
		private const string CLASS_NO = "0";

		/// <summary>
		/// TAG:一時保存している申請案件
		/// </summary>
		private const string TAG_SAVED_APP_DOC_INFO = "一時保存している申請案件";

		/// <summary>
		/// TAG:申請案件
		/// </summary>
		private const string TAG_APP = "申請案件";

		/// <summary>
		/// TAG:案件データファイル名
		/// </summary>
		private const string TAG_FILE_NAME= "ファイル名";

		/// <summary>
		/// クライアント情報管理ファイル編集処理
		/// </summary>
		/// <param name="fileName">案件データファイル名</param>
		/// <param name="appDataName">申請ファイル名</param>
		/// <param name="groupId">グループID</param>
		/// <param name="groupProcName">グループ業務名称</param>
		/// <param name="procList">対象連結処理内の各処理名とその処理に関する情報の一覧</param>
		/// <param name="keycloakId">申請者の貸与ID</param>
		/// <param name="partSignGroupFlag">複数重複連結対応グループ群フラグ</param>
		/// <param name="webBrowser">画面情報</param>
		/// <returns>ReturnValues ReturnValues</returns>
		public ReturnValues editClientInfoManageFile(
				string fileName,
				string appDataName,
				string groupId,
				string groupProcName,
				Dictionary<string, ReflectSuspendProcInfoBean> procList,
				string keycloakId,
				bool partSignGroupFlag, IWebBrowserEx webBrowser) {

			FormeGovLogger.writeStartMessage(this.GetType().Name, MethodBase.GetCurrentMethod().Name);

			// Both paths come from AppliCommonUtility; the plain path is the one written in either
			// branch below.
			string clientManageFilePath = AppliCommonUtility.CLIENT_MANAGE_FILE_PATH;
			string clientManageEncFilePath = AppliCommonUtility.CLIENT_MANAGE_ENC_FILE_PATH;

			try {

				// 引数チェック
				ReturnValues checkRetVal = parameterCheck(
						fileName,
						appDataName,
						procList,
						keycloakId);
				// A check signals failure through a non-null cause; the status code is not
				// inspected.
				if (checkRetVal.cause != null) {
					return checkRetVal;
				}

				// クライアント情報管理ファイルのXML作成
				ClientInfoManageFile clientManageFile = new ClientInfoManageFile();
				// 識別子情報の作成
				clientManageFile.setIdentifierData(
						fileName,
						appDataName,
						groupId,
						groupProcName,
						keycloakId,
						partSignGroupFlag);

				// Each dictionary key becomes the procId of one processing entry, in the
				// dictionary's enumeration order.
				foreach (KeyValuePair<string, ReflectSuspendProcInfoBean> procData in procList) {
					// 処理名単位での情報の作成
					string procId = procData.Key;
					clientManageFile.setProcData(fileName, procId, procData.Value);
				}

				// XMLdocument取得
				XmlDocument doc = clientManageFile.getXmlDoc();

				// 暗号化対象ファイルになっているかどうか暗号化ファイル有無で判定
				DataEncryptoClass dataEncryptoClass = new DataEncryptoClass();
				// 一時保存データ管理ファイルの読込
				FileManageAppli fileManageAppli = new FileManageAppli();

				fileManageAppli.loadTempDataManage(webBrowser);

				// Whether the encrypted file exists decides between merging into the existing
				// management file and writing the new document to clientManageFilePath as it is.
				if (File.Exists(clientManageEncFilePath)) {
					//暗号化ファイルの場合、復号化処理を行う
					ReturnValues returnValues = dataEncryptoClass.dataDecrypto(clientManageEncFilePath);
					// A decryption failure returns before anything is edited or saved, so
					// saveTempDataManage is not reached either.
					if (returnValues.cause != null) {
						return returnValues;
					}

					// クライアント情報管理ファイルの編集
					editClientInfo(clientManageFilePath, doc);
				} else {
					// クライアント情報管理ファイルへの保存
					clientManageFile.saveXmlDoc(clientManageFilePath);
				}

				//<!-- 一時保存データ管理ファイルの書き出し「署名」-->
				SignatureAppli signatureAppli = new SignatureAppli();

				signatureAppli.saveTempDataManage(webBrowser);

				return new ReturnValues(0, 0, string.Empty, string.Empty);

			} catch (Exception e) {
				// A null value in procList ends here as well: parameterCheckProcData dereferences
				// it. So does any exception from reading, decrypting or saving, giving status -1,
				// detail 9999 and the exception's message.
				return new ReturnValues(-1, 9999, "FATAL", e.Message, e);

			} finally {
				FormeGovLogger.writeEndMessage(this.GetType().Name, MethodBase.GetCurrentMethod().Name);
			}
		}

		/// <summary>
		/// 引数チェック
		/// </summary>
		/// <param name="fileName">案件データファイル名</param>
		/// <param name="appDataName">申請ファイル名</param>
		/// <param name="procList">対象連結処理内の各処理名とその処理に関する情報の一覧</param>
		/// <param name="keycloakId">申請者の貸与ID</param>
		/// <returns>ReturnValues</returns>
		private ReturnValues parameterCheck(
				string fileName,
				string appDataName,
				Dictionary<string, ReflectSuspendProcInfoBean> procList,
				string keycloakId) {

			// １－１．fileName
			if (string.IsNullOrWhiteSpace(fileName)) {
				// Checks run in a fixed order and only the first failure is returned, each with
				// error number 4001. Whitespace-only strings count as missing.
				string[] param = { "fileName:null" };
				string classNo = "001";
				return new ReturnValues(-1, 0, "FATAL",
						string.Empty,
						new FormApplicationException(4001, param, EditClientInfoManageFileClass.CLASS_NO, classNo, 153, "parameterCheck"));
			}
			// １－２．appDataName
			if (string.IsNullOrWhiteSpace(appDataName)) {
				string[] param = { "appDataName:null" };
				string classNo = "002";
				return new ReturnValues(-1, 0, "FATAL",
						string.Empty,
						new FormApplicationException(4001, param, EditClientInfoManageFileClass.CLASS_NO, classNo, 161, "parameterCheck"));
			}
			// １－３．procList
			if (procList == null) {
				string[] param = { "procList:null" };
				string classNo = "003";
				return new ReturnValues(-1, 0, "FATAL",
						string.Empty,
						new FormApplicationException(4001, param, EditClientInfoManageFileClass.CLASS_NO, classNo, 169, "parameterCheck"));
			}

			// An empty procList passes, since only a null list is rejected. Entries are checked
			// before keycloakId, so an entry error is reported even when keycloakId is also
			// missing.
			foreach (KeyValuePair<string, ReflectSuspendProcInfoBean> proceData in procList) {
				// 各連結処理データをチェックする
				ReturnValues checkRetVal = parameterCheckProcData(proceData);
				if (checkRetVal.cause != null) {
					return checkRetVal;
				}
			}

			// １－６．keycloakId
			if (string.IsNullOrWhiteSpace(keycloakId)) {
				string[] param = { "keycloakId:null" };
				string classNo = "004";
				return new ReturnValues(-1, 0, "FATAL",
						string.Empty,
						new FormApplicationException(4001, param, EditClientInfoManageFileClass.CLASS_NO, classNo, 188, "parameterCheck"));
			}

			return new ReturnValues(0, 0, string.Empty, string.Empty);
		}

		/// <summary>
		/// 連結処理データチェック
		/// </summary>
		/// <param name="procData">procData</param>
		/// <returns>true=正常 /false=異常</returns>
		private ReturnValues parameterCheckProcData(KeyValuePair<string, ReflectSuspendProcInfoBean> procData) {

			// １－４－１．procId
			if (string.IsNullOrWhiteSpace(procData.Key)) {
				string[] param = { "procId:null" };
				string classNo = "004";
				return new ReturnValues(-1, 0, "FATAL",
						string.Empty,
						new FormApplicationException(4001, param, EditClientInfoManageFileClass.CLASS_NO, classNo, 205, "parameterCheckProcData"));
			}
			// １－４－２．procName
			if (string.IsNullOrWhiteSpace(procData.Value.procName)) {
				string[] param = { "procName:null" };
				string classNo = "006";
				return new ReturnValues(-1, 0, "FATAL",
						string.Empty,
						new FormApplicationException(4001, param, EditClientInfoManageFileClass.CLASS_NO, classNo, 214, "parameterCheckProcData"));
			}
			// １－４－３．procType
			if (string.IsNullOrWhiteSpace(procData.Value.procType)) {
				string[] param = { "procType:null" };
				string classNo = "007";
				return new ReturnValues(-1, 0, "FATAL",
						string.Empty,
						new FormApplicationException(4001, param, EditClientInfoManageFileClass.CLASS_NO, classNo, 223, "parameterCheckProcData"));
			}
			// １－４－４．createDate
			DateTime createDate = procData.Value.createDate;
			// An unset DateTime equals new DateTime(), the minimum value, so a default createDate
			// is reported as null.
			if (createDate.CompareTo(new DateTime()) == 0) {
				string[] param = { "createDate:null" };
				string classNo = "008";
				return new ReturnValues(-1, 0, "FATAL",
						string.Empty,
						new FormApplicationException(4001, param, EditClientInfoManageFileClass.CLASS_NO, classNo, 233, "parameterCheckProcData"));
			}
			// １－４－５．ministRefImplFlag
			if (string.IsNullOrWhiteSpace(procData.Value.ministRefImplFlag)) {
				string[] param = { "ministRefImplFlag:null" };
				string classNo = "009";
				return new ReturnValues(-1, 0, "FATAL",
						string.Empty,
						new FormApplicationException(4001, param, EditClientInfoManageFileClass.CLASS_NO, classNo, 242, "parameterCheckProcData"));
			}

			return new ReturnValues(0, 0, string.Empty, string.Empty);
		}

		/// <summary>
		/// クライアント情報管理ファイルの編集
		/// </summary>
		/// <param name="clientManageFilePath">クライアント情報管理ファイル</param>
		/// <param name="editDocument">編集Document</param>
		private void editClientInfo(string clientManageFilePath, XmlDocument editDocument) {
			// クライアント情報管理ファイル取得
			ClientInfoManageFile clientManageFile = new ClientInfoManageFile(clientManageFilePath);
			XmlDocument doc = clientManageFile.getXmlDoc();

			// クライアント情報管理ファイルのルート要素
			XmlElement root = doc.DocumentElement;

			// 改行文字やスペース等で文字列が始まる可能性があるので動的に変更しないようにinnerHtmlを置き換え
			root.InnerXml = root.InnerXml.Trim();

			// 編集対象(案件データ)
			XmlNode newNode = editDocument.DocumentElement.GetElementsByTagName(TAG_FILE_NAME).Item(0);
			// Only the first ファイル名 element of the new document is used; its parent element is the
			// unit copied into the management file.
			string newFileName = newNode.InnerText;

			// クライアント情報管理ファイルの案件情報取得
			XmlNodeList appNodeList = doc.GetElementsByTagName(TAG_FILE_NAME);
			// Example: the management file holds cases named a.xml and b.xml. If the new name is
			// b.xml, the b.xml case is replaced in place; if it is c.xml, the new case is appended
			// as the last child of root.
			XmlNode oldNode = getXmlNodeByInnerText(appNodeList, newFileName);

			if (oldNode == null) {
				// 管理ファイルに該当申請案件が無い場合

				// 管理ファイルに編集XMLを追加
				XmlNode importNewNode = doc.ImportNode(newNode.ParentNode, true);
				root.AppendChild(importNewNode);

			} else {
				// 管理ファイルに該当申請案件がある場合

				// 置換後の案件
				XmlNode editNode = doc.ImportNode(newNode.ParentNode, true);
				// ReplaceChild requires the matched node's parent to be a direct child of root;
				// otherwise it throws, and the caller returns status -1.
				root.ReplaceChild(editNode, oldNode.ParentNode);
			}

			// XMLドキュメントの保存
			clientManageFile.saveXmlDoc(clientManageFilePath);
		}

		/// <summary>
		/// InnerText値からXmlNode取得
		/// </summary>
		/// <param name="targetNodeList">xmlノードリスト</param>
		/// <param name="innerStr">内部文字列</param>
		/// <returns>置き換えるXmlNode、無い場合はNull</returns>
		private XmlNode getXmlNodeByInnerText(XmlNodeList targetNodeList, string innerStr) {
			// Matches exact ordinal text without trimming; when names repeat, the first node in
			// document order is returned.
			foreach (System.Xml.XmlNode node in targetNodeList) {
				if (node.InnerText.Equals(innerStr)) {
					return node;
				}
			}
			return null;
		}
	}
}
