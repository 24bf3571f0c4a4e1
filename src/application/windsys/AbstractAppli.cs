/*
 * Holds shared constants and helpers for subclasses, and is marked serializable.
 * getOSClassification turns an OS name string into one of three classification codes.
 * getDialogApplicationName and getClientPartsName take that code and pick the Windows or Mac
 * program name. Other helpers write UTF-8 files, log the fields of a
 * FormApplicationAbstractException, build a virtual path and hold a code base URI. Failed OS
 * detection and failed file writes are both raised as FormApplicationException with code 9999 and
 * this class's number.
 */
using System;

namespace zentaLio.application.windsys
{
	[Serializable]
	public abstract class AbstractAppli
	{
	    // クラス番号
	    private const string CLASS_NO = "01";

	    protected internal const string EGOVFORM_WORKFOLDER = ".dalrarenForm";
	    
	    // 文書入力支援プログラム名
	    protected internal const string CLIENTPARTS_WIN_NAME = "F5GCClp.exe";
	    protected internal const string CLIENTPARTS_MAC_NAME = "F5GCClp.app/Contents/MacOS/F5GCClp";
	    protected internal const string CLIENTPARTS_VERSION = "2.12";

	    // 文書入力支援 ダイアログアプリケーション名
	    protected internal const string DIALOG_APPLICATION_WIN_NAME = "F5GCDialog.exe";
	    protected internal const string DIALOG_APPLICATION_MAC_NAME = "F5GCDialog.app/Contents/MacOS/F5GCDialog";

	    protected internal const int OS_WINDOWS  = 0;
	    protected internal const int OS_MACOS_X  = 1;
	    protected internal const int OS_ANDROID = 2;

	    protected internal const string OS_WINDOWS_NAME = "Windows";
	    protected internal const string OS_MACOS_X_NAME = "Mac OS X";
	    protected internal const string OS_MACOS_NAME = "Mac OS";
	    protected internal const string OS_ANDROID_NAME = "Unix";
		// 試験用URL
		private const string TRIALURL = "/Taiken";
		protected internal const string FAB_APPLY_TYPE = "申請種別";
		protected internal const string FABMANAGE_APPLY_KIND_NEWAPPLY = "新規申請";
		protected internal const string FAB_APPLICANT_CONTACT = "申請者連絡先情報";
	    protected internal const string REPLACE_NEWAPPLY = "<申請種別>新規申請</申請種別>";
	    protected internal const string REPLACE_JOINNAME = "<申請種別>連名申請</申請種別>";

		protected internal const string PRESENTATIONORGFLAG_OFF = "0";
		protected internal const string PRESENTATIONORGFLAG_ON = "1";


		/// <summary>
		/// Unlike the constants, this is a readonly instance field, so each instance carries its
		/// own copy, fixed at true.
		/// </summary>
		protected internal readonly bool ENCRYPTION_SCHEME_MIGRATION_PERIOD_FLG = true;

	    // OS名
	    protected internal const string OS_NAME = "%OS%";
	    
	    // HOMEのパス
		protected internal const string HOMEPATH = "%USERPROFILE%";

		/// <summary>
		/// Stays null until setCodeBase is called, so getCodeBase returns null before then.
		/// </summary>
		private Uri codeBase;

		protected internal IWebBrowserEx webBrowser;

		protected internal virtual int getOSClassification(string osname)
	    {
			int classification = 0;
			// The checks run in order and the first substring match wins. Windows is tested before
			// the Unix name, and both before the Mac names. For example, "Mac OS X 10.15" matches
			// neither of the first two and gives OS_MACOS_X.
			if (osname.IndexOf(OS_WINDOWS_NAME) != -1)
			{
				classification = OS_WINDOWS;
			}
			else if (osname.IndexOf(OS_ANDROID_NAME) != -1)
			{
				classification = OS_ANDROID;
			}
			else if (osname.IndexOf(OS_MACOS_X_NAME) != -1 || osname.IndexOf(OS_MACOS_NAME) != -1)
			{
				classification = OS_MACOS_X;
			}
			else if (zentaLio.shim.ShimMethods.IsMacOS())
			{
				classification = OS_MACOS_X;
			}
			else
			{
				string str = "message:os.name = " + osname;
				string erno = "001";
				// The exception carries the unrecognised name in its message.
				throw new FormApplicationException(9999, str, CLASS_NO, erno);
			}
			return classification;
		}

		protected internal virtual void writeUTF8(string filePath, string contents)
		{
			System.IO.FileStream fis = null;
			try
			{
				// CreateNew throws IOException if the file already exists, so an existing file is
				// never overwritten; that case is rethrown below.
				fis = new System.IO.FileStream(filePath, System.IO.FileMode.CreateNew);
				using (System.IO.TextWriter writer = new System.IO.StreamWriter(fis, System.Text.Encoding.UTF8))
				{
					// The StreamWriter now owns the stream and closes it at the end of the using
					// block. Clearing fis stops the finally block from disposing it a second time.
					fis = null;
					writer.Write(contents);
				}
			}
			catch (System.IO.IOException exio)
			{
				string erno = "001";
				throw new FormApplicationException(9999, (string)null, CLASS_NO, erno, exio);
			}
			finally
			{
				if (fis != null)
				{
					// Reached only if the StreamWriter constructor failed, so the stream that was
					// opened still gets closed.
					fis.Dispose();
				}
			}
		}
		
		// ダイアログアプレット名の取得
		protected internal virtual string getDialogApplicationName(int classification)
	    {
	        string dlgAppletName;
	        switch (classification)
	        {
	            case OS_WINDOWS : 
		            {
		                dlgAppletName = DIALOG_APPLICATION_WIN_NAME;
		                break;
		            }
	            // Every code other than OS_WINDOWS, OS_ANDROID included, gets the Mac dialog name.
	            default : 
		            {
		                dlgAppletName = DIALOG_APPLICATION_MAC_NAME;
		                break;
		            }
			}
			return dlgAppletName;
	    }

		// 文書入力サポートプログラム名の取得
		protected internal virtual string getClientPartsName(int classification)
		{
			if (classification == OS_WINDOWS)
			{
				return CLIENTPARTS_WIN_NAME;
			}
			else
			{
				// As with the dialog name, OS_ANDROID and any other non-Windows code get the Mac
				// path.
				return CLIENTPARTS_MAC_NAME;
			}
		}

		/// <summary> 例外内容のデバッグ書き込み
		/// 
		/// </summary>
		/// <param name="ex">FormApplicationAbstractException
		/// </param>
		protected internal virtual void writeDebugMessage(FormApplicationAbstractException ex)
	    {
	        System.Text.StringBuilder msg = new System.Text.StringBuilder();
	        msg.Append("errorCode").Append("=").Append(ex.getErrorCode());
	        FormeGovLogger.writeDebugMessage(msg.ToString());
	        // The builder is reused for three separate debug lines, so it is cleared after each
	        // write.
	        msg.Length = 0;
	        
	        string[] errInfos = ex.getErrorInfo();

	        var sb = new System.Text.StringBuilder();
	        // Joins the entries with commas, with no trailing separator. For example, {"a","b"}
	        // gives "errorInfo=a,b", and an empty array gives "errorInfo=".
	        for (var i = 0; i < errInfos.Length; i++)
	        {
		        if (sb.Length > 0)
		        {
			        sb.Append(",");
		        }

		        sb.Append(errInfos[i]);
	        }
	        msg.Append("errorInfo").Append("=").Append(sb);
	        FormeGovLogger.writeDebugMessage(msg.ToString());
	        msg.Length = 0;
	        msg.Append("errorNo").Append("=").Append(ex.getErrorNo());
	        FormeGovLogger.writeDebugMessage(msg.ToString());
	        
	        Exception cause = ex.InnerException;
	        if (cause != null)
	        {
	            // Only the inner exception is logged with its details, and only when there is one.
	            FormeGovLogger.writeExceptionMessage(string.Empty, string.Empty, cause);
	        }
	    }

		// 仮想パスの取得
		protected internal static string getVirtualPath(bool isTrial = false)
		{
			// 試験方式の場合
			string virtualpath = "/recept";
			if (isTrial)
			{
				// Trial mode replaces the default "/recept" with TRIALURL.
				virtualpath = TRIALURL;
			}
			return virtualpath;
		}

		// codeBaseの取得
		protected internal virtual Uri getCodeBase()
		{
			return codeBase;
	    }

		// codeBaseの設定
		protected internal virtual void setCodeBase(string codeBase)
		{
			// The Uri constructor throws on null or relative strings, so the stored code base is
			// always absolute.
			this.codeBase = new Uri(codeBase);
	    }
	}
}
