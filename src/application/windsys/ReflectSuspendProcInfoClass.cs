/*
 * 作成日: 2018/10/11
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Xml;
using zentaLio.application.common;


namespace zentaLio.application.windsys
{
	/// <summary>
	/// クライアント管理ファイルから指定された利用者の申請案件情報を取得する
	/// </summary>
	public class ReflectSuspendProcInfoClass
	{
		/// <summary>
		/// 申請案件タグ
		/// </summary>
		private const string TAG_APP = "申請案件";

		/// <summary>
		/// 利用者内部IDタグ
		/// </summary>
		private const string TAG_KEYCLOAK_ID = "利用者内部ID";

		/// <summary>
		/// クライアント管理ファイルを復号し、指定された利用者内部ID以外の申請案件を除いた情報を返す
		/// </summary>
		/// <param name="keycloakId">利用者内部ID</param>
		/// <param name="webBrowser">ブラウザインスタンス</param>
		/// <returns>
		/// 実行結果<br/>
		/// 絞り込んだクライアント管理ファイルのXmlDocument
		/// </returns>
		public ReturnValues reflectSuspendProcInfo(string keycloakId, IWebBrowserEx webBrowser)
		{

			FormeGovLogger.writeStartMessage(GetType().Name, MethodInfo.GetCurrentMethod().Name);
			string clientManageFilePath = AppliCommonUtility.CLIENT_MANAGE_FILE_PATH;
			string clientManageEncFilePath = AppliCommonUtility.CLIENT_MANAGE_ENC_FILE_PATH;

			// ファイル管理クラスインスタンス化
			FileManageAppli fileManageAppli = new FileManageAppli();
			// This call runs outside the try block. An exception here therefore propagates to the
			// caller instead of becoming a FATAL ReturnValues, and no end log is written.
			fileManageAppli.loadTempDataManage(webBrowser);
			try
			{
				// クライアント管理ファイルが存在しない場合は終了
				if (!File.Exists(clientManageEncFilePath))
				{
					// A missing encrypted file is not an error: it returns a success code with no
					// result list, so callers must handle an absent document.
					return new ReturnValues(0, 0, string.Empty, string.Empty);
				}

				// クライアント管理ファイルを復号する
				DataEncryptoClass dataEncryptoClass = new DataEncryptoClass();
				ReturnValues retVal = dataEncryptoClass.dataDecrypto(clientManageEncFilePath);
				// A non-null cause means decryption failed, and that ReturnValues is passed up
				// unchanged.
				if (retVal.cause != null)
				{
					return retVal;
				}

				ClientInfoManageFile clientInfoManageFile = new ClientInfoManageFile(clientManageFilePath);
				XmlDocument clientInfoManageDoc = clientInfoManageFile.getXmlDoc();

				XmlNodeList appList = clientInfoManageDoc.GetElementsByTagName(TAG_APP);
				// The loop runs backwards because GetElementsByTagName returns a live list.
				// Removing a node while counting forward would shift the next element into the
				// current index and skip it.
				for (int i = appList.Count - 1; i >= 0; i--)
				{
					var appNode = appList[i];

					// Each 申請案件 must contain a 利用者内部ID element; otherwise Item(0) is null and the
					// exception is caught below as FATAL 9999. The comparison is exact and
					// ordinal, so "abc" and "ABC" do not match.
					string checkKeycloakId = ((XmlElement)appNode).GetElementsByTagName(TAG_KEYCLOAK_ID).Item(0).InnerText;
					if (keycloakId != checkKeycloakId)
					{
						appNode.ParentNode.RemoveChild(appNode);
					}
				}

				ArrayList resultArray = new ArrayList();
				// The filtered document is the only element of the result list, at index 0.
				resultArray.Add(clientInfoManageDoc);
				// クライアント管理ファイルの情報を返す
				return new ReturnValues(0, 0, string.Empty, string.Empty, null, resultArray);
			}
			catch (Exception e)// システムエラー
			{
				return new ReturnValues(-1, 9999, "FATAL", e.Message, e, null);
			}
			finally
			{
				FormeGovLogger.writeEndMessage(GetType().Name, MethodInfo.GetCurrentMethod().Name);
			}
		}
	}
}
