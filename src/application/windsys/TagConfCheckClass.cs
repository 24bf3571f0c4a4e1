/*
 * Validates a saved application form XML file against an optional per-form XSD schema kept in the
 * same procedure folder, and wraps the outcome in a ReturnValues. tagConfCheck builds both paths,
 * checks that the form file exists, and checks that no file in the folder's parent directory has
 * an overlong full path. It calls xmlCheck only when the schema file exists. xmlCheck resets the
 * errorList field and runs XmlDocument.Validate, whose ValidationEventHandler collects error
 * messages into that list, so xmlCheck must run before tagConfCheck reads errorList. Exceptions
 * thrown inside the try become a RET_BAD/STATUSCODE_NG result, and start and end log messages
 * bracket each call.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using zentaLio.application.common;

namespace zentaLio.application.windsys
{
	/// <summary>
	/// タグ構成チェック
	/// </summary>
	public class TagConfCheckClass
	{
		/// <summary>
		/// クラス番号
		/// </summary>
		private const string CLASS_NO = "0";

		/// <summary>
		/// エラーリスト
		/// </summary>
		private ArrayList errorList { get; set; }

		/// <summary>
		/// タグ構成チェック
		/// </summary>
		/// <param name="identifier">識別番号</param>
		/// <param name="procId">プロセスシグネチャー</param>
		/// <param name="applyFormFileName">申請書フォームファイル名</param>
		/// <param name="formId">フォーム識別ID</param>
		/// <returns>リターンデータ</returns>
		public ReturnValues tagConfCheck(string identifier, string procId, string applyFormFileName,
			string formId)
		{
			FormeGovLogger.writeStartMessage(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
			try
			{
				string folderPath = AppliCommonUtility.getProcFolderPath(identifier, procId);
				string applyFormFilePath = Path.Combine(folderPath, applyFormFileName);
				// The schema is looked up by form ID in the same folder as the form; for example,
				// formId "F01" gives "F01schema.xsd".
				string targetFileName = formId + "schema.xsd";
				string xmlSchemaFilePath = Path.Combine(folderPath, targetFileName);
				//XML妥当性チェック引数ファイルパス存在チェック
				if (String.IsNullOrEmpty(applyFormFilePath))
				{
					// The three fatal path checks share error C_ERR_1_4001 and differ only in
					// detail code: 001 for an empty path, 002 for a missing file and 003 for an
					// overlong path.
					string detailInfo = "FilePath:null";
					string detailCode = "001";
					//返却
					return new ReturnValues(ReturnValues.RET_BAD, ReturnValues.STATUSCODE_OK
						, ReturnValues.LEVEL_FATAL, string.Empty, new FormApplicationException(ErrorDefine.C_ERR_1_4001
							, detailInfo, CLASS_NO, detailCode), null);
				}
				//XML妥当性チェック引数ファイル存在チェック
				if (! System.IO.File.Exists(applyFormFilePath))
				{
					string detailInfo = "filePath:notExists";
					string detailCode = "002";
					//返却
					return new ReturnValues(ReturnValues.RET_BAD, ReturnValues.STATUSCODE_OK
						, ReturnValues.LEVEL_FATAL, string.Empty, new FormApplicationException(ErrorDefine.C_ERR_1_4001
							, detailInfo, CLASS_NO, detailCode), null);
				}
				//申請書フォーム保存パス最大文字数チェック
				DirectoryInfo parent = new DirectoryInfo(Path.GetDirectoryName(folderPath));
				// Only files directly inside the directory that Path.GetDirectoryName returns for
				// folderPath are scanned, not subdirectories. The first file whose full path has
				// 257 or more characters ends the check with detail code 003, before any schema
				// work.
				foreach (FileInfo buf in parent.GetFiles())
				{
					if (buf.FullName.Length > 256)
					{
						string detailInfo = "filePath:overMax";
						string detailCode = "003";
						//返却
						return new ReturnValues(ReturnValues.RET_BAD, ReturnValues.STATUSCODE_OK
							, ReturnValues.LEVEL_FATAL, string.Empty, new FormApplicationException(ErrorDefine.C_ERR_1_4001
								, detailInfo, CLASS_NO, detailCode), null);
					}
				}
				//XMLスキーマチェック引数のファイルが存在しない場合は正常終了
				if (! System.IO.File.Exists(xmlSchemaFilePath))
				{
					// With no schema file for this form, the tag check is skipped and an OK result
					// with no exception and no error list is returned.
					return new ReturnValues(ReturnValues.RET_OK, ReturnValues.STATUSCODE_OK, string.Empty
						, string.Empty, null, null);
				}
				//タグ構成チェック実行
				XmlSchemaValidationException exception = xmlCheck(applyFormFilePath, xmlSchemaFilePath);
				//例外が取得されたら
				if (exception != null)
				{
					// A validation exception coming back from xmlCheck is still reported as
					// RET_OK. It carries error C_ERR_1_2014 with detail code 005 and the
					// exception's message as detail.
					string detailInfo = exception.Message;
					string detailCode = "005";
					//返却
					return new ReturnValues(ReturnValues.RET_OK, ReturnValues.STATUSCODE_OK, string.Empty
						, string.Empty,
						new FormApplicationException(ErrorDefine.C_ERR_1_2014, detailInfo
							, CLASS_NO, detailCode), null);
				}
				// errorList was filled by ValidationEventHandler during xmlCheck. A non-empty list
				// is passed back as the last argument beside RET_OK, so callers see every
				// collected error message rather than only the first.
				if (errorList.Count != 0)
				{
					return new ReturnValues(ReturnValues.RET_OK, ReturnValues.STATUSCODE_OK, string.Empty
						, string.Empty, null
						, errorList);
				}
				return new ReturnValues(ReturnValues.RET_OK, ReturnValues.STATUSCODE_OK, string.Empty
					, string.Empty, null, null);
			}
			catch (Exception exception)
			{
				// Failures from reading the schema, loading the form XML or listing the directory
				// arrive here, with the exception's message and the exception itself in the
				// result.
				return new ReturnValues(ReturnValues.RET_BAD, ReturnValues.STATUSCODE_NG
					, ReturnValues.LEVEL_FATAL, exception.Message, exception, null);
			}
			finally
			{
				// Runs on every return path above, so each start message gets a matching end
				// message.
				FormeGovLogger.writeEndMessage(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
			}
		}

		/// <summary>
		/// タグ構成チェック
		/// </summary>
		/// <param name="xmlFilePath">XMLファイルパス</param>
		/// <param name="xsdFilePath">XSDファイルパス</param>
		/// <returns>XMLスキーマ例外情報</returns>
		private XmlSchemaValidationException xmlCheck(string xmlFilePath, string xsdFilePath)
		{
			// Setting XmlResolver to null on both the schema reader and the document keeps
			// external resources such as DTDs or included schemas from being fetched.
			// XmlSchema.Read gets no handler, so schema syntax errors throw and reach
			// tagConfCheck's catch block.
			using (XmlTextReader xsdXmlTextReader = new XmlTextReader(xsdFilePath))
			{
				xsdXmlTextReader.XmlResolver = null;
				XmlSchema schema = XmlSchema.Read(xsdXmlTextReader, null);
				XmlSchemaSet schemas = new XmlSchemaSet();
				schemas.Add(schema);
				XmlDocument xml = new XmlDocument();
				xml.XmlResolver = null;
				xml.Schemas.Add(schemas);
				xml.Load(xmlFilePath);
				try
				{
					// The list is recreated just before validation so that messages from an
					// earlier call on the same instance do not carry over.
					errorList = new ArrayList();
					// Because a handler is supplied, validation problems are reported through
					// ValidationEventHandler. The catch only covers an
					// XmlSchemaValidationException that still escapes, which is returned instead
					// of being rethrown.
					xml.Validate(new ValidationEventHandler(ValidationEventHandler));
					return null;
				}
				catch (XmlSchemaValidationException e)
				{
					return e;
				}
				finally
				{
					xsdXmlTextReader.Close();
				}
			}
		}

		/// <summary>
		/// タグ構成チェックエラー発生時のイベントハンドラ
		/// </summary>
		/// <param name="sender">インスタンス（未使用・検索に用いられる）</param>
		/// <param name="e">バリデーションイベントアーギュメント</param>
		private void ValidationEventHandler(object sender, ValidationEventArgs e)
		{
			// Only errors affect the result, because they land in errorList. Warnings are written
			// to the console and then dropped.
			switch (e.Severity)
			{
				case XmlSeverityType.Error:
					errorList.Add(e.Message);
					break;
				case XmlSeverityType.Warning:
					Console.WriteLine("Warning:" + e.Message);
					break;
			}
		}
	}
}
