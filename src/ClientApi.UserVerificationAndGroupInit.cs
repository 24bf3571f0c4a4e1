/*
 * Public entry points that the browser page calls on this partial ClientApi class, grouped into
 * identity signing, URL checking, form screen initialisation, login restart and attachment
 * registration. userVerificationSignAndSave has the user pick a certificate, signs an
 * identification XML built from the entered name and birth data, and passes the certificate data
 * and the flattened XML to the page script. initAppliPartSignGroup fills the shared fields
 * applyInfoBeanList, applyInfoBeanBeforeList, exeTagMappingFlag and dicAttachedDocFileNameStatus.
 * The two attachment methods read those fields, so the initialisation has to run first. Both
 * attachment methods back up the form data, register and check the attachments, re-run tag
 * mapping, restore the backup on most failures and delete it on success.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Linq;
using zentaLio.application.common;
using zentaLio.application.windsys;
using zentaLio.application.windsys.common;
using zentaLio.application.minezo;
using zentaLio.bean;
using zentaLio.shim;

namespace zentaLio;

/// <summary>
/// エクスポートしたオブジェクトのクラスです。<br/>
/// (eGovクライアントから呼出される処理を記載)
/// </summary>
public partial class ClientApi
{
	#region 署名関連

	/// <summary>
	/// 本人確認情報に署名して保存し、証明書情報を画面に渡す。
	/// </summary>
	/// <param name="lastName">姓</param>
	/// <param name="firstName">名</param>
	/// <param name="yearNo">年号</param>
	/// <param name="birthdate">生年月日</param>
	/// <returns>ReturnValues</returns>
	public ReturnValues userVerificationSignAndSave(
		string lastName,
		string firstName,
		string yearNo,
		string birthdate)
	{
		string methodName = "F3egclXMLDataAppli_userVerificationSignAndSave";
		string fullName = lastName + "\u3000" + firstName;
		// The era value is put directly in front of an eight-digit date. For example, yearNo "5"
		// and birthdate "1980/04/01" give "519800401". DateTime.Parse throws FormatException if
		// birthdate cannot be parsed, before any certificate is selected.
		string birthInfo = yearNo + DateTime.Parse(birthdate).ToString("yyyyMMdd");
		methodName = "userVerificationSelectCertificateUI";
		// The selection UI is called with false. On success, others[0] holds the chosen
		// certificate and others[1] holds the token session, and the casts below depend on that
		// order.
		ReturnValues returnValues = userVerificationSelectCertificateUI(false);
		if (returnValues.procStatus != 0)
		{
			return returnValues;
		}
		// others[1] may be null. Both the logout and the session close below check for it.
		X509Certificate2 certificate = (X509Certificate2)returnValues.others[0];
		Pkcs11 pkcs11 = (Pkcs11)returnValues.others[1];
		CertInfoFromC certInfo = new CertInfoFromC(certificate);
		new XMLDataAppli();
		new SignatureAppli().init(webBrowser);
		string authorizationFolderPath = AppliCommonUtility.INDIVIDUAL_AUTHORIZATION_FOLDER;
		// The folder is created if needed, because the signing step writes identification.xml into
		// it.
		if (!Directory.Exists(authorizationFolderPath))
		{
			Directory.CreateDirectory(authorizationFolderPath);
		}
		string identificationFileName = "identification.xml";
		IdentificationSignatureClass identificationSignatureClass = new IdentificationSignatureClass();
		returnValues = identificationSignatureClass.identificationSignature(
			authorizationFolderPath,
			identificationFileName,
			certificate,
			fullName,
			birthInfo,
			pkcs11);
		if (returnValues.procStatus != 0)
		{
			return returnValues;
		}
		// The signed file is read back from the same folder and file name that were passed to
		// identificationSignature.
		string identificationXml = File.ReadAllText(Path.Combine(authorizationFolderPath, identificationFileName));
		// Line breaks, tabs and each pair of spaces are removed so the XML can be passed to the
		// script as one line. Removing pairs means three spaces in a row become one.
		identificationXml = identificationXml.Replace("\n", "").Replace("\r", "").Replace("\t", "").Replace("  ", "");
		// The argument order is positional for the page function getCertInfo: raw certificate
		// data, an empty string, the signed XML, the name and birthday read from the certificate,
		// the serial number, and another empty string.
		webBrowser.InvokeScript("getCertInfo", new object[]
		{
			certificate.GetRawCertDataString(),
			"",
			identificationXml,
			certInfo.Name,
			certInfo.BirthDay,
			certificate.GetSerialNumberString(),
			""
		});
		// The token is logged out before its session is closed. Both steps are skipped when no
		// token object was returned. They are also skipped when an earlier step returns early.
		if (pkcs11 != null)
		{
			pkcs11.Logout();
		}
		if (pkcs11 != null)
		{
			pkcs11.CloseSession();
		}
		return default(ReturnValues);
	}

	/// <summary>
	/// URLの存在チェックを行う。
	/// </summary>
	/// <param name="Url">チェック対象のURL</param>
	/// <returns>ReturnValues</returns>
	public ReturnValues UrlExistsCheck(string Url)
	{
		string methodName = "F3egclSignatureAppli_UrlExistsCheck";
		// Null and empty URLs are rejected with status -1 and code 4001 before SignatureAppli is
		// created. Any other URL is checked entirely by SignatureAppli.UrlExistsCheck.
		if (string.IsNullOrEmpty(Url))
		{
			return new ReturnValues(-1 ,4001 ,"FATAL" ,"Url:" + Url ,null ,null);
		}
		SignatureAppli signatureAppli = new SignatureAppli();
		return signatureAppli.UrlExistsCheck(Url);
	}

	#endregion

	#region 初期処理全般

	/// <summary>
	/// 申請書画面の初期処理を行う。
	/// </summary>
	/// <param name="addSignFlag">共同処理区分</param>
	/// <param name="appliListStr">申請・届出一覧情報文字列</param>
	/// <param name="procType">処理形態</param>
	/// <param name="controlType">制御区分</param>
	/// <param name="identifier">識別子</param>
	/// <param name="procId">手続きID</param>
	/// <param name="procFabFormFileName">初期申請書選択時申請書ファイル名</param>
	/// <param name="applyFormFileNameListStr">一時保存申請書ファイルパス</param>
	/// <param name="applyFormProcId">起動する申請書の手続きID</param>
	/// <param name="applyFormFileName">一時保存申請書ファイル名</param>
	/// <param name="addFormProcIdListStr">複写申請書選択時一時保存を起動するための情報</param>
	/// <param name="deleteFormProcIdListStr">取下書情報</param>
	/// <returns>戻り値</returns>
	public ReturnValues initAppliPartSignGroup(
		string addSignFlag,
		string appliListStr,
		string procType,
		string controlType,
		string identifier,
		string procId,
		string procFabFormFileName,
		string applyFormFileNameListStr,
		string applyFormProcId,
		string applyFormFileName,
		string addFormProcIdListStr,
		string deleteFormProcIdListStr
	)
	{
		string methodName = "F3egclInitAppli_initAppliPartSignGroup";
		// The result starts as a failure (-1). It only becomes success at the end of the try
		// block, and the finally block uses it to decide whether to replace it.
		ReturnValues returnValues = new ReturnValues(-1, 0, string.Empty, string.Empty, null, null);
		// Convert.ToBoolean accepts only "True" or "False" in any case, or null as false. Any
		// other text throws FormatException before the try block starts.
		bool isAddSignFlag = Convert.ToBoolean(addSignFlag);

		try
		{

			// A copy of the current list is taken before it is replaced below. The withdrawal step
			// later receives this earlier state.
			applyInfoBeanBeforeList = new List<ApplyInfoBean>(applyInfoBeanList);
			#region 申請・届出情報文字列退避
			methodName = "initAppli.setApplyList";
			zentaLio.application.windsys.InitAppli initAppli = new zentaLio.application.windsys.InitAppli();
			// The application list string is parsed into beans. From here on the parsed list
			// replaces the shared field for all later calls.
			returnValues = initAppli.setApplyListPartSignGroup(appliListStr);
			if (returnValues.procStatus != 0)
			{
				return returnValues;
			}
			applyInfoBeanList = (List<ApplyInfoBean>)returnValues.others[0];
			// Tag mapping stays enabled unless procType equals the PART_AMEND code. The attachment
			// methods read this flag too.
			exeTagMappingFlag = ((procType.Equals(CommonCodes.GetCode(CommonCodes.ProcTypeCode.PART_AMEND)))
				? false : true);
			singlePartSignFlag = false;
			#endregion
			#region 作業フォルダ作成処理
			// INIT prepares a fresh work area, downloads the forms without either option flag, and
			// starts the attachment name map empty.
			if (controlType.Equals(CommonCodes.GetCode(CommonCodes.ControlTypeCode.INIT)))
			{
				methodName = "initWorkDataClass.initWorkData";
				zentaLio.application.windsys.InitWorkDataClass initWorkDataClass = new zentaLio.application.windsys.InitWorkDataClass();
				returnValues = initWorkDataClass.initWorkData();
				if (returnValues.procStatus != 0)
				{
					return returnValues;
				}
				methodName = "downloadAppliFormClass.downloadAppliForm";
				DownloadAppliFormClass downloadAppliFormClass = new DownloadAppliFormClass(webBrowser);
				returnValues = downloadAppliFormClass.downloadAppliForm(identifier, false, false);
				if (returnValues.procStatus != 0)
				{
					return returnValues;
				}
				//添付書類リストを初期化
				dicAttachedDocFileNameStatus = new Dictionary<String, Dictionary<String, bool>>();
			}
			// BASIC_INFO_SET downloads with the first option flag set. It then copies the
			// kousei_riyousha.xml of procId into that procedure's form file.
			if (controlType.Equals(CommonCodes.GetCode(CommonCodes.ControlTypeCode.BASIC_INFO_SET)))
			{
				methodName = "downloadAppliFormClass.downloadAppliForm";
				DownloadAppliFormClass downloadAppliFormClass = new DownloadAppliFormClass(webBrowser);
				returnValues = downloadAppliFormClass.downloadAppliForm(identifier, true, false);
				if (returnValues.procStatus != 0)
				{
					return returnValues;
				}
				string kouseiPath = Path.Combine(AppliCommonUtility.CLIENT_WORK_FOLDER, identifier , procId ,"kousei_riyousha.xml");
				string fabPath = Path.Combine(AppliCommonUtility.CLIENT_WORK_FOLDER , identifier ,procId , procFabFormFileName);
				methodName = "replaceConfManageContentClass.replaceConfManageContent";
				zentaLio.application.windsys.ReplaceConfManageContentClass replaceConfManageContentClass = new zentaLio.application.windsys.ReplaceConfManageContentClass();
				returnValues = replaceConfManageContentClass.replaceConfManageContent(kouseiPath,fabPath);
				if (returnValues.procStatus != 0)
				{
					return returnValues;
				}
				methodName = "deleteFile.deleteFile";
				zentaLio.application.windsys.DeleteFileClass deleteFileClass = new zentaLio.application.windsys.DeleteFileClass();
				// 同一グループの他申請送信者IDリスト
				string[] otherProcIdUserList= Directory.GetDirectories(Path.Combine(AppliCommonUtility.CLIENT_WORK_FOLDER , identifier),
					"*",searchOption: SearchOption.AllDirectories);
				for(int i=0;i < otherProcIdUserList.Length;i++)
				{
					// GetDirectories returns paths that already include the search root.
					// Path.Combine keeps only the last argument when that argument is rooted.
					string otherProcIdUserFolderPath = Path.Combine(AppliCommonUtility.CLIENT_WORK_FOLDER , identifier ,otherProcIdUserList[i]);
					string tmpKouseiPath = Path.Combine(AppliCommonUtility.CLIENT_WORK_FOLDER , identifier ,otherProcIdUserList[i] , "kousei_riyousha.xml");
					if (File.Exists(tmpKouseiPath))
					{
						// Deletion stops at the first failure and returns that failure. Any files
						// deleted before it stay deleted.
						returnValues = deleteFileClass.deleteFile(otherProcIdUserFolderPath , "kousei_riyousha.xml");
						if (returnValues.procStatus != 0)
						{
							return returnValues;
						}
					}
				}
			}
			// RESTART keeps the existing work folder. It recomputes attachment sizes and rebuilds
			// the attachment name map from the kousei*.xml files already on disk.
			if (controlType.Equals(CommonCodes.GetCode(CommonCodes.ControlTypeCode.RESTART)))
			{
				// Only entries whose normalOrSendProcId equals their own procId are passed on for
				// the size calculation.
				List<ApplyInfoBean> filterApplyInfoBeanList = applyInfoBeanList.Where(x => x.normalOrSendProcId.Equals(x.procId)).ToList();
				methodName = "setAttachedFileSizePartSignGroup";
				setAttachedFileSizePartSignGroup(identifier, filterApplyInfoBeanList);
				//添付書類リストを初期化
				dicAttachedDocFileNameStatus = new Dictionary<String, Dictionary<String, bool>>();
				// Only the first level of folders is read here. Each folder name becomes a key of
				// the map.
				string[] directorys = Directory.GetDirectories(Path.Combine(AppliCommonUtility.CLIENT_WORK_FOLDER , identifier));
				for (int i = 0 ; i < directorys.Length ;i++)
				{
					string applyFormProcIdPath = Path.GetFileName(directorys[i]);
					if (!dicAttachedDocFileNameStatus.ContainsKey(applyFormProcIdPath))
					{
						dicAttachedDocFileNameStatus.Add(applyFormProcIdPath , new Dictionary<String, bool>());
					}
					string[] files = Directory.GetFiles(directorys[i] , "kousei*.xml");
					foreach (string file in files)
					{
						var doc = XDocument.Load(file);
						// The chain expects DataRoot, then 構成情報 under it. If either element is
						// missing, Element returns null and the call throws
						// NullReferenceException.
						var elements = doc.Element("DataRoot")
							.Element("構成情報")
							.Elements("添付書類属性情報");
						foreach (var element in elements)
						{
							var attachedDocFileNameNode= element.Element("添付書類ファイル名称");
							string attachedDocFileName = attachedDocFileNameNode.Value;
							Dictionary<string , bool> attachedStatueDictionary= dicAttachedDocFileNameStatus[applyFormProcIdPath];
							// A file name that appears in several kousei files of the same folder
							// is stored once, marked true.
							if (!attachedStatueDictionary.ContainsKey(attachedDocFileName))
							{
								attachedStatueDictionary.Add(attachedDocFileName , true);
							}
						}
					}
				}
				methodName = "downloadAppliFormClass.downloadAppliForm";
				zentaLio.application.windsys.DownloadAppliFormClass downloadAppliFormPartSignClass = new zentaLio.application.windsys.DownloadAppliFormClass(webBrowser);
				// The restart path downloads with the second option flag set, the same as the
				// ADD_FORM path below.
				returnValues = downloadAppliFormPartSignClass.downloadAppliForm(identifier, false , true);
				if (returnValues.procStatus != 0)
				{
					return returnValues;
				}
			}
			#endregion
			#region タグマッピング処理
			// Tag mapping runs only for INIT and BASIC_INFO_SET, and only while exeTagMappingFlag
			// is true. RESTART and ADD_FORM skip it here.
			if (
				(controlType.Equals(CommonCodes.GetCode(CommonCodes.ControlTypeCode.INIT)) ||
				controlType.Equals(CommonCodes.GetCode(CommonCodes.ControlTypeCode.BASIC_INFO_SET))) &&
				exeTagMappingFlag)
			{
				zentaLio.application.windsys.FileManageAppli fileManageAppli
					= new zentaLio.application.windsys.FileManageAppli();
				// These "home" values carry across iterations. Each entry is mapped against the
				// most recent entry of type "1" or "4" above it. Entries before any such entry get
				// empty strings. For example, with types 2, 1, 2, the first "2" gets empty strings
				// and the second "2" gets the values of the "1".
				string fabFileName_home = "";
				string fabFormProcId_home = "";
				foreach (ApplyInfoBean applyInfoBean in applyInfoBeanList)
				{
					// 提出元申請書のFABマッピング用にセット
					if ("1".Equals(applyInfoBean.actionType))
					{
						fabFormProcId_home = applyInfoBean.procId;
						fabFileName_home = applyInfoBean.fabFileName;

					}
					if ("4".Equals(applyInfoBean.actionType)) // 一括処理併行
					{
						fabFormProcId_home = applyInfoBean.procId;
						fabFileName_home = applyInfoBean.fabFileName;
						continue;
						// 一括処理併行処理の為、タグマッピング不要
					}
					else if ("3".Equals(applyInfoBean.actionType)) // 申請書分離の場合はスルーする
					{
						continue;
					}
					List<string> formFileNameList = new List<string>();
					foreach (FormInfoBean formInfoBean in applyInfoBean.formInfoList)
					{
						// 初期起動ポップアップ画面で申請・届出が同時一時代理対象として申請書逆選択していなか場合。
						if (!string.IsNullOrEmpty(formInfoBean.formFileName))
						{
							formFileNameList.Add(formInfoBean.formFileName);
						}
					}
					methodName = "fileManageAppli.transcribeConfInfo";
					// The first failing entry returns at once, so entries after it are not mapped.
					returnValues = fileManageAppli.transcribeConfInfo(identifier, formFileNameList, applyInfoBean.normalOrSendProcId, applyInfoBean.tagMappingFileName, fabFileName_home, fabFormProcId_home);
					if (returnValues.procStatus != 0)
					{
						return returnValues;
					}
				}
			}
			#endregion
			// フォームファイル名(構成管理XML内)を複数保持
			string[] apolyFormFileNameSplitTemp2 = new string[] { ":::" };
			// Empty pieces are dropped, so "a.xml:::::::b.xml" gives ["a.xml", "b.xml"].
			List<string> applyFormFileNameList = new List<string>(applyFormFileNameListStr.Split(apolyFormFileNameSplitTemp2, StringSplitOptions.RemoveEmptyEntries));

			#region 複写・取下処理
			if (controlType.Equals(CommonCodes.GetCode(CommonCodes.ControlTypeCode.ADD_FORM)))
			{
				if (!string.IsNullOrEmpty(addFormProcIdListStr))
				{
					//逆引き申請申請毎に添付ダウンロード
					DownloadAppliFormClass downloadAppliFormPartSignClass = new DownloadAppliFormClass(webBrowser);
					methodName = "downloadAppliFormClass.downloadAppliForm";
					returnValues = downloadAppliFormPartSignClass.downloadAppliForm(identifier, false, true);
					if (returnValues.procStatus != 0)
					{
						return returnValues;
					}
				}
				if (!string.IsNullOrEmpty(deleteFormProcIdListStr))
				{
					// This split keeps empty pieces, so "X:::" gives "X" and "". Each piece is
					// handed to the withdrawal routine in turn.
					foreach (string formProcId in splitStringToList(deleteFormProcIdListStr, apolyFormFileNameSplitTemp2, StringSplitOptions.None))
					{
						methodName = "F3egclXMLDataAppli_deleteFormPartSignForGroupApply";
						// The out argument overwrites methodName with the value that
						// deleteFormPartSignForGroupApply reports.
						returnValues = deleteFormPartSignForGroupApply(identifier, formProcId, null, null, applyInfoBeanBeforeList, out methodName);
						if (returnValues.procStatus != 0)
						{
							return returnValues;
						}
					}
				}
			}
			#endregion
			//起動した申請書のactionTypeを取得
			var filterList = applyInfoBeanList.Where((x) =>
			{
				return x.procId.Equals(applyFormProcId);
			});
			// Single throws InvalidOperationException when no entry, or more than one entry, has
			// procId equal to applyFormProcId. The finally block still runs in that case.
			string actionType = filterList.Select((x) =>
			{
				return x.actionType;
			}).Single();
			// When the selected entry's action type is "2", the form is read from the folder of the
			// procId argument instead.
			if (actionType.Equals("2"))
			{
				applyFormProcId = procId;
			}

			// 起動する申請書のformFileNameを取得
			methodName = "clientApi.read";
			// The path uses applyFormProcId after the possible replacement above. The finally
			// block sees the same replaced value.
			string path = Path.Combine(AppliCommonUtility.CLIENT_WORK_FOLDER, identifier, applyFormProcId, applyFormFileName);
			returnValues = read(path);
			if (returnValues.procStatus != 0)
			{
				return returnValues;
			}
			// setter(JS)に退避するためXMLを呼び出し
			string xmlData = returnValues.others[0].ToString();
			//フォームデータ（XML）をjsに送る
			int ret = 0;
			methodName = "int.TryParse";
			// The script result is converted to text and parsed. A result that is not an integer
			// skips the check, and the method continues as if it had succeeded. Only a negative
			// integer stops here.
			if (int.TryParse(webBrowser.clientApi.callF3egclCallSetXMLDoc(xmlData).ToString(), out ret))
			{
				if (0 > ret)
				{
					// setter(JS)にフォームデータ（XML）を退避できなかった場合は、即終了する。
					string exceptionStr = "F3egclCallSetXMLDoc():" + ret;
					string reqClassNo = "011";
					// This failure carries a FormApplicationException whose message includes the
					// returned code. For example, a return of -2 gives "F3egclCallSetXMLDoc():-2".
					returnValues
						= new ReturnValues(-1,0, "FATAL", String.Empty,
							new application.windsys.FormApplicationException(
								9999
							 ,exceptionStr
							 ,CLASS_NO
							 ,reqClassNo
							 ,7629
							 ,"F3egclInitAppli_initAppliPartSignGroup"),
							 null
							);
					return returnValues;
				}
			}
			// 正常終了
			returnValues = new ReturnValues(0, 0, string.Empty, string.Empty, null, null);
		}
		finally
		{
			// This block runs on every exit from the try block, including early returns and
			// exceptions. So the form is always rendered to the screen with the parameters as they
			// stand at that moment.
			ReturnValues xml2UIReturnValues = ApplyFormXml2UI(identifier, procId, applyFormProcId, applyFormFileName, isAddSignFlag);
			// A negative rendering result deletes the work data for the identifier. It replaces
			// the method's result only when that result was success, so an earlier error code is
			// kept.
			if (xml2UIReturnValues.procStatus < 0)
			{
				// エラーであれば作業フォルダを削除する
				PostProcessAppli postProcessAppli = new zentaLio.application.windsys.PostProcessAppli();
				postProcessAppli.deleteWorkData(identifier, "0", webBrowser);
				// かつ、処理結果が正常終了であれば戻り値を更新する
				if (returnValues.procStatus == 0)
				{
					returnValues = xml2UIReturnValues;
				}
			}
		}
		return returnValues;
	}

    #endregion

    #region 共通処理全般
    /// <summary>
    /// ログイン画面後のフォームスタートを起動するメソッド
    /// </summary>
    /// <param name="url">起動するURL</param>
    /// <returns></returns>
    public ReturnValues restartLogin(string url)
	{

		string methodName = "F3egclInitAppli_restartLogin";
		// The null-conditional call does nothing when there is no main page. The method reports
		// success either way.
		Main.GetMainPage()?.RaiseRestartFromLogout(url);

		ReturnValues returnValues = new ReturnValues(0, 0, string.Empty, string.Empty, null, null);
		return returnValues;
	}
	#endregion 共通処理全般

	#region 添付書類署名全般

	/// <summary>
	/// 添付文書情報の設定を行う。
	/// </summary>
	/// <param name="identifier">作業フォルダ識別子</param>
	/// <param name="fabFormFileName">FABと申請書状態付き申請業文書マップデータファイルパス</param>
	/// <param name="fabFormProcId">申請書納税手続きID</param>
	/// <param name="attachedLastIndex">ピッカーIDの最大値</param>
	/// <returns>ReturnValues</returns>
	public ReturnValues appendAttachedAttributePartSignGroup(
		string identifier
		, string fabFormProcId
		, string fabFormFileName
		, string attachedLastIndex)
	{
		string methodName = "F3egclFileManageAppli_AppendAttachedAttributePartSignGroup";
		// Each of the three text arguments must be non-empty. The first empty one is reported by
		// name with status -1 and code 4001, before any file is touched.
		if (string.IsNullOrEmpty(identifier))
		{
			return new ReturnValues(-1 ,4001 ,"FATAL" ,"identifier:" + identifier ,null ,null);
		}
		if (string.IsNullOrEmpty(fabFormProcId))
		{
			return new ReturnValues(-1 ,4001 ,"FATAL" ,"fabFormProcId:" + fabFormProcId ,null ,null);
		}
		if (string.IsNullOrEmpty(fabFormFileName))
		{
			return new ReturnValues(-1 ,4001 ,"FATAL" ,"fabFormFileName:" + fabFormFileName ,null ,null);
		}
		// Each distinct send procedure ID is backed up once. For example, IDs A, A and B back up A
		// and B.
		List<string> normalOrSendProcIdList = applyInfoBeanList
			.Select(x =>
			{
				return x.normalOrSendProcId;
			}).Distinct().ToList();
		methodName = "backupAppliData";
		ReturnValues returnValues;
		PostProcessAppli postProcessAppli = new PostProcessAppli();
		returnValues = postProcessAppli.backupAppliData(identifier ,normalOrSendProcIdList);
		if (returnValues.procStatus != 0)
		{
			return returnValues;
		}
		SignatureAppli signatureAppli = new SignatureAppli();
		signatureAppli.init(webBrowser);
		// If the map built during initialisation has no entry for this procedure, an empty map is
		// used. That empty map is not added to the shared field.
		Dictionary<string ,bool> dicAttachedDocFileNameStatus_ = new Dictionary<string ,bool>();
		if (this.dicAttachedDocFileNameStatus.ContainsKey(fabFormProcId))
		{
			dicAttachedDocFileNameStatus_ = this.dicAttachedDocFileNameStatus[fabFormProcId];
		}
		methodName = "signatureAppli.setAttachedInfo";
		returnValues = signatureAppli.setAttachedInfo(
			identifier
			,fabFormProcId
			,fabFormFileName
			,int.Parse(attachedLastIndex)
			,dicAttachedDocFileNameStatus_);
		if (returnValues.procStatus != 0)
		{
			// Failed attachment registration restores the backup made above before returning.
			postProcessAppli.restoreAppliData(identifier);
			return returnValues;
		}
		if (exeTagMappingFlag)
		{
			zentaLio.application.windsys.FileManageAppli fileManageAppli = new zentaLio.application.windsys.FileManageAppli();
			string fabFileName_home = "";
			string fabFormProcId_home = "";
			foreach (ApplyInfoBean applyInfoBean in applyInfoBeanList)
			{
				// 提出元申請書のFABマッピング用にセット
				if ("1".Equals(applyInfoBean.actionType))
				{
					fabFormProcId_home = applyInfoBean.procId;
					fabFileName_home = applyInfoBean.fabFileName;

				}

				if ("4".Equals(applyInfoBean.actionType))
				{
					fabFormProcId_home = applyInfoBean.procId;
					fabFileName_home = applyInfoBean.fabFileName;
					continue;
					// 一括処理併行処理の為、タグマッピング不要
				}
				else if ("3".Equals(applyInfoBean.actionType)) // 申請書分離の場合はスルーする
				{
					continue;
				}
				List<string> formFileNameList = new List<string>();
				foreach (FormInfoBean formInfoBean in applyInfoBean.formInfoList)
				{
					// 初期起動ポップアップ画面で申請・届出が同時一時代理対象として申請書逆選択していなか場合。
					if (!string.IsNullOrEmpty(formInfoBean.formFileName))
					{
						formFileNameList.Add(formInfoBean.formFileName);
					}
				}
				methodName = "fileManageAppli.transcribeConfInfo";
				returnValues = fileManageAppli.transcribeConfInfo(identifier ,
					formFileNameList ,
					applyInfoBean.normalOrSendProcId ,
					applyInfoBean.tagMappingFileName ,
					fabFileName_home ,
					fabFormProcId_home);
				if (returnValues.procStatus != 0)
				{
					return returnValues;
				}
			}
		}

		if (returnValues.procStatus != 0)
		{
			postProcessAppli.restoreAppliData(identifier);
			return returnValues;
		}

		methodName = "signatureAppli.checkAttachedFile";
		// Pickers 1 to attachedLastIndex are checked against the same status map used for
		// registration.
		returnValues = signatureAppli.checkAttachedFile(identifier ,fabFormProcId ,fabFormFileName ,1,int.Parse(attachedLastIndex) ,dicAttachedDocFileNameStatus_);
		if (returnValues.procStatus != 0)
		{
			return returnValues;
		}
		AttachedCheckResultBean attachedCheckResult =
			(AttachedCheckResultBean)returnValues.others[0];
		// setAttachedError returns 1 or -1 for the two error outcomes. Both restore the backup and
		// return that value as procStatus. Any other value continues to cleanup.
		int setAttachedError = this.setAttachedError(attachedCheckResult);
		if (setAttachedError == 1)
		{
			postProcessAppli.restoreAppliData(identifier);
			return new ReturnValues(1 ,0 ,"FATAL" ,null ,null ,null);
		}
		else if (setAttachedError == -1)
		{
			postProcessAppli.restoreAppliData(identifier);
			return new ReturnValues(-1 ,0 ,"FATAL" ,null ,null ,null);
		}
		string backupFolderPath = AppliCommonUtility.getBackupFolderPath(identifier);
		// The backup folder is removed with all its contents only after every check has passed.
		if (Directory.Exists(backupFolderPath))
		{
			DirectoryInfo backupFolder_info = new DirectoryInfo(backupFolderPath);
			backupFolder_info.Delete(true);
		}
		return new ReturnValues(0 ,0 ,string.Empty ,string.Empty ,null ,null);
	}

	/// <summary>
	/// 画面で指定された添付文書の情報を設定する。
	/// </summary>
	/// <param name="identifier">作業フォルダ識別子</param>
	/// <param name="attachedLastIndex">ピッカーIDの最大値</param>
	/// <param name="procId">手続きID</param>
	/// <returns>ReturnValues</returns>
	public ReturnValues appendAttachedAttributePartSignForGroupApply(
		string identifier
		, string attachedLastIndex
		, string procId)
	{
		string methodName = "F3egclFileManageAppli_AppendAttachedAttributePartSignForGroupApply";
		if (string.IsNullOrEmpty(identifier))
		{
			return new ReturnValues(-1 ,4001 ,"FATAL" ,"identifier:" + identifier ,null ,null);
		}
		List<string> normalOrSendProcIdList = applyInfoBeanList
			.Select(x =>
			{
				return x.normalOrSendProcId;
			}).Distinct().ToList();
		methodName = "backupAppliData";
		ReturnValues returnValues;
		PostProcessAppli postProcessAppli = new PostProcessAppli();
		returnValues = postProcessAppli.backupAppliData(identifier ,normalOrSendProcIdList);
		if (returnValues.procStatus != 0)
		{
			return returnValues;
		}

		SignatureAppli signatureAppli = new SignatureAppli();
		signatureAppli.init(webBrowser);

		List<string> procIdList = new List<string>();
		List<string> addFormFileNameList = new List<string>();
		List<string> normalOrSendProcIdList_ = new List<string>();
		List<string> fileTypeList_ = new List<string>();
		List<string> fileNameList_ = new List<string>();

		// Picker IDs run from 1 to attachedLastIndex inclusive. A picker is included when its
		// add-file area exists in the page and it either has no checkbox or its checkbox is
		// ticked.
		for (int indexLg = 1; indexLg <= int.Parse(attachedLastIndex); indexLg++)
		{
			if (Convert.ToBoolean(webBrowser.InvokeScript("eval" ,
							new object[] { "$('#area-add-file-" + indexLg + "').length > 0" }))

				&& Convert.ToBoolean(webBrowser.InvokeScript("eval" ,
						new object[] { "$('#checbox-" + indexLg + "').length == 0 || ($('#checbox-"
								 + indexLg + "').length > 0 && $('#checbox-" + indexLg
								 + "').prop('checked'))" }))
				 )
			{
				String procId2Lg = Convert.ToString(webBrowser.InvokeScript("eval" ,
						new object[] { "$('#procId-" + indexLg + "').val();" }));
				procIdList.Add(procId2Lg);
				String fileNamePathLg = Convert.ToString(webBrowser.InvokeScript("eval" ,
						new object[] { "$('#file-upload-path-" + indexLg + "').val();" }));
				// On macOS, Normalize() with no argument converts the path to Unicode form C. This
				// makes decomposed characters in file names compare equal to composed ones.
				if (ShimMethods.IsMacOS())
				{
					fileNamePathLg = fileNamePathLg.Normalize();
				}
				addFormFileNameList.Add(fileNamePathLg);
				// This value goes into normalOrSendProcIdList_. The checks and registration below
				// group the rows by it.
				String addFormFileName_soundLg = Convert.ToString(webBrowser.InvokeScript("eval", new object[]{"$('#fabmanageFileName-" + indexLg +"').val();"}));
				normalOrSendProcIdList_.Add(addFormFileName_soundLg);
				String fileTypeLg = Convert.ToString(webBrowser.InvokeScript("eval" ,
						new object[] { "$('input[name=file-type-" + indexLg
								+ "]:checked').next().text();" }));
				fileTypeList_.Add(fileTypeLg);

				String fileNameLg = Convert.ToString(webBrowser.InvokeScript("eval" ,
						new object[] { "document.getElementById('file-name-" + indexLg
								+ "').value" }));
				fileNameList_.Add(fileNameLg);
			}
		}
		// Existing attachment data for every entry sent under this procId is cleared before the
		// selected rows are added again. The results of the delete calls are not checked.
		List<ApplyInfoBean> deleteTargetApplyInfoBeanList = this.applyInfoBeanList
			.Where(x =>
			{
				return x.normalOrSendProcId.Equals(procId);
			})
			.ToList();
		foreach (ApplyInfoBean deleteTargetApplyInfoBean in deleteTargetApplyInfoBeanList)
		{
			string normalOrSendProcId = deleteTargetApplyInfoBean.normalOrSendProcId;
			string fabFileName = deleteTargetApplyInfoBean.fabFileName;
			methodName = "signatureAppli.delAttachedInfoPartSign";
			signatureAppli.delAttachedInfoPartSign(identifier, normalOrSendProcId, fabFileName);
		}
		// The five per-row lists were filled together, so one index refers to the same picker in
		// each list.
		for (int index = 0; index < normalOrSendProcIdList_.Count; index++)
		{
			methodName = "signatureAppli.setAttachedInfoPartSign";
			returnValues
				= signatureAppli.setAttachedInfoPartSign(
					identifier ,
					procId,
					normalOrSendProcIdList_[index] ,
					fileTypeList_[index] ,
					fileNameList_[index],
					addFormFileNameList[index]);
			if (returnValues.procStatus != 0)
			{
				postProcessAppli.restoreAppliData(identifier);
				return returnValues;
			}
		}
		// Only when the procId already has a map do the updates below reach the shared field.
		// Otherwise they go into a new map that is discarded.
		Dictionary<string, bool > dic= new Dictionary<string, bool>();
		if(this.dicAttachedDocFileNameStatus.ContainsKey(procId))
		{
			dic = this.dicAttachedDocFileNameStatus[procId];
		}


		methodName  = "signatureAppli.updateAttachedDocFileNameStatus";
		signatureAppli.updateAttachedDocFileNameStatus(dic,addFormFileNameList);


		AttachedCheckResultBean attachedCheckResult = new AttachedCheckResultBean();
		List<string> checkProcIdList = new List<string>();
		List<string> checkFormFileNameList = new List<string>();
		List<string> checkApplyFormProcIdList = new List<string>();
		int previousAttachedFileSize = 0;

		// Each distinct value is checked once. checkApplyFormProcIdList records which values have
		// already been checked.
		for (int index = 0; index < normalOrSendProcIdList_.Count; index++)
		{
			if (!checkApplyFormProcIdList.Contains(normalOrSendProcIdList_[index]))
			{
				checkApplyFormProcIdList.Add(normalOrSendProcIdList_[index]);
				returnValues = signatureAppli.checkAttachedFile(
					identifier,
					procId,
					normalOrSendProcIdList_[index] ,
					checkProcIdList,
					previousAttachedFileSize + 1,
					int.Parse(attachedLastIndex),
					dic,
					false,
					checkFormFileNameList);
				AttachedCheckResultBean attachedCheckResultAfter =
				(AttachedCheckResultBean)returnValues.others[0];
				if (attachedCheckResultAfter.attachedErrDic != null)
				{
					foreach (var entry in attachedCheckResultAfter.attachedErrDic)
					{
						// Error keys from each group are shifted by the attachments already
						// counted. For example, key 1 in the second group is stored as 4.
						attachedCheckResult.attachedErrDic.Add((entry.Key + previousAttachedFileSize), entry.Value);
					}
				}
				setCheckResultAll(attachedCheckResultAfter.duplicateFileDic,
					attachedCheckResult.duplicateFileDic,
					previousAttachedFileSize);
				setCheckResultAll(attachedCheckResultAfter.unusableDocNameDic,
					attachedCheckResult.unusableDocNameDic,
					previousAttachedFileSize);
				setCheckResultAll(attachedCheckResultAfter.unusableFileNameDic,
					attachedCheckResult.unusableFileNameDic,
					previousAttachedFileSize);
				setCheckResultAll(attachedCheckResultAfter.sizeOrverFileNameDic,
					attachedCheckResult.sizeOrverFileNameDic,
					previousAttachedFileSize);
				setCheckResultAll(attachedCheckResultAfter.unusableExtentionFileNameDic,
					attachedCheckResult.unusableExtentionFileNameDic,
					previousAttachedFileSize);
				setCheckResultAll(attachedCheckResultAfter.zipFolderLayerErrorFileNameDic,
					attachedCheckResult.zipFolderLayerErrorFileNameDic,
					previousAttachedFileSize);
				setCheckResultAll(attachedCheckResultAfter.zipInnerFileExtentionErrorFileNameDic,
					attachedCheckResult.zipInnerFileExtentionErrorFileNameDic,
					previousAttachedFileSize);
				setCheckResultAll(attachedCheckResultAfter.zipInZipFileNameDic,
					attachedCheckResult.zipInZipFileNameDic,
					previousAttachedFileSize);
				setCheckResultAll(attachedCheckResultAfter.zipPasswordNameDic,
					attachedCheckResult.zipPasswordNameDic,
					previousAttachedFileSize);

				// The running offset grows by each group's attachment count, so the next group's
				// indexes follow on.
				previousAttachedFileSize += attachedCheckResultAfter.attachedListSize;
			}
		}

		// Tag mapping is repeated with the same carry-over rules as during initialisation. A
		// failure here returns without restoring the backup.
		if (exeTagMappingFlag)
		{
			zentaLio.application.windsys.FileManageAppli fileManageAppli = new zentaLio.application.windsys.FileManageAppli();
			string fabFileName_home = "";
			string fabFormProcId_home = "";
			foreach (ApplyInfoBean applyInfoBean in applyInfoBeanList)
			{
				// 提出元申請書のFABマッピング用にセット
				if ("1".Equals(applyInfoBean.actionType))
				{
					fabFormProcId_home = applyInfoBean.procId;
					fabFileName_home = applyInfoBean.fabFileName;

				}

				if ("4".Equals(applyInfoBean.actionType))
				{
					fabFormProcId_home = applyInfoBean.procId;
					fabFileName_home = applyInfoBean.fabFileName;
					continue;
					// 一括処理併行処理の為、タグマッピング不要
				}
				else if ("3".Equals(applyInfoBean.actionType)) // 申請書分離の場合はスルーする
				{
					continue;
				}
				List<string> formFileNameList = new List<string>();
				foreach (FormInfoBean formInfoBean in applyInfoBean.formInfoList)
				{
					if (!string.IsNullOrEmpty(formInfoBean.formFileName))
					{
						// 初期起動ポップアップ画面で申請・届出が同時一時代理対象として申請書逆選択していなか場合。
						formFileNameList.Add(formInfoBean.formFileName);
					}
				}
				methodName = "fileManageAppli.transcribeConfInfo";
				returnValues = fileManageAppli.transcribeConfInfo(identifier ,
					formFileNameList ,
					applyInfoBean.normalOrSendProcId ,
					applyInfoBean.tagMappingFileName ,
					fabFileName_home ,
					fabFormProcId_home);
				if (returnValues.procStatus != 0)
				{
					return returnValues;
				}
			}
		}

		// The combined results of all groups are judged together. 1 or -1 restores the backup and
		// returns that status.
		int addedValue = this.setAttachedError(attachedCheckResult);
		if (addedValue == 1)
		{
			postProcessAppli.restoreAppliData(identifier);
			return new ReturnValues(1 , 0 , "FATAL" , string.Empty , null , null);
		}
		else if (addedValue == -1)
		{
			postProcessAppli.restoreAppliData(identifier);
			return new ReturnValues(-1 , 0 , "FATAL" , string.Empty , null , null);
		}
		// Only after every check has passed is the backup folder deleted, with all its contents.
		string backupFolderPath = AppliCommonUtility.getBackupFolderPath(identifier);
		if (Directory.Exists(backupFolderPath))
		{
			DirectoryInfo backupFolder_info = new DirectoryInfo(backupFolderPath);
			backupFolder_info.Delete(true);
		}
		return new ReturnValues(0, 0, string.Empty , string.Empty , null , null);
	}
	#endregion
}
