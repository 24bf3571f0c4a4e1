/*
 * Zips the files of a folder with a password and moves the archive to a save folder, returning a
 * ReturnValues instead of throwing. Validation runs in this order: the three arguments must be
 * non-empty, each file directly in targetPath must fit the configured path length, both candidate
 * archive paths must be at most 256 characters, and the destination file must not already exist.
 * The archive is first written inside targetPath, then copied to savePath, then deleted from
 * targetPath. Any exception, including one from a missing target folder in GetFiles, becomes error
 * 2011/007.
 */
using zentaLio.application.common;
using zentaLio.Properties;
using ICSharpCode.SharpZipLib.Zip;
using System.IO.Compression;
using System.Reflection;

namespace zentaLio.application.windsys;


/// <summary>
/// ファイル圧縮クラス
/// </summary>
public class FileZipClass
{
	private const string CLASS_NO = "0";

	public ReturnValues fileZip(string targetPath, string savePath, string saveFile, string password)
	{

		FormeGovLogger.writeStartMessage(GetType().Name, MethodBase.GetCurrentMethod()!.Name);

		try
		{
			if (string.IsNullOrEmpty(targetPath))
			{
				const string errorInfo = "targetPath:null";
				const string errorNo = "001";
				return new ReturnValues(-1, 0, "FATAL", string.Empty, new FormApplicationException(4001, errorInfo, CLASS_NO, errorNo), null);
			}

			if (string.IsNullOrEmpty(savePath))
			{
				const string errorInfo = "savePath:null";
				const string errorNo = "002";
				return new ReturnValues(-1, 0, "FATAL", string.Empty, new FormApplicationException(4001, errorInfo, CLASS_NO, errorNo), null);
			}

			if (string.IsNullOrEmpty(saveFile))
			{
				const string errorInfo = "saveFile:null";
				const string errorNo = "003";
				return new ReturnValues(-1, 0, "FATAL", string.Empty, new FormApplicationException(4001, errorInfo, CLASS_NO, errorNo), null);
			}
			
			var maxLength = int.Parse(zentaLioCommonResources.FilePathMaxLength);
			var targetFileInfo = new DirectoryInfo(targetPath);
			// GetFiles lists only the files directly in targetPath, so files in subfolders are not
			// length-checked.
			foreach (var s in targetFileInfo.GetFiles())
			{
				if (Path.Combine(targetPath, s.ToString()).Length > maxLength)
				{
					const string errorInfo = "targetFile:overMax";
					const string errorNo = "004";
					return new ReturnValues(-1, 0, "FATAL", string.Empty, new FormApplicationException(4001, errorInfo, CLASS_NO, errorNo), null);
				}
			}

			// This limit is a literal 256, unlike the configured maximum used for the source
			// files. The check on the next block applies the same limit to the temporary archive
			// path inside targetPath, and both report number 005.
			if (Path.Combine(savePath, saveFile).Length > 256)
			{
				const string errorInfo = "saveFile:overMax";
				const string errorNo = "005";
				return new ReturnValues(-1, 0, "FATAL", string.Empty, new FormApplicationException(4001, errorInfo, CLASS_NO, errorNo), null);
			}

			if (Path.Combine(targetPath, saveFile).Length > 256)
			{
				const string errorInfo = "saveFile:overMax";
				const string errorNo = "005";
				return new ReturnValues(-1, 0, "FATAL", string.Empty, new FormApplicationException(4001, errorInfo, CLASS_NO, errorNo), null);
			}

			// File.Copy below is called without overwrite, so this check turns an existing
			// destination into a specific 006 error before any archive is built.
			if (File.Exists(Path.Combine(savePath,saveFile)))
			{
				const string errorInfo = "saveFile:Exists";
				const string errorNo = "006";
				return new ReturnValues(-1, 0, "FATAL", string.Empty, new FormApplicationException(4001, errorInfo, CLASS_NO, errorNo), null);
			}

			// The copy comes before the delete, so the archive inside targetPath is removed only
			// after it exists at savePath. If either step throws, the catch returns 007.
			ZipArchiveUtil.CreateFromDirectory(targetPath, Path.Combine(targetPath, saveFile), password);
			File.Copy(Path.Combine(targetPath, saveFile), Path.Combine(savePath, saveFile));
			File.Delete(Path.Combine(targetPath, saveFile));

			return new ReturnValues(0, 0, string.Empty, string.Empty, null, null);

		}
		catch (Exception)
		{
			const string errorInfo = "saveError";
			const string errorNo = "007";
			return new ReturnValues(-1, 0, "FATAL", string.Empty, new FormApplicationException(2011, errorInfo, CLASS_NO, errorNo), null);
		}
		finally
		{
			FormeGovLogger.writeEndMessage(GetType().Name, MethodBase.GetCurrentMethod()!.Name);
		}
	}

}
