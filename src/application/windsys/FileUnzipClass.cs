/*
 * Checks a zip file path, extracts the archive into the client work folder with the given
 * password, and reports the outcome as a ReturnValues instead of throwing. The checks run in a
 * fixed order: empty path, missing file, wrong extension, then path longer than the configured
 * maximum. Each failed check returns status -1 with error code 4001 and its own error number.
 * Known SharpZipLib failures map to 2011 with numbers 005–007, and any other exception maps to
 * 009. The start and end messages are logged in the finally block, so every return path logs both.
 */
using zentaLio.application.common;
using zentaLio.Properties;
using ICSharpCode.SharpZipLib.Zip;
using System.IO.Compression;
using System.Reflection;

namespace zentaLio.application.windsys;

/// <summary>
/// ファイル解凍クラス
/// </summary>
public class FileUnzipClass
{

	private const string CLASS_NO = "0";
	private const string ZIP = ".zip";

	public ReturnValues fileUnzip(string filePath, string password)
	{

		FormeGovLogger.writeStartMessage(GetType().Name, MethodBase.GetCurrentMethod()!.Name);

		try
		{
			if (string.IsNullOrEmpty(filePath))
			{
				const string errorInfo = "filePath:null";
				const string errorNo = "001";
				return new ReturnValues(-1, 0, "FATAL", string.Empty, new FormApplicationException(4001, errorInfo, CLASS_NO, errorNo), null);
			}

			if (!File.Exists(filePath))
			{
				const string errorInfo = "filePath:notExists";
				const string errorNo = "002";
				return new ReturnValues(-1, 0, "FATAL", string.Empty, new FormApplicationException(4001, errorInfo, CLASS_NO, errorNo), null);
			}

			// Path.GetExtension keeps the dot, and string.Equals compares ordinally, so "a.zip"
			// passes while "a.ZIP" is rejected with 003.
			if (!ZIP.Equals(Path.GetExtension(filePath)))
			{
				const string errorInfo = "filePath:notZipFile";
				const string errorNo = "003";
				return new ReturnValues(-1, 0, "FATAL", string.Empty, new FormApplicationException(4001, errorInfo, CLASS_NO, errorNo), null);
			}

			// The resource value is parsed on every call. If it is not an integer, int.Parse
			// throws, and that surfaces as error 009 rather than 004.
			if (int.Parse(zentaLioCommonResources.FilePathMaxLength) < filePath.Length)
			{
				const string errorInfo = "filePath:overMax";
				const string errorNo = "004";
				return new ReturnValues(-1, 0, "FATAL", string.Empty, new FormApplicationException(4001, errorInfo, CLASS_NO, errorNo), null);
			}

			// Only the first "/"-separated segment of the string from ExtractAll is returned. For
			// example, "form1/data.xml" yields "form1". A null result becomes an empty string,
			// which still reports success.
			var str = ZipArchiveUtil.ExtractAll(filePath, AppliCommonUtility.CLIENT_WORK_FOLDER, password)?.Split("/")[0] ?? string.Empty;

			return new ReturnValues(0, 0, string.Empty, string.Empty, null, [str]);
		}
		catch (ZipException ex) when (ex.Message == "Invalid password")
		{
			const string errorInfo = "unzip:passwordError";
			const string errorNo = "005";
			return new ReturnValues(-1, 0, "FATAL", string.Empty, new FormApplicationException(2011, errorInfo, CLASS_NO, errorNo), null);
		}
		catch (ZipException ex) when (ex.Message == "CRC mismatch")
		{
			const string errorInfo = "unzip:saveError";
			const string errorNo = "007";
			return new ReturnValues(-1, 0, "FATAL", string.Empty, new FormApplicationException(2011, errorInfo, CLASS_NO, errorNo), null);
		}
		catch (ZipException)
		{
			const string errorInfo = "unzip:readError";
			const string errorNo = "006";
			return new ReturnValues(-1, 0, "FATAL", string.Empty, new FormApplicationException(2011, errorInfo, CLASS_NO, errorNo), null);
		}
		catch (Exception)
		{
			const string errorInfo = "unzip:unspecifiedError";
			const string errorNo = "009";
			return new ReturnValues(-1, 0, "FATAL", string.Empty, new FormApplicationException(2011, errorInfo, CLASS_NO, errorNo), null);
		}
		finally
		{
			FormeGovLogger.writeEndMessage(GetType().Name, MethodBase.GetCurrentMethod()!.Name);
		}
	}
}
