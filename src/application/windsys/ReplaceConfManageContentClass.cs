/*
 * Copies the applicant and contact information from a user configuration XML into the management
 * section of a second configuration XML, as one 申請者連絡先情報 entry per applicant. The method validates
 * that both paths are non-empty and within the configured maximum length, and accepts only a
 * source whose file name equals ORG_XML. It then rebuilds the target's entries and saves the file.
 * Every failure, whether from validation or an exception, comes back as a ReturnValues with -1
 * instead of being thrown.
 */
using System;
using System.IO;
using System.Reflection;
using System.Xml.Linq;
using zentaLio.application.common;
using zentaLio.Properties;


namespace zentaLio.application.windsys
{
	/// <summary>
	/// 構成情報ファイルの管理情報に申請者連絡先情報を差し込む処理
	/// </summary>
	public class ReplaceConfManageContentClass
	{
		/// <summary>差し込み元の構成情報ファイル名</summary>
		public const string ORG_XML = "kousei_riyousha.xml";

		/// <summary>差し込み先の構成情報ファイル名</summary>
		public const string COPY_XML = "kousei.xml";

		/// <summary>
		/// 差し込み元ファイルの申請者情報と連絡先情報を、差し込み先ファイルの管理情報に申請者連絡先情報として追加する
		/// </summary>
		/// <param name="orgFilePath">差し込み元の構成情報ファイルのパス</param>
		/// <param name="copyFilePath">差し込み先の構成情報ファイルのパス</param>
		public ReturnValues replaceConfManageContent(string orgFilePath, string copyFilePath)
		{
			FormeGovLogger.writeStartMessage(GetType().Name, MethodInfo.GetCurrentMethod().Name);
			try
			{
				//パラメータのNULLチェック
				if (string.IsNullOrEmpty(orgFilePath))
				{
					string message = "orgFilePath:null";
					string detailNo = "001";
					// Parameter errors all use code 4001 with class number "0" and are told apart
					// by detail numbers 001 to 004 and 007.
					return new ReturnValues(-1, 0, "FATAL", string.Empty, new FormApplicationException(4001, message, "0", detailNo));
				}
				else if (string.IsNullOrEmpty(copyFilePath))
				{
					string message = "copyFilePath:null";
					string detailNo = "002";
					return new ReturnValues(-1, 0, "FATAL", string.Empty, new FormApplicationException(4001, message, "0", detailNo));
				}

				//パラメータの長さチェック
				int filePathMaxLength = int.Parse(zentaLioCommonResources.FilePathMaxLength);
				if (orgFilePath.Length > filePathMaxLength)
				{
					string message = "orgFilePath:overMax";
					string detailNo = "003";
					return new ReturnValues(-1, 0, "FATAL", string.Empty, new FormApplicationException(4001, message, "0", detailNo));
				}
				else if (copyFilePath.Length > filePathMaxLength)
				{
					string message = "copyFilePath:overMax";
					string detailNo = "004";
					return new ReturnValues(-1, 0, "FATAL", string.Empty, new FormApplicationException(4001, message, "0", detailNo));
				}

				//ファイル名で処理分岐
				if (ORG_XML.Equals(Path.GetFileName(orgFilePath)))
				{
					//差し込み先の申請者連絡先情報を削除し、差し込み元の申請者情報ごとに申請者連絡先情報を追加する
					XDocument copiedXml = XDocument.Load(copyFilePath);
					// Existing entries in the target are removed first, so running the method
					// twice replaces the entries instead of adding to them.
					copiedXml.Element("DataRoot").Element("構成情報").Element("管理情報").Elements("申請者連絡先情報").Remove();
					XElement targetElement = copiedXml.Element("DataRoot").Element("構成情報").Element("管理情報");
					XDocument orgXml = XDocument.Load(orgFilePath);
					// If any element on this chain is missing in either file, Element returns
					// null, the next call throws, and the catch turns that into FATAL 9999.
					var sinseishaRenrakujouhouList = orgXml.Element("DataRoot").Element("構成情報").Element("管理情報").Element("申請者連絡先情報").Elements("申請者情報");
					// Only the first 連絡先情報 is taken, and every new entry shares it. For example,
					// two 申請者情報 elements give two entries that carry the same contact information.
					var renrakusakiJouhou = orgXml.Element("DataRoot").Element("構成情報").Element("管理情報").Element("申請者連絡先情報").Element("連絡先情報");
					foreach (var sinseishaRenrakujouhou in sinseishaRenrakujouhouList)
					{
						// The source elements already belong to orgXml, so LINQ to XML adds copies
						// of them and orgXml itself is left unchanged.
						var replaceContent = new XElement("申請者連絡先情報",
									sinseishaRenrakujouhou,
									renrakusakiJouhou,
									new XElement("委任登録票添付情報",
										new XElement("発行番号"),
										new XElement("委任登録票名称"),
										new XElement("委任登録票ファイル名称")
									)
							);
						// Entries are appended after the existing children of 管理情報, in the order
						// the applicants appear in the source.
						targetElement.Add(replaceContent);
					}

					//申請者連絡先情報を管理情報に追加したファイルを保存する
					AppliCommonUtility.SaveXml(copiedXml, copyFilePath);
				}
				else // ファイル名がエラー
				{
					string message = "orgFileXml:noDefined";
					string detailNo = "007";
					return new ReturnValues(-1, 0, "FATAL", string.Empty, new FormApplicationException(4001, message, "0", detailNo));
				}

				// The success result is returned only after the target file has been saved.
				return new ReturnValues(0, 0, string.Empty, string.Empty);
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
