/*
 * Resets the client work folder: it is deleted recursively when present and then recreated empty.
 */
using zentaLio.application.common;

namespace zentaLio.application.windsys;

/// <summary>
/// 作業フォルダの初期化
/// </summary>
public class InitWorkDataClass
{
    /// <summary>
    /// 作業フォルダ（前の申請の作業データ）を削除し、空の作業フォルダを作る。
    /// </summary>
    public ReturnValues initWorkData()
    {
        try
        {
            if (Directory.Exists(AppliCommonUtility.CLIENT_WORK_FOLDER))
            {
                // The recursive delete removes everything inside the folder. Any failure here or
                // during creation is returned as a file-access error instead of being thrown.
                Directory.Delete(AppliCommonUtility.CLIENT_WORK_FOLDER, true);
            }
            Directory.CreateDirectory(AppliCommonUtility.CLIENT_WORK_FOLDER);
            return new ReturnValues();
        }
        catch (Exception e)
        {
            return new ReturnValues(-1, FormApplicationException.ERR_FILE_ACCESS_DENIED, FormApplicationException.ERR_LEVEL_FATAL, e.Message, e, null);
        }
    }
}
